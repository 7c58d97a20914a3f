namespace ZENREREX.Mobile.Controls
{
	/// <summary>
	/// Tells the type of a file from the signature in its first bytes, for data that arrives
	/// without a name or a content type.
	/// </summary>
	public class FileTypeChecker
	{
		/// <summary>
		/// Checked in this order; the short BMP signature comes last among the images.
		/// </summary>
		private static readonly FileType[] fileTypes = new FileType[]
		{
			new FileType("image/jpeg", 0, new byte[] { 0xFF, 0xD8, 0xFF }),
			new FileType("image/png", 0, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }),
			new FileType("image/gif", 0, new byte[] { 0x47, 0x49, 0x46, 0x38 }),
			new FileType("image/webp", 8, new byte[] { 0x57, 0x45, 0x42, 0x50 }),
			new FileType("image/tiff", 0, new byte[] { 0x49, 0x49, 0x2A, 0x00 }),
			new FileType("image/tiff", 0, new byte[] { 0x4D, 0x4D, 0x00, 0x2A }),
			new FileType("image/x-icon", 0, new byte[] { 0x00, 0x00, 0x01, 0x00 }),
			new FileType("image/bmp", 0, new byte[] { 0x42, 0x4D }),
			new FileType("application/pdf", 0, new byte[] { 0x25, 0x50, 0x44, 0x46 }),
			new FileType("application/zip", 0, new byte[] { 0x50, 0x4B, 0x03, 0x04 }),
		};

		/// <summary>
		/// Returns null when the data is null or matches no known signature.
		/// </summary>
		public FileType GetFileType(byte[] data)
		{
			if (data == null)
				return null;

			foreach (FileType fileType in fileTypes)
			{
				if (fileType.Matches(data))
					return fileType;
			}

			return null;
		}
	}

	public class FileType
	{
		private int offset;
		private byte[] signature;

		internal FileType(string mimeType, int offset, byte[] signature)
		{
			MimeType = mimeType;
			this.offset = offset;
			this.signature = signature;
		}

		public string MimeType { get; private set; }

		internal bool Matches(byte[] data)
		{
			if (data.Length < offset + signature.Length)
				return false;

			for (int i = 0; i < signature.Length; i++)
			{
				if (data[offset + i] != signature[i])
					return false;
			}

			return true;
		}
	}
}
