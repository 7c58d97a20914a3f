using System;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
	/// <summary>
	/// Represents an annotation to a message.
	/// </summary>
	public class MessageAnnotation : ObjectBase
	{
		/// <summary>
		/// For messages retrieved from the server, the message the annotation belongs to; for new messages, null until the undelying message has been stored.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember] public Message Message { get; set; }

		/// <summary>
		/// The name of the user having created the annotation.
		/// </summary>
		public string UserName { get; set; }

		/// <summary>
		/// The date and time the annotation was created.
		/// </summary>
		public DateTime? DateTime { get; set; }

		/// <summary>
		/// The annotation text, or null if no text.
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Indicates whether the annotation can be modified.
		/// </summary>
		[IgnoreDifference] public bool? CanModify { get; set; }

		/// <summary>
		/// Indicates whether the annotation can be deleted.
		/// </summary>
		[IgnoreDifference] public bool? CanDelete { get; set; }

		/// <summary>
		/// Deletes the annotation.
		/// </summary>
		public async Task<bool> Delete()
		{
			// Goes through the list Delete so that a single annotation gets the same confirmation
			// dialog and server request as a batch. The result is false if the user declines or
			// the server fails.
			MessageAnnotations annotations = new MessageAnnotations();
			annotations.Add(this);
			return await annotations.Delete();
		}
	}
}
