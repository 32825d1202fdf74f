/*
 * Checks util's local helpers, none of which reach SEFAZ: the state code table, accent removal,
 * schema validation with its error log, XML signing with its file moves, and joining a note with
 * its protocol. Each file test writes its inputs into its own folder under Ambiente.Pasta or
 * Ambiente.Trab, calls util with Windows-style '\' paths, and then reads back the files util
 * wrote. The signing test checks the signature with SignedXml against the same certificate that
 * Ambiente.Serie names.
 */
using System.IO;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;

namespace x509cert.Tests
{
    public class UtilTests
    {
        private const string Ns = "http://www.portalfiscal.inf.br/nfe";

        [Fact]
        public void CodUFIBGEDaOCodigoDaSiglaExata()
        {
            Assert.Equal(35, util.CodUFIBGE("SP"));
            Assert.Equal(53, util.CodUFIBGE("DF"));
            // Only the exact upper-case code matches: "sp" gives 0.
            Assert.Equal(0, util.CodUFIBGE("sp"));
        }

        [Fact]
        public void TirarAcentosTrocaCadaLetraAcentuada()
        {
            Assert.Equal("Acao", util.TirarAcentos("Ação"));
            // The expected text keeps the space and "ñ" as they are, so only the listed accented
            // letters change.
            Assert.Equal("AAAAAEEEEIIIIOOOOOUUUUYCaaaaaeeeeiiiiooooouuuuc ñ",
                util.TirarAcentos("ÁÀÂÃÄÉÈÊËÍÌÎÏÓÒÔÕÖÚÙÛÜÝÇáàâãäéèêëíìîïóòôõöúùûüç ñ"));
        }

        [Fact]
        public void ValidarXMLRegistraLinhaEColunaDoErro()
        {
            string pasta = Path.Combine(Ambiente.Pasta, "validar");
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, "status.xsd"),
                "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"" + Ns + "\" elementFormDefault=\"qualified\">" +
                "<xs:element name=\"consStatServ\"><xs:complexType><xs:sequence>" +
                "<xs:element name=\"tpAmb\" type=\"xs:byte\"/></xs:sequence></xs:complexType></xs:element></xs:schema>");
            File.WriteAllText(Path.Combine(pasta, "valido.xml"), "<consStatServ xmlns=\"" + Ns + "\"><tpAmb>2</tpAmb></consStatServ>");
            // The schema allows only tpAmb, so the extra cUF on the third line is the error; after
            // two spaces its name starts at column 4, the position the log must report.
            File.WriteAllText(Path.Combine(pasta, "invalido.xml"), "<consStatServ xmlns=\"" + Ns + "\">\n<tpAmb>2</tpAmb>\n  <cUF>35</cUF>\n</consStatServ>");
            string log = Path.Combine(Ambiente.Trab, "catchXmlError.txt");
            // The log is removed first so the test can show that a valid file writes no log at
            // all.
            File.Delete(log);

            Assert.True(new util().ValidarXML(pasta + "\\valido.xml", pasta + "\\status.xsd"));
            Assert.False(File.Exists(log));
            Assert.False(new util().ValidarXML(pasta + "\\invalido.xml", pasta + "\\status.xsd"));
            Assert.Contains("Erro na Linha: 3 da Coluna: 4", File.ReadAllText(log));
        }

        [Fact]
        public void AssinarXMLGravaOAssinadoEGuardaOOriginal()
        {
            string pasta = Path.Combine(Ambiente.Pasta, "assinar");
            Directory.CreateDirectory(pasta);
            string lote = "<enviNFe xmlns=\"" + Ns + "\" versao=\"2.00\"><idLote>1</idLote>" +
                "<NFe><infNFe Id=\"NFe3512\" versao=\"2.00\"><ide><cUF>35</cUF></ide></infNFe></NFe></enviNFe>";
            File.WriteAllText(Path.Combine(pasta, "lote.xml"), lote);

            Assert.Equal("Assinatura digital realizada com sucesso.", new util().AssinarXML(pasta + "\\lote.xml", Ambiente.Serie, "infNFe"));

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(Path.Combine(pasta, "Slote.xml"));
            XmlElement assinatura = (XmlElement)xmlDocument.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
            // The signature must be placed in NFe, the parent of the signed infNFe element.
            Assert.Equal("NFe", assinatura.ParentNode.LocalName);
            SignedXml signedXml = new SignedXml(xmlDocument);
            signedXml.LoadXml(assinatura);
            // verifySignatureOnly checks the signature value alone, without building the test
            // certificate's chain.
            Assert.True(signedXml.CheckSignature(new Certificado().BuscaNroSerie(Ambiente.Serie), verifySignatureOnly: true));
            // The unsigned text is kept unchanged as "Slote.xml.xml" and the input file is
            // removed.
            Assert.Equal(lote, File.ReadAllText(Path.Combine(pasta, "Slote.xml.xml")));
            Assert.False(File.Exists(Path.Combine(pasta, "lote.xml")));
        }

        [Fact]
        public void AssinarXMLNaoAssinaSemArquivoOuSemTag()
        {
            string pasta = Path.Combine(Ambiente.Pasta, "naoassinar");
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, "canc.xml"), "<cancNFe xmlns=\"" + Ns + "\"><infCanc Id=\"ID1\"/></cancNFe>");

            // None of these three calls signs anything: a missing file, a tag absent from the
            // document and an unknown certificate serial each give back a message.
            Assert.Equal("Arquivo não existe: " + pasta + "\\falta.xml", new util().AssinarXML(pasta + "\\falta.xml", Ambiente.Serie, "infNFe"));
            Assert.Contains("infNFe", new util().AssinarXML(pasta + "\\canc.xml", Ambiente.Serie, "infNFe"));
            Assert.Contains("Certificado", new util().AssinarXML(pasta + "\\canc.xml", "undefined", "infCanc"));
            // The folder must still hold only the input file, so no failed call leaves a signed
            // copy or moves the original.
            Assert.Equal(new[] { Path.Combine(pasta, "canc.xml") }, Directory.GetFiles(pasta));
        }

        [Fact]
        public void DistribuicaoNFeJuntaANotaEOProtocoloDaChave()
        {
            string chave = "35121111111111111111550010000000011000000019";
            File.WriteAllText(Path.Combine(Ambiente.Trab, "Leitura", "35-" + chave + "-nfe.xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<NFe xmlns=\"" + Ns + "\">\n  <infNFe Id=\"NFe" + chave + "\"/>\n</NFe>\n");
            // The reply holds two protocols; the other key's has nProt 1, so reading "2" below
            // proves that util picked the protocol whose chNFe matches.
            File.WriteAllText(Path.Combine(Ambiente.Trab, "77-protNFe.xml"),
                "<retConsReciNFe xmlns=\"" + Ns + "\"><tpAmb>2</tpAmb><verAplic>1</verAplic><nRec>77</nRec><cStat>104</cStat>" +
                "<xMotivo>Lote processado</xMotivo><cUF>35</cUF>" + Protocolo("35000000000000000000000000000000000000000000", "1") +
                Protocolo(chave, "2") + "</retConsReciNFe>");

            string caminho = new util().DistribuicaoNFe(chave, "77");

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(caminho);
            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDocument.NameTable);
            ns.AddNamespace("n", Ns);
            // util returns a path with '\' separators; after they are replaced, GetFullPath makes
            // the two forms comparable.
            Assert.Equal(Path.Combine(Ambiente.Trab, "Leitura", chave + "-procNfe.xml"), Path.GetFullPath(caminho.Replace('\\', '/')));
            Assert.NotNull(xmlDocument.SelectSingleNode("/n:nfeProc/n:NFe/n:infNFe[@Id='NFe" + chave + "']", ns));
            Assert.Equal("2", xmlDocument.SelectSingleNode("/n:nfeProc/n:protNFe/n:infProt[n:chNFe='" + chave + "']/n:nProt", ns).InnerText);
            // A key with no file in Leitura gives the message instead of a path.
            Assert.Equal("Arquivo não encontrado!", new util().DistribuicaoNFe("35999999999999999999999999999999999999999999", "77"));
        }

        private static string Protocolo(string chave, string nProt)
        {
            return "<protNFe versao=\"2.00\"><infProt><chNFe>" + chave + "</chNFe><nProt>" + nProt + "</nProt><cStat>100</cStat></infProt></protNFe>";
        }
    }
}
