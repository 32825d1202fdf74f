using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace x509cert.sefazNfeStatusServico
{
    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void nfeStatusServicoNFCompletedEventHandler(object sender, nfeStatusServicoNFCompletedEventArgs e);

    [WebServiceBinding(Name = "NfeStatusServicoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico")]
    public class NfeStatusServico : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico/nfeStatusServicoNF", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("nfeStatusServicoNFResult")]
        public string nfeStatusServicoNF(string nfeCabecMsg, string nfeDadosMsg)
        {
            return (string)Invoke("nfeStatusServicoNF", new object[] { nfeCabecMsg, nfeDadosMsg })[0];
        }
    }

    public class nfeStatusServicoNFCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal nfeStatusServicoNFCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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
