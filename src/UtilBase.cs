namespace x509cert
{
	/// <summary>
	/// Base class of util. It holds no members of its own.
	/// </summary>
	public class UtilBase
	{
	}
}
