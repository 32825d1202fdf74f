using System.CodeDom.Compiler;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace x509cert.sefazNfeRecepcao
{
    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void nfeRecepcaoLoteCompletedEventHandler(object sender, nfeRecepcaoLoteCompletedEventArgs e);
}
