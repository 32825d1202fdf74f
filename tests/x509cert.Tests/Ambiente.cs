/*
 * Builds, once per test run, the environment util expects: a fresh temporary folder tree, registry
 * keys that point at it, and a test certificate. The static constructor runs before any member of
 * Ambiente is first used, so every test that reads Pasta, Trab or Serie finds the folders, keys
 * and certificate already in place. Tests add their own registry keys through Gravar and run
 * outside programs through Executar, which fails the test on a nonzero exit code. Because all
 * tests share these folders and the registry, test parallelization is turned off for the whole
 * assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace x509cert.Tests
{
    /// <summary>
    /// What the calling program prepares before it creates util: the registry settings, the
    /// folders they name and the user's certificate (made by stubs/certificado-teste.sh).
    /// </summary>
    internal static class Ambiente
    {
        /// <summary>
        /// Static field initializers run in textual order before the static constructor body, so
        /// Pasta and its subfolders are known before they are created; the Guid makes each run's
        /// folder unique.
        /// </summary>
        internal static readonly string Raiz = AcharRaiz(AppDomain.CurrentDomain.BaseDirectory);
        internal static readonly string Pasta = Path.Combine(Path.GetTempPath(), "x509cert-" + Guid.NewGuid().ToString("N"));
        internal static readonly string Retorno = Path.Combine(Pasta, "retorno");
        internal static readonly string Inutilizacao = Path.Combine(Pasta, "inut");
        internal static readonly string Trab = Path.Combine(Pasta, "trab");
        /// <summary>
        /// The script's standard output with whitespace trimmed, which the tests pass to util and
        /// to BuscaNroSerie as the certificate's serial number.
        /// </summary>
        internal static readonly string Serie;

        static Ambiente()
        {
            Directory.CreateDirectory(Retorno);
            Directory.CreateDirectory(Inutilizacao);
            Directory.CreateDirectory(Path.Combine(Trab, "Leitura"));
            // util lists Trab + "\Leitura\", which Mono does not map to a folder: this link does.
            Executar("/bin/ln", "-s trab/Leitura '" + Trab + "\\Leitura\\'");
            // Arguments come in name/value pairs; empty strings are written as values, not left
            // out.
            Gravar("ConfiguracaoGeral", "UF", "SP", "VersaoXML", "2.00", "CaminhoRetornoNFe", Retorno,
                "CaminhoRetornoInutilizacao", Inutilizacao, "CaminhoTrabDownload", Trab,
                "SignatureNode", "", "InfProtNode", "<infProt>");
            Gravar("ConfiguracaoProxy", "ProxyServer", "", "ProxyPort", "", "ProxyUser", "", "ProxyUserPwd", "");
            Serie = Executar("/bin/bash", Path.Combine(Raiz, "stubs", "certificado-teste.sh")).Trim();
        }

        /// <summary>
        /// Pairs are read as nomesValores[i], nomesValores[i + 1]; an odd count makes the last name
        /// index past the array and throw. Each value is stored as a registry string.
        /// </summary>
        internal static void Gravar(string chave, params string[] nomesValores)
        {
            using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("Software\\Ralvator\\NFe\\" + chave))
            {
                for (int i = 0; i < nomesValores.Length; i += 2)
                {
                    registryKey.SetValue(nomesValores[i], nomesValores[i + 1]);
                }
            }
        }

        internal static string Executar(string programa, string argumentos)
        {
            ProcessStartInfo info = new ProcessStartInfo(programa, argumentos) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                // Standard output is read to its end before WaitForExit so that a full pipe cannot
                // block the child while the test waits for it to exit.
                string saida = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, programa + " " + argumentos + " falhou");
                return saida;
            }
        }

        private static string AcharRaiz(string pasta)
        {
            while (!File.Exists(Path.Combine(pasta, "x509cert.sln")))
            {
                // TrimEnd matters because BaseDirectory ends in '/': GetDirectoryName of "/a/b/"
                // gives "/a/b", which would repeat the same folder, while "/a/b" gives "/a".
                pasta = Path.GetDirectoryName(pasta.TrimEnd('/'));
            }
            return pasta;
        }
    }
}
