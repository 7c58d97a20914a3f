/*
 * Displays a user or group as a list row. An image or label passed to the constructor overrides
 * the object's own image and name. When a label is given, the name moves to the right-hand text.
 * The row is not clickable when the feature is off or when the entry is the signed-in user. A
 * click otherwise opens the object.
 */
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Elements
{
	public class UserOrGroupElement : ObjectBaseElement, IElementWithOptions
	{
		#region Constructors

		private Image image;
		private string text;

		public UserOrGroupElement(UserBase userOrGroup) : this(null, null, userOrGroup) { }

		public UserOrGroupElement(string text, UserBase userOrGroup) : this(null, text, userOrGroup) { }

		public UserOrGroupElement(Image image, UserBase userOrGroup) : this(image, null, userOrGroup) { }

		public UserOrGroupElement(Image image, string text, UserBase userOrGroup) : base(userOrGroup)
		{
			this.image = image;
			this.text = text;

			// Returning early skips the current-user check, which would make no difference once
			// clicking is already disabled.
			if (!Features.ShowUsersOrGroups)
			{
				Clickable = false;
				return;
			}

			// The signed-in user's own entry is never clickable.
			if (userOrGroup == Client.User) { Clickable = false; }
		}

		#endregion Constructors

		#region Properties

		public UserBase UserOrGroup { get => ObjectBase as UserBase; set => ObjectBase = value; }

		#endregion Properties

		#region Methods

		public override void BeforePopulate()
		{
			UserBase userBase = UserOrGroup;
			// A constructor-supplied image wins over the object's image; null falls back to it.
			if (image != null) { Image = image; } else { Image = userBase.Image; }
			// With a caller label, e.g. "Assigned to", the row reads that label on the left and
			// the user's name on the right.
			if (text != null)
			{
				Text = text;
				RightText = userBase.Name;
			}
			else
			{
				Text = userBase.Name;
				RightText = "";
			}

			base.BeforePopulate();
		}

		#endregion Methods

		#region IElementWithClick

		public override async Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			if (e.Handled) { return; }

			await UserOrGroup.Show(this);
		}

		#endregion IElementWithClick

		#region IElementWithOptions

		Options IElementWithOptions.Options => UserOrGroup.GetOptions();

		#endregion IElementWithOptions
	}
}
