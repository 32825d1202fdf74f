// Stand-in for the tax authority's (SEFAZ) NF-e web services, which can't be reached here. An HTTP
// server that answers, at any path, both forms of request util.cs sends: the typed clients' (SOAP
// header nfeCabecMsg, body nfeDadosMsg holding the request document, reply <method>Result holding the
// reply document) and the string clients' (<method> with the strings nfeCabecMsg and nfeDadosMsg,
// reply <method>Response/<method>Result holding the reply as a string). Each reply is worked out from
// the request; received batches, protocols and cancellations are kept while it runs.
// Usage: mono sefaz.exe http://localhost:PORT/
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace x509cert.Stubs
{
    public class ServidorSefaz
    {
        private const string Ns = "http://www.portalfiscal.inf.br/nfe";

        private readonly HttpListener listener = new HttpListener();

        // nRec -> the NFe of that batch
        private readonly Dictionary<string, List<XmlElement>> lotes = new Dictionary<string, List<XmlElement>>();

        // chNFe -> protNFe of an authorized key
        private readonly Dictionary<string, string> protocolos = new Dictionary<string, string>();

        private readonly HashSet<string> canceladas = new HashSet<string>();

        private long numero;

        public static void Main(string[] args)
        {
            new ServidorSefaz(args[0]);
            Console.WriteLine("SEFAZ (stand-in) em " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens over plain HTTP on the given prefix and asks for no client certificate, whereas
        /// the real SEFAZ services are reached only over TLS with the sender's client certificate.
        /// </summary>
        public ServidorSefaz(string endereco)
        {
            listener.Prefixes.Add(endereco);
            listener.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        public void Parar()
        {
            listener.Close();
        }

        private void Atender()
        {
            while (listener.IsListening)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                string resposta;
                try
                {
                    resposta = Responder(new StreamReader(contexto.Request.InputStream).ReadToEnd(), contexto);
                }
                catch (Exception ex)
                {
                    contexto.Response.StatusCode = 500;
                    resposta = ex.Message;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(resposta);
                contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                contexto.Response.Close();
            }
        }

        private string Responder(string pedido, HttpListenerContext contexto)
        {
            XmlDocument envelope = new XmlDocument();
            envelope.LoadXml(pedido);
            string soap = envelope.DocumentElement.NamespaceURI;
            XmlElement corpo = Filho(Filho(envelope.DocumentElement, "Body"), null);
            XmlElement cabecalho;
            XmlElement dados;
            string conteudo;
            if (corpo.LocalName == "nfeDadosMsg")
            {
                // typed client: the method is the last part of the SOAP action
                cabecalho = Filho(Filho(envelope.DocumentElement, "Header"), "nfeCabecMsg");
                dados = Filho(corpo, null);
                string acao = (contexto.Request.Headers["SOAPAction"] ?? contexto.Request.ContentType).TrimEnd('"');
                string metodo = acao.Substring(acao.LastIndexOf('/') + 1);
                conteudo = "<" + metodo + "Result xmlns=\"" + corpo.NamespaceURI + "\">" + Processar(dados, cabecalho) + "</" + metodo + "Result>";
            }
            else
            {
                cabecalho = Carregar(Filho(corpo, "nfeCabecMsg").InnerText);
                dados = Carregar(Filho(corpo, "nfeDadosMsg").InnerText);
                conteudo = "<" + corpo.LocalName + "Response xmlns=\"" + corpo.NamespaceURI + "\"><" + corpo.LocalName + "Result>" +
                    SecurityElement.Escape(Processar(dados, cabecalho)) + "</" + corpo.LocalName + "Result></" + corpo.LocalName + "Response>";
            }
            contexto.Response.ContentType = (soap == "http://www.w3.org/2003/05/soap-envelope" ? "application/soap+xml" : "text/xml") + "; charset=utf-8";
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + soap + "\"><soap:Body>" + conteudo + "</soap:Body></soap:Envelope>";
        }

        private string Processar(XmlElement dados, XmlElement cabecalho)
        {
            string tpAmb = Valor(dados, "tpAmb");
            string cUF = Valor(cabecalho, "cUF");
            string inicio = "<tpAmb>" + tpAmb + "</tpAmb><verAplic>SEFAZ-STUB</verAplic>";
            string chNFe = Valor(dados, "chNFe");
            switch (dados.LocalName)
            {
                case "consStatServ":
                    return Documento("retConsStatServ", inicio + Status("107", "Servico em Operacao") + "<cUF>" + Valor(dados, "cUF") + "</cUF>" + Tag("dhRecbto", Agora()));
                case "enviNFe":
                    List<XmlElement> nfes = new List<XmlElement>();
                    foreach (XmlElement nfe in dados.GetElementsByTagName("NFe", Ns))
                    {
                        nfes.Add(nfe);
                    }
                    if (nfes.Count > 50)
                    {
                        return Documento("retEnviNFe", inicio + Status("502", "E448: Lote com muitas NF-e.") + Tag("cUF", cUF));
                    }
                    string nRec = Novo();
                    lotes[nRec] = nfes;
                    return Documento("retEnviNFe", inicio + Status("103", "Lote recebido com sucesso") + Tag("cUF", cUF) + Tag("dhRecbto", Agora()) + "<infRec>" + Tag("nRec", nRec) + "<tMed>1</tMed></infRec>");
                case "consReciNFe":
                    nRec = Valor(dados, "nRec");
                    if (!lotes.ContainsKey(nRec))
                    {
                        return Documento("retConsReciNFe", inicio + Tag("nRec", nRec) + Status("106", "Lote nao localizado") + Tag("cUF", cUF));
                    }
                    StringBuilder protNFe = new StringBuilder();
                    foreach (XmlElement nfe in lotes[nRec])
                    {
                        // Every NFe of the batch gets a protocol with cStat 100 at the first
                        // query, with no check of its signature, schema or data; the real service
                        // validates each note, can reject it, and can still be processing the
                        // batch when it is queried.
                        string chave = ((XmlElement)nfe.GetElementsByTagName("infNFe", Ns)[0]).GetAttribute("Id").Replace("NFe", string.Empty);
                        if (!protocolos.ContainsKey(chave))
                        {
                            protocolos[chave] = "<protNFe versao=\"2.00\"><infProt>" + inicio + Tag("chNFe", chave) + Tag("dhRecbto", Agora()) + Tag("nProt", Novo()) +
                                Tag("digVal", Valor(nfe, "DigestValue")) + Status("100", "Autorizado o uso da NF-e") + "</infProt></protNFe>";
                        }
                        protNFe.Append(protocolos[chave]);
                    }
                    return Documento("retConsReciNFe", inicio + Tag("nRec", nRec) + Status("104", "Lote processado") + Tag("cUF", cUF) + protNFe);
                case "consSitNFe":
                    string situacao = canceladas.Contains(chNFe) ? Status("101", "Cancelamento de NF-e homologado")
                        : protocolos.ContainsKey(chNFe) ? Status("100", "Autorizado o uso da NF-e")
                        : Status("217", "NF-e nao consta na base de dados da SEFAZ");
                    string protocolo = protocolos.ContainsKey(chNFe) && !canceladas.Contains(chNFe) ? protocolos[chNFe] : string.Empty;
                    return Documento("retConsSitNFe", inicio + situacao + Tag("cUF", cUF) + Tag("chNFe", chNFe) + protocolo);
                case "cancNFe":
                    if (!protocolos.ContainsKey(chNFe) || canceladas.Contains(chNFe))
                    {
                        return Documento("retCancNFe", "<infCanc>" + inicio + Status("217", "NF-e nao consta na base de dados da SEFAZ") + Tag("cUF", cUF) + Tag("chNFe", chNFe) + "</infCanc>");
                    }
                    // The cancellation is homologated with no check of its signature, protocol
                    // number or justification, which the real service does check.
                    canceladas.Add(chNFe);
                    return Documento("retCancNFe", "<infCanc>" + inicio + Status("101", "Cancelamento de NF-e homologado") + Tag("cUF", cUF) + Tag("chNFe", chNFe) + Tag("dhRecbto", Agora()) + Tag("nProt", Novo()) + "</infCanc>");
                case "inutNFe":
                    StringBuilder faixa = new StringBuilder();
                    foreach (string nome in new[] { "ano", "CNPJ", "mod", "serie", "nNFIni", "nNFFin" })
                    {
                        faixa.Append(Tag(nome, Valor(dados, nome)));
                    }
                    return Documento("retInutNFe", "<infInut>" + inicio + Status("102", "Inutilizacao de numero homologado") + Tag("cUF", cUF) + faixa + Tag("dhRecbto", Agora()) + Tag("nProt", Novo()) + "</infInut>");
                default:
                    throw new InvalidOperationException("Pedido desconhecido: " + dados.LocalName);
            }
        }

        private static XmlElement Filho(XmlElement pai, string nome)
        {
            foreach (XmlNode filho in pai.ChildNodes)
            {
                if (filho is XmlElement && (nome == null || filho.LocalName == nome))
                {
                    return (XmlElement)filho;
                }
            }
            throw new InvalidOperationException("Falta o elemento " + nome + " em " + pai.LocalName);
        }

        private static XmlElement Carregar(string xml)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            return xmlDocument.DocumentElement;
        }

        private static string Valor(XmlElement elemento, string nome)
        {
            foreach (XmlNode no in elemento.GetElementsByTagName("*"))
            {
                if (no.LocalName == nome)
                {
                    return no.InnerText;
                }
            }
            return string.Empty;
        }

        private static string Documento(string nome, string conteudo)
        {
            return "<" + nome + " xmlns=\"" + Ns + "\" versao=\"2.00\">" + conteudo + "</" + nome + ">";
        }

        private static string Tag(string nome, string valor)
        {
            return "<" + nome + ">" + SecurityElement.Escape(valor) + "</" + nome + ">";
        }

        private static string Status(string cStat, string xMotivo)
        {
            return Tag("cStat", cStat) + Tag("xMotivo", xMotivo);
        }

        private static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        private string Novo()
        {
            return "135" + (++numero).ToString("D12");
        }
    }
}
