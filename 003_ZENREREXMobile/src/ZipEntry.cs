/*
 * Zip archive entry that can be saved or opened through ISavable. It exposes the file name, the
 * size, an icon image looked up by hash and a file type taken from the extension. It also builds a
 * ZipEntryData download URL from the server address, session id, Guid and file name.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace ZENREREX.Mobile
{
	public class ZipEntry: ISavable
	{
		public Guid? Guid { get; set; }
		public string FileName { get; set; }

		[IgnoreDifference] public long? Size { get; set; }
		[IgnoreDifference] public string IconHash { get; set; }

		[IgnoreDataMember] public Image Image {
			get { return Client.ImageFromHash (IconHash); }
		}

		[IgnoreDataMember] public string FileType {
			get {
				string type = Path.GetExtension (FileName);

				// Drops the leading dot, so "report.PDF" gives "PDF" and a name with no extension
				// gives "".
				if (type.Length > 0 && type [0] == '.') {
					if (type.Length > 1)
						type = type.Substring (1);
					else
						type = "";
				}

				return type;
			}
		}

		[IgnoreDataMember] private bool openInOriginalFormat = false;

		[IgnoreDataMember] bool ISavable.OpenInOriginalFormat {
			get { return openInOriginalFormat; }
			set { openInOriginalFormat = value; }
		}

		[IgnoreDataMember] string ISavable.Url {
			get {
				// Setting OpenInOriginalFormat switches Url to the variant that adds
				// OriginalFormat=true.
				if (this.openInOriginalFormat)
					return ((ISavable)this).UrlInOriginalFormat;
				else
					return Client.Server + "/ZipEntryData?SessionId=" + Network.UrlEncode (Client.SessionId) + "&Guid=" + Guid.ToString () +
						"&FileName=" + Network.UrlEncode (FileName);
			}
		}

		[IgnoreDataMember] string ISavable.UrlInOriginalFormat {
			get {
				return Client.Server + "/ZipEntryData?SessionId=" + Network.UrlEncode (Client.SessionId) + "&Guid=" + Guid.ToString () +
					"&FileName=" + Network.UrlEncode (FileName) + "&OriginalFormat=true";
			}
		}
	}
}
