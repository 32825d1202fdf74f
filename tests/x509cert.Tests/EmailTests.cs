/*
 * Checks that util sends mail through the SMTP settings in the registry, with and without an
 * attachment. The test writes the ConfiguracaoEmail key, starts a local SMTP server as a child
 * process that stores each message as a file in a Maildir, waits for its port, sends two messages,
 * then kills the server. It then reads both stored messages and checks headers, body and the
 * base64 attachment. The kill sits in a finally block so the server never outlives the test, even
 * when a send fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace x509cert.Tests
{
    /// <summary>
    /// EnviaEmail through Debian's aiosmtpd on 127.0.0.1:25, which keeps each message in a Maildir.
    /// </summary>
    public class EmailTests
    {
        [Fact]
        public void EnviaEmailEntregaAMensagemComESemAnexo()
        {
            string caixa = Path.Combine(Ambiente.Pasta, "caixa");
            string anexo = Path.Combine(Ambiente.Pasta, "danfe.txt");
            File.WriteAllText(anexo, "DANFE da nota 123");
            Ambiente.Gravar("ConfiguracaoEmail", "SMTP", "localhost", "SSL", "Não", "UsuarioEmail", "nfe", "SenhaEmail", "segredo",
                "Email", "nfe@localhost", "NomeUsuario", "Emissor NFe");
            // The Mailbox handler stores each received message as one file under caixa/new, which
            // the test reads once the server is killed.
            ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox " + caixa) { UseShellExecute = false };
            using (Process servidor = Process.Start(info))
            {
                try
                {
                    EsperarPorta(25);
                    Assert.True(new util().EnviaEmail("cliente@example.com", "NF-e 123", "Segue a nota 123.", anexo));
                    Assert.True(new util().EnviaEmail("cliente@example.com", "NF-e 124", "Segue a nota 124.", ""));
                }
                finally
                {
                    servidor.Kill();
                }
            }

            // Exactly two messages must be there; any other count means a send was lost or
            // repeated.
            string[] mensagens = Directory.GetFiles(Path.Combine(caixa, "new"));
            Assert.Equal(2, mensagens.Length);
            string comAnexo = File.ReadAllText(mensagens[0]);
            string semAnexo = File.ReadAllText(mensagens[1]);
            // GetFiles gives no order, so the two files are swapped when the first one read turns
            // out to be message 124.
            if (semAnexo.Contains("NF-e 123"))
            {
                comAnexo = semAnexo;
                semAnexo = File.ReadAllText(mensagens[0]);
            }
            Assert.Contains("From: \"Emissor NFe\" <nfe@localhost>", comAnexo);
            Assert.Contains("To: \"cliente@example.com\" <cliente@example.com>", comAnexo);
            Assert.Contains("Subject: NF-e 123", comAnexo);
            Assert.Contains("Segue a nota 123.", comAnexo);
            Assert.Contains("filename=danfe.txt", comAnexo);
            // The attachment body is checked in base64 form: the text "DANFE da nota 123" encoded
            // as ASCII.
            Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("DANFE da nota 123")), comAnexo);
            Assert.Contains("Subject: NF-e 124", semAnexo);
            Assert.DoesNotContain("attachment", semAnexo);
        }

        private static void EsperarPorta(int porta)
        {
            // Tries up to 100 times, 100 ms apart, about ten seconds in all; if the port never
            // opens it returns without failing, and the send that follows is what fails.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", porta).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
