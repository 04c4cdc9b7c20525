namespace ICSharpCode.SharpZipLib.GZip
{
	public sealed class GZipConstants
    {
		/// <summary>
		/// The two magic header bytes, 0x1F and 0x8B, read as a single int.
		/// </summary>
		public const int GZIP_MAGIC      = 8075;  

		// indicates the compressed data is probably text.
		public const int FTEXT    = 1;

		/// <summary>
		/// Flag to indicate header checksum.
		/// </summary>
		public const int FHCRC    = 2;

		/// <summary>
		/// Flag to indicate 'extra' field presence.
		/// </summary>
		public const int FEXTRA   = 4;

		// indicates a file name follows in header.
		public const int FNAME    = 8;

		// indicates a comment follows in header.
		public const int FCOMMENT = 16;

		/// <summary>
		/// Private constructor: this class only holds constants and is never instantiated.
		/// </summary>
		private GZipConstants() 
        {
		}
	}
}
