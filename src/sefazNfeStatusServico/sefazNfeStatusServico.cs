using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace x509cert.sefazNfeStatusServico
{
    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void nfeStatusServicoNFCompletedEventHandler(object sender, nfeStatusServicoNFCompletedEventArgs e);
}
