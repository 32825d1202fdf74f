using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace x509cert.NFeCancelamento2
{
    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void nfeCancelamentoNF2CompletedEventHandler(object sender, nfeCancelamentoNF2CompletedEventArgs e);

    [WebServiceBinding(Name = "NfeCancelamento2Soap12", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2")]
    public class NfeCancelamento2 : SoapHttpClientProtocol
    {
        public NfeCancelamento2()
        {
            SoapVersion = SoapProtocolVersion.Soap12;
        }

        public nfeCabecMsg nfeCabecMsgValue { get; set; }

        [SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2/nfeCancelamentoNF2", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlAnyElement("nfeCancelamentoNF2Result", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2")]
        public XmlNode nfeCancelamentoNF2([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2")] XmlNode nfeDadosMsg)
        {
            return (XmlNode)Invoke("nfeCancelamentoNF2", new object[] { nfeDadosMsg })[0];
        }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2", IsNullable = false)]
    public class nfeCabecMsg : SoapHeader
    {
        public string cUF { get; set; }

        public string versaoDados { get; set; }
    }

    public class nfeCancelamentoNF2CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal nfeCancelamentoNF2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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
