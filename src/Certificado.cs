using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

namespace x509cert
{
	/// <summary>
	/// Looks up the user's certificate in the personal store of the current user.
	/// </summary>
	public class Certificado
	{
		/// <summary>
		/// Returns the certificate whose serial number is nroSerie, or null when the store holds
		/// none. An empty serial number finds none.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public X509Certificate2 BuscaNroSerie(string nroSerie)
		{
			X509Certificate2 result = null;
			X509Store x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			x509Store.Open(OpenFlags.ReadOnly);
			foreach (X509Certificate2 x509Certificate in x509Store.Certificates)
			{
				if (nroSerie != string.Empty && string.Equals(x509Certificate.SerialNumber, nroSerie, StringComparison.OrdinalIgnoreCase))
				{
					result = x509Certificate;
				}
			}
			x509Store.Close();
			return result;
		}
	}
}
