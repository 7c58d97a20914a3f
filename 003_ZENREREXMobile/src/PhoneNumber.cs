/*
 * A phone number belonging to a contact or contact person, with an optional type that picks its
 * icon, plus dial, Skype and SMS actions that each check capability on the joined digits first.
 */
using System;
using System.Runtime.Serialization;

using Core = ZENREREX.Core;

namespace ZENREREX.Mobile
{
	public class PhoneNumber : ObjectBase
	{
		[IgnoreDataMember]
		public ContactOrContactPerson ContactOrContactPerson { get; set; }
		public bool? IsDefault { get; set; }
		[Association]
		public PhoneNumberType Type { get; set; }
		public string AreaCode { get; set; }
		public string Number { get; set; }

		[IgnoreDataMember]
		public Core.UI.Image Image { get {
			// Mobile maps to the Sms icon and Fax to Fax; Data, any other kind, a null kind or a
			// missing type all show Call.
			if (Type != null)
			{
				switch (Type.Kind)
				{
					case PhoneNumberKinds.Mobile:
						return Client.ImageFromName("Sms");
					
					case PhoneNumberKinds.Fax:
						return Client.ImageFromName("Fax");
						
					case PhoneNumberKinds.Data:
						return Client.ImageFromName("Call");

					default:
						return Client.ImageFromName("Call");
				}
			}
			else return Client.ImageFromName("Call");
		} }
		
		[IgnoreDataMember]
		public override bool IsEmpty { get { return ((Core.Text.Trim(AreaCode).Length == 0) && ((Core.Text.Trim(Number).Length == 0))) || (base.IsEmpty); } }
		
		[IgnoreDataMember]
		public string Comparison { get {
			// Joins the trimmed parts with no separator, so " 030 " and "1234" give "0301234",
			// while ToString gives "030 1234".
			return Core.Text.Trim(AreaCode) + Core.Text.Trim(Number);
		} }
		
		public override string ToString()
		{
			return Core.Text.Trim(Core.Text.Trim(AreaCode) + " " + Core.Text.Trim(Number));
		}

		public bool CanDial { get { return Core.Telephony.CanDial(Comparison); } }
		public void Dial() { if (CanDial) Core.Telephony.Dial(Comparison); }
		public bool CanDialWithSkype { get { return Core.Telephony.CanDialWithSkype(Comparison); } }
		public void DialWithSkype() { if (CanDialWithSkype) Core.Telephony.DialWithSkype(Comparison); }
		public bool CanSendSms { get { return Core.Sms.CanSendSms(Comparison); } }
		public void SendSms() { if (CanSendSms) Core.Sms.SendSms(Comparison); }
	}
}
