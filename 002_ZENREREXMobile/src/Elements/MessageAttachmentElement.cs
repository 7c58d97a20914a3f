/*
 * Wraps a message attachment in a list row showing its icon and file name, with grey text when the
 * attachment is marked not available. The attachment is stored in the base ObjectBase slot, and
 * clicking, options and deletion all pass through to it.
 */
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;

using Options = ZENREREX.Core.UI.OptionsMenu.Options;

namespace ZENREREX.Mobile.Elements
{
	public class MessageAttachmentElement : ObjectBaseElement, IElementWithOptions, IDeletableElement
	{
		#region constructors
		public MessageAttachmentElement(MessageAttachment attachment) : base(attachment) { }
		#endregion

		#region implementation
		public MessageAttachment Attachment
		{
			get
			{
				return ObjectBase as MessageAttachment;
			}
			set
			{
				ObjectBase = value;
			}
		}

		public override void BeforePopulate()
		{
			var attachment = Attachment;

			Image = attachment.Image;

			Text = ZENREREX.Core.Text.Trim(attachment.FileName);

			if (attachment.NotAvailable ?? false)
			{
				TextColor = Color.ForegroundGray;
			}
			else
			{
				TextColor = Color.Foreground;
			}

			base.BeforePopulate();
		}

		public override async Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			// Stops if the base handler already handled the click. Otherwise the click is marked
			// handled before the attachment is shown.
			if (e.Handled) { return; }
			e.Handled = true;

			var attachment = Attachment;

			await attachment.Show(this);
		}

		Options IElementWithOptions.Options
		{
			get
			{
				var attachment = Attachment;

				// A null ElementList, or a container that is not a Container, passes null.
				return attachment.GetOptions(ElementList?.GetContainer() as Container);
			}
		}

		public bool CanDelete
		{
			get
			{
				if (!Features.ModifyMessages)
				{
					return false;
				}

				// Needs both the ModifyMessages feature and the attachment's own flag. A null flag
				// counts as no.
				return Attachment.CanDelete ?? false;
			}
		}

		public async Task<bool> Delete()
		{
			return await Attachment.Delete();
		}
		#endregion
	}
}
