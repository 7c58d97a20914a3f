/*
 * Shows one message's processing state as a list row: an icon chosen from the message kind and
 * state, a left label naming the state, and main text made of the processor's name and any
 * processing notes. The constructor fixes the layout. BeforePopulate rebuilds the image, Text and
 * LeftText from the wrapped message each time it runs, then hands off to the base class. Filtering
 * matches only the processing notes, and the options menu is always empty.
 */
using System;
using ZENREREX.Mobile;
using _Android = Android;

namespace ZENREREX.Mobile.Elements
{
  /// <summary>
  /// Message processing state element
  /// </summary>
  public class MessageProcessingStateElement : ImageLabelWithLeftAndRightLabelElement, Core.UI.IFilterableElement, Core.UI.IElementWithOptions
  {
    /// <summary>
    /// The wrapped message; BeforePopulate, Include and the Message property all read this one
    /// field.
    /// </summary>
    private Message message;


    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="message">Message</param>
    public MessageProcessingStateElement(Message message) : base()
    {
      // The row is display-only: it cannot be clicked, and its text may wrap over several lines.
      this.message = message;

      Clickable = false;
      MultiLine = true;
      LeftTextColor = Core.UI.Color.ForegroundGray;
      FontSize = Core.UI.FontSizes.Small;
      // Image, main text and right text all align to the top, so a multi-line Text starts level
      // with the icon.
      ImageVerticalAlignment = TextVerticalAlignment = RightTextVerticalAlignment = Core.UI.VerticalAlignments.Top;
      ImageWidth = (Core.UI.Width)Core.UI.Graphics.DipToPixels(24);
      ImageHeight = Core.UI.Graphics.DipToPixels(24);
    }

    #endregion
    #region Properties

    /// <summary>
    /// Message
    /// </summary>
    public Message Message
    {
      // Replacing the message does not refresh the row by itself; the new values show on the next
      // BeforePopulate.
      get
      {
        return message;
      }
      set
      {
        message = value;
      }
    }

    #endregion
    #region Methods

    /// <summary>
    /// Overrides the base method and populates the element before it is displayed.
    /// </summary>
    public override void BeforePopulate()
    {
      // Image
      if (message.Kind.HasValue)
      {
        // Each kind has three icons: the plain name for NotProcessed, an "InProgress" suffix for
        // InProgress, and a "Done" suffix for any other state. For example, a Fax that is
        // InProgress gets "FaxInProgress", and a Fax that is Done gets "FaxDone".
        switch (message.Kind.Value)
        {
          case MessageKinds.Email:
            // The outer test separates NotProcessed from the rest; the inner test then splits
            // InProgress from all other states.
            if (message.ProcessingState.GetValueOrDefault() != MessageProcessingStates.NotProcessed)
            {
              if (message.ProcessingState.Value == MessageProcessingStates.InProgress)
              {
                Image = Client.ImageFromName("EmailInProgress");
              }
              else
              {
                Image = Client.ImageFromName("EmailDone");
              }
            }
            else
            {
              Image = Client.ImageFromName("Email");
            }
            break;

          case MessageKinds.Fax:
            if (message.ProcessingState.GetValueOrDefault() != MessageProcessingStates.NotProcessed)
            {
              if (message.ProcessingState.Value == MessageProcessingStates.InProgress)
              {
                Image = Client.ImageFromName("FaxInProgress");
              }
              else
              {
                Image = Client.ImageFromName("FaxDone");
              }
            }
            else
            {
              Image = Client.ImageFromName("Fax");
            }
            break;

          case MessageKinds.Call:
            if (message.ProcessingState.GetValueOrDefault() != MessageProcessingStates.NotProcessed)
            {
              if (message.ProcessingState.Value == MessageProcessingStates.InProgress)
              {
                Image = Client.ImageFromName("CallInProgress");
              }
              else
              {
                Image = Client.ImageFromName("CallDone");
              }
            }
            else
            {
              Image = Client.ImageFromName("Call");
            }
            break;

          case MessageKinds.Sms:
            if (message.ProcessingState.GetValueOrDefault() != MessageProcessingStates.NotProcessed)
            {
              if (message.ProcessingState.Value == MessageProcessingStates.InProgress)
              {
                Image = Client.ImageFromName("SmsInProgress");
              }
              else
              {
                Image = Client.ImageFromName("SmsDone");
              }
            }
            else
            {
              Image = Client.ImageFromName("Sms");
            }
            break;

          case MessageKinds.ShortMessage:
            if (message.ProcessingState.GetValueOrDefault() != MessageProcessingStates.NotProcessed)
            {
              if (message.ProcessingState.Value == MessageProcessingStates.InProgress)
              {
                Image = Client.ImageFromName("ShortMessageInProgress");
              }
              else
              {
                Image = Client.ImageFromName("ShortMessageDone");
              }
            }
            else
            {
              Image = Client.ImageFromName("ShortMessage");
            }
            break;

          case MessageKinds.Notification:
            if (message.ProcessingState.GetValueOrDefault() != MessageProcessingStates.NotProcessed)
            {
              if (message.ProcessingState.Value == MessageProcessingStates.InProgress)
              {
                Image = Client.ImageFromName("NotificationInProgress");
              }
              else
              {
                Image = Client.ImageFromName("NotificationDone");
              }
            }
            else
            {
              Image = Client.ImageFromName("Notification");
            }
            break;

          // A kind outside the six handled ones clears the image rather than keeping one from an
          // earlier populate.
          default:
            Image = null;
            break;
        }
      }
      else
      {
        // With no kind set, the image is cleared as well.
        Image = null;
      }

      // Text
      string sProcessingNotes;

      // The trimmed notes decide both Text and LeftText, so a value made only of whitespace counts
      // as no notes in both places.
      sProcessingNotes = Core.Text.Trim(message.ProcessingNotes);
      if (sProcessingNotes.Length > 0)
      {
        // For example, a processor named " Ann " with notes " call back " gives "Ann", a blank
        // line, then "call back".
        Text = Core.Text.Trim(message.ProcessedBy.Name) + "\r\n\r\n" + sProcessingNotes;
      }
      else
      {
        Text = Core.Text.Trim(message.ProcessedBy.Name);
      }
      TextColor = Core.UI.Color.Foreground;
      
      // Format state label
      if (message.ProcessingState.HasValue)
      {
        // The left label names the state. When notes are present, it adds the "Notes" caption
        // after the same blank-line separator that Text uses before the notes.
        switch (message.ProcessingState.Value)
        {
          case MessageProcessingStates.InProgress:
            if (sProcessingNotes.Length > 0)
            {
              LeftText = Core.Localization.GetString("Message.InProgress") + "\r\n\r\n" + Core.Localization.GetString("Notes");
            }
            else
            {
              LeftText = Core.Localization.GetString("Message.InProgress");
            }
            break;

          case MessageProcessingStates.Done:
            if (sProcessingNotes.Length > 0)
            {
              LeftText = Core.Localization.GetString("Message.Done") + "\r\n\r\n" + Core.Localization.GetString("Notes");
            }
            else
            {
              LeftText = Core.Localization.GetString("Message.Done");
            }
            break;

          // Any state other than InProgress or Done, and a missing state, leave the left label
          // empty.
          default:
            LeftText = "";
            break;
        }
      }
      else
      {
        LeftText = "";
      }

      // Call base method
      base.BeforePopulate();
    }

    /// <summary>
    /// Matches when the filter occurs anywhere in the processing notes, ignoring case under the
    /// current culture. Messages without notes never match, and the processor's name is not
    /// searched.
    /// </summary>
    bool Core.UI.IFilterableElement.Include(string filter)
    {
      if (message.ProcessingNotes != null && message.ProcessingNotes.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) != -1)
        return true;

      return false;
    }

    #endregion
    #region IElementWithOptions

    /// <summary>
    /// Returns the options for the element.
    /// </summary>
    public Core.UI.OptionsMenu.Options Options
    {
      get
      {
        Core.UI.OptionsMenu.Options options;

        // Each call builds a new, empty options list.
        options = new Core.UI.OptionsMenu.Options();

        return options;
      }
    }
    #endregion
  }
}
