/*
 * Exposes to COM callers a set of helpers that send NF-e requests to web services, sign and
 * validate XML files, build a processed invoice file and send e-mail. Each service method reads
 * its settings from the ConfiguracaoGeral registry key under HKEY_CURRENT_USER and picks one of
 * two client styles, depending on whether the host URL contains ".asmx". It then sends the request
 * with the client certificate found by serial number, saves the raw reply to a folder named in the
 * registry and returns a short text built from the reply's cStat and xMotivo elements. ExtrairTag
 * pulls those values out with a regex, and NomeArquivo makes them usable in file names. ValidarXML
 * and Xsd_erros share the static ret flag, so a validation result belongs only to the call that
 * just returned.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;

namespace x509cert
{
	/// <summary>
	/// ProgId lets late-bound clients create this class by the name "x509cert.util". AutoDual
	/// exposes every public member through a dual interface, so renaming or reordering public
	/// members changes what those clients see.
	/// </summary>
	[ProgId("x509cert.util")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class util : UtilBase
	{
		/// <summary>
		/// Validation flag shared by every instance and thread. ValidarXML sets it to true before
		/// reading, and Xsd_erros sets it to false on the first schema error. Two validations
		/// running at once would overwrite each other's result.
		/// </summary>
		public static bool ret;

		/// <summary>
		/// Maps a two-letter UF abbreviation to the numeric code that the service methods place in
		/// the cUF header field. For example, "SP" gives 35 and "RS" gives 43.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int CodUFIBGE(string UF)
		{
			// TextCompare false makes each test a binary, case-sensitive comparison, so "sp" or
			// "SP " match nothing and fall through to 0.
			if (Operators.CompareString(UF, "RO", TextCompare: false) == 0)
			{
				return 11;
			}
			if (Operators.CompareString(UF, "AC", TextCompare: false) == 0)
			{
				return 12;
			}
			if (Operators.CompareString(UF, "AM", TextCompare: false) == 0)
			{
				return 13;
			}
			if (Operators.CompareString(UF, "RR", TextCompare: false) == 0)
			{
				return 14;
			}
			if (Operators.CompareString(UF, "PA", TextCompare: false) == 0)
			{
				return 15;
			}
			if (Operators.CompareString(UF, "AP", TextCompare: false) == 0)
			{
				return 16;
			}
			if (Operators.CompareString(UF, "TO", TextCompare: false) == 0)
			{
				return 17;
			}
			if (Operators.CompareString(UF, "MA", TextCompare: false) == 0)
			{
				return 21;
			}
			if (Operators.CompareString(UF, "PI", TextCompare: false) == 0)
			{
				return 22;
			}
			if (Operators.CompareString(UF, "CE", TextCompare: false) == 0)
			{
				return 23;
			}
			if (Operators.CompareString(UF, "RN", TextCompare: false) == 0)
			{
				return 24;
			}
			if (Operators.CompareString(UF, "PB", TextCompare: false) == 0)
			{
				return 25;
			}
			if (Operators.CompareString(UF, "PE", TextCompare: false) == 0)
			{
				return 26;
			}
			if (Operators.CompareString(UF, "AL", TextCompare: false) == 0)
			{
				return 27;
			}
			if (Operators.CompareString(UF, "SE", TextCompare: false) == 0)
			{
				return 28;
			}
			if (Operators.CompareString(UF, "BA", TextCompare: false) == 0)
			{
				return 29;
			}
			if (Operators.CompareString(UF, "MG", TextCompare: false) == 0)
			{
				return 31;
			}
			if (Operators.CompareString(UF, "ES", TextCompare: false) == 0)
			{
				return 32;
			}
			if (Operators.CompareString(UF, "RJ", TextCompare: false) == 0)
			{
				return 33;
			}
			if (Operators.CompareString(UF, "SP", TextCompare: false) == 0)
			{
				return 35;
			}
			if (Operators.CompareString(UF, "PR", TextCompare: false) == 0)
			{
				return 41;
			}
			if (Operators.CompareString(UF, "SC", TextCompare: false) == 0)
			{
				return 42;
			}
			if (Operators.CompareString(UF, "RS", TextCompare: false) == 0)
			{
				return 43;
			}
			if (Operators.CompareString(UF, "MS", TextCompare: false) == 0)
			{
				return 50;
			}
			if (Operators.CompareString(UF, "MT", TextCompare: false) == 0)
			{
				return 51;
			}
			if (Operators.CompareString(UF, "GO", TextCompare: false) == 0)
			{
				return 52;
			}
			if (Operators.CompareString(UF, "DF", TextCompare: false) == 0)
			{
				return 53;
			}
			// Any abbreviation not listed above, including the empty string, returns 0. Callers
			// put this value into cUF without checking it.
			return 0;
		}

		/// <summary>
		/// Returns the text of the first element named tag found in xml, or the empty string when
		/// there is none. For example,
		/// ExtrairTag("&lt;r&gt;&lt;cStat&gt;104&lt;/cStat&gt;&lt;/r&gt;", "cStat") gives "104".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ExtrairTag(string xml, string tag)
		{
			// The match starts at "<" plus the tag name followed by any run of characters other
			// than ">" or a backslash. It ends at the nearest closing tag, because ".*?" is lazy.
			// Since "." does not cross line breaks, an element whose content spans lines is not
			// found. The tag name goes into the pattern unescaped, and a longer name with the same
			// prefix can also match.
			Regex regex = new Regex("<" + tag + @"[^\\>]*>.*?<\/" + tag + ">");
			Match match = regex.Match(xml);
			// Only the bare "<tag>" and "</tag>" strings are removed. When the opening tag carries
			// attributes, for example <protNFe versao="2.00">, that opening tag stays in the
			// result. Match.Value is empty on no match, so the method returns "".
			return match.Value.Replace("<" + tag + ">", string.Empty).Replace("</" + tag + ">", string.Empty).Trim();
		}

		/// <summary>
		/// Removes every character that Path.GetInvalidFileNameChars reports, so values taken from
		/// a reply can be used as part of a file name. For example, "a/b:c" becomes "abc".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string NomeArquivo(string valor)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				valor = valor.Replace(c.ToString(), string.Empty);
			}
			return valor;
		}

		/// <summary>
		/// Asks the receipt service for the result of batch nRec. It saves the raw reply as
		/// &lt;cStat&gt;NfeRetRecepcao.xml and returns one "cStat - xMotivo" line per protNFe block
		/// in the reply. A file with the same cStat is overwritten by the next call.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string NfeRetRecepcao(string tbAmb, string noSerieCert, string hostWS, string nRec, bool trace)
		{
			// OpenSubKey returns null when the key is absent, and every GetValue(...).ToString()
			// below throws when a value is missing. The UF, VersaoXML and CaminhoRetornoNFe values
			// therefore must exist before this method is called.
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoGeral", writable: true);
			Certificado certificado = new Certificado();
			string result;
			// The host URL decides the client. If ".asmx" appears anywhere after the first
			// character, the typed client with a SOAP header object is used. Otherwise the
			// string-based client below is used, with header and body passed as text.
			if (hostWS.IndexOf(".asmx") > 0)
			{
				NFeRetRecepcao2.NfeRetRecepcao2 nfeRetRecepcao = new NFeRetRecepcao2.NfeRetRecepcao2();
				NFeRetRecepcao2.nfeCabecMsg nfeCabecMsg = new NFeRetRecepcao2.nfeCabecMsg();
				// The UF and XML version come from the registry, not from the caller, so the
				// header always reflects the configured state.
				nfeCabecMsg.cUF = CodUFIBGE(registryKey.GetValue("UF").ToString()).ToString();
				nfeCabecMsg.versaoDados = registryKey.GetValue("VersaoXML").ToString();
				nfeRetRecepcao.Url = hostWS;
				nfeRetRecepcao.nfeCabecMsgValue = nfeCabecMsg;
				RegistryKey proxyKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoProxy");
				string proxyServer = "http://" + proxyKey.GetValue("ProxyServer").ToString() + ":" + proxyKey.GetValue("ProxyPort").ToString();
				string proxyUser = proxyKey.GetValue("ProxyUser").ToString();
				string proxyUserPwd = proxyKey.GetValue("ProxyUserPwd").ToString();
				proxyKey.Close();
				// The proxy is set only when both a user and a password are stored. Otherwise the
				// client keeps its default proxy settings.
				if (proxyServer != string.Empty && proxyUser != string.Empty && proxyUserPwd != string.Empty)
				{
					if (trace)
					{
						Interaction.MsgBox("ProxyServer: " + proxyServer + "\r\nProxyUser: " + proxyUser + "\r\nProxyUserPwd: " + proxyUserPwd, MsgBoxStyle.Information);
					}
					NetworkCredential credentials = new NetworkCredential(proxyUser, proxyUserPwd);
					WebProxy webProxy = new WebProxy();
					Uri address = new Uri(proxyServer);
					webProxy.Address = address;
					webProxy.Credentials = credentials;
					nfeRetRecepcao.Proxy = webProxy;
				}
				// The certificate is looked up by serial number and attached for TLS client
				// authentication. The request goes out with whatever BuscaNroSerie returns.
				nfeRetRecepcao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));
				// tbAmb and nRec are inserted as raw text. A value containing "<" or "&" makes
				// LoadXml below throw.
				string dadosMsg = "<consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + nfeCabecMsg.versaoDados + "\"> " + "<tpAmb>" + tbAmb + "</tpAmb>" + "<nRec>" + nRec + "</nRec>" + "</consReciNFe>";
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(dadosMsg);
				if (trace)
				{
					Interaction.MsgBox(xmlDocument.DocumentElement.InnerXml);
				}
				// The document element is sent as the body. The reply node's InnerXml is kept as
				// text, and all later parsing works on that string.
				XmlNode xmlNode = nfeRetRecepcao.nfeRetRecepcao2(xmlDocument.DocumentElement);
				string retorno = xmlNode.InnerXml;
				nfeRetRecepcao.Dispose();
				if (trace)
				{
					Interaction.MsgBox(xmlNode.InnerXml);
				}
				// The reply is saved under CaminhoRetornoNFe, or under the program folder when
				// that value is empty. For a reply whose first cStat is "104", the file is
				// "104NfeRetRecepcao.xml". When there is no cStat, the file is just
				// "NfeRetRecepcao.xml".
				StreamWriter streamWriter = new StreamWriter(((registryKey.GetValue("CaminhoRetornoNFe").ToString() == string.Empty) ? Application.StartupPath : registryKey.GetValue("CaminhoRetornoNFe").ToString()) + "\\" + NomeArquivo(ExtrairTag(retorno, "cStat").Replace("AnomesdiaHorario", string.Empty)) + "NfeRetRecepcao.xml");
				// The reply is wrapped in an NfeRetRecepcao root element carrying the version, so
				// the saved file has a single root.
				streamWriter.WriteLine("<NfeRetRecepcao versao=\"" + nfeCabecMsg.versaoDados + "\">" + retorno + "</NfeRetRecepcao>");
				streamWriter.Close();
				string resumo = string.Empty;
				// Loops while "<protNFe" occurs after position 0. Each pass takes the first cStat
				// in the remaining text, then drops everything up to and including the first
				// "</protNFe>", then takes the first xMotivo in what is left. The cStat therefore
				// comes from before the cut and the xMotivo from after it.
				while (retorno.IndexOf("<protNFe") > 0)
				{
					resumo = resumo + ExtrairTag(retorno, "cStat") + " - ";
					// 10 is the length of "</protNFe>", so the substring starts just past that
					// closing tag and runs to the end of the text.
					retorno = retorno.Substring(retorno.IndexOf("</protNFe>") + 10, retorno.Length - (retorno.IndexOf("</protNFe>") + 10));
					resumo = resumo + ExtrairTag(retorno, "xMotivo") + "\r\n";
				}
				// Removes closing tags of the outer elements that can remain in an extracted value
				// when the tag was not matched cleanly.
				resumo = resumo.Replace("</retConsReciNFe>", string.Empty).Replace("</Envelope>", string.Empty);
				registryKey.Close();
				// When no protNFe block was found, the caller gets the whole reply text instead of
				// an empty summary.
				result = ((resumo == string.Empty) ? xmlNode.InnerText : resumo);
			}
			else
			{
				// String-based client. The header is built by hand, and the version is fixed at
				// 2.00 instead of being read from VersaoXML.
				sefazNfeRetRecepcao.NfeRetRecepcao nfeRetRecepcao = new sefazNfeRetRecepcao.NfeRetRecepcao();
				nfeRetRecepcao.Url = hostWS;
				nfeRetRecepcao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));
				string cabecMsg = "<nfeCabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\">\r\n      <cUF>" + CodUFIBGE(registryKey.GetValue("UF").ToString()) + "</cUF>\r\n      <versaoDados>2.00</versaoDados>\r\n    </nfeCabecMsg>";
				string dadosMsg = "<consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"> " + "<tpAmb>" + tbAmb + "</tpAmb>" + "<nRec>" + nRec + "</nRec>" + "</consReciNFe>";
				if (trace)
				{
					Interaction.MsgBox("cabecMsg: " + cabecMsg + "\r\nDados: " + dadosMsg);
				}
				// The reply arrives as a string, so it is saved as is, without the NfeRetRecepcao
				// wrapper used in the other branch.
				string retorno = nfeRetRecepcao.nfeRetRecepcao(cabecMsg, dadosMsg);
				nfeRetRecepcao.Dispose();
				if (trace)
				{
					Interaction.MsgBox(retorno);
				}
				StreamWriter streamWriter = new StreamWriter(((registryKey.GetValue("CaminhoRetornoNFe").ToString() == string.Empty) ? Application.StartupPath : registryKey.GetValue("CaminhoRetornoNFe").ToString()) + "\\" + NomeArquivo(ExtrairTag(retorno, "cStat")) + "NfeRetRecepcao.xml");
				streamWriter.WriteLine(retorno);
				streamWriter.Close();
				string resumo = string.Empty;
				while (retorno.IndexOf("<protNFe") > 0)
				{
					resumo = resumo + ExtrairTag(retorno, "cStat") + " - ";
					retorno = retorno.Substring(retorno.IndexOf("</protNFe>") + 10, retorno.Length - (retorno.IndexOf("</protNFe>") + 10));
					resumo = resumo + ExtrairTag(retorno, "xMotivo") + "\r\n";
				}
				registryKey.Close();
				// Unlike the other branch, this one has no fallback, so a reply without protNFe
				// blocks returns the empty string.
				result = resumo;
			}
			return result;
		}

		/// <summary>
		/// Sends the number-voiding request stored at pathXML. It saves the reply in
		/// CaminhoRetornoInutilizacao, or the program folder, and returns the reply's cStat. The
		/// asmx branch falls back to the reply's text when there is no cStat.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string NfeInutilizacao(string noSerieCert, string hostWS, string pathXML, bool trace)
		{
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoGeral", writable: true);
			Certificado certificado = new Certificado();
			string result;
			if (hostWS.IndexOf(".asmx") > 0)
			{
				NFeInutilizacao2.NfeInutilizacao2 nfeInutilizacao = new NFeInutilizacao2.NfeInutilizacao2();
				NFeInutilizacao2.nfeCabecMsg nfeCabecMsg = new NFeInutilizacao2.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(registryKey.GetValue("UF").ToString()).ToString();
				nfeCabecMsg.versaoDados = registryKey.GetValue("VersaoXML").ToString();
				RegistryKey proxyKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoProxy");
				string proxyServer = "http://" + proxyKey.GetValue("ProxyServer").ToString() + ":" + proxyKey.GetValue("ProxyPort").ToString();
				string proxyUser = proxyKey.GetValue("ProxyUser").ToString();
				string proxyUserPwd = proxyKey.GetValue("ProxyUserPwd").ToString();
				proxyKey.Close();
				if (proxyServer != string.Empty && proxyUser != string.Empty && proxyUserPwd != string.Empty)
				{
					if (trace)
					{
						Interaction.MsgBox("ProxyServer: " + proxyServer + "\r\nProxyUser: " + proxyUser + "\r\nProxyUserPwd: " + proxyUserPwd, MsgBoxStyle.Information);
					}
					NetworkCredential credentials = new NetworkCredential(proxyUser, proxyUserPwd);
					WebProxy webProxy = new WebProxy();
					Uri address = new Uri(proxyServer);
					webProxy.Address = address;
					webProxy.Credentials = credentials;
					nfeInutilizacao.Proxy = webProxy;
				}
				nfeInutilizacao.Url = hostWS;
				nfeInutilizacao.nfeCabecMsgValue = nfeCabecMsg;
				nfeInutilizacao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));
				XmlDocument xmlDocument = new XmlDocument();
				// With XmlResolver set to null, the file's DTD or external entity references are
				// not fetched while it loads.
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(pathXML);
				if (trace)
				{
					Interaction.MsgBox(xmlDocument.DocumentElement.InnerXml);
				}
				XmlNode xmlNode = nfeInutilizacao.nfeInutilizacaoNF2(xmlDocument.DocumentElement);
				nfeInutilizacao.Dispose();
				string innerXml = xmlNode.InnerXml;
				// The file name joins the ano, CNPJ, mod, serie, nNFIni and nNFFin values from the
				// request, not from the reply. For example, ano "23", CNPJ "111", mod "55", serie
				// "1", nNFIni "10" and nNFFin "20" give "inut231115511020.xml". Voiding the same
				// range again overwrites that file.
				StreamWriter streamWriter = new StreamWriter(((registryKey.GetValue("CaminhoRetornoInutilizacao").ToString() == string.Empty) ? Application.StartupPath : registryKey.GetValue("CaminhoRetornoInutilizacao").ToString()) + "\\inut" + NomeArquivo(ExtrairTag(xmlDocument.DocumentElement.InnerXml, "ano") + ExtrairTag(xmlDocument.DocumentElement.InnerXml, "CNPJ") + ExtrairTag(xmlDocument.DocumentElement.InnerXml, "mod") + ExtrairTag(xmlDocument.DocumentElement.InnerXml, "serie") + ExtrairTag(xmlDocument.DocumentElement.InnerXml, "nNFIni") + ExtrairTag(xmlDocument.DocumentElement.InnerXml, "nNFFin")) + ".xml");
				streamWriter.WriteLine(innerXml);
				streamWriter.Close();
				registryKey.Close();
				if (trace)
				{
					Interaction.MsgBox(xmlNode.InnerXml);
				}
				// The summary is reduced to the cStat value alone. When the reply has none, the
				// node's InnerText is returned instead.
				innerXml = ExtrairTag(innerXml, "cStat");
				result = ((innerXml != string.Empty) ? innerXml : xmlNode.InnerText);
			}
			else
			{
				// String-based client. The request file is read as text and sent unparsed.
				sefazNfeInutilizacaoNF.NfeInutilizacao nfeInutilizacao = new sefazNfeInutilizacaoNF.NfeInutilizacao();
				nfeInutilizacao.Url = hostWS;
				nfeInutilizacao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));
				string cabecMsg = "<nfeCabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><cUF>" + CodUFIBGE(registryKey.GetValue("UF").ToString()) + "</cUF><versaoDados>2.00</versaoDados></nfeCabecMsg>";
				string dadosMsg = string.Empty;
				StreamReader streamReader = new StreamReader(pathXML);
				// Lines are joined with no separator, so line breaks vanish. Text split across two
				// lines is glued together without a space.
				while (streamReader.Peek() >= 0)
				{
					dadosMsg += streamReader.ReadLine();
				}
				streamReader.Close();
				if (trace)
				{
					Interaction.MsgBox("cabecMsg: " + cabecMsg + "\r\nDados: " + dadosMsg);
				}
				string retorno = nfeInutilizacao.nfeInutilizacaoNF(cabecMsg, dadosMsg);
				if (trace)
				{
					Interaction.MsgBox(retorno);
				}
				nfeInutilizacao.Dispose();
				// The name is built from dadosMsg, the request text, so the same "inut" + fields
				// pattern as the other branch applies.
				StreamWriter streamWriter = new StreamWriter(((registryKey.GetValue("CaminhoRetornoInutilizacao").ToString() == string.Empty) ? Application.StartupPath : registryKey.GetValue("CaminhoRetornoInutilizacao").ToString()) + "\\inut" + NomeArquivo(ExtrairTag(dadosMsg, "ano") + ExtrairTag(dadosMsg, "CNPJ") + ExtrairTag(dadosMsg, "mod") + ExtrairTag(dadosMsg, "serie") + ExtrairTag(dadosMsg, "nNFIni") + ExtrairTag(dadosMsg, "nNFFin")) + ".xml");
				streamWriter.WriteLine(retorno);
				streamWriter.Close();
				registryKey.Close();
				// Returns only cStat, or "" when the reply has none.
				result = ExtrairTag(retorno, "cStat");
			}
			return result;
		}

		/// <summary>
		/// Sends the cancellation request stored at pathXML and saves the reply as
		/// &lt;chNFe&gt;CancNfe.xml, using the key read from the request. It returns "cStat -
		/// xMotivo", or just cStat when there is no xMotivo.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string NfeCancelamento(string tpAmb, string noSerieCert, string hostWS, string pathXML, bool trace)
		{
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoGeral", writable: true);
			Certificado certificado = new Certificado();
			string result;
			if (hostWS.IndexOf(".asmx") > 0)
			{
				NFeCancelamento2.NfeCancelamento2 nfeCancelamento = new NFeCancelamento2.NfeCancelamento2();
				NFeCancelamento2.nfeCabecMsg nfeCabecMsgValue = new NFeCancelamento2.nfeCabecMsg
				{
					cUF = CodUFIBGE(registryKey.GetValue("UF").ToString()).ToString(),
					versaoDados = registryKey.GetValue("VersaoXML").ToString()
				};
				RegistryKey proxyKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoProxy");
				string proxyServer = "http://" + proxyKey.GetValue("ProxyServer").ToString() + ":" + proxyKey.GetValue("ProxyPort").ToString();
				string proxyUser = proxyKey.GetValue("ProxyUser").ToString();
				string proxyUserPwd = proxyKey.GetValue("ProxyUserPwd").ToString();
				proxyKey.Close();
				if (proxyServer != string.Empty && proxyUser != string.Empty && proxyUserPwd != string.Empty)
				{
					if (trace)
					{
						Interaction.MsgBox("ProxyServer: " + proxyServer + "\r\nProxyUser: " + proxyUser + "\r\nProxyUserPwd: " + proxyUserPwd, MsgBoxStyle.Information);
					}
					NetworkCredential credentials = new NetworkCredential(proxyUser, proxyUserPwd);
					WebProxy webProxy = new WebProxy();
					Uri address = new Uri(proxyServer);
					webProxy.Address = address;
					webProxy.Credentials = credentials;
					nfeCancelamento.Proxy = webProxy;
				}
				nfeCancelamento.Url = hostWS;
				nfeCancelamento.nfeCabecMsgValue = nfeCabecMsgValue;
				nfeCancelamento.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(pathXML);
				if (trace)
				{
					Interaction.MsgBox(xmlDocument.DocumentElement.InnerXml);
				}
				XmlNode xmlNode = nfeCancelamento.nfeCancelamentoNF2(xmlDocument.DocumentElement);
				if (trace)
				{
					Interaction.MsgBox(xmlNode.InnerXml);
				}
				string innerXml = xmlNode.InnerXml;
				// The file name comes from the chNFe element in the request, so cancelling the
				// same key twice overwrites the earlier reply file.
				StreamWriter streamWriter = new StreamWriter(((registryKey.GetValue("CaminhoRetornoNFe").ToString() == string.Empty) ? Application.StartupPath : registryKey.GetValue("CaminhoRetornoNFe").ToString()) + "\\" + NomeArquivo(ExtrairTag(xmlDocument.DocumentElement.InnerXml, "chNFe")) + "CancNfe.xml");
				streamWriter.WriteLine(innerXml);
				streamWriter.Close();
				nfeCancelamento.Dispose();
				registryKey.Close();
				string xMotivo = ExtrairTag(innerXml, "xMotivo");
				// For example, cStat "101" with xMotivo "Cancelamento homologado" gives "101 -
				// Cancelamento homologado". With no xMotivo, the result is just "101".
				innerXml = ExtrairTag(innerXml, "cStat") + ((xMotivo != string.Empty) ? (" - " + xMotivo) : string.Empty);
				result = ((innerXml != string.Empty) ? innerXml : xmlNode.InnerText);
			}
			else
			{
				// String-based client. The request is read line by line, joined without
				// separators, and the reply is parsed as a string.
				sefazNfeCancelamento.NfeCancelamento nfeCancelamento = new sefazNfeCancelamento.NfeCancelamento();
				nfeCancelamento.Url = hostWS;
				nfeCancelamento.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));
				string cabecMsg = "<nfeCabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><cUF>" + CodUFIBGE(registryKey.GetValue("UF").ToString()) + "</cUF><versaoDados>2.00</versaoDados></nfeCabecMsg>";
				string dadosMsg = string.Empty;
				StreamReader streamReader = new StreamReader(pathXML);
				while (streamReader.Peek() >= 0)
				{
					dadosMsg += streamReader.ReadLine();
				}
				streamReader.Close();
				if (trace)
				{
					Interaction.MsgBox("cabecMsg: " + cabecMsg + "\r\nDados: " + dadosMsg);
				}
				string retorno = nfeCancelamento.nfeCancelamentoNF(cabecMsg, dadosMsg);
				if (trace)
				{
					Interaction.MsgBox(retorno);
				}
				StreamWriter streamWriter = new StreamWriter(((registryKey.GetValue("CaminhoRetornoNFe").ToString() == string.Empty) ? Application.StartupPath : registryKey.GetValue("CaminhoRetornoNFe").ToString()) + "\\" + NomeArquivo(ExtrairTag(dadosMsg, "chNFe")) + "CancNfe.xml");
				streamWriter.WriteLine(retorno);
				streamWriter.Close();
				nfeCancelamento.Dispose();
				registryKey.Close();
				string xMotivo = ExtrairTag(retorno, "xMotivo");
				// With neither element in the reply, the result is the empty string. There is no
				// InnerText fallback in this branch.
				result = ExtrairTag(retorno, "cStat") + ((xMotivo != string.Empty) ? (" - " + xMotivo) : string.Empty);
			}
			return result;
		}

		/// <summary>
		/// Queries the status of the invoice with key chNFe. It returns the reply's cStat, then " -
		/// " and the protNFe content, then " - xMotivo" when present. Only the string-based branch
		/// saves the reply, as &lt;chNFe&gt;Nfe.xml.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string NfeConsulta(string tpAmb, string noSerieCert, string hostWS, string chNFe, bool trace)
		{
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoGeral", writable: true);
			Certificado certificado = new Certificado();
			string result;
			if (hostWS.IndexOf(".asmx") > 0)
			{
				NFeConsulta2.NfeConsulta2 nfeConsulta = new NFeConsulta2.NfeConsulta2();
				NFeConsulta2.nfeCabecMsg nfeCabecMsg = new NFeConsulta2.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(registryKey.GetValue("UF").ToString()).ToString();
				nfeCabecMsg.versaoDados = registryKey.GetValue("VersaoXML").ToString();
				RegistryKey proxyKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoProxy");
				string proxyServer = "http://" + proxyKey.GetValue("ProxyServer").ToString() + ":" + proxyKey.GetValue("ProxyPort").ToString();
				string proxyUser = proxyKey.GetValue("ProxyUser").ToString();
				string proxyUserPwd = proxyKey.GetValue("ProxyUserPwd").ToString();
				proxyKey.Close();
				if (proxyServer != string.Empty && proxyUser != string.Empty && proxyUserPwd != string.Empty)
				{
					if (trace)
					{
						Interaction.MsgBox("ProxyServer: " + proxyServer + "\r\nProxyUser: " + proxyUser + "\r\nProxyUserPwd: " + proxyUserPwd, MsgBoxStyle.Information);
					}
					NetworkCredential credentials = new NetworkCredential(proxyUser, proxyUserPwd);
					WebProxy webProxy = new WebProxy();
					Uri address = new Uri(proxyServer);
					webProxy.Address = address;
					webProxy.Credentials = credentials;
					nfeConsulta.Proxy = webProxy;
				}
				nfeConsulta.Url = hostWS;
				nfeConsulta.nfeCabecMsgValue = nfeCabecMsg;
				nfeConsulta.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));
				// chNFe and tpAmb are inserted into the XML as raw text, as in the other request
				// builders.
				string dadosMsg = "<consSitNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + nfeCabecMsg.versaoDados + "\"> " + "<tpAmb>" + tpAmb + "</tpAmb>" + "<chNFe>" + chNFe + "</chNFe>" + "</consSitNFe>";
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(dadosMsg);
				if (trace)
				{
					Interaction.MsgBox(xmlDocument.DocumentElement.InnerXml);
				}
				XmlNode xmlNode = nfeConsulta.nfeConsultaNF2(xmlDocument.DocumentElement);
				if (trace)
				{
					Interaction.MsgBox(xmlNode.InnerXml);
				}
				// This branch closes the registry key without writing any reply file.
				nfeConsulta.Dispose();
				registryKey.Close();
				string innerXml = xmlNode.InnerXml;
				string xMotivo = ExtrairTag(innerXml, "xMotivo");
				// The cStat and the first protNFe element are joined with " - " and trimmed, and
				// "</retConsSitNFe>" is removed. The reply's first xMotivo is then added at the
				// end.
				innerXml = (ExtrairTag(innerXml, "cStat") + " - " + ExtrairTag(innerXml, "protNFe")).Trim().Replace("</retConsSitNFe>", string.Empty) + ((xMotivo != string.Empty) ? (" - " + xMotivo) : string.Empty);
				result = ((innerXml != string.Empty) ? innerXml : xmlNode.InnerText);
			}
			else
			{
				sefazNfeConsulta.NfeConsulta nfeConsulta = new sefazNfeConsulta.NfeConsulta();
				nfeConsulta.Url = hostWS;
				nfeConsulta.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));
				string cabecMsg = "<nfeCabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><cUF>" + CodUFIBGE(registryKey.GetValue("UF").ToString()) + "</cUF><versaoDados>2.00</versaoDados></nfeCabecMsg>";
				string dadosMsg = "<consSitNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"> <tpAmb>" + tpAmb + "</tpAmb><chNFe>" + chNFe + "</chNFe></consSitNFe>";
				if (trace)
				{
					Interaction.MsgBox("cabecMsg: " + cabecMsg + "\r\nDados: " + dadosMsg);
				}
				// result first holds the raw reply, and it is overwritten with the summary further
				// down.
				result = nfeConsulta.nfeConsultaNF(cabecMsg, dadosMsg);
				nfeConsulta.Dispose();
				if (trace)
				{
					Interaction.MsgBox(result);
				}
				// The file is named after the chNFe found in the reply. When the reply has none,
				// it is just "Nfe.xml".
				StreamWriter streamWriter = new StreamWriter(((registryKey.GetValue("CaminhoRetornoNFe").ToString() == string.Empty) ? Application.StartupPath : registryKey.GetValue("CaminhoRetornoNFe").ToString()) + "\\" + NomeArquivo(ExtrairTag(result, "chNFe")) + "Nfe.xml");
				streamWriter.WriteLine(result);
				streamWriter.Close();
				string xMotivo = ExtrairTag(result, "xMotivo");
				registryKey.Close();
				// Same summary layout as the asmx branch, without the "</retConsSitNFe>" removal.
				result = (ExtrairTag(result, "cStat") + " - " + ExtrairTag(result, "protNFe")).Trim() + ((xMotivo != string.Empty) ? (" - " + xMotivo) : string.Empty);
			}
			return result;
		}

		/// <summary>
		/// Asks the service for its operating status and returns only the reply's cStat. In the
		/// asmx branch, the node's InnerText is returned when there is no cStat. No reply file is
		/// written in either branch.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string NfeStatusServico(string cUF, string tpAmb, string noSerieCert, string hostWS, bool trace)
		{
			Certificado certificado = new Certificado();
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoGeral", writable: true);
			string result;
			if (hostWS.IndexOf(".asmx") > 0)
			{
				NFeStatusServico2.NfeStatusServico2 nfeStatusServico = new NFeStatusServico2.NfeStatusServico2();
				NFeStatusServico2.nfeCabecMsg nfeCabecMsg = new NFeStatusServico2.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(registryKey.GetValue("UF").ToString()).ToString();
				nfeCabecMsg.versaoDados = registryKey.GetValue("VersaoXML").ToString();
				RegistryKey proxyKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoProxy");
				string proxyServer = "http://" + proxyKey.GetValue("ProxyServer").ToString() + ":" + proxyKey.GetValue("ProxyPort").ToString();
				string proxyUser = proxyKey.GetValue("ProxyUser").ToString();
				string proxyUserPwd = proxyKey.GetValue("ProxyUserPwd").ToString();
				proxyKey.Close();
				if (proxyServer != string.Empty && proxyUser != string.Empty && proxyUserPwd != string.Empty)
				{
					if (trace)
					{
						Interaction.MsgBox("ProxyServer: " + proxyServer + "\r\nProxyUser: " + proxyUser + "\r\nProxyUserPwd: " + proxyUserPwd, MsgBoxStyle.Information);
					}
					NetworkCredential credentials = new NetworkCredential(proxyUser, proxyUserPwd);
					WebProxy webProxy = new WebProxy();
					Uri address = new Uri(proxyServer);
					webProxy.Address = address;
					webProxy.Credentials = credentials;
					nfeStatusServico.Proxy = webProxy;
				}
				nfeStatusServico.Url = hostWS;
				nfeStatusServico.nfeCabecMsgValue = nfeCabecMsg;
				nfeStatusServico.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));
				// The body carries the caller's cUF, while the header carries the code derived
				// from the registry UF, so the two can differ.
				string dadosMsg = "<consStatServ xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + nfeCabecMsg.versaoDados + "\"> " + "<tpAmb>" + tpAmb + "</tpAmb>" + "<cUF>" + cUF + "</cUF>" + "</consStatServ>";
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(dadosMsg);
				if (trace)
				{
					Interaction.MsgBox(xmlDocument.DocumentElement.InnerXml);
				}
				XmlNode xmlNode = nfeStatusServico.nfeStatusServicoNF2(xmlDocument.DocumentElement);
				nfeStatusServico.Dispose();
				if (trace)
				{
					Interaction.MsgBox(xmlNode.InnerXml);
				}
				string innerXml = xmlNode.InnerXml;
				// Removes a result-element opening tag that can be left at the start of an
				// extracted value.
				innerXml = ExtrairTag(innerXml, "cStat").Replace("<NfeStatusServicoNF2Result>", string.Empty);
				registryKey.Close();
				result = ((innerXml != string.Empty) ? innerXml : xmlNode.InnerText);
			}
			else
			{
				sefazNfeStatusServico.NfeStatusServico nfeStatusServico = new sefazNfeStatusServico.NfeStatusServico();
				nfeStatusServico.Url = hostWS;
				nfeStatusServico.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));
				string cabecMsg = "<nfeCabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><cUF>" + CodUFIBGE(registryKey.GetValue("UF").ToString()) + "</cUF><versaoDados>2.00</versaoDados></nfeCabecMsg>";
				// In this branch both header and body use the registry UF, and the cUF parameter
				// is not used.
				string dadosMsg = "<consStatServ xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"> <tpAmb>" + tpAmb + "</tpAmb>" + "<cUF>" + CodUFIBGE(registryKey.GetValue("UF").ToString()) + "</cUF>" + "</consStatServ>";
				if (trace)
				{
					Interaction.MsgBox("cabecMsg: " + cabecMsg + "\r\nDados: " + dadosMsg);
				}
				result = nfeStatusServico.nfeStatusServicoNF(cabecMsg, dadosMsg);
				nfeStatusServico.Dispose();
				registryKey.Close();
				if (trace)
				{
					Interaction.MsgBox(result);
				}
				// Returns "" when the reply has no cStat.
				result = ExtrairTag(result, "cStat");
			}
			return result;
		}

		/// <summary>
		/// Sends the invoice batch file at pathLoteXML and saves the reply as
		/// &lt;cStat&gt;NfeRetRecepcao.xml. When the reply reports E448, the batch file is moved
		/// away. The method returns "cStat - xMotivo".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string NfeRecepcao(string noSerieCert, string hostWS, string pathLoteXML, bool trace)
		{
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoGeral", writable: true);
			Certificado certificado = new Certificado();
			string result;
			if (hostWS.IndexOf(".asmx") > 0)
			{
				NFeRecepcao2.NfeRecepcao2 nfeRecepcao = new NFeRecepcao2.NfeRecepcao2();
				NFeRecepcao2.nfeCabecMsg nfeCabecMsg = new NFeRecepcao2.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(registryKey.GetValue("UF").ToString()).ToString();
				nfeCabecMsg.versaoDados = registryKey.GetValue("VersaoXML").ToString();
				RegistryKey proxyKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoProxy");
				string proxyServer = "http://" + proxyKey.GetValue("ProxyServer").ToString() + ":" + proxyKey.GetValue("ProxyPort").ToString();
				string proxyUser = proxyKey.GetValue("ProxyUser").ToString();
				string proxyUserPwd = proxyKey.GetValue("ProxyUserPwd").ToString();
				proxyKey.Close();
				if (proxyServer != string.Empty && proxyUser != string.Empty && proxyUserPwd != string.Empty)
				{
					if (trace)
					{
						Interaction.MsgBox("ProxyServer: " + proxyServer + "\r\nProxyUser: " + proxyUser + "\r\nProxyUserPwd: " + proxyUserPwd, MsgBoxStyle.Information);
					}
					NetworkCredential credentials = new NetworkCredential(proxyUser, proxyUserPwd);
					WebProxy webProxy = new WebProxy();
					Uri address = new Uri(proxyServer);
					webProxy.Address = address;
					webProxy.Credentials = credentials;
					nfeRecepcao.Proxy = webProxy;
				}
				nfeRecepcao.Url = hostWS;
				nfeRecepcao.nfeCabecMsgValue = nfeCabecMsg;
				nfeRecepcao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));
				string lote = string.Empty;
				// The batch is read line by line and joined without separators before parsing.
				// Line breaks inside element text are lost.
				StreamReader streamReader = new StreamReader(pathLoteXML);
				while (streamReader.Peek() >= 0)
				{
					lote += streamReader.ReadLine();
				}
				streamReader.Close();
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				// LoadXml parses the joined text. With the resolver cleared, external references
				// in the batch are not fetched.
				xmlDocument.LoadXml(lote);
				if (trace)
				{
					Interaction.MsgBox(xmlDocument.DocumentElement.InnerXml);
				}
				// Only the document element is sent, so a leading XML declaration in the file is
				// not part of the request.
				XmlNode xmlNode = nfeRecepcao.nfeRecepcaoLote2(xmlDocument.DocumentElement);
				string innerXml = xmlNode.InnerXml;
				nfeRecepcao.Dispose();
				if (trace)
				{
					Interaction.MsgBox(xmlNode.InnerText);
				}
				// The reply shares its file name pattern with NfeRetRecepcao, so a batch reply and
				// a receipt reply with the same cStat overwrite each other.
				StreamWriter streamWriter = new StreamWriter(((registryKey.GetValue("CaminhoRetornoNFe").ToString() == string.Empty) ? Application.StartupPath : registryKey.GetValue("CaminhoRetornoNFe").ToString()) + "\\" + NomeArquivo(ExtrairTag(innerXml, "cStat")) + "NfeRetRecepcao.xml");
				streamWriter.WriteLine("<NfeRetRecepcao versao=\"" + nfeCabecMsg.versaoDados + "\">" + innerXml + "</NfeRetRecepcao>");
				streamWriter.Close();
				// The test needs the exact message text after position 0. A different wording or
				// letter case leaves the batch file where it is.
				if (innerXml.IndexOf("E448: Lote com muitas NF-e.") > 0)
				{
					// The new name is at most the first 20 characters after the last backslash. For
					// "...\12345678901234567890-lote.xml" the moved file becomes
					// "12345678901234567890E448.xml".
					string filename = Strings.Left(pathLoteXML.Substring(pathLoteXML.LastIndexOf("\\") + 1), 20);
					string destFileName = ((registryKey.GetValue("CaminhoTrabDownload").ToString() == string.Empty) ? Application.StartupPath : registryKey.GetValue("CaminhoTrabDownload").ToString()) + "\\" + filename + "E448.xml";
					// File.Move fails if the destination already exists, so a second E448 for a
					// batch with the same first 20 name characters throws here.
					File.Move(pathLoteXML, destFileName);
				}
				registryKey.Close();
				// Removes a closing root tag that can be left in an extracted value. " - " is
				// always present, so the result is at least " - ".
				innerXml = (ExtrairTag(innerXml, "cStat") + " - " + ExtrairTag(innerXml, "xMotivo")).Replace("</retEnviNFe>", string.Empty);
				result = ((innerXml != string.Empty) ? innerXml : xmlNode.InnerText);
			}
			else
			{
				// String-based client. The header includes line breaks and a fixed 2.00 version,
				// and the batch is sent as unparsed text.
				sefazNfeRecepcao.NfeRecepcao nfeRecepcao = new sefazNfeRecepcao.NfeRecepcao();
				nfeRecepcao.Url = hostWS;
				nfeRecepcao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));
				string cabecMsg = "<nfeCabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\">\r\n      <cUF>" + CodUFIBGE(registryKey.GetValue("UF").ToString()) + "</cUF>\r\n      <versaoDados>2.00</versaoDados>\r\n    </nfeCabecMsg>";
				string lote = string.Empty;
				StreamReader streamReader = new StreamReader(pathLoteXML);
				while (streamReader.Peek() >= 0)
				{
					lote += streamReader.ReadLine();
				}
				streamReader.Close();
				if (trace)
				{
					Interaction.MsgBox("cabecMsg: " + cabecMsg + "\r\nDados: " + lote);
				}
				// The reply comes back as a string, and every later step searches that string
				// directly.
				string retorno = nfeRecepcao.nfeRecepcaoLote(cabecMsg, lote);
				nfeRecepcao.Dispose();
				if (trace)
				{
					Interaction.MsgBox(retorno);
				}
				StreamWriter streamWriter = new StreamWriter(((registryKey.GetValue("CaminhoRetornoNFe").ToString() == string.Empty) ? Application.StartupPath : registryKey.GetValue("CaminhoRetornoNFe").ToString()) + "\\" + NomeArquivo(ExtrairTag(retorno, "cStat")) + "NfeRetRecepcao.xml");
				streamWriter.WriteLine(retorno);
				streamWriter.Close();
				// Same move rule as the asmx branch. The destination folder is
				// CaminhoTrabDownload, or the program folder when that value is empty.
				if (retorno.IndexOf("E448: Lote com muitas NF-e.") > 0)
				{
					string filename = Strings.Left(pathLoteXML.Substring(pathLoteXML.LastIndexOf("\\") + 1), 20);
					string destFileName = ((registryKey.GetValue("CaminhoTrabDownload").ToString() == string.Empty) ? Application.StartupPath : registryKey.GetValue("CaminhoTrabDownload").ToString()) + "\\" + filename + "E448.xml";
					File.Move(pathLoteXML, destFileName);
				}
				registryKey.Close();
				// Returns " - " when the reply has neither cStat nor xMotivo.
				result = ExtrairTag(retorno, "cStat") + " - " + ExtrairTag(retorno, "xMotivo");
			}
			return result;
		}

		/// <summary>
		/// Signs the XML file at pathArquivo with the certificate found by serial number, using
		/// tagUri to pick the element to sign. The result is whatever message the signer reports.
		/// On success, the signed text goes to S&lt;name&gt;.xml and the original is renamed to
		/// S&lt;name&gt;.xml.xml.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string AssinarXML(string pathArquivo, string noSerieCert, string tagUri)
		{
			string result;
			if (!File.Exists(pathArquivo))
			{
				// A missing file is reported in the returned text, not by an exception.
				result = "Arquivo não existe: " + pathArquivo;
			}
			else
			{
				StreamReader streamReader = File.OpenText(pathArquivo);
				string xml = streamReader.ReadToEnd();
				streamReader.Close();
				AssinaturaDigital assinaturaDigital = new AssinaturaDigital();
				Certificado certificado = new Certificado();
				// The string "undefined" is turned into an empty serial number before the lookup.
				X509Certificate2 x509Certificate = certificado.BuscaNroSerie((noSerieCert == "undefined") ? string.Empty : noSerieCert);
				// Files are written or moved only when Assinar returns 0. Any other return leaves
				// the disk unchanged.
				if (assinaturaDigital.Assinar(xml, tagUri, x509Certificate) == 0)
				{
					// For "C:\lotes\123.xml", pasta is "C:\lotes\" and nome is "123", giving
					// "C:\lotes\\S123.xml". The doubled backslash comes from pasta already ending
					// in one. nome assumes a four-character extension such as ".xml".
					string pasta = pathArquivo.Substring(0, pathArquivo.LastIndexOf("\\") + 1).Trim();
					string nome = pathArquivo.Substring(pathArquivo.LastIndexOf("\\") + 1, pathArquivo.Length - 4 - (pathArquivo.LastIndexOf("\\") + 1)).Trim();
					// An earlier signed file with the same name is deleted first, so CreateText
					// starts from an empty file.
					if (File.Exists(pasta + "\\S" + nome + ".xml"))
					{
						File.Delete(pasta + "\\S" + nome + ".xml");
					}
					StreamWriter streamWriter = File.CreateText(pasta + "\\S" + nome + ".xml");
					streamWriter.Write(assinaturaDigital.XMLStringAssinado);
					streamWriter.Close();
					streamWriter.Dispose();
					// An earlier renamed original is deleted because File.Move throws when its
					// destination exists.
					if (File.Exists(pasta + "\\S" + nome + ".xml.xml"))
					{
						File.Delete(pasta + "\\S" + nome + ".xml.xml");
					}
					// The unsigned source is renamed, not copied, so after success the name
					// pathArquivo no longer exists.
					File.Move(pathArquivo, pasta + "\\S" + nome + ".xml.xml");
				}
				// The signer's message is returned whether or not signing succeeded.
				result = assinaturaDigital.mensagemResultado;
			}
			return result;
		}

		/// <summary>
		/// Validates the XML file at pathXML against the schema at pathSchema. It returns false
		/// when at least one schema error was reported, and each such error is appended to
		/// catchXmlError.txt by Xsd_erros.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool ValidarXML(string pathXML, string pathSchema)
		{
			// Reset before every run, because ret is static and keeps the outcome of the previous
			// validation.
			ret = true;
			XmlValidatingReader xmlValidatingReader = new XmlValidatingReader(new XmlTextReader(new StreamReader(pathXML)));
			XmlSchemaCollection xmlSchemaCollection = new XmlSchemaCollection();
			// The schema is registered for the NF-e namespace, so elements in any other namespace
			// are not checked against it.
			xmlSchemaCollection.Add("http://www.portalfiscal.inf.br/nfe", pathSchema);
			xmlValidatingReader.Schemas.Add(xmlSchemaCollection);
			// Xsd_erros is attached to this reader only and is called once per schema error found
			// during reading.
			xmlValidatingReader.ValidationEventHandler += Xsd_erros;
			// Reading to the end drives validation. With a handler attached, schema errors call
			// Xsd_erros instead of throwing, but malformed XML still throws XmlException, after
			// the file is closed.
			try
			{
				while (xmlValidatingReader.Read())
				{
				}
			}
			finally
			{
				xmlValidatingReader.Close();
			}
			// Returns ret as Xsd_erros left it: true when no schema error was reported.
			return ret;
		}

		/// <summary>
		/// Builds &lt;chNFe&gt;-procNfe.xml in the Leitura subfolder of CaminhoTrabDownload. The
		/// file joins the invoice file whose name contains "-chNFe-" with the protocol entry for
		/// that key from &lt;nRec&gt;-protNFe.xml, and the method returns the new file's path. When
		/// either file is missing it returns "Arquivo não encontrado!".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string DistribuicaoNFe(string chNFe, string nRec)
		{
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoGeral", writable: true);
			// Unlike the service methods, this one has no fallback to the program folder, so an
			// empty CaminhoTrabDownload makes pasta just "\".
			string pasta = registryKey.GetValue("CaminhoTrabDownload").ToString() + "\\";
			// The pattern needs the key between dashes. For key "123", "NFe-123-1.xml" matches and
			// "123.xml" does not.
			string[] fileSystemEntries = Directory.GetFileSystemEntries(pasta + "Leitura\\", "*-" + chNFe + "-*.xml");
			string result = string.Empty;
			if (fileSystemEntries.Length == 0)
			{
				result = "Arquivo não encontrado!";
			}
			else
			{
				string arquivoNFe = string.Empty;
				// When several files match, the last one in the array returned by
				// GetFileSystemEntries is used.
				foreach (string entrada in fileSystemEntries)
				{
					arquivoNFe = entrada;
				}
				if (File.Exists(pasta + nRec + "-protNFe.xml"))
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.XmlResolver = null;
					xmlDocument.Load(pasta + nRec + "-protNFe.xml");
					XmlNodeList childNodes = xmlDocument.DocumentElement.ChildNodes;
					// Children before position 6 are skipped. When no later child contains the
					// key, the seventh child is used, and with fewer than seven children, reading
					// its InnerXml below throws.
					XmlNode xmlNode = childNodes.Item(6);
					// The search must find "<chNFe>key</chNFe>" after position 0 of a child's
					// inner XML. The last child that matches wins.
					for (int j = 6; j < childNodes.Count; j++)
					{
						if (childNodes.Item(j).InnerXml.IndexOf("<chNFe>" + chNFe + "</chNFe>") > 0)
						{
							xmlNode = childNodes.Item(j);
						}
					}
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append("<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\">");
					// SignatureNode is inserted as raw text, so the stored value must be
					// well-formed content for the NFe element.
					stringBuilder.Append("<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + registryKey.GetValue("SignatureNode") + "</NFe>");
					StreamReader streamReader = new StreamReader(arquivoNFe);
					while (!streamReader.EndOfStream)
					{
						// The XML declaration that opens the invoice file is dropped; every other
						// line is appended as it is.
						string linha = streamReader.ReadLine();
						// Only a declaration at the very start of a line is cut. Any text after
						// its "?>" on that line is kept.
						stringBuilder.Append(linha.StartsWith("<?xml ") ? linha.Remove(0, linha.IndexOf("?>") + 2) : linha);
					}
					streamReader.Close();
					// InfProtNode is inserted raw before a hard-coded "</infProt>", so the stored
					// value must open infProt for the output to be well formed.
					stringBuilder.Append("<protNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\">" + registryKey.GetValue("InfProtNode") + "</infProt>");
					// The chosen protocol child's inner XML follows, then the protNFe and nfeProc
					// closing tags.
					stringBuilder.Append(xmlNode.InnerXml);
					stringBuilder.Append("</protNFe>");
					stringBuilder.Append("</nfeProc>");
					// An existing procNfe file for the same key is overwritten.
					StreamWriter streamWriter = new StreamWriter(pasta + "Leitura\\" + chNFe + "-procNfe.xml");
					streamWriter.Write(stringBuilder.ToString());
					streamWriter.Close();
					result = pasta + "Leitura\\" + chNFe + "-procNfe.xml";
				}
				else
				{
					// The box is shown in the calling process before returning, so the call waits
					// until it is dismissed.
					Interaction.MsgBox("Arquivo " + pasta + nRec + "-protNFe.xml não encontrado!", MsgBoxStyle.OkOnly | MsgBoxStyle.Information);
					result = "Arquivo não encontrado!";
				}
			}
			registryKey.Close();
			return result;
		}

		/// <summary>
		/// Sends a plain-text mail to emailDest with an optional attachment, using the server and
		/// account in the ConfiguracaoEmail key. It returns true when Send completes, and false
		/// after showing the error message otherwise.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool EnviaEmail(string emailDest, string assunto, string msg, string pathFile)
		{
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoEmail");
			bool result;
			try
			{
				SmtpClient smtpClient = new SmtpClient(registryKey.GetValue("SMTP").ToString());
				// SSL is turned on only when the stored value is exactly "Sim".
				smtpClient.EnableSsl = (registryKey.GetValue("SSL").ToString() == "Sim");
				smtpClient.Credentials = new NetworkCredential(registryKey.GetValue("UsuarioEmail").ToString(), registryKey.GetValue("SenhaEmail").ToString());
				MailMessage mailMessage = new MailMessage();
				// Sender and From both use the configured address and display name.
				mailMessage.Sender = new MailAddress(registryKey.GetValue("Email").ToString(), registryKey.GetValue("NomeUsuario").ToString());
				mailMessage.From = new MailAddress(registryKey.GetValue("Email").ToString(), registryKey.GetValue("NomeUsuario").ToString());
				// The recipient's address is also used as its display name.
				mailMessage.To.Add(new MailAddress(emailDest, emailDest));
				mailMessage.Subject = assunto;
				mailMessage.Body = msg;
				mailMessage.IsBodyHtml = false;
				mailMessage.Priority = MailPriority.Normal;
				// The attachment is added only for a non-null, non-empty path, and it is opened
				// when the Attachment is created.
				if (pathFile != string.Empty && pathFile != null)
				{
					Attachment attachment = new Attachment(pathFile);
					mailMessage.Attachments.Add(attachment);
				}
				smtpClient.Send(mailMessage);
				result = true;
			}
			catch (Exception ex)
			{
				// Any failure in building or sending, including a missing registry value, ends
				// here with a message box and false.
				Interaction.MsgBox(ex.Message);
				result = false;
			}
			finally
			{
				// The registry key is closed whether or not the send succeeded.
				registryKey.Close();
			}
			return result;
		}

		/// <summary>
		/// A public parameterless constructor is needed for COM clients to create the class through
		/// its ProgId.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public util()
		{
		}

		/// <summary>
		/// Validation callback used by ValidarXML. It marks the run as failed and appends the error
		/// text with its line and column to catchXmlError.txt.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[ComVisible(false)]
		private static void Xsd_erros(object sender, ValidationEventArgs args)
		{
			// Set first, so the run counts as failed even if writing the log below throws.
			ret = false;
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Ralvator\\NFe\\ConfiguracaoGeral", writable: true);
			// The log goes to CaminhoTrabDownload, or the program folder when that value is empty,
			// and the ConfiguracaoGeral key must exist.
			string path = ((registryKey.GetValue("CaminhoTrabDownload").ToString() == string.Empty) ? Application.StartupPath : registryKey.GetValue("CaminhoTrabDownload").ToString()) + "\\catchXmlError.txt";
			// append: true keeps earlier errors in the file. The ASCII encoding is why accents are
			// removed before writing.
			StreamWriter streamWriter = new StreamWriter(path, append: true, Encoding.ASCII);
			try
			{
				// The message runs through TirarAcentos and is written with WriteLine's format
				// overload, with the three trailing values passed as format arguments.
				streamWriter.WriteLine(TirarAcentos("Erro Xml:\r\n" + args.Exception.Message + "\r\nErro na Linha: " + args.Exception.LineNumber + " da Coluna: " + args.Exception.LinePosition), "Erro de OpenSumit no XML:", MsgBoxStyle.OkOnly, MsgBoxStyle.Exclamation);
			}
			finally
			{
				streamWriter.Close();
				registryKey.Close();
			}
		}

		/// <summary>
		/// Returns texto with the listed accented letters replaced by their unaccented base
		/// letters. Every other character is kept. For example, "Ação" becomes "Acao" and ""
		/// returns "". Lowercase ý and ÿ are not in the list and pass through unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string TirarAcentos(string texto)
		{
			string text = "";
			int num = 0;
			int length = texto.Length;
			while (num < length)
			{
				// Each character is compared one at a time with a binary, case-sensitive
				// comparison, so uppercase and lowercase forms need separate branches.
				if (Operators.CompareString(texto[num].ToString(), "Á", TextCompare: false) == 0)
				{
					text += "A";
				}
				else if (Operators.CompareString(texto[num].ToString(), "À", TextCompare: false) == 0)
				{
					text += "A";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Â", TextCompare: false) == 0)
				{
					text += "A";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ã", TextCompare: false) == 0)
				{
					text += "A";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ä", TextCompare: false) == 0)
				{
					text += "A";
				}
				else if (Operators.CompareString(texto[num].ToString(), "É", TextCompare: false) == 0)
				{
					text += "E";
				}
				else if (Operators.CompareString(texto[num].ToString(), "È", TextCompare: false) == 0)
				{
					text += "E";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ê", TextCompare: false) == 0)
				{
					text += "E";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ë", TextCompare: false) == 0)
				{
					text += "E";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Í", TextCompare: false) == 0)
				{
					text += "I";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ì", TextCompare: false) == 0)
				{
					text += "I";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Î", TextCompare: false) == 0)
				{
					text += "I";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ï", TextCompare: false) == 0)
				{
					text += "I";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ó", TextCompare: false) == 0)
				{
					text += "O";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ò", TextCompare: false) == 0)
				{
					text += "O";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ô", TextCompare: false) == 0)
				{
					text += "O";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Õ", TextCompare: false) == 0)
				{
					text += "O";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ö", TextCompare: false) == 0)
				{
					text += "O";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ú", TextCompare: false) == 0)
				{
					text += "U";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ù", TextCompare: false) == 0)
				{
					text += "U";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Û", TextCompare: false) == 0)
				{
					text += "U";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ü", TextCompare: false) == 0)
				{
					text += "U";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ý", TextCompare: false) == 0)
				{
					text += "Y";
				}
				else if (Operators.CompareString(texto[num].ToString(), "Ç", TextCompare: false) == 0)
				{
					text += "C";
				}
				else if (Operators.CompareString(texto[num].ToString(), "á", TextCompare: false) == 0)
				{
					text += "a";
				}
				else if (Operators.CompareString(texto[num].ToString(), "à", TextCompare: false) == 0)
				{
					text += "a";
				}
				else if (Operators.CompareString(texto[num].ToString(), "â", TextCompare: false) == 0)
				{
					text += "a";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ã", TextCompare: false) == 0)
				{
					text += "a";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ä", TextCompare: false) == 0)
				{
					text += "a";
				}
				else if (Operators.CompareString(texto[num].ToString(), "é", TextCompare: false) == 0)
				{
					text += "e";
				}
				else if (Operators.CompareString(texto[num].ToString(), "è", TextCompare: false) == 0)
				{
					text += "e";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ê", TextCompare: false) == 0)
				{
					text += "e";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ë", TextCompare: false) == 0)
				{
					text += "e";
				}
				else if (Operators.CompareString(texto[num].ToString(), "í", TextCompare: false) == 0)
				{
					text += "i";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ì", TextCompare: false) == 0)
				{
					text += "i";
				}
				else if (Operators.CompareString(texto[num].ToString(), "î", TextCompare: false) == 0)
				{
					text += "i";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ï", TextCompare: false) == 0)
				{
					text += "i";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ó", TextCompare: false) == 0)
				{
					text += "o";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ò", TextCompare: false) == 0)
				{
					text += "o";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ô", TextCompare: false) == 0)
				{
					text += "o";
				}
				else if (Operators.CompareString(texto[num].ToString(), "õ", TextCompare: false) == 0)
				{
					text += "o";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ö", TextCompare: false) == 0)
				{
					text += "o";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ú", TextCompare: false) == 0)
				{
					text += "u";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ù", TextCompare: false) == 0)
				{
					text += "u";
				}
				else if (Operators.CompareString(texto[num].ToString(), "û", TextCompare: false) == 0)
				{
					text += "u";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ü", TextCompare: false) == 0)
				{
					text += "u";
				}
				else if (Operators.CompareString(texto[num].ToString(), "ç", TextCompare: false) == 0)
				{
					text += "c";
				}
				else
				{
					// Characters not listed are copied unchanged, so the output always has the
					// same length as the input.
					text += texto[num];
				}
				num++;
			}
			return text;
		}
	}
}
