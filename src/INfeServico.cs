/*
 * Declares the contract for an NF-e service: signing and schema-validating XML, service requests
 * that each take request XML, a uf, a certificate string and a producao flag, and sending email.
 */
namespace x509cert
{
    internal interface INfeServico
    {
        string AssinarXML(string xml, string tagAssinatura, string certificado);

        bool ValidarXML(string xml, string schema);

        string NfeRecepcao(string xml, string uf, string certificado, bool producao);

        /// <summary>
        /// The status, cancellation, consultation and return-reception methods also take a versao
        /// string, while NfeRecepcao and NfeInutilizacao do not.
        /// </summary>
        string NfeStatusServico(string xml, string uf, string certificado, string versao, bool producao);

        string NfeInutilizacao(string xml, string uf, string certificado, bool producao);

        string NfeCancelamento(string xml, string uf, string certificado, string versao, bool producao);

        string NfeConsulta(string xml, string uf, string certificado, string versao, bool producao);

        string NfeRetRecepcao(string xml, string uf, string certificado, string versao, bool producao);

        string DistribuicaoNFe(string xml, string certificado);

        bool EnviaEmail(string destinatario, string assunto, string mensagem, string anexo);
    }
}
