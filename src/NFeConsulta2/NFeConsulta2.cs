using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace x509cert.NFeConsulta2
{
    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void nfeConsultaNF2CompletedEventHandler(object sender, nfeConsultaNF2CompletedEventArgs e);

    [WebServiceBinding(Name = "NfeConsulta2Soap12", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2")]
    public class NfeConsulta2 : SoapHttpClientProtocol
    {
        public NfeConsulta2()
        {
            SoapVersion = SoapProtocolVersion.Soap12;
        }

        public nfeCabecMsg nfeCabecMsgValue { get; set; }

        [SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2/nfeConsultaNF2", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlAnyElement("nfeConsultaNF2Result", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2")]
        public XmlNode nfeConsultaNF2([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2")] XmlNode nfeDadosMsg)
        {
            return (XmlNode)Invoke("nfeConsultaNF2", new object[] { nfeDadosMsg })[0];
        }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2", IsNullable = false)]
    public class nfeCabecMsg : SoapHeader
    {
        public string cUF { get; set; }

        public string versaoDados { get; set; }
    }

    public class nfeConsultaNF2CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal nfeConsultaNF2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public XmlNode Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (XmlNode)results[0];
            }
        }
    }
}
