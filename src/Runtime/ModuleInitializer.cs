/*
 * Declares an internal class whose Initialize method and constructor have empty bodies, with
 * NoInlining so the JIT never inlines either.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

namespace x509cert.Runtime
{
    internal class ModuleInitializer
    {
        private static bool initialized;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModuleInitializer()
        {
        }
    }
}
