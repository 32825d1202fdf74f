using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace x509cert
{
	/// <summary>
	/// Signs NF-e documents with an enveloped XMLDSig signature, as the tax authority asks for.
	/// </summary>
	public class AssinaturaDigital
	{
		/// <summary>
		/// The signed document, set when Assinar returns 0.
		/// </summary>
		public string XMLStringAssinado { get; private set; }

		/// <summary>
		/// What Assinar did: a success message, or the reason it signed nothing.
		/// </summary>
		public string mensagemResultado { get; private set; }

		/// <summary>
		/// Signs every element named tag (infNFe, infCanc, infInut, ...) and appends each
		/// Signature to that element's parent. Returns 0 on success; otherwise signs nothing and
		/// returns 1 for a missing certificate or key, 2 for unreadable XML, 3 when no element tag
		/// exists.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Assinar(string XMLString, string tag, X509Certificate2 X509Cert)
		{
			if (X509Cert == null || !X509Cert.HasPrivateKey)
			{
				mensagemResultado = "Certificado digital não encontrado ou sem chave privada.";
				return 1;
			}
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			try
			{
				xmlDocument.LoadXml(XMLString);
			}
			catch (XmlException ex)
			{
				mensagemResultado = "XML mal formado: " + ex.Message;
				return 2;
			}
			XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName(tag);
			if (xmlNodeList.Count == 0)
			{
				mensagemResultado = "A tag de assinatura " + tag + " não existe no XML.";
				return 3;
			}
			for (int i = 0; i < xmlNodeList.Count; i++)
			{
				XmlElement xmlElement = (XmlElement)xmlNodeList.Item(i);
				SignedXml signedXml = new SignedXml(xmlDocument);
				signedXml.SigningKey = X509Cert.PrivateKey;
				signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
				Reference reference = new Reference("#" + xmlElement.GetAttribute("Id"));
				reference.DigestMethod = SignedXml.XmlDsigSHA1Url;
				reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
				reference.AddTransform(new XmlDsigC14NTransform());
				signedXml.AddReference(reference);
				KeyInfo keyInfo = new KeyInfo();
				keyInfo.AddClause(new KeyInfoX509Data(X509Cert));
				signedXml.KeyInfo = keyInfo;
				signedXml.ComputeSignature();
				xmlElement.ParentNode.AppendChild(xmlDocument.ImportNode(signedXml.GetXml(), deep: true));
			}
			XMLStringAssinado = xmlDocument.OuterXml;
			mensagemResultado = "Assinatura digital realizada com sucesso.";
			return 0;
		}
	}
}
