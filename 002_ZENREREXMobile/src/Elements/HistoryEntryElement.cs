/*
 * Builds and fills one list row for a history entry, and routes clicks, option menus and deletion
 * to that entry by its runtime type. The constructor wraps the entry as the element's ObjectBase
 * and clears Clickable according to the Features flags. HistoryEntryElementView builds the row's
 * widget tree once, and PopulateView then writes the entry's icon, flags, texts and background
 * colour into it. The showPreview flag is read by Height, Include and PopulateView, so row size,
 * filtering and the visible preview stay in step. OnClicked, Options and Delete each read the
 * entry back through HistoryEntry.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Elements
{
	public class HistoryEntryElement : ObjectBaseElement, IElementWithOptions, IElement, IDeletableElement
	{
		/// <summary>
		/// When false, PopulateView ignores date and read state and always uses
		/// Element.ColorBackground.
		/// </summary>
		bool changeBackgroundColor = true;
		/// <summary>
		/// One flag drives three things: Height (90 or 54 dip), whether Include searches Preview,
		/// and whether the preview text view is Visible or Gone.
		/// </summary>
		bool showPreview = true;
		
		/// <summary>
		/// The explicit cast to ObjectBase throws InvalidCastException if the entry object is not
		/// an ObjectBase. All three alignments are Top so icon and texts line up with the first
		/// text row.
		/// </summary>
		public HistoryEntryElement(IHistoryEntryForList historyEntry)
			: base((ObjectBase)historyEntry)
		{
			this.ImageVerticalAlignment = VerticalAlignments.Top;
			this.TextVerticalAlignment = VerticalAlignments.Top;
			this.RightTextVerticalAlignment = VerticalAlignments.Top;
			
			// With history entries switched off, the whole row is unclickable and the per-type
			// checks below are skipped.
			if(!Features.ShowHistoryEntries)
			{
				this.Clickable = false;
				return;
			}
			
			// A HistoryMember may reference several object kinds. Each referenced kind whose
			// feature is off makes the row unclickable. These checks only ever clear Clickable, so
			// their order does not matter.
			if(historyEntry is HistoryMember)
			{
				HistoryMember historyMember = (HistoryMember)historyEntry;
				
				if(historyMember.Appointment != null && !Features.ShowAppointments) this.Clickable = false;
				if(historyMember.Document != null && !Features.ShowDocuments) this.Clickable = false;
				if(historyMember.Message != null && !Features.ShowMessages) this.Clickable = false;
				if(historyMember.Opportunity != null && !Features.ShowOpportunities) this.Clickable = false;
				if(historyMember.Offer != null && !Features.ShowOffers) this.Clickable = false;
				if(historyMember.Order != null && !Features.ShowOrders) this.Clickable = false;
				if(historyMember.Project != null && !Features.ShowProjects) this.Clickable = false;
				if(historyMember.Reminder != null && !Features.ShowReminders) this.Clickable = false;
				if(historyMember.Task != null && !Features.ShowTasks) this.Clickable = false;
				if(historyMember.Ticket != null && !Features.ShowTickets) this.Clickable = false;
				if(historyMember.HistoryEntry != null && !Features.ShowHistoryEntries) this.Clickable = false;
			}
		}

		/// <summary>
		/// Both accessors use 'as': the getter yields null when the stored object lacks the
		/// interface, and the setter stores null for a non-ObjectBase value. Include, PopulateView,
		/// CanDelete and Delete dereference the result without a null check.
		/// </summary>
		public IHistoryEntryForList HistoryEntry
		{
			get
			{
				return this.ObjectBase as IHistoryEntryForList;
			}
			set
			{
				this.ObjectBase = value as ObjectBase;
			}
		}

		public bool ChangeBackgroundColor
		{
			get
			{
				return changeBackgroundColor;
			}
			set
			{
				changeBackgroundColor = value;
			}
		}

		public bool ShowPreview
		{
			get
			{
				return showPreview;
			}
			set
			{
				showPreview = value;
			}
		}

		/// <summary>
		/// The two heights differ by 36 dip, which is the only size change made when the preview is
		/// hidden.
		/// </summary>
		public override Height Height
		{
			get
			{
				if(showPreview) return Graphics.DipToPixels(90);
				else return Graphics.DipToPixels(54);
			}
		}

		/// <summary>
		/// Matching is a case-insensitive substring search under the current culture, and null
		/// fields are skipped. For example, filter "voice" matches the subject "Invoice". An empty
		/// filter matches any non-null field, because IndexOf returns 0 for an empty string.
		/// Preview is searched only while it is shown.
		/// </summary>
		public override bool Include(string filterString)
		{
			IHistoryEntryForList h = this.HistoryEntry;
			if(h.FromTo != null && h.FromTo.IndexOf(filterString, StringComparison.CurrentCultureIgnoreCase) != -1) return true;
			if(h.Subject != null && h.Subject.IndexOf(filterString, StringComparison.CurrentCultureIgnoreCase) != -1) return true;
			if(showPreview && h.Preview != null && h.Preview.IndexOf(filterString, StringComparison.CurrentCultureIgnoreCase) != -1) return true;
			return false;
		}

		/// <summary>
		/// Must name the same class that GetView creates, so the type check in PopulateView
		/// succeeds.
		/// </summary>
		public override Type ViewType
		{
			get
			{
				return typeof(HistoryEntryElementView);
			}
		}

		public override Element.ElementView GetView()
		{
			return new HistoryEntryElementView(this.Context, this);
		}

		/// <summary>
		/// Base population runs first. The rest runs only for a HistoryEntryElementView, and any
		/// other view is left with the base result.
		/// </summary>
		public override void PopulateView(Android.Views.View view)
		{
			base.PopulateView(view);
			
			if(view is HistoryEntryElementView)
			{
				IHistoryEntryForList h = this.HistoryEntry;
				HistoryEntryElementView v = (HistoryEntryElementView)view;

				v.ImageView.Image = Client.ImageFromHash(h.IconHash);
				
				// Null flags count as false, so an entry with unknown read state is treated as
				// unread.
				bool historyEntryRead = h.Read ?? false;
				bool historyEntryMileStone = h.MileStone ?? false;
				bool historyEntryHasAttachments = h.HasAttachments ?? false;
				MessagePriorities? historyEntryPriority = h.Priority;
				
				// The order decides precedence. An entry dated today is blue even if read.
				// Otherwise a read entry gets the default background, and an unread entry that is
				// undated or dated before today is red. That leaves unread future-dated entries
				// gray. For example: unread yesterday gives red, read yesterday gives default,
				// unread tomorrow gives gray.
				if(changeBackgroundColor && ((h.DateTime != null && h.DateTime.Value.Date == System.DateTime.Now.Date))) this.BackgroundColor = Global.ColorBlue;
				else if(changeBackgroundColor && (historyEntryRead)) this.BackgroundColor = Element.ColorBackground;
				else if(changeBackgroundColor && ((h.DateTime == null || h.DateTime.Value.Date < System.DateTime.Now.Date))) this.BackgroundColor = Global.ColorRed;
				else if(changeBackgroundColor) this.BackgroundColor = Global.ColorGray;
				else this.BackgroundColor = Element.ColorBackground;
				
				// The image is set to null otherwise, so no icon stays behind from an earlier
				// PopulateView on the same view. The 12 dip size matches that view's layout size.
				if(historyEntryHasAttachments) v.AttachmentsImageView.Image = Client.ImageFromName("Attachment").ToSize(Graphics.DipToPixels(12), Graphics.DipToPixels(12));
				else v.AttachmentsImageView.Image = null;
				
				// 18 dip matches the size of the priority view's layout params.
				if(historyEntryPriority == MessagePriorities.High) v.PriorityImageView.Image = Client.ImageFromName("PriorityHigh").ToSize(Graphics.DipToPixels(18), Graphics.DipToPixels(18));
				if(historyEntryPriority == MessagePriorities.Low) v.PriorityImageView.Image = Client.ImageFromName("PriorityLow").ToSize(Graphics.DipToPixels(18), Graphics.DipToPixels(18));
				// An image is assigned only for High and Low, so the view is visible only for those
				// two priorities and hidden otherwise.
				if(historyEntryPriority != MessagePriorities.High && historyEntryPriority != MessagePriorities.Low) v.PriorityImageView.Visibility = Android.Views.ViewStates.Gone;
				else v.PriorityImageView.Visibility = Android.Views.ViewStates.Visible;
				
				if(showPreview) v.PreviewTextView.Visibility = Android.Views.ViewStates.Visible;
				else v.PreviewTextView.Visibility = Android.Views.ViewStates.Gone;
				
				v.SubjectTextView.Text = ZENREREX.Core.Text.Trim(h.Subject);
				// Bold marks unread or milestone entries, so a read milestone stays bold.
				v.SubjectTextView.FontBold = !historyEntryRead || historyEntryMileStone;
				// Dates with a year of 1900 or earlier show as empty text, the same as a null
				// date.
				if(h.DateTime != null && h.DateTime.Value.Year > 1900) v.DateTimeTextView.Text = Global.DateTimeToString(h.DateTime.Value);
				else v.DateTimeTextView.Text = "";
				v.FromToTextView.Text = ZENREREX.Core.Text.Trim(h.FromTo);
				v.PreviewTextView.Text = ZENREREX.Core.Text.Trim(h.Preview);
			}
		}
		
		/// <summary>
		/// If base handling already claimed the click, nothing else happens. HistoryMember is
		/// tested before HistoryEntryBase, so an object matching both uses HistoryMember's Show.
		/// Any other type is marked handled but opens nothing.
		/// </summary>
		public override async Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);
			if(e.Handled) return;
			e.Handled = true;
			
			IHistoryEntryForList historyEntryForList = this.HistoryEntry;
			
			if(historyEntryForList is HistoryMember)
			{
				await ((HistoryMember)historyEntryForList).Show(this);
			}
			else if(historyEntryForList is HistoryEntryBase)
			{
				await ((HistoryEntryBase)historyEntryForList).Show(this);
			}
		}

		/// <summary>
		/// A HistoryMember gets the container of the owning list. That container is null when there
		/// is no ElementList or the container is not a Containers.Container. HistoryEntryBase gets
		/// fixed arguments and no container, and any other type yields no options.
		/// </summary>
		Core.UI.OptionsMenu.Options IElementWithOptions.Options
		{
			get
			{
				IHistoryEntryForList historyEntryForList = this.HistoryEntry;

				if(historyEntryForList is HistoryMember)
				{
					Containers.Container containerForHistoryMember = this.ElementList?.GetContainer() as Containers.Container;
					return ((HistoryMember)historyEntryForList).GetOptions(containerForHistoryMember);
				}
				else if(historyEntryForList is HistoryEntryBase)
				{
					return ((HistoryEntryBase)historyEntryForList).GetOptions(null, true, false, true);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The feature flag is checked first. A null CanDelete on the entry counts as not
		/// deletable.
		/// </summary>
		public bool CanDelete
		{
			get
			{
				if(!Features.DeleteHistoryEntries) return false;
				return this.HistoryEntry.CanDelete ?? false;
			}
		}

		/// <summary>
		/// Forwards to the entry and returns its result. It does not consult CanDelete itself.
		/// </summary>
		public async Task<bool> Delete()
		{
			return await this.HistoryEntry.Delete();
		}

		/// <summary>
		/// Layout tree: layout1 holds one horizontal row. On the left is a column with the entry
		/// icon above the attachments icon. On the right is a column with the subject/date line,
		/// then the from/to line, then the preview.
		/// </summary>
		protected class HistoryEntryElementView : Element.ElementView
		{
			/// <summary>
			/// Created once in the constructor and exposed read-only for PopulateView to fill.
			/// </summary>
			protected ImageView imageView;
			protected ImageView attachmentsImageView;
			protected ImageView priorityImageView;
			protected TextView subjectTextView;
			protected TextView dateTimeTextView;
			protected TextView fromToTextView;
			protected TextView previewTextView;
			
			public HistoryEntryElementView(Context context, HistoryEntryElement element)
				: base(context, element)
			{
				// alles
				layout1.Orientation = Android.Widget.Orientation.Vertical;
				
				// zeile aussen
				Android.Widget.LinearLayout layout2 = new Android.Widget.LinearLayout(this.Context);
				layout2.Orientation = Android.Widget.Orientation.Horizontal;
				Android.Widget.LinearLayout.LayoutParams layoutParams2 = new Android.Widget.LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.MatchParent, Android.Widget.LinearLayout.LayoutParams.MatchParent);
				// Half the element's vertical spacing goes above and half below, using integer
				// division. For example, a spacing of 9 gives 4 on each side.
				layoutParams2.SetMargins(0, element.VerticalSpacing / 2, 0, element.VerticalSpacing / 2);
				layout2.LayoutParameters = layoutParams2;
				layout2.SetGravity(Android.Views.GravityFlags.Top);
				layout1.AddView(layout2);
				
				// bild links
				Android.Widget.LinearLayout layout3 = new Android.Widget.LinearLayout(this.Context);
				layout3.Orientation = Android.Widget.Orientation.Vertical;
				Android.Widget.LinearLayout.LayoutParams layoutParams3 = new Android.Widget.LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.WrapContent, Android.Widget.LinearLayout.LayoutParams.MatchParent);
				// The right margin of HorizontalSpacing separates the icon column from the text
				// column.
				layoutParams3.SetMargins(0, 0, element.HorizontalSpacing, 0);
				layout3.LayoutParameters = layoutParams3;
				layout2.AddView(layout3);

				imageView = new ImageView(this.Context);
				Android.Widget.LinearLayout.LayoutParams layoutParams4 = new Android.Widget.LinearLayout.LayoutParams(Graphics.DipToPixels(28), Graphics.DipToPixels(28));
				imageView.LayoutParameters = layoutParams4;
				layout3.AddView(imageView);

				attachmentsImageView = new ImageView(this.Context);
				Android.Widget.LinearLayout.LayoutParams layoutParams5 = new Android.Widget.LinearLayout.LayoutParams(Graphics.DipToPixels(12), Graphics.DipToPixels(12));
				layoutParams5.SetMargins(0, Graphics.DipToPixels(4), 0, 0);
				// Centres the 12 dip attachments icon under the 28 dip entry icon.
				layoutParams5.Gravity = Android.Views.GravityFlags.Center;
				attachmentsImageView.LayoutParameters = layoutParams5;
				layout3.AddView(attachmentsImageView);
				
				// zeile rechts
				Android.Widget.LinearLayout layout4 = new Android.Widget.LinearLayout(this.Context);
				layout4.Orientation = Android.Widget.Orientation.Vertical;
				// Match-parent width lets the text column take all width left after the icon
				// column.
				Android.Widget.LinearLayout.LayoutParams layoutParams4b = new Android.Widget.LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.MatchParent, Android.Widget.LinearLayout.LayoutParams.MatchParent);
				layout4.LayoutParameters = layoutParams4b;
				layout2.AddView(layout4);
				
				// zeile betreff und datum
				Android.Widget.LinearLayout layout5 = new Android.Widget.LinearLayout(this.Context);
				layout5.Orientation = Android.Widget.Orientation.Horizontal;
				// The subject/date line has a fixed height of 24 dip.
				Android.Widget.LinearLayout.LayoutParams layoutParams5b = new Android.Widget.LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.MatchParent, Graphics.DipToPixels(24));
				layout5.LayoutParameters = layoutParams5b;
				layout4.AddView(layout5);
				
				// betreff
				Android.Widget.RelativeLayout relativeLayout1 = new Android.Widget.RelativeLayout(this.Context);
				Android.Widget.LinearLayout.LayoutParams layoutParams6 = new Android.Widget.LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.WrapContent, Android.Widget.LinearLayout.LayoutParams.MatchParent);
				// Weight 1 gives the subject area all width the date (weight 0, wrap content)
				// leaves free. The date therefore keeps its full width while a long subject is
				// ellipsized.
				layoutParams6.Weight = 1;
				relativeLayout1.LayoutParameters = layoutParams6;
				layout5.AddView(relativeLayout1);
				
				this.priorityImageView = new ImageView(this.Context);
				// This id is used by the RightOf rule below. It must be non-zero and unique within
				// relativeLayout1 for the rule to find the view.
				this.priorityImageView.Id = 1;
				Android.Widget.RelativeLayout.LayoutParams layoutParams8 = new Android.Widget.RelativeLayout.LayoutParams(Graphics.DipToPixels(18), Graphics.DipToPixels(18));
				layoutParams8.SetMargins(0, Graphics.DipToPixels(4), Graphics.DipToPixels(4), 0);
				this.priorityImageView.LayoutParameters = layoutParams8;
				relativeLayout1.AddView(priorityImageView);
				
				subjectTextView = new TextView(this.Context);
				subjectTextView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
				subjectTextView.AutoLinkMask = Android.Text.Util.MatchOptions.None;
				subjectTextView.FontSize = ZENREREX.Core.UI.FontSizes.Normal;
				subjectTextView.FontBold = false;
				subjectTextView.TextColor = Color.Foreground;
				subjectTextView.MultiLine = false;
				Android.Widget.RelativeLayout.LayoutParams relativeLayout = new Android.Widget.RelativeLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.WrapContent, Android.Widget.LinearLayout.LayoutParams.MatchParent);
				// Places the subject to the right of the priority icon inside relativeLayout1.
				relativeLayout.AddRule(Android.Widget.LayoutRules.RightOf, this.priorityImageView.Id);
				relativeLayout.SetMargins(0, 0, Graphics.DipToPixels(8), 0);
				subjectTextView.LayoutParameters = relativeLayout;
				relativeLayout1.AddView(subjectTextView);

				dateTimeTextView = new TextView(this.Context);
				Android.Widget.LinearLayout.LayoutParams layoutParams9 = new Android.Widget.LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.WrapContent, Android.Widget.LinearLayout.LayoutParams.MatchParent);
				// The 1 dip top margin nudges the smaller date font down relative to the subject.
				layoutParams9.SetMargins(0, Graphics.DipToPixels(1), 0, 0);
				layoutParams9.Weight = 0;
				dateTimeTextView.LayoutParameters = layoutParams9;
				dateTimeTextView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
				dateTimeTextView.AutoLinkMask = Android.Text.Util.MatchOptions.None;
				dateTimeTextView.FontSize = ZENREREX.Core.UI.FontSizes.Small;
				dateTimeTextView.FontBold = false;
				dateTimeTextView.TextColor = Color.ForegroundGray;
				dateTimeTextView.MultiLine = false;
				// Bottom-right gravity pins the date text to the right end of the line.
				dateTimeTextView.Gravity = Android.Views.GravityFlags.Bottom | Android.Views.GravityFlags.Right;
				layout5.AddView(dateTimeTextView);
				
				// Fromto
				fromToTextView = new TextView(this.Context);
				// The from/to line has a fixed 20 dip height.
				Android.Widget.LinearLayout.LayoutParams layoutParams6b = new Android.Widget.LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.MatchParent, Graphics.DipToPixels(20));
				fromToTextView.LayoutParameters = layoutParams6b;
				fromToTextView.FontSize = ZENREREX.Core.UI.FontSizes.Small;
				fromToTextView.FontBold = false;
				fromToTextView.TextColor = Color.Foreground;
				fromToTextView.MultiLine = false;
				fromToTextView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
				fromToTextView.AutoLinkMask = Android.Text.Util.MatchOptions.None;
				layout4.AddView(fromToTextView);
				
				// Vorschau
				previewTextView = new TextView(this.Context);
				Android.Widget.LinearLayout.LayoutParams layoutParams7b = new Android.Widget.LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.MatchParent, Android.Widget.LinearLayout.LayoutParams.WrapContent);
				previewTextView.LayoutParameters = layoutParams7b;
				previewTextView.FontSize = ZENREREX.Core.UI.FontSizes.Small;
				previewTextView.FontBold = false;
				previewTextView.TextColor = Color.ForegroundGray;
				previewTextView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
				previewTextView.AutoLinkMask = Android.Text.Util.MatchOptions.None;
				previewTextView.MultiLine = true;
				// The preview wraps to at most two lines and ends with an ellipsis.
				previewTextView.SetMaxLines(2);
				layout4.AddView(previewTextView);
			}

			/// <summary>
			/// The accessors below return the views built above. No setters exist, so the tree is
			/// fixed after construction.
			/// </summary>
			public ImageView ImageView
			{
				get
				{
					return imageView;
				}
			}

			public ImageView AttachmentsImageView
			{
				get
				{
					return attachmentsImageView;
				}
			}

			public ImageView PriorityImageView
			{
				get
				{
					return priorityImageView;
				}
			}

			public TextView SubjectTextView
			{
				get
				{
					return subjectTextView;
				}
			}

			public TextView DateTimeTextView
			{
				get
				{
					return dateTimeTextView;
				}
			}

			public TextView FromToTextView
			{
				get
				{
					return fromToTextView;
				}
			}

			public TextView PreviewTextView
			{
				get
				{
					return previewTextView;
				}
			}
		}
	}
}
