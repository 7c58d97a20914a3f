/*
 * Shows one message as a grouped list of elements. GetElements fetches the full message from the
 * server by the Guid of the message passed in, unless a reload has been flagged to reuse the
 * message already held. It then emits sections for the title, sender and recipients, category,
 * linked objects, states, attachments, annotations and HTML body. RefreshMessage swaps in a new
 * message and rebuilds without fetching, while RefreshMessageRead only swaps the title icon. Links
 * tapped in the body go to a web view, the browser, the system handler or a new message built from
 * a mailto address. Elements remembered during the last build serve as anchors for inserting
 * annotations later.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Lists;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using System.Text;

namespace ZENREREX.Mobile.Lists
{
	public class MessageGroupedList:GroupedList
	{
		/// <summary>
		/// Only its Guid is used, as the key for fetching the full message.
		/// </summary>
		private MessageBase messageToLoad;
		private bool includeCategory;
		/// <summary>
		/// Full message from the last fetch or from RefreshMessage; while it is null, GetOptions
		/// returns null and RefreshMessageRead does nothing.
		/// </summary>
		private Message message;
		/// <summary>
		/// Set only for the duration of ReloadElementsWithoutLoadingData, so that GetElements
		/// rebuilds from the held message instead of fetching again.
		/// </summary>
		private bool doNotLoadData;
		private GroupedListsTitleElement titleElement;
		/// <summary>
		/// Ends up as the last of the From, To, Cc and Bcc rows added by a build;
		/// HandleAddAnnotationAction inserts a new annotations section after it.
		/// </summary>
		private IElement lastRecipientsElement;
		/// <summary>
		/// Created on every build, even when there are no annotations, so that a first annotation
		/// added later can bring its header along.
		/// </summary>
		private HeaderElement annotationsHeaderElement;

		public MessageGroupedList(MessageBase message, bool includeCategory)
		{
			messageToLoad=message; this.includeCategory=includeCategory;
		}

		internal Message Message { get { return message; }}

		public async Task RefreshMessage(Message message)
		{
			this.message=message;
			await ReloadElementsWithoutLoadingData();
		}

		/// <summary>
		/// Uses the same kind-to-icon mapping as GetElements, so the icon matches a full rebuild;
		/// only the Email kind (or a null kind) differs between read and unread, and calendar
		/// messages always get the appointment icon.
		/// </summary>
		public async Task RefreshMessageRead(bool read)
		{
			if(message==null || titleElement==null) return;

			message.Read=read;

			string imageName;
			// A null Kind is treated as an email.
			switch(message.Kind ?? MessageKinds.Email)
			{
				default: imageName=message.Read==true ? "Email" : "EmailUnread"; break;
				case MessageKinds.Fax: imageName="Fax"; break;
				case MessageKinds.Call: imageName="Call"; break;
				case MessageKinds.Sms: imageName="Sms"; break;
				case MessageKinds.ShortMessage: imageName="ShortMessage"; break;
				case MessageKinds.Notification: imageName="Notification"; break;
			};

			if(message.IsCalendarMessage==true) imageName="Appointment";
			titleElement.Image=Client.ImageFromName(imageName);

			await RefreshElementAsync(titleElement);
		}

		/// <summary>
		/// The finally block clears the flag even if the reload throws; otherwise every later
		/// reload would skip fetching and keep showing stale data.
		/// </summary>
		private async Task ReloadElementsWithoutLoadingData()
		{
			doNotLoadData=true;
			try
			{
				await ReloadElements(false, false, true, true);
			}
			finally
			{
				doNotLoadData=false;
			}
		}

		/// <summary>
		/// Elements are emitted in a fixed order, and optional sections are skipped entirely when
		/// their data is null or empty. With no message, an empty list is returned.
		/// </summary>
		protected override async Task<List<IElement>> GetElements()
		{
			if(!doNotLoadData)
			{
				MessagesResponse messagesResponse=(MessagesResponse)await Client.GetAsync(new MessagesRequest{Kind=MessagesRequestKinds.Message, Guid=messageToLoad.Guid});
				message=messagesResponse.Message;
			}

			var elements=new List<IElement>();

			if(message!=null)
			{
				// The message counts as read once it is displayed. Because of this, the default
				// branch below always picks the read email icon here; the unread icon only matters
				// in RefreshMessageRead.
				message.Read=true;

				message.LinkSubEntries();

				elements.Add(new HeaderElement(Localization.GetString("General")));

				string imageName;
				// The subject is the title text except for SMS, short messages and notifications,
				// which show their localized kind name instead.
				string headerText=message.Subject;
				switch(message.Kind ?? MessageKinds.Email)
				{
					default:
						imageName=message.Read==true ? "Email" : "EmailUnread";
						break;
					case MessageKinds.Fax:
						imageName="Fax";
						break;
					case MessageKinds.Call:
						imageName="Call";
						break;
					case MessageKinds.Sms:
						imageName="Sms"; ;
						headerText=Localization.GetString("Sms");
						break;
					case MessageKinds.ShortMessage:
						imageName="ShortMessage";
						headerText=Localization.GetString("ShortMessage");
						break;
					case MessageKinds.Notification:
						imageName="Notification";
						headerText=Localization.GetString("Notification");
						break;
				};

				if(message.IsCalendarMessage==true) imageName="Appointment";
				titleElement=new GroupedListsTitleElement(
					Client.ImageFromName(imageName),
					headerText,
					Localization.GetString("NoSubject"),
					message.DateTime==null ? "" : Mobile.Global.DateTimeToString(message.DateTime.Value, true));
				elements.Add(titleElement);

				// Each recipient row overwrites lastRecipientsElement, so it ends as the lowest
				// such row. For example, with From and Cc set it is the Cc row; with none set it
				// keeps its previous value.
				if(message.From!=null)
				{
					lastRecipientsElement=new RecipientsElement(RecipientsElement.Kinds.From, new List<Recipient> { message.From }, true);
					elements.Add(lastRecipientsElement);
				}

				if(message.To!=null && message.To.Count>0)
				{
					lastRecipientsElement=new RecipientsElement(RecipientsElement.Kinds.To, message.To, true);
					elements.Add(lastRecipientsElement);
				}

				if(message.Cc!=null && message.Cc.Count>0)
				{
					lastRecipientsElement=new RecipientsElement(RecipientsElement.Kinds.Cc, message.Cc, true);
					elements.Add(lastRecipientsElement);
				}

				if(message.Bcc!=null && message.Bcc.Count>0)
				{
					lastRecipientsElement=new RecipientsElement(RecipientsElement.Kinds.Bcc, message.Bcc, true);
					elements.Add(lastRecipientsElement);
				}

				if(includeCategory && message.Category!=null)
				{
					elements.Add(new ImageLabelWithRightLabelElement(
						message.Category.Image,
						Localization.GetString("Category"),
						message.Category.ToString())
						{
							Clickable=false, RightTextShowCompletely=false, TextColor=Color.ForegroundGray, RightTextColor=Color.Foreground
						});
				}

				// The header is added once, just before the first linked object present, and is
				// then nulled to mark it as used; with no linked objects the section does not
				// appear.
				var linkedObjectHeaderElement=new HeaderElement(Localization.GetString("LinkedObject"));
				if(message.LinkedContactOrContactPerson!=null)
				{
					if(linkedObjectHeaderElement!=null)
					{
						elements.Add(linkedObjectHeaderElement);
						linkedObjectHeaderElement=null;
					}
					elements.Add(new ContactOrContactPersonElement(message.LinkedContactOrContactPerson));
				}
				if(message.LinkedHistoryEntry!=null)
				{
					if(linkedObjectHeaderElement!=null)
					{
						elements.Add(linkedObjectHeaderElement);
						linkedObjectHeaderElement=null;
					}
					elements.Add(new HistoryEntryElement(message.LinkedHistoryEntry) { ChangeBackgroundColor=false });
				}
				if(message.LinkedMessage!=null)
				{
					if(linkedObjectHeaderElement!=null)
					{
						elements.Add(linkedObjectHeaderElement);
						linkedObjectHeaderElement=null;
					}
					elements.Add(new MessageElement(message.LinkedMessage) { ChangeBackgroundColor=false });
				}
				if(message.LinkedAppointment!=null)
				{
					if(linkedObjectHeaderElement!=null)
					{
						elements.Add(linkedObjectHeaderElement);
						linkedObjectHeaderElement=null;
					}
					elements.Add(new AppointmentElement(message.LinkedAppointment) { ChangeBackgroundColor=false });
				}

				// minWidth becomes the widest left label among the state rows actually shown, so
				// their value columns line up. For example, with AnsweringState Answered and
				// ReadBy set, it is the larger of the measured widths of those two labels. It
				// stays 0 when no state section is shown and is also applied to the annotation
				// rows.
				Width minWidth=(Width)0;
				if(message.ReadBy!=null || message.ProcessingState!=null || message.AnsweringState!=null || message.ForwardingState!=null)
				{
					elements.Add(new HeaderElement(Localization.GetString("Message.State")));

					minWidth=(Width)0;
					if(message.AnsweringState!=null)
					{
						// Other state values contribute no width.
						switch(message.AnsweringState.Value)
						{
							case MessageAnsweringStates.IsBeingAnswered:
								minWidth=(Width)Math.Max((int)minWidth, (int)TextWidth(Localization.GetString("Message.IsBeingAnswered")));
								break;

							case MessageAnsweringStates.Answered:
								minWidth=(Width)Math.Max((int)minWidth, (int)TextWidth(Localization.GetString("Message.Answered")));
								break;
						}
					}
					if(message.ForwardingState!=null)
					{
						switch(message.ForwardingState.Value)
						{
							case MessageForwardingStates.IsBeingForwarded:
								minWidth=(Width)Math.Max((int)minWidth, (int)TextWidth(Localization.GetString("Message.IsBeingForwarded")));
								break;

							case MessageForwardingStates.Forwarded:
								minWidth=(Width)Math.Max((int)minWidth, (int)TextWidth(Localization.GetString("Message.Forwarded")));
								break;
						}
					}
					if(message.ProcessingState!=null)
					{
						switch(message.ProcessingState.Value)
						{
							case MessageProcessingStates.InProgress:
								minWidth=(Width)Math.Max((int)minWidth, (int)TextWidth(Localization.GetString("Message.InProgress")));
								break;

							case MessageProcessingStates.Done:
								minWidth=(Width)Math.Max((int)minWidth, (int)TextWidth(Localization.GetString("Message.Done")));
								break;
						}
					}
					if(message.ReadBy!=null)
					{
						minWidth=(Width)Math.Max((int)minWidth, (int)TextWidth(Localization.GetString("Message.ReadBy")));

						// Joins the readers with ", ": three entries A, B and C give "A, B, C",
						// and an empty list gives an empty string.
						var s=new StringBuilder();
						for(int i=0;i<message.ReadBy.Count;i++)
						{
							s.Append(message.ReadBy[i].ToString());
							if(i<message.ReadBy.Count-1) s.Append(", ");
						}

						elements.Add(new ImageLabelWithLeftAndRightLabelElement(
							Client.ImageFromName("UserGroup"),
							Localization.GetString("Message.ReadBy"), Color.ForegroundGray,
							s.ToString(), Color.Foreground,
							"", Color.ForegroundGray)
							{
								Clickable=false, FontSize=FontSizes.Small, MultiLine=true, ImageVerticalAlignment=VerticalAlignments.Top, TextVerticalAlignment=VerticalAlignments.Top,
								LeftTextMinimumWidth=minWidth, ImageWidth=(Width)Graphics.DipToPixels(24), ImageHeight=Graphics.DipToPixels(24)
							});
					}
					// The rows are added in a different order than they were measured, which does
					// not matter because only the maximum width is kept.
					if(message.ProcessingState!=null) elements.Add(new MessageProcessingStateElement(message) { LeftTextMinimumWidth=minWidth });
					if(message.AnsweringState!=null) elements.Add(new MessageAnsweringStateElement(message) { LeftTextMinimumWidth=minWidth });
					if(message.ForwardingState!=null) elements.Add(new MessageForwardingStateElement(message) { LeftTextMinimumWidth=minWidth });
				}

				if(message.Attachments!=null && message.Attachments.Count>0)
				{
					elements.Add(new HeaderElement(Localization.GetString("Attachments")));

					foreach(var attachment in message.Attachments)
					{
						elements.Add(new MessageAttachmentElement(attachment));
					}
				}

				annotationsHeaderElement=new HeaderElement(Localization.GetString("Annotations"));
				if(message.Annotations!=null && message.Annotations.Count>0)
				{
					elements.Add(annotationsHeaderElement);

					foreach(var annotation in message.Annotations)
					{
						elements.Add(new MessageAnnotationElement(annotation) { LeftTextMinimumWidth=minWidth });
					}
				}

				elements.Add(new HeaderElement(Localization.GetString("Text")));

				var htmlElement=new MessageHtmlElement(message.HtmlText);
				htmlElement.OpenUrl+=(string url)=>
				{
					OptionsMenu.Options options=new OptionsMenu.Options();

					url=Text.Trim(url);

					bool hasWebProtocol=true;
					bool isMailToUrl=false;

					string l=url.ToLower();
					int i=l.IndexOf(':');
					if(i!=-1)
					{
						string protocol=l.Substring(0, i).Trim();
						if(protocol!="http" && protocol!="https")
						{
							hasWebProtocol=false;

							if(protocol=="mailto") isMailToUrl=true;
						}
					}

					if(hasWebProtocol)
					{
						// Links outside Client.Server offer a menu to open the link in-app or in
						// the browser. Links on the server open straight in a web view and leave
						// the menu options empty.
						if(!url.StartsWith(Client.Server))
						{
							options.Add(Localization.GetString("Open")+"...", async ()=>
							{
								await Global.ShowContainer(new WebViewContainer(url));
							});

							string s=Localization.GetString("OpenInBrowser");
							options.Add(s+"...", async ()=>
							{
								Network.OpenUrl(url);
							});
						}
						else
						{
							Global.ShowContainer(new WebViewContainer(url));
						}
					}
					else if(isMailToUrl)
					{
						i=url.IndexOf(':');
						// Continues only if something follows the colon. The address part after
						// the colon is passed on without the scheme.
						if(i<url.Length-1)
						{
							url=Text.Trim(url.Substring(i+1));
							if(url.Length>0)
							{
								HandleMailToUrl(url);
							}
						}
					}
					else
					{
						if(Network.CanOpenUrl(url, false))
						{
							Network.OpenUrl(url, false);
						}
					}

					OptionsMenu.Show(options, htmlElement);

					return true;
				};
				elements.Add(htmlElement);
			}

			return elements;
		}

		private void HandleMailToUrl(string url)
		{
			// see http://de.wikipedia.org/wiki/Mailto

			string toSpecifier=null, ccSpecifier=null, subject=null, body=null;

			string[] mailToParts=url.Split(new char[] { '?', '&' });
			if(mailToParts!=null && mailToParts.Length>0)
			{
				foreach(var part in mailToParts)
				{
					if(part==null) continue;

					var mailToPart=Text.Trim(part); if(mailToPart.Length==0) continue;

					int i=mailToPart.IndexOf('=');
					if(i!=-1)
					{
						string specifier;
						// The key is lowercased so that "Subject" and "subject" match; the value
						// stays encoded until after the split.
						if(i>0) specifier=mailToPart.Substring(0, i).ToLower();
						else specifier="";

						string value;
						if(i<mailToPart.Length-1) value=mailToPart.Substring(i+1);
						else value="";

						if(specifier.Length>0 && value.Length>0)
						{
							if(specifier=="to") { if(toSpecifier==null) toSpecifier=value; else toSpecifier+=","+value; }
							if(specifier=="cc") { if(ccSpecifier==null) ccSpecifier=value; else ccSpecifier+=","+value; }
							if(specifier=="subject") subject=value;
							if(specifier=="body") body=value;
						}
					}
					else
					{
						// A part without '=' replaces any to values collected so far instead of
						// appending to them.
						toSpecifier=mailToPart;
					}
				}
			}

			var to=new List<Recipient>();
			var cc=new List<Recipient>();

			if(toSpecifier!=null)
			{
				var list=toSpecifier.Split(',');
				if(list!=null && list.Length>0)
				{
					foreach(var item in list)
					{
						if(item==null) continue;

						// Decoding happens after splitting on literal commas, so an encoded comma
						// stays inside a single address.
						var adr=Text.Trim(System.Web.HttpUtility.UrlDecode(item));
						if(adr.Length>0) to.Add(new Recipient(adr));
					}
				}
			}

			if(ccSpecifier!=null)
			{
				var list=ccSpecifier.Split(',');
				if(list!=null && list.Length>0)
				{
					foreach(var item in list)
					{
						if(item==null) continue;

						var adr=Text.Trim(System.Web.HttpUtility.UrlDecode(item));
						if(adr.Length>0) cc.Add(new Recipient(adr));
					}
				}
			}

			if(subject!=null) subject=Text.Trim(System.Web.HttpUtility.UrlDecode(subject));
			if(body!=null) body=Text.Trim(System.Web.HttpUtility.UrlDecode(body));

			Message.New(to, cc, subject, body, null);
		}

		/// <summary>
		/// Measures a throwaway single-line TextView at the small font with unconstrained measure
		/// specs. MeasuredWidth is therefore the natural pixel width of the text, matching the font
		/// of the state rows.
		/// </summary>
		private Width TextWidth(string s)
		{
			using(var l=new TextView())
			{
				l.MultiLine=false;
				l.Text=s;
				l.Ellipsize=Android.Text.TextUtils.TruncateAt.End;
				l.AutoLinkMask=0;
				l.FontSize=FontSizes.Small;
				l.FontBold=false;
				l.FontItalic=false;

				int widthSpec=Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified);
				int heightSpec=Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified);
				l.Measure(widthSpec, heightSpec);

				return (Width)l.MeasuredWidth;
			}
		}

		internal OptionsMenu.Options GetOptions(MessageContainer container)
		{
			if(message==null) return null;

			return message.GetOptions(null, this, true, true, true);
		}

		/// <summary>
		/// Cancel or empty input returns without a request. The annotation gets a new Guid on the
		/// client before it is posted under the message's Guid, and it is shown only if the server
		/// reports success and returns the annotation.
		/// </summary>
		internal async Task HandleAddAnnotationAction()
		{
			var result=await InputDialog.Show(Localization.GetString("AddAnnotation"));
			if(result.DialogResult==InputDialog.DialogResult.Ok)
			{
				if(result.Text.Length==0) return;

				var annotation=new MessageAnnotation();
				annotation.Guid=Guid.NewGuid();
				annotation.Text=result.Text;

				var response=(MessagesActionsResponse)await Client.PostOrGetAsync(new MessagesActionsRequest
					{ Kind=MessagesActionsRequestKinds.AddMessageAnnotation, Parent=message.Guid, Annotation=annotation });

				if(response.Ok && response.Annotation!=null)
				{
					IElement firstLastAnnotationElement=null;
					// The loop keeps overwriting its variable, so it ends holding the last
					// annotation element, and the new element goes after it.
					foreach(var element in Elements)
					{
						if(element is MessageAnnotationElement) firstLastAnnotationElement=element;
					}

					var newElement=new MessageAnnotationElement(response.Annotation);

					if(firstLastAnnotationElement!=null)
					{
						// When no annotation element exists yet, the header is inserted together
						// with the new element after the recipient rows, unless the header is
						// already in the list.
						AddElement(newElement, firstLastAnnotationElement);
					}
					else if(!ContainsElement(annotationsHeaderElement))
					{
						AddElements(new List<IElement> { annotationsHeaderElement, newElement }, lastRecipientsElement, true);
					}
					else
					{
						AddElement(newElement, annotationsHeaderElement, true);
					}
				}
			}
		}
	}
}
