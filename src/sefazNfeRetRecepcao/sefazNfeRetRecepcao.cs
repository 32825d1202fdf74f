using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace x509cert.sefazNfeRetRecepcao
{
    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void nfeRetRecepcaoCompletedEventHandler(object sender, nfeRetRecepcaoCompletedEventArgs e);

    [WebServiceBinding(Name = "NfeRetRecepcaoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao")]
    public class NfeRetRecepcao : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao/nfeRetRecepcao", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("nfeRetRecepcaoResult")]
        public string nfeRetRecepcao(string nfeCabecMsg, string nfeDadosMsg)
        {
            return (string)Invoke("nfeRetRecepcao", new object[] { nfeCabecMsg, nfeDadosMsg })[0];
        }
    }

    public class nfeRetRecepcaoCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal nfeRetRecepcaoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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
