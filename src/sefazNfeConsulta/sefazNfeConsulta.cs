using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace x509cert.sefazNfeConsulta
{
    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void nfeConsultaNFCompletedEventHandler(object sender, nfeConsultaNFCompletedEventArgs e);

    [WebServiceBinding(Name = "NfeConsultaSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta")]
    public class NfeConsulta : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta/nfeConsultaNF", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("nfeConsultaNFResult")]
        public string nfeConsultaNF(string nfeCabecMsg, string nfeDadosMsg)
        {
            return (string)Invoke("nfeConsultaNF", new object[] { nfeCabecMsg, nfeDadosMsg })[0];
        }
    }

    public class nfeConsultaNFCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal nfeConsultaNFCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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
