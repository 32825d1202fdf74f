using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace x509cert.sefazNfeInutilizacaoNF
{
    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void nfeInutilizacaoNFCompletedEventHandler(object sender, nfeInutilizacaoNFCompletedEventArgs e);

    [WebServiceBinding(Name = "NfeInutilizacaoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao")]
    public class NfeInutilizacao : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao/nfeInutilizacaoNF", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("nfeInutilizacaoNFResult")]
        public string nfeInutilizacaoNF(string nfeCabecMsg, string nfeDadosMsg)
        {
            return (string)Invoke("nfeInutilizacaoNF", new object[] { nfeCabecMsg, nfeDadosMsg })[0];
        }
    }

    public class nfeInutilizacaoNFCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal nfeInutilizacaoNFCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (string)results[0];
            }
        }
    }
}
