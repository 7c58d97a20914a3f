/*
 * Shows one relationship of a contact or contact person as a list entry with image, name and
 * relationship type. Each member works out the other side of the relationship the same way. If the
 * destination's Guid equals the given contact's Guid, the relationship is read in reverse: the
 * source is shown with the reverse type name. Otherwise the destination is shown with the forward
 * type name. Clicking shows that contact, and the options menu and the filter also work on it.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using Client = ZENREREX.Mobile.Client;

namespace ZENREREX.Mobile.Elements
{
		public class RelationshipElement : ImageTwoLabelsElement, IFilterableElement, IElementWithOptions
		{
				private Relationship relationship;
				private ContactBase forContactOrContactPerson;

				public RelationshipElement(Relationship relationship, ContactBase forContactOrContactPerson)
				{
						this.relationship = relationship;
						this.forContactOrContactPerson = forContactOrContactPerson;
				}

				/// <summary>
				/// Uses the relationship's Guid when it has one, so the entry keeps its identity
				/// across reloads; otherwise the base id is used.
				/// </summary>
				public override object UniqueId
				{
						get
						{
								if (relationship != null && relationship.Guid.HasValue)
										return relationship.Guid.Value;
								else
										return base.UniqueId;
						}
				}

				public Relationship Relationship
				{
						get { return relationship; }
						set { relationship = value; }
				}

				public override void BeforePopulate()
				{
						// Say the given contact has Guid G and the destination's Guid is also G:
						// isReverse is true, so the source is shown with ReverseType's name. A
						// missing type name gives an empty second line.
						bool isReverse = relationship.Destination != null && relationship.Destination.Guid == forContactOrContactPerson.Guid;
						var contact = isReverse ? relationship.Source : relationship.Destination;
						Image = contact.Image;
						Text = contact.ToString();

						if (isReverse)
						{
								if (relationship.ReverseType != null)
										Text2 = Core.Text.Trim(relationship.ReverseType.Name);
								else
										Text2 = "";
						}
						else
						{
								if (relationship.Type != null)
										Text2 = Core.Text.Trim(relationship.Type.Name);
								else
										Text2 = "";
						}
						Text2Color = ZENREREX.Core.UI.Color.ForegroundGray;

						// Contacts flagged with a warning are shown in red.
						if (contact.HasWarning == true)
								TextColor = ZENREREX.Core.UI.Color.Red;
						else
								TextColor = ZENREREX.Core.UI.Color.Foreground;

						base.BeforePopulate();
				}

				bool IFilterableElement.Include(string filter)
				{
						bool isReverse = relationship.Destination != null && relationship.Destination.Guid == forContactOrContactPerson.Guid;
						var contact = isReverse ? relationship.Source : relationship.Destination;
						// Case-insensitive substring match on the other contact's name in the
						// current culture; a null name never matches.
						if (contact.Name != null && contact.Name.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) != -1)
								return true;
						else
								return false;
				}

				public async override Task OnClicked(ClickedEventArgs e)
				{
						await base.OnClicked(e);
						// Does nothing when base handling already marked the click as handled;
						// otherwise claims it before showing the contact.
						if (e.Handled) return;
						e.Handled = true;

						bool isReverse = relationship.Destination != null && relationship.Destination.Guid == forContactOrContactPerson.Guid;
						var contact = isReverse ? relationship.Source : relationship.Destination;
						if (contact != null)
						{
								await contact.Show(this);
						}
				}

				OptionsMenu.Options IElementWithOptions.Options
				{
						get
						{
								bool isReverse = relationship.Destination != null && relationship.Destination.Guid == forContactOrContactPerson.Guid;
								var contact = isReverse ? relationship.Source : relationship.Destination;
								// The options come from the other contact; with no contact there
								// is no menu.
								if (contact != null)
										return contact.GetOptions(this, null, false, false, false, true);
								else
										return null;
						}
				}
		}
}
