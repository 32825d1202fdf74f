using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace x509cert.sefazNfeRecepcao
{
    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void nfeRecepcaoLoteCompletedEventHandler(object sender, nfeRecepcaoLoteCompletedEventArgs e);

    [WebServiceBinding(Name = "NfeRecepcaoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao")]
    public class NfeRecepcao : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao/nfeRecepcaoLote", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("nfeRecepcaoLoteResult")]
        public string nfeRecepcaoLote(string nfeCabecMsg, string nfeDadosMsg)
        {
            return (string)Invoke("nfeRecepcaoLote", new object[] { nfeCabecMsg, nfeDadosMsg })[0];
        }
    }

    public class nfeRecepcaoLoteCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal nfeRecepcaoLoteCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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
