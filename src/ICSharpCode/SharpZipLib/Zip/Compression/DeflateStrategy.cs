namespace ICSharpCode.SharpZipLib.Zip.Compression
{
	/// <summary>
	/// Strategies for deflater
	/// </summary>
	public enum DeflateStrategy
	{
		/// <summary>
		/// The default strategy
		/// </summary>
		Default = 0,

		/// <summary>
		/// Numbered values must keep these numbers, since a strategy value can be passed on as a
		/// plain integer.
		/// </summary>
		Filtered = 1,

		/// <summary>
		/// Numbered values must keep these numbers, since a strategy value can be passed on as a
		/// plain integer.
		/// </summary>
		HuffmanOnly = 2,
	}
}
