/*
 * Runs each of util's six SEFAZ calls against a ServidorSefaz started once for the class, each
 * test twice: with an address ending in "2.asmx" and with one that has none. The Sefaz fixture
 * picks a free local port and shares one server across the class, so batches, protocols and
 * cancellations from earlier tests stay on it; every note therefore gets a new key from the static
 * counter in Chave. Requests are first signed through util.AssinarXML and the tests then check
 * util's return strings and the reply files it writes under Ambiente.Retorno,
 * Ambiente.Inutilizacao and Ambiente.Trab. Autorizar chains a send and a receipt query to get
 * authorized keys for the later tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using x509cert.Stubs;
using Xunit;

namespace x509cert.Tests
{
    /// <summary>
    /// The six SEFAZ jobs against the stand-in server, each on an .asmx address (typed client) and
    /// on one without (string client).
    /// </summary>
    public class ServicoTests : IClassFixture<ServicoTests.Sefaz>
    {
        /// <summary>
        /// Static, so keys stay unique across all tests and both runs of each theory.
        /// </summary>
        private static int ultimaNota;
        private readonly string endereco;

        public ServicoTests(Sefaz sefaz)
        {
            endereco = sefaz.Endereco;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NfeStatusServicoDevolveOCStat(bool asmx)
        {
            // "107" is the cStat the server always returns for consStatServ.
            Assert.Equal("107", new util().NfeStatusServico("35", "2", Ambiente.Serie, Url("NfeStatusServico", asmx), false));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NfeRecepcaoEnviaOLoteOuAfastaOGrandeDemais(bool asmx)
        {
            Assert.Equal("103 - Lote recebido com sucesso", new util().NfeRecepcao(Ambiente.Serie, Url("NfeRecepcao", asmx), Lote("lote" + asmx, 2), false));
            // The server's receipt numbers are "135" followed by a 12-digit counter, for example
            // 135000000000001.
            Assert.Matches("<nRec>135[0-9]{12}</nRec>", Retorno("103NfeRetRecepcao.xml"));

            // 51 notes exceed the server's limit of 50, so it answers 502 with the text E448 and
            // issues no receipt.
            string grande = Lote("lote-grande-demais-" + asmx, 51);
            new util().NfeRecepcao(Ambiente.Serie, Url("NfeRecepcao", asmx), grande, false);
            // The signed batch must have been moved away, and a file named with the E448 code must
            // be in Trab; it is deleted so the second run of the theory checks for a fresh one.
            Assert.False(File.Exists(grande.Replace('\\', '/')));
            string afastado = Path.Combine(Ambiente.Trab, "Slote-grande-demais-E448.xml");
            Assert.True(File.Exists(afastado));
            File.Delete(afastado);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NfeRetRecepcaoTrazOProtocoloDeCadaNota(bool asmx)
        {
            string[] chaves = Autorizar(asmx, 2, out string resumo);

            // The summary ends in "\r\n", one line per protocol read from the reply.
            Assert.Equal("104 - Autorizado o uso da NF-e\r\n", resumo);
            foreach (string chave in chaves)
            {
                Assert.Matches("<protNFe versao=\"2.00\"><infProt>.*<chNFe>" + chave + "</chNFe>.*<cStat>100</cStat>", Retorno("104NfeRetRecepcao.xml"));
            }
            // "999" can never be a receipt the server issued, since its receipts have 15 digits,
            // so the reply is 106 and is written to 106NfeRetRecepcao.xml.
            new util().NfeRetRecepcao("2", Ambiente.Serie, Url("NfeRetRecepcao", asmx), "999", false);
            Assert.Contains("<cStat>106</cStat>", Retorno("106NfeRetRecepcao.xml"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NfeConsultaDizSeANotaFoiAutorizada(bool asmx)
        {
            string chave = Autorizar(asmx, 1, out _)[0];

            Assert.StartsWith("100 - ", new util().NfeConsulta("2", Ambiente.Serie, Url("NfeConsulta", asmx), chave, false));
            // A fresh key from Chave was never sent, so the server has no protocol for it and
            // answers 217.
            Assert.StartsWith("217 - ", new util().NfeConsulta("2", Ambiente.Serie, Url("NfeConsulta", asmx), Chave(), false));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NfeCancelamentoCancelaANotaAutorizada(bool asmx)
        {
            string chave = Autorizar(asmx, 1, out _)[0];
            string pedido = Assinar("canc" + asmx, "<cancNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><infCanc Id=\"ID" + chave + "\"><tpAmb>2</tpAmb>" +
                "<xServ>CANCELAR</xServ><chNFe>" + chave + "</chNFe><nProt>1</nProt><xJust>Nota emitida por engano</xJust></infCanc></cancNFe>", "infCanc");

            Assert.Equal("101 - Cancelamento de NF-e homologado", new util().NfeCancelamento("2", Ambiente.Serie, Url("NfeCancelamento", asmx), pedido, false));
            Assert.Contains("<cStat>101</cStat>", Retorno(chave + "CancNfe.xml"));
            // After the cancellation the query answers 101, because the server checks its set of
            // cancelled keys before its protocols.
            Assert.StartsWith("101 - ", new util().NfeConsulta("2", Ambiente.Serie, Url("NfeConsulta", asmx), chave, false));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NfeInutilizacaoGravaORetornoDaFaixa(bool asmx)
        {
            string pedido = Assinar("inut" + asmx, "<inutNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><infInut Id=\"ID3512\"><tpAmb>2</tpAmb>" +
                "<xServ>INUTILIZAR</xServ><cUF>35</cUF><ano>12</ano><CNPJ>11222333000181</CNPJ><mod>55</mod><serie>1</serie><nNFIni>10</nNFIni>" +
                "<nNFFin>20</nNFFin><xJust>Numeros pulados pelo sistema</xJust></infInut></inutNFe>", "infInut");

            Assert.Equal("102", new util().NfeInutilizacao(Ambiente.Serie, Url("NfeInutilizacao", asmx), pedido, false));
            // The expected name joins ano, CNPJ, mod, serie, nNFIni and nNFFin from the request:
            // "inut" + "12" + "11222333000181" + "55" + "1" + "10" + "20". It is deleted so the
            // second run cannot pass on the first run's file.
            string retorno = Path.Combine(Ambiente.Inutilizacao, "inut1211222333000181551" + "1020.xml");
            Assert.Contains("<nNFIni>10</nNFIni><nNFFin>20</nNFFin>", File.ReadAllText(retorno));
            File.Delete(retorno);
        }

        private string Url(string servico, bool asmx)
        {
            // For example "NfeConsulta" gives endereco + "NfeConsulta2.asmx" when asmx is true and
            // endereco + "NfeConsulta" otherwise.
            return endereco + servico + (asmx ? "2.asmx" : string.Empty);
        }

        private string[] Autorizar(bool asmx, int quantidade, out string resumo)
        {
            string lote = Lote("autorizar", quantidade);
            new util().NfeRecepcao(Ambiente.Serie, Url("NfeRecepcao", asmx), lote, false);
            // The receipt is read from the 103 reply file that the NfeRecepcao call just above has
            // just rewritten.
            string nRec = Regex.Match(Retorno("103NfeRetRecepcao.xml"), "<nRec>([0-9]+)</nRec>").Groups[1].Value;
            resumo = new util().NfeRetRecepcao("2", Ambiente.Serie, Url("NfeRetRecepcao", asmx), nRec, false);
            // lote is the signed path "...\Sautorizar.xml"; adding ".xml" names the copy of the
            // unsigned request that AssinarXML leaves beside it, from which the keys are taken in
            // batch order.
            MatchCollection chaves = Regex.Matches(File.ReadAllText(lote.Replace('\\', '/') + ".xml"), "Id=\"NFe([0-9]+)\"");
            string[] resultado = new string[chaves.Count];
            for (int i = 0; i < chaves.Count; i++)
            {
                resultado[i] = chaves[i].Groups[1].Value;
            }
            return resultado;
        }

        private static string Lote(string nome, int quantidade)
        {
            StringBuilder lote = new StringBuilder("<enviNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><idLote>1</idLote>");
            for (int i = 0; i < quantidade; i++)
            {
                // Each note gets a new key, so no batch repeats a key already authorized on the
                // shared server.
                lote.Append("<NFe><infNFe Id=\"NFe" + Chave() + "\" versao=\"2.00\"><ide><cUF>35</cUF><tpAmb>2</tpAmb></ide></infNFe></NFe>");
            }
            return Assinar(nome, lote.Append("</enviNFe>").ToString(), "infNFe");
        }

        private static string Assinar(string nome, string xml, string tag)
        {
            string pasta = Path.Combine(Ambiente.Pasta, "pedidos");
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, nome + ".xml"), xml);
            // Paths use '\' because util works with Windows separators; under Mono the whole
            // string then stands as one file name inside Ambiente.Pasta.
            Assert.Equal("Assinatura digital realizada com sucesso.", new util().AssinarXML(pasta + "\\" + nome + ".xml", Ambiente.Serie, tag));
            // The path of the signed file, the input name with "S" in front.
            return pasta + "\\S" + nome + ".xml";
        }

        private static string Chave()
        {
            // A 23-character prefix plus a 21-digit counter gives a 44-digit key; the first call
            // gives "35121122233300018155001" followed by twenty zeros and a 1.
            return "35121122233300018155001" + (++ultimaNota).ToString("D21");
        }

        private static string Retorno(string arquivo)
        {
            return File.ReadAllText(Path.Combine(Ambiente.Retorno, arquivo));
        }

        public sealed class Sefaz : IDisposable
        {
            private readonly ServidorSefaz servidor;

            public Sefaz()
            {
                // Binding to port 0 lets the system pick a free port; the listener is stopped at
                // once so ServidorSefaz can take that port.
                TcpListener tcpListener = new TcpListener(IPAddress.Loopback, 0);
                tcpListener.Start();
                Endereco = "http://localhost:" + ((IPEndPoint)tcpListener.LocalEndpoint).Port + "/";
                tcpListener.Stop();
                servidor = new ServidorSefaz(Endereco);
            }

            public string Endereco { get; }

            public void Dispose()
            {
                // Closing the listener makes the server's GetContext throw, which ends its request
                // thread.
                servidor.Parar();
            }
        }
    }
}
