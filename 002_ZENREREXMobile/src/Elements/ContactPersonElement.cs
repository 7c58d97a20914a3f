/*
 * Shows one contact person in a list as an image row with two labels and a star marking the
 * default entry. BeforePopulate copies the contact's image, name and position into the element's
 * fields, and PopulateView then sets the star on the view built by GetView. The same contact
 * object drives the list filter, the tap action and the options menu. Taps are turned off when
 * Features.ShowContactsOrContactPersons is false.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Elements
{
	public class ContactPersonElement : ImageTwoLabelsElement, IFilterableElement, IElementWithOptions
	{
		ContactPerson contactPerson;
		internal bool includeContactForContactPerson = true;

		public ContactPersonElement(ContactPerson contactPerson): base()
		{
			this.contactPerson = contactPerson;

			if (!Features.ShowContactsOrContactPersons)
			{
				this.Clickable = false;
			}
		}

		/// <summary>
		/// Uses the contact's Guid when it has one, so the row stays tied to that record; otherwise
		/// it falls back to the base identity.
		/// </summary>
		public override object UniqueId
		{
			get
			{
				if (this.contactPerson != null)
				{
					if (this.contactPerson.Guid.HasValue)
					{
						return this.contactPerson.Guid.Value;
					}
				}
				return base.UniqueId;
			}
		}

		public ContactPerson ContactPerson
		{
			get
			{
				return this.contactPerson;
			}
			set
			{
				this.contactPerson = value;
			}
		}

		public override Type ViewType
		{
			get
			{
				return typeof(ContactPersonElementView);
			}
		}

		public override Element.ElementView GetView()
		{
			return new ContactPersonElementView(this.Context, this);
		}

		public override void PopulateView(View view)
		{
			base.PopulateView(view);

			if (view is ContactPersonElementView)
			{
				var view2 = (ContactPersonElementView)view;
				var starImageView = view2.StarImageView;
				// The icon is reloaded at 28x28 dip on every populate, matching the size of the
				// star slot set in the view constructor.
				starImageView.Image = Client.ImageFromName("Favorites").ToSize(Graphics.DipToPixels(28), Graphics.DipToPixels(28));

				// A null IsDefault counts as false. Invisible rather than Gone keeps the 28 dip
				// slot in place, so the labels keep the same width whether or not the star shows.
				if (this.contactPerson.IsDefault.GetValueOrDefault())
				{
					starImageView.Visibility = ViewStates.Visible;
				}
				else
				{
					starImageView.Visibility = ViewStates.Invisible;
				}
			}
		}

		public override void BeforePopulate()
		{
			// These values are all set before base.BeforePopulate runs. A missing position gives
			// an empty second line, not stale text from a reused element.
			this.Image = this.contactPerson.Image;
			this.Text = this.contactPerson.ToString();
			this.TextColor = Color.Foreground;

			if (this.contactPerson.Position != null)
			{
				this.Text2 = this.contactPerson.Position.ToString();
			}
			else
			{
				this.Text2 = "";
			}
			this.Text2Color = Color.ForegroundGray;
			base.BeforePopulate();
		}

		/// <summary>
		/// Does a current-culture, case-insensitive substring match on Name, then on Name2, and
		/// skips either one when it is null. For example, filter "mül" matches the name "Müller".
		/// An empty filter matches any contact with a non-null name, and a contact whose names are
		/// both null never matches.
		/// </summary>
		bool IFilterableElement.Include(string filter)
		{
			if (this.contactPerson.Name != null)
			{
				if (this.contactPerson.Name.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) != -1)
				{
					return true;
				}
			}
			if (this.contactPerson.Name2 != null)
			{
				if (this.contactPerson.Name2.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) != -1)
				{
					return true;
				}
			}
			return false;
		}

		public override async Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			// A handler in the base class can take the click; the contact is shown only if none
			// did.
			if (e.Handled)
			{
				return;
			}
			e.Handled = true;

			await this.contactPerson.Show(this);
		}

		Core.UI.OptionsMenu.Options IElementWithOptions.Options
		{
			get 
			{
            	return this.contactPerson.GetOptions(this, null, true, false, false, true);
			}
		}

		protected class ContactPersonElementView : ImageTwoLabelsElementView
		{
			protected Core.UI.ImageView starImageView;

			public ContactPersonElementView(Context context, ContactPersonElement element)
				: base(context, element)
			{
				// Id 2 is the id that the LeftOf rule below points to, so the text block sits to
				// the left of the star.
				this.starImageView = new Core.UI.ImageView(this.Context);
				this.starImageView.Id = 2;

				RelativeLayout.LayoutParams starImageViewLayoutParams;
				
				starImageViewLayoutParams = new RelativeLayout.LayoutParams(
					Graphics.DipToPixels(28), Graphics.DipToPixels(28)
				);
				// The top margin uses the element's VerticalSpacing so the star lines up with the
				// first label.
				starImageViewLayoutParams.SetMargins(0, (int)element.VerticalSpacing, 0, 0);
				starImageViewLayoutParams.AddRule(LayoutRules.AlignParentRight);
				this.starImageView.LayoutParameters = starImageViewLayoutParams;

				this.layout2.AddView(this.starImageView);

				RelativeLayout.LayoutParams label1LayoutParams;

				// The existing layout params of layout3 are changed and then assigned back, which
				// makes the layout pick up the new rule.
				label1LayoutParams = (RelativeLayout.LayoutParams)this.layout3.LayoutParameters;
				label1LayoutParams.AddRule(LayoutRules.LeftOf, this.starImageView.Id);
				this.layout3.LayoutParameters = label1LayoutParams;
			}
                        
         	public Core.UI.ImageView StarImageView
         	{
				get
				{
					return this.starImageView;
				}
         	}
     	}
	}
}
