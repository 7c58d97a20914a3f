/*
 * Shows one phone number as a list row, built either from a PhoneNumber object or from a raw
 * number and type string. Which constructor ran decides the mode: phoneNumber is non-null only in
 * object mode. BeforePopulate, the click menu and the three action handlers each check that field
 * to choose between the object's own methods and the static Core.Telephony and Core.Sms helpers. A
 * click collects the actions the number supports and shows them as an options menu.
 */
using System;
using System.Threading.Tasks;
using ZENREREX.Core.UI;
using ZENREREX.Mobile;
using Core = ZENREREX.Core;

namespace ZENREREX.Mobile.Elements
{
  /// <summary>
  /// Phone number element
  /// </summary>
  public class PhoneNumberElement : ImageLabelWithRightLabelAndStarElement
  {
    /// <summary>
    /// Set only in object mode; null means the element works from the raw fields below.
    /// </summary>
    private PhoneNumber phoneNumber;
    /// <summary>
    /// Raw-mode number and type text, shown as given after trimming.
    /// </summary>
    private string number;
    private string type;
    private PhoneNumberKinds kind;


    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="phoneNumber">PhoneNumber</param>
    public PhoneNumberElement(PhoneNumber phoneNumber) : base()
    {
      // Object mode: the raw fields are cleared so the row takes everything from the PhoneNumber
      // object.
      this.phoneNumber = phoneNumber;
      number = null;
      type = null;
      kind = PhoneNumberKinds.NotAssigned;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="number">Number as string</param>
    /// <param name="type">Type as string</param>
    /// <param name="kind">Kind</param>
    public PhoneNumberElement(string number, string type, PhoneNumberKinds kind)
    {
      this.number = number;
      this.type = type;
      this.kind = kind;

      // Raw mode has no default flag to show, so the star image is hidden.
      phoneNumber = null;

      HideStarImage = true;
    }

    #endregion
    #region Properties

    /// <summary>
    /// Returns a unique identifier for the element.
    /// </summary>
    public override object UniqueId
    {
      get
      {
        ObjectBase o;

        // In object mode the row is identified by the object's Guid; otherwise it falls back to
        // the base identifier.
        o = phoneNumber;
        if (o != null)
        {
          if (o.Guid != null)
          {
            return (Guid)o.Guid;
          }
        }
        return base.UniqueId;
      }
    }

    /// <summary>
    /// PhoneNumber
    /// </summary>
    public PhoneNumber PhoneNumber
    {
      get
      {
        return phoneNumber;
      }

      set
      {
        phoneNumber = value;
      }
    }

    #endregion
    #region Methods

    /// <summary>
    /// Overrides the base method and populates the element before it is displayed.
    /// </summary>
    public override void BeforePopulate()
    {
      if (phoneNumber != null)
      {
        Image = phoneNumber.Image;
        Text = Core.Text.Trim(phoneNumber.ToString());
        if (phoneNumber.Type != null)
        {
          RightText = Core.Text.Trim(phoneNumber.Type.Name);
        }
        else
        {
          RightText = "";
        }
        // The star marks the default number.
        ShowStar = Convert.ToBoolean(phoneNumber.IsDefault);
      }
      else
      {
        // In raw mode the icon is always the generic call image.
        Image = Client.ImageFromName("Call");
        Text = Core.Text.Trim(number);
        RightText = Core.Text.Trim(type);
      }

      // Call base method
      base.BeforePopulate();
    }

    /// <summary>
    /// OnClicked event. Shows the available actions for the phone number.
    /// </summary>
    public override async Task OnClicked(ClickedEventArgs e)
    {
      OptionsMenu.Options options;

      // The base handler runs first; if it has already handled the click, no menu is built.
      await base.OnClicked(e);
      if (e.Handled)
      {
        return;
      }
      e.Handled = true;

      options = new OptionsMenu.Options();

      // Each action is offered only if the number supports it. For example, a number that can be
      // dialed but cannot receive SMS gives a menu with one entry.
      if (phoneNumber != null)
      {
        if (phoneNumber.CanDial)
        {
          options.Add(Core.Localization.GetString("PhoneNumber.Call"), HandleCallAction);
        }
        if (phoneNumber.CanDialWithSkype)
        {
          options.Add(Core.Localization.GetString("PhoneNumber.CallWithSkype"), HandleCallWithSkypeAction);
        }
        if (phoneNumber.CanSendSms)
        {
          options.Add(Core.Localization.GetString("PhoneNumber.SendSms"), HandleSendSmsAction);
        }
      }
      else
      {
        if (Core.Telephony.CanDial(number))
        {
          options.Add(Core.Localization.GetString("PhoneNumber.Call"), HandleCallAction);
        }
        if (Core.Telephony.CanDialWithSkype(number))
        {
          options.Add(Core.Localization.GetString("PhoneNumber.CallWithSkype"), HandleCallWithSkypeAction);
        }
        if (Core.Sms.CanSendSms(number))
        {
          options.Add(Core.Localization.GetString("PhoneNumber.SendSms"), HandleSendSmsAction);
        }
      }
      // When no action is possible, no menu appears and the click does nothing visible.
      if (options.Count > 0)
      {
        OptionsMenu.Show(options, this);
      }
    }

    private async Task HandleCallAction()
    {
      // The dial call runs on a thread-pool thread, and the handler completes only when the dial
      // call returns.
      await Task.Run(() =>
      {
        if (phoneNumber != null)
        {
          phoneNumber.Dial();
        }
        else
        {
          Core.Telephony.Dial(number);
        }
      });
    }

    private async Task HandleCallWithSkypeAction()
    {
      await Task.Run(() =>
      {
        if (phoneNumber != null)
        {
          phoneNumber.DialWithSkype();
        }
        else
        {
          Core.Telephony.DialWithSkype(number);
        }
      });
    }

    private async Task HandleSendSmsAction()
    {
      await Task.Run(() =>
      {
        if (phoneNumber != null)
        {
          phoneNumber.SendSms();
        }
        else
        {
          Core.Sms.SendSms(number);
        }
      });
    }

    #endregion
  }
}
