using System;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.Win32;

namespace x509cert.Exemplo
{
    /// <summary>
    /// Does the COM caller's part: "configurar FILE" writes each Key\Name=value line of FILE under
    /// HKCU\Software\Ralvator\NFe; "METHOD ARGS..." creates x509cert.util by its ProgId, calls that
    /// public method by name with late binding and prints what it returns.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args[0] == "configurar")
            {
                foreach (string linha in File.ReadAllLines(args[1]))
                {
                    int barra = linha.IndexOf('\\');
                    int igual = linha.IndexOf('=');
                    if (barra > 0 && igual > barra)
                    {
                        using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("Software\\Ralvator\\NFe\\" + linha.Substring(0, barra)))
                        {
                            registryKey.SetValue(linha.Substring(barra + 1, igual - barra - 1), linha.Substring(igual + 1));
                        }
                    }
                }
                return;
            }
            object util = Interaction.CreateObject("x509cert.util");
            object[] argumentos = new object[args.Length - 1];
            Array.Copy(args, 1, argumentos, 0, argumentos.Length);
            Console.WriteLine(Interaction.CallByName(util, args[0], CallType.Method, argumentos));
        }
    }
}
