/*
 * Lists the entries of a zip archive that belongs to either a message attachment or a document.
 * GetElements sends a ZipRequest with that archive's Guid and wraps each returned entry in a
 * ZipEntryElement.
 */
using System;
using ZENREREX.Mobile.Server;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ZENREREX.Mobile.Lists
{
	public class ZipList : ElementList
	{
		private MessageAttachment attachment;
		private DocumentBase document;
		
		/// <summary>
		/// Each constructor sets one source and clears the other, so only one of them is non-null.
		/// </summary>
		public ZipList(MessageAttachment attachment)
		{
			this.attachment = attachment;
			this.document = null;
		}
		
		public ZipList(DocumentBase document)
		{
			this.document = document;
			this.attachment = null;
		}
		
		public MessageAttachment Attachment
		{
			get
			{
				return this.attachment;
			}
		}
		
		public DocumentBase Document
		{
			get
			{
				return this.document;
			}
		}
		
		protected override async Task<List<IElement>> GetElements()
		{
			// The attachment's Guid takes precedence. A null Guid or missing source sends
			// Guid.Empty; for example, a document whose Guid is null requests Guid.Empty.
			var response = await Client.GetAsync(new ZipRequest { Guid = attachment != null ? attachment.Guid ?? Guid.Empty : (document != null ? document.Guid ?? Guid.Empty : Guid.Empty) });
			var result = new List<IElement>();
			// A null or empty Entries collection yields an empty list.
			if (response.Entries != null && response.Entries.Count > 0)
			{
				foreach (var e in response.Entries)
				{
					result.Add(new ZipEntryElement(e));
				}
			}
			return result;
		}
	}
}
