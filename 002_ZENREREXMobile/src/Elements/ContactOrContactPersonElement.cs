/*
 * A list element that shows one contact-like record as an image with two text lines, matches it
 * against a filter, opens it on click and decides which copy, move and delete actions are offered.
 * BeforePopulate sets the image, both texts and their colors just before the base class populates,
 * with one path for ContactForList and one for the other ContactBase types. Every display and
 * action member reads the wrapped record, and Features flags gate clickability and each action.
 */
using System;

using System.Threading.Tasks;

using ZENREREX.Mobile;
using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Elements
{
	public class ContactOrContactPersonElement : ImageTwoLabelsElement, IFilterableElement, IElement, IElementWithOptions, IMovableElement, IDeletableElement
	{
		private ContactBase contactOrContactPerson;
		public ContactBase ContactOrContactPerson
		{
			get { return contactOrContactPerson; }
			set { contactOrContactPerson = value; }
		}

		private string hint;
		public string Hint
		{
			get { return hint; }
			set { hint = value; }
		}

		/// <summary>
		/// Showing the address or contact is the default, so the second line is filled unless a
		/// hint is set.
		/// </summary>
		public ContactOrContactPersonElement(ContactBase contactOrContactPerson) : this(contactOrContactPerson, true)
		{
		}

		internal bool includeCategory = true;
		internal bool includeContactForContactPerson = true;
		internal bool includeParentContactForSubContact = true;

		private bool showAddressOrContact;

		public ContactOrContactPersonElement(ContactBase contactOrContactPerson, bool showAddressOrContact)
		{
			this.contactOrContactPerson = contactOrContactPerson;
			this.showAddressOrContact = showAddressOrContact;

			// Clickability is decided once, when the element is built.
			if (!Features.ShowContactsOrContactPersons)
			{
				Clickable = false;
			}
		}

		public override void BeforePopulate()
		{
			if (contactOrContactPerson is ContactForList)
			{
				Image = ((ContactForList)contactOrContactPerson).Image;

				Text = ((ContactForList)contactOrContactPerson).Name;

				// A non-blank hint takes priority over the address and is drawn in gray.
				if (ZENREREX.Core.Text.Trim(hint).Length > 0)
				{
					Text2 = hint;
					Text2Color = Color.ForegroundGray;
				}
				else
				{
					if (showAddressOrContact)
					{
						Text2 = ((ContactForList)contactOrContactPerson).AddressOrContact;
					}
					else
					{
						Text2 = "";
					}

					Text2Color = Color.Foreground;
				}

				// Comparing with true means only a true value turns the name red.
				if (((ContactForList)contactOrContactPerson).HasWarning == true)
				{
					TextColor = Color.Red;
				}
				else
				{
					TextColor = Color.Foreground;
				}
			}
			else
			{
				Image = contactOrContactPerson.Image;

				// ContactOrContactPerson records use their own formatted string, and other
				// ContactBase types fall back to the plain Name.
				if (contactOrContactPerson is ContactOrContactPerson)
				{
					Text = ((ContactOrContactPerson) contactOrContactPerson).ToString(true, true);
				}
				else
				{
					Text = ContactOrContactPerson.Name;
				}

				if (ZENREREX.Core.Text.Trim(hint).Length > 0)
				{
					Text2 = hint;
					Text2Color = Color.ForegroundGray;
				}
				else
				{
					if (showAddressOrContact)
					{
						// For a ContactPerson the second line is its parent contact, and for a
						// Contact it is a non-empty default address. Any other case leaves the
						// line empty.
						if (contactOrContactPerson is ContactPerson)
						{
							if (((ContactPerson) contactOrContactPerson).Contact != null)
							{
								Text2 = ((ContactPerson) contactOrContactPerson).Contact.ToString();
							}
							else
							{
								Text2 = "";
							}
						}
						else if (contactOrContactPerson is Contact)
						{
							Address defaultAddress = ((Contact) contactOrContactPerson).DefaultAddress;

							if ((defaultAddress != null) &&
								(!defaultAddress.IsEmpty))
							{
								Text2 = defaultAddress.ToString();
							}
							else
							{
								Text2 = "";
							}
						}
						else
						{
							Text2 = "";
						}
					}
					else
					{
						Text2 = "";
					}

					Text2Color = Color.Foreground;
				}

				// Only Contact records can turn red, and only when their Warning is non-blank
				// after trimming.
				if ((contactOrContactPerson is Contact) &&
					(ZENREREX.Core.Text.Trim(((Contact) contactOrContactPerson).Warning).Length > 0))
				{
					TextColor = Color.Red;
				}
				else
				{
					TextColor = Color.Foreground;
				}
			}

			base.BeforePopulate();
		}

		/// <summary>
		/// Uses a case-insensitive substring match, so the filter "ann" matches "Joanna".
		/// ContactForList checks Name only, while other records also check Name2, and a Contact
		/// also checks Name3.
		/// </summary>
		bool IFilterableElement.Include(string filter)
		{
			if (contactOrContactPerson is ContactForList)
			{
				if ((((ContactForList) contactOrContactPerson).Name != null) &&
					(((ContactForList) contactOrContactPerson).Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) !=
					 -1))
				{
					return true;
				}

				return false;
			}
			else
			{
				if ((contactOrContactPerson.Name != null) &&
					(contactOrContactPerson.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) != -1))
				{
					return true;
				}

				if ((((ContactOrContactPerson) contactOrContactPerson).Name2 != null) &&
					(((ContactOrContactPerson) contactOrContactPerson).Name2.IndexOf(filter, StringComparison.OrdinalIgnoreCase) != -1))
				{
					return true;
				}

				if ((contactOrContactPerson is Contact) &&
					(((Contact) contactOrContactPerson).Name3 != null) &&
					(((Contact) contactOrContactPerson).Name3.IndexOf(filter, StringComparison.OrdinalIgnoreCase) != -1))
				{
					return true;
				}

				return false;
			}
		}

		public override async Task OnClicked(ClickedEventArgs e)
		{
			// The base class gets the click first. If it handled the event, nothing more happens;
			// otherwise the event is marked handled before the record is shown.
			await base.OnClicked(e);

			if (e.Handled)
			{
				return;
			}
			else
			{
				e.Handled = true;
			}

			await contactOrContactPerson.Show(this);
		}

		ZENREREX.Core.UI.OptionsMenu.Options IElementWithOptions.Options
		{
			get
			{
				return contactOrContactPerson.GetOptions(this, null, true, false, false, true);
			}
		}

		public bool CanCopyAsLink
		{
			get
			{
				return Features.CopyContactsAsLinks;
			}
		}

		public async Task CopyAsLink()
		{
			await contactOrContactPerson.CopyAsLink();
		}

		public bool CanMove
		{
			get
			{
				// Moving is allowed only for Company or Person kinds while the MoveContacts
				// feature is on. A null or other kind returns false, and the record's own CanMove
				// must also be true.
				if (contactOrContactPerson.Kind != null)
				{
					if ((contactOrContactPerson.Kind == ContactKinds.Company) ||
					    (contactOrContactPerson.Kind == ContactKinds.Person))
					{
						if (!Features.MoveContacts)
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}

				return contactOrContactPerson.CanMove == true;
			}
		}

		public async Task Move()
		{
			await contactOrContactPerson.Move();
		}

		public bool CanDelete
		{
			get
			{
				// Delete follows the same pattern, but ContactPerson kinds are also allowed when
				// DeleteContactPersons is on, and the record's CanDelete must be true.
				if (contactOrContactPerson.Kind != null)
				{
					if ((contactOrContactPerson.Kind == ContactKinds.Company) ||
					    (contactOrContactPerson.Kind == ContactKinds.Person))
					{
						if (!Features.DeleteContacts)
						{
							return false;
						}
					}
					else if (contactOrContactPerson.Kind == ContactKinds.ContactPerson)
					{
						if (!Features.DeleteContactPersons)
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}

				return contactOrContactPerson.CanDelete == true;
			}
		}

		/// <summary>
		/// Returns the record's own delete result unchanged.
		/// </summary>
		public async Task<bool> Delete()
		{
			return await contactOrContactPerson.Delete();
		}
	}
}
