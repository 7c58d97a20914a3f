/*
 * Shows one message as a row in a list and fills a view with its data. MessageElementView builds
 * the widget tree once. PopulateView then fills it from the wrapped MessageBase, which may be a
 * MessageForList carrying plain strings or a full Message carrying a recipient object, and sets
 * background, icons, text colors and visibilities. Include serves list filtering by matching the
 * message's text fields. CanMove, CanDelete, Move, Delete and Options pass user actions on to the
 * message, and the Can* checks are gated by Features switches. A click opens the draft editor when
 * the owning MessagesList shows the Draft special category, and shows the message otherwise.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Lists;
using ImageView = ZENREREX.Core.UI.ImageView;
using TextView = ZENREREX.Core.UI.TextView;

namespace ZENREREX.Mobile.Elements
{
  public class MessageElement : ObjectBaseElement, IMovableElement, IDeletableElement, IElementWithOptions
  {
    /// <summary>
    /// Two-column row. The left column stacks the 28dp message image over the 12dp attachment icon.
    /// The right column holds a 24dp header (the priority icon and the sender/recipient text share
    /// the free width, then the date), a 20dp subject line and a preview of up to two lines. Only
    /// the constructor assigns the fields, and the read-only properties let PopulateView reach
    /// them.
    /// </summary>
    protected class MessageElementView : ElementView
    {
      protected ImageView imageView;
      protected ImageView attachmentsImageView;
      protected ImageView priorityImageView;
      protected TextView fromToTextView;
      protected TextView dateTimeTextView;
      protected TextView subjectTextView;
      protected TextView previewTextView;

      public MessageElementView(Context context, MessageElement element)
        : base(context, element)
      {
        // layout1 is inherited from ElementView, and the whole row built below is added to it.
        layout1.Orientation = Android.Widget.Orientation.Vertical;

        LinearLayout layout2 = new LinearLayout(Context);
        layout2.Orientation = Android.Widget.Orientation.Horizontal;
        LinearLayout.LayoutParams lp2 = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
        // Half of the vertical spacing goes above the row and half below it. The cast comes before
        // the division, so a VerticalSpacing of 9 gives 4 pixels on each side.
        lp2.SetMargins(0, (int)element.VerticalSpacing / 2, 0, (int)element.VerticalSpacing / 2);
        layout2.LayoutParameters = lp2;
        layout2.SetGravity(GravityFlags.Fill);
        layout1.AddView(layout2);

        LinearLayout layout3 = new LinearLayout(Context);
        layout3.Orientation = Android.Widget.Orientation.Vertical;
        LinearLayout.LayoutParams lp3 = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
        // This right margin is the gap between the icon column and the text column.
        lp3.SetMargins(0, 0, (int)element.HorizontalSpacing, 0);
        layout3.LayoutParameters = lp3;
        layout2.AddView(layout3);

        // 1. line

        imageView = new ImageView(Context);
        LinearLayout.LayoutParams ipl = new LinearLayout.LayoutParams(Graphics.DipToPixels(28), Graphics.DipToPixels(28));
        imageView.LayoutParameters = ipl;
        layout3.AddView(imageView);

        attachmentsImageView = new ImageView(Context);
        LinearLayout.LayoutParams ifl = new LinearLayout.LayoutParams(Graphics.DipToPixels(12), Graphics.DipToPixels(12));
        ifl.SetMargins(0, Graphics.DipToPixels(4), 0, 0);
        ifl.Gravity = GravityFlags.Center;
        attachmentsImageView.LayoutParameters = ifl;
        layout3.AddView(attachmentsImageView);

        LinearLayout layout4 = new LinearLayout(Context);
        layout4.Orientation = Android.Widget.Orientation.Vertical;
        LinearLayout.LayoutParams lp4 = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
        layout4.LayoutParameters = lp4;
        layout2.AddView(layout4);

        LinearLayout layout5 = new LinearLayout(Context);
        layout5.Orientation = Android.Widget.Orientation.Horizontal;
        LinearLayout.LayoutParams lp5 = new LinearLayout.LayoutParams(LayoutParams.MatchParent, Graphics.DipToPixels(24));
        layout5.LayoutParameters = lp5;
        layout4.AddView(layout5);

        RelativeLayout layout8 = new RelativeLayout(Context);
        LinearLayout.LayoutParams lp8 = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
        // Weight 1 gives this block all the width in layout5 that dateTimeTextView (weight 0)
        // leaves after taking its wrapped width. Long names are then cut off with an ellipsis
        // instead of pushing the date out of the row.
        lp8.Weight = 1;
        layout8.LayoutParameters = lp8;
        layout5.AddView(layout8);

        priorityImageView = new ImageView(Context);
        // RelativeLayout rules refer to views by id, so the icon needs one for the RightOf rule on
        // the sender/recipient text below. The id only has to be unique within layout8.
        priorityImageView.Id = 1;
        RelativeLayout.LayoutParams ipp = new RelativeLayout.LayoutParams(Graphics.DipToPixels(18), Graphics.DipToPixels(18));
        ipp.SetMargins(0, Graphics.DipToPixels(4), Graphics.DipToPixels(4), 0);
        priorityImageView.LayoutParameters = ipp;
        layout8.AddView(priorityImageView);

        fromToTextView = new TextView(Context);
        fromToTextView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
        fromToTextView.AutoLinkMask = 0;
        fromToTextView.FontSize = FontSizes.Normal;
        fromToTextView.FontBold = false;
        fromToTextView.TextColor = Color.Foreground;
        fromToTextView.MultiLine = false;
        RelativeLayout.LayoutParams lp8t = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
        lp8t.AddRule(LayoutRules.RightOf, priorityImageView.Id);
        lp8t.SetMargins(0, 0, Graphics.DipToPixels(8), 0);
        fromToTextView.LayoutParameters = lp8t;
        layout8.AddView(fromToTextView);

        dateTimeTextView = new TextView(Context);
        LinearLayout.LayoutParams lp5t = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
        lp5t.SetMargins(0, Graphics.DipToPixels(1), 0, 0);
        lp5t.Weight = 0;
        dateTimeTextView.LayoutParameters = lp5t;
        dateTimeTextView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
        dateTimeTextView.AutoLinkMask = 0;
        dateTimeTextView.FontSize = FontSizes.Small;
        dateTimeTextView.FontBold = false;
        dateTimeTextView.TextColor = ZENREREX.Core.UI.Color.ForegroundGray;
        dateTimeTextView.MultiLine = false;
        dateTimeTextView.Gravity = GravityFlags.CenterVertical | GravityFlags.Right;
        layout5.AddView(dateTimeTextView);

        subjectTextView = new TextView(Context);
        LinearLayout.LayoutParams lp2s = new LinearLayout.LayoutParams(LayoutParams.MatchParent, Graphics.DipToPixels(20));
        subjectTextView.LayoutParameters = lp2s;
        subjectTextView.FontSize = FontSizes.Small;
        subjectTextView.FontBold = false;
        subjectTextView.TextColor = ZENREREX.Core.UI.Color.Foreground;
        subjectTextView.MultiLine = false;
        subjectTextView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
        subjectTextView.AutoLinkMask = 0;
        layout4.AddView(subjectTextView);

        previewTextView = new TextView(Context);
        LinearLayout.LayoutParams lp3s = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
        previewTextView.LayoutParameters = lp3s;
        previewTextView.FontSize = FontSizes.Small;
        previewTextView.FontBold = false;
        previewTextView.TextColor = Color.ForegroundGray;
        previewTextView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
        previewTextView.AutoLinkMask = 0;
        previewTextView.MultiLine = true;
        // The preview wraps to at most two lines and ends with an ellipsis when it is longer.
        previewTextView.SetMaxLines(2);
        layout4.AddView(previewTextView);
      }

      public ImageView ImageView { get { return imageView; } }
      public ImageView AttachmentsImageView { get { return attachmentsImageView; } }
      public ImageView PriorityImageView { get { return priorityImageView; } }
      public TextView FromToTextView { get { return fromToTextView; } }
      public TextView DateTimeTextView { get { return dateTimeTextView; } }
      public TextView SubjectTextView { get { return subjectTextView; } }
      public TextView PreviewTextView { get { return previewTextView; } }
    }

    /// <summary>
    /// PopulateView and Include read these switches. Both default to true, so a new element colors
    /// its background by date and read state, and it shows and searches the preview.
    /// </summary>
    private bool changeBackgroundColor = true;
    private bool showPreview = true;
    internal bool includeCategory = true;


    /// <summary>
    /// Image and texts are top-aligned. When the message feature is switched off, the row is marked
    /// not clickable.
    /// </summary>
    public MessageElement(MessageBase message)
      : base(message)
    {
      ImageVerticalAlignment = VerticalAlignments.Top;
      TextVerticalAlignment = VerticalAlignments.Top;
      RightTextVerticalAlignment = VerticalAlignments.Top;

      if (!Features.ShowMessages)
      {
        Clickable = false;
      }
    }


    /// <summary>
    /// Because of the "as" cast, this yields null when ObjectBase is not a MessageBase.
    /// </summary>
    public MessageBase Message { get { return ObjectBase as MessageBase; } set { ObjectBase = value; } }


    public bool ChangeBackgroundColor { get { return changeBackgroundColor; } set { changeBackgroundColor = value; } }
    public bool ShowPreview { get { return showPreview; } set { showPreview = value; } }


    /// <summary>
    /// Height follows ShowPreview. It is 90dp with the two-line preview and 54dp without it.
    /// </summary>
    public override Height Height
    {
      get
      {
        if (showPreview)
          return Graphics.DipToPixels(90);
        else
          return Graphics.DipToPixels(54);
      }
    }

    /// <summary>
    /// Case-insensitive substring search over the sender/recipient text, the subject and the
    /// preview. The preview (or the plain-text body) is searched only when it is shown. An empty
    /// filter matches any message with a non-null field, because IndexOf of an empty string returns
    /// 0. Message types other than MessageForList and Message always return false.
    /// </summary>
    public override bool Include(string filterString)
    {
      MessageBase message = Message;

      if (message is MessageForList)
      {
        MessageForList m = (MessageForList)message;

        if (m.FromTo != null && m.FromTo.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) != -1)
          return true;

        if (m.Subject != null && m.Subject.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) != -1)
          return true;

        if (showPreview && m.Preview != null && m.Preview.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) != -1)
          return true;
      }

      if (message is Message)
      {
        Message m = (Message)message;

        // A full Message holds a recipient object, so its NameOrEmailAddress is searched instead
        // of a plain string.
        if (m.FromTo != null && m.FromTo.NameOrEmailAddress.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) != -1)
          return true;

        if (m.Subject != null && m.Subject.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) != -1)
          return true;

        if (showPreview && m.PlainText != null && m.PlainText.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) != -1)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Both the Features switch and the message must allow the move. A null CanMove on the message
    /// counts as false.
    /// </summary>
    public bool CanMove { get { if (!Features.MoveMessages) return false; return Message.CanMove.GetValueOrDefault(); } }

    public async System.Threading.Tasks.Task Move()
    {
      await Message.Move();
    }

    /// <summary>
    /// Same gating as CanMove. A null CanDelete on the message counts as false.
    /// </summary>
    public bool CanDelete { get { if (!Features.DeleteMessages) return false; return Message.CanDelete.GetValueOrDefault(); } }

    /// <summary>
    /// Returns the message's own success flag unchanged.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> Delete()
    {
      bool success = await Message.Delete();
      return success;
    }

    /// <summary>
    /// The type of the view that GetView creates and PopulateView fills.
    /// </summary>
    public override System.Type ViewType { get { return typeof(MessageElement.MessageElementView); } }

    public override ElementView GetView() { return new MessageElementView(Context, this); }

    /// <summary>
    /// Only a MessageElementView gets the message-specific fields. Any other view goes straight to
    /// the base population. The steps set the background, icons, sender/recipient color and text,
    /// preview visibility, bold state, subject and date, in that order.
    /// </summary>
    public override void PopulateView(View view)
    {
      if (view is MessageElementView)
      {
        MessageBase message = Message;
        MessageElementView tag = (MessageElementView)view;

        tag.ImageView.Image = message.Image;

        if (changeBackgroundColor)
        {
          // The checks run in order. A date of today gives blue, even when the message is read.
          // Otherwise a read message gets the normal background. Otherwise an unread message that
          // is undated or dated before today gets red, and an unread one dated after today gets
          // gray. Examples: unread from yesterday gives red, read from yesterday gives the normal
          // background, read from today gives blue.
          if (message.DateTime != null && message.DateTime.Value.Date == DateTime.Now.Date)
            this.BackgroundColor = Global.ColorBlue;
          else if (message.Read == true)
            BackgroundColor = Element.ColorBackground;
          else if (message.DateTime == null || message.DateTime.Value.Date < DateTime.Now.Date)
            BackgroundColor = Global.ColorRed;
          else
            BackgroundColor = Global.ColorGray;
        }
        else
          this.BackgroundColor = Element.ColorBackground;

        // The attachment icon is scaled to its 12dp slot. Without attachments the image is
        // cleared, so the slot stays blank.
        if (message.HasAttachments)
          tag.AttachmentsImageView.Image = Client.ImageFromName("Attachment").ToSize(Graphics.DipToPixels(12), Graphics.DipToPixels(12));
        else
          tag.AttachmentsImageView.Image = null;

        if (message.Priority == MessagePriorities.High)
          tag.PriorityImageView.Image = Client.ImageFromName("PriorityHigh").ToSize(Graphics.DipToPixels(18), Graphics.DipToPixels(18));
        else if (message.Priority == MessagePriorities.Low)
          tag.PriorityImageView.Image = Client.ImageFromName("PriorityLow").ToSize(Graphics.DipToPixels(18), Graphics.DipToPixels(18));
        else
          tag.PriorityImageView.Image = null;

        // A null priority removes the icon from the layout, so the sender/recipient text moves
        // left. Any non-null priority other than High or Low keeps an empty 18dp slot.
        if (message.Priority == null)
          tag.PriorityImageView.Visibility = ViewStates.Gone;
        else
          tag.PriorityImageView.Visibility = ViewStates.Visible;

        RecipientKinds? fromToKind;

        // A full Message without a sender/recipient falls back to EmailAddress, and so does any
        // other message type. A MessageForList can still yield null, which is handled below.
        if (message is MessageForList)
          fromToKind = ((MessageForList)message).FromToKind;
        else if (message is Message && ((Message)message).FromTo != null)
          fromToKind = ((Message)message).FromTo.Kind;
        else
          fromToKind = RecipientKinds.EmailAddress;

        // User and Group share one color, and Contact and Category each have their own. Every
        // other kind, and a null kind, use the email address color.
        if (fromToKind != null)
        {
          switch (fromToKind)
          {
            case RecipientKinds.User:
            case RecipientKinds.Group:
              tag.FromToTextView.TextColor = Global.ColorFromToUserGroup;
              break;
            case RecipientKinds.Contact:
              tag.FromToTextView.TextColor = Global.ColorFromToContact;
              break;
            case RecipientKinds.Category:
              tag.FromToTextView.TextColor = Global.ColorFromToCategory;
              break;
            default:
              tag.FromToTextView.TextColor = Global.ColorFromToEmailAddress;
              break;
          }
        }
        else
          tag.FromToTextView.TextColor = Global.ColorFromToEmailAddress;

        // MessageForList supplies both texts as plain strings. Message supplies a recipient
        // object, and its plain-text body serves as the preview. For any other message type, both
        // texts keep their current content.
        if (message is MessageForList)
        {
          MessageForList m = (MessageForList)message;
          tag.FromToTextView.Text = ZENREREX.Core.Text.Trim(m.FromTo);
          tag.PreviewTextView.Text = ZENREREX.Core.Text.Trim(m.Preview);
        }
        else if (message is Message)
        {
          Message m = (Message)message;
          if (m.FromTo != null)
            tag.FromToTextView.Text = ZENREREX.Core.Text.Trim(m.FromTo.NameOrEmailAddress);
          else
            tag.FromToTextView.Text = "";
          tag.PreviewTextView.Text = ZENREREX.Core.Text.Trim(m.PlainText);
        }

        // The preview text is filled even when it is hidden. Only its visibility follows
        // ShowPreview, which also decides Height.
        if (showPreview)
          tag.PreviewTextView.Visibility = ViewStates.Visible;
        else
          tag.PreviewTextView.Visibility = ViewStates.Gone;

        // The name is bold when the message is unread, and also when the read state is unknown
        // (null).
        tag.FromToTextView.FontBold = !message.Read.GetValueOrDefault();

        // A subject that is empty after trimming shows the localized "NoSubject" text in gray.
        if (ZENREREX.Core.Text.Trim(message.Subject).Length > 0)
        {
          tag.SubjectTextView.Text = ZENREREX.Core.Text.Trim(message.Subject);
          tag.SubjectTextView.TextColor = ZENREREX.Core.UI.Color.Foreground;
        }
        else
        {
          tag.SubjectTextView.Text = Localization.GetString("NoSubject");
          tag.SubjectTextView.TextColor = Color.ForegroundGray;
        }

        // Dates in year 1900 or earlier show no text.
        if (message.DateTime != null && message.DateTime.Value.Year > 1900)
          tag.DateTimeTextView.Text = Global.DateTimeToString(message.DateTime.Value);
        else
          tag.DateTimeTextView.Text = "";
      }

      // The base population runs only after all message-specific fields are set, and
      // BeforePopulate runs after that.
      base.PopulateView(view);

      BeforePopulate();
    }

    /// <summary>
    /// The base handler runs first and can claim the click. Otherwise this element marks the click
    /// handled and opens the message. It opens the editor instead only when the owning list is a
    /// MessagesList whose category is the Draft special category. A null category or a null special
    /// category falls through to Show.
    /// </summary>
    public override async System.Threading.Tasks.Task OnClicked(ClickedEventArgs e)
    {
      await base.OnClicked(e);

      if (e.Handled)
        return;

      e.Handled = true;

      if (this.ElementList is MessagesList && ((MessagesList)this.ElementList).Category != null)
      {
        if (((MessagesList)this.ElementList).Category.SpecialCategory != null)
        {
          if (((MessagesList)this.ElementList).Category.SpecialCategory == MessagesSpecialCategories.Draft)
          {
            await Message.Edit();
            return;
          }
        }
      }

      await Message.Show(this);
    }


    /// <summary>
    /// A new Options set is built from the message on every read, passing this element and fixed
    /// false flags.
    /// </summary>
    public Options Options { get { return Message.GetOptions(this, null, false, false, false); } }
  }
}
