using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace x509cert.sefazNfeCancelamento
{
    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void nfeCancelamentoNFCompletedEventHandler(object sender, nfeCancelamentoNFCompletedEventArgs e);

    [WebServiceBinding(Name = "NfeCancelamentoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento")]
    public class NfeCancelamento : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento/nfeCancelamentoNF", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("nfeCancelamentoNFResult")]
        public string nfeCancelamentoNF(string nfeCabecMsg, string nfeDadosMsg)
        {
            return (string)Invoke("nfeCancelamentoNF", new object[] { nfeCabecMsg, nfeDadosMsg })[0];
        }
    }

    public class nfeCancelamentoNFCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal nfeCancelamentoNFCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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
