/*
 * Shows who answered a message, and when, as a non-clickable multi-line row. BeforePopulate
 * chooses an icon from the message kind, using the reply variant when an answering state is set.
 * It then fills in the answerer's name, a localized state label and the answer time. The row never
 * matches a filter and offers an empty options menu.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

using Options = ZENREREX.Core.UI.OptionsMenu.Options;

namespace ZENREREX.Mobile.Elements
{
	public class MessageAnsweringStateElement : ImageLabelWithLeftAndRightLabelElement, IFilterableElement, IElementWithOptions
	{
		#region fields
		Message message;
		#endregion

		#region constructors
		public MessageAnsweringStateElement(Message message)
		{
			this.message = message;

			Clickable = false;
			MultiLine = true;

			LeftTextColor = Color.ForegroundGray;
			FontSize = FontSizes.Small;
			ImageVerticalAlignment = VerticalAlignments.Top;
			TextVerticalAlignment = VerticalAlignments.Top;
			RightTextVerticalAlignment = VerticalAlignments.Top;
			ImageWidth = Graphics.DipToPixels(24);
			ImageHeight = Graphics.DipToPixels(24);
		}
		#endregion

		#region implementation
		public Message Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}

		public override void BeforePopulate()
		{
			// Each listed kind maps to a base image name. A non-null AnsweringState selects the
			// name with the "Reply" suffix, for example Fax with state Answered gives "FaxReply".
			// Any other kind gets no image.
			switch (message.Kind)
			{
				case MessageKinds.Email:
					if (message.AnsweringState != null)
					{
						Image = Client.ImageFromName("EmailReply");
					}
					else
					{
						Image = Client.ImageFromName("Email");
					}
					break;

				case MessageKinds.Fax:
					if (message.AnsweringState != null)
					{
						Image = Client.ImageFromName("FaxReply");
					}
					else
					{
						Image = Client.ImageFromName("Fax");
					}
					break;

				case MessageKinds.Call:
					if (message.AnsweringState != null)
					{
						Image = Client.ImageFromName("CallReply");
					}
					else
					{
						Image = Client.ImageFromName("Call");
					}
					break;

				case MessageKinds.Sms:
					if (message.AnsweringState != null)
					{
						Image = Client.ImageFromName("SmsReply");
					}
					else
					{
						Image = Client.ImageFromName("Sms");
					}
					break;

				case MessageKinds.ShortMessage:
					if (message.AnsweringState != null)
					{
						Image = Client.ImageFromName("ShortMessageReply");
					}
					else
					{
						Image = Client.ImageFromName("ShortMessage");
					}
					break;

				case MessageKinds.Notification:
					if (message.AnsweringState != null)
					{
						Image = Client.ImageFromName("NotificationReply");
					}
					else
					{
						Image = Client.ImageFromName("Notification");
					}
					break;

				default:
					Image = null;
					break;
			}

			// message.AnsweredBy is read without a null check, so it must be set before
			// populating.
			Text = ZENREREX.Core.Text.Trim(message.AnsweredBy.Name);

			// For any state other than the two listed, the name text is cleared and LeftText keeps
			// whatever value it already had.
			switch (message.AnsweringState)
			{
				case MessageAnsweringStates.BeingAnswered:
					LeftText = Localization.GetString("Message.IsBeingAnswered");
					break;

				case MessageAnsweringStates.Answered:
					LeftText = Localization.GetString("Message.Answered");
					break;

				default:
					Text = "";
					break;
			}

			// The answer time is shown only when it is present and its year is after 1900,
			// otherwise the label is blank.
			if (message.AnsweredAt != null && message.AnsweredAt.Value.Year > 1900)
			{
				RightText = Global.DateTimeToString(message.AnsweredAt.Value);
			}
			else
			{
				RightText = "";
			}

			base.BeforePopulate();
		}

		bool IFilterableElement.Include(string filter)
		{
			// Returns false for every filter string, so this row never counts as a match.
			return false;
		}

		public Options Options
		{
			get
			{
				// A new, empty menu is built on each read.
				var options = new Options();

				return options;
			}
		}
		#endregion
	}
}
