/*
 * Shows who forwarded a message and when, as a small-font, non-clickable row with an icon.
 * BeforePopulate reads the wrapped Message each time it runs. The icon follows the message kind,
 * with a forward variant when a forwarding state is set. The main text is the forwarder's name,
 * the left text is the localized forwarding state and the right text is the forwarding time. The
 * row never matches a filter and offers an empty options set.
 */
using System;
using Android.Views;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;

namespace ZENREREX.Mobile.Elements
{
  public class MessageForwardingStateElement : ImageLabelWithLeftAndRightLabelElement, IFilterableElement, IElementWithOptions
  {
    private Message message;


    /// <summary>
    /// Sets display settings only. The 24dp icon and the texts are top-aligned, so they stay at the
    /// top when the multi-line text grows.
    /// </summary>
    public MessageForwardingStateElement(Message message)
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


    public Message Message { get { return message; } set { message = value; } }


    /// <summary>
    /// Each known kind maps to a pair of image names, and the …Forward name is used when
    /// ForwardingState is non-null. An unknown or null kind clears the image. ForwardedBy.Name is
    /// read with no null check, so ForwardedBy must be set. All values are assigned before the base
    /// BeforePopulate runs.
    /// </summary>
    public override void BeforePopulate()
    {
      if (message.Kind != null)
      {
        switch (message.Kind)
        {
          case MessageKinds.Email:
            if (message.ForwardingState != null)
              this.Image = Client.ImageFromName("EmailForward");
            else
              this.Image = Client.ImageFromName("Email");
            break;
          case MessageKinds.Fax:
            if (message.ForwardingState != null)
              this.Image = Client.ImageFromName("FaxForward");
            else
              this.Image = Client.ImageFromName("Fax");
            break;
          case MessageKinds.Call:
            if (message.ForwardingState != null)
              this.Image = Client.ImageFromName("CallForward");
            else
              this.Image = Client.ImageFromName("Call");
            break;
          case MessageKinds.Sms:
            if (message.ForwardingState != null)
              this.Image = Client.ImageFromName("SmsForward");
            else
              this.Image = Client.ImageFromName("Sms");
            break;
          case MessageKinds.ShortMessage:
            if (message.ForwardingState != null)
              this.Image = Client.ImageFromName("ShortMessageForward");
            else
              this.Image = Client.ImageFromName("ShortMessage");
            break;
          case MessageKinds.Notification:
            if (message.ForwardingState != null)
              this.Image = Client.ImageFromName("NotificationForward");
            else
              this.Image = Client.ImageFromName("Notification");
            break;
          default:
            this.Image = null;
            break;
        }
      }
      else
        this.Image = null;

      this.Text = ZENREREX.Core.Text.Trim(message.ForwardedBy.Name);

      // Only the two forwarding states get a label. A null state or any other state leaves the
      // left text empty.
      switch (message.ForwardingState)
      {
        case ZENREREX.Mobile.MessageForwardingStates.IsBeingForwarded:
          LeftText = Localization.GetString("Message.IsBeingForwarded");
          break;
        case ZENREREX.Mobile.MessageForwardingStates.Forwarded:
          LeftText = Localization.GetString("Message.Forwarded");
          break;
        default:
          LeftText = "";
          break;
      }

      // Forwarding times in year 1900 or earlier show no text.
      if (message.ForwardedAt != null && message.ForwardedAt.Value.Year > 1900)
        this.RightText = Global.DateTimeToString(message.ForwardedAt.Value);
      else
        this.RightText = "";

      base.BeforePopulate();
    }

    /// <summary>
    /// Always false, so a filtered list never includes this row.
    /// </summary>
    bool IFilterableElement.Include(string filter)
    {
      return false;
    }

    /// <summary>
    /// A new, empty Options set is returned on each read, so the row offers no actions.
    /// </summary>
    public Options Options
    {
      get
      {
        Options options = new Options();

        return options;
      }
    }
  }
}
