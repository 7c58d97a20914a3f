/*
 * Shows and edits one recipient line (From, To, Cc or Bcc) as a label next to a token text field
 * in which each recipient is a coloured token. RecipientsElement holds the recipient list and
 * creates a single RecipientsElementView lazily. While that view exists, reads and writes of
 * Recipients go through it; otherwise they use the stored list. RecipientsView builds the tokens,
 * asks the server for suggestions as the user types, and turns a valid typed email address into a
 * token. On losing focus it writes its tokens back into the element's field. It also resizes the
 * element whenever its text layout changes. RecipientItem wraps a Recipient so it can be stored as
 * a token object and gives its display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using AGraphics = Android.Graphics;
using ZENREREX.Mobile.Controls;
using ZENREREX.Mobile.Server;
using ATypeface = Android.Graphics.Typeface;
using Client = ZENREREX.Mobile.Client;

namespace ZENREREX.Mobile.Elements
{
		public class RecipientsElement : Element, IFocusableElement, IElementWithPersistentView
		{
				public enum Kinds { From, To, Cc, Bcc }

				private bool readOnly;
				private Kinds kind;
				/// <summary>
				/// Not read or written anywhere in this class; other code in the assembly may set
				/// it.
				/// </summary>
				internal bool showTextRepresentation;

				/// <summary>
				/// Backing list, used while no view exists. Once a view exists, the Recipients
				/// getter refreshes it from the view and the focus-loss handler in RecipientsView
				/// overwrites it.
				/// </summary>
				protected internal List<Recipient> recipients;

				public RecipientsElement() : this(Kinds.To) { }

				public RecipientsElement(List<Recipient> recipients) : this(Kinds.To, recipients)
				{
						// Nothing to do
				}

				public RecipientsElement(Kinds kind) : this(kind, null) { }

				public RecipientsElement(Kinds kind, List<Recipient> recipients) : this(kind, recipients, false) { }

				public RecipientsElement(Kinds kind, List<Recipient> recipients, bool readOnly)
				{
						this.kind = kind;
						this.recipients = recipients;
						this.readOnly = readOnly;
				}

				public List<Recipient> Recipients
				{
						get
						{
								// The view holds the user's edits, so it wins over the stored
								// list; each read builds a fresh list from the view's tokens.
								if (recipientsElementView != null) recipients = recipientsElementView.Recipients;
								return recipients;
						}

						set
						{
								// Without a view, the reference comparison skips re-setting the
								// same list instance. With a view, the list is always pushed,
								// since a list read from Recipients may have been edited.
								if (recipients != value || recipientsElementView != null)
								{
										recipients = value;
										if (recipientsElementView != null)
												recipientsElementView.Recipients = recipients;
								}
						}
				}

				/// <summary>
				/// Created on the first GetView call and then reused for every later call until
				/// Dispose clears it.
				/// </summary>
				private RecipientsElementView recipientsElementView;

				public bool CanFocus => true;

				public void Focus()
				{
						if (ElementList != null) ElementList.FocusElement(this);
				}

				public virtual void Focused() { }

				protected override void Dispose(bool disposing)
				{
						// The view is an Android view, so it is disposed and cleared on the UI
						// thread; the base disposal runs right away and does not wait for that.
						if (recipientsElementView != null)
						{
								App.RunOnUIThread(() =>
								{
										recipientsElementView.Dispose();
										recipientsElementView = null;
								});
						}
						base.Dispose(disposing);
				}

				public override System.Type ViewType
				{
						get { return typeof(RecipientsElementView); }
				}

				public override ElementView GetView()
				{
						// Seeds the new view with the stored list. RecipientsView applies it after
						// a short delay on the UI thread, so the tokens appear only after this
						// returns.
						if (recipientsElementView == null)
						{
								recipientsElementView = new RecipientsElementView(Context, this);
								recipientsElementView.Recipients = recipients;
						}

						return recipientsElementView;
				}

				public override void PopulateView(View view)
				{
						base.PopulateView(view);

						if (view is RecipientsElementView)
						{
								RecipientsElementView recipientsElementView = (RecipientsElementView)view;

								// Points the token field back at this element, because its focus
								// handler, Recipients setter and size events write to this
								// element.
								recipientsElementView.RecipientsView.element = this;

								view.SetBackgroundColor((AGraphics.Color)ColorBackground);

								// The label is the localized kind name followed by a colon.
								switch (kind)
								{
										case Kinds.From:
												recipientsElementView.TextView.Text = Localization.GetString("From") + ":";
												break;
										case Kinds.To:
												recipientsElementView.TextView.Text = Localization.GetString("To") + ":";
												break;
										case Kinds.Cc:
												recipientsElementView.TextView.Text = Localization.GetString("Cc") + ":";
												break;
										case Kinds.Bcc:
												recipientsElementView.TextView.Text = Localization.GetString("Bcc") + ":";
												break;
								}
						}
				}

				protected internal class RecipientsElementView : ElementView
				{
						protected LinearLayout layout2;
						protected ZENREREX.Core.UI.TextView textView;
						protected RecipientsView recipientsView;

						public RecipientsElementView(Context context, RecipientsElement element) : base(context, element)
						{
								// layout1 comes from ElementView and is stacked vertically; it
								// holds one horizontal row with the label (weight 0, only as wide
								// as its text) and the token field (weight 1, takes the remaining
								// width).
								layout1.Orientation = Orientation.Vertical;

								layout2 = new LinearLayout(context);
								layout2.Orientation = Orientation.Horizontal;
								layout2.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
								layout1.AddView(layout2);

								textView = new ZENREREX.Core.UI.TextView(context);

								var textViewLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
								textViewLayoutParams.SetMargins(0, (int)element.VerticalSpacing, (int)element.HorizontalSpacing, (int)element.VerticalSpacing);
								textViewLayoutParams.Weight = 0;
								textView.LayoutParameters = textViewLayoutParams;
								textView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
								textView.AutoLinkMask = 0;
								textView.VerticalAlignment = VerticalAlignments.CenterVertically;
								textView.TextColor = Color.ForegroundGray;

								layout2.AddView(textView);

								recipientsView = new RecipientsView(context);
								// Duplicate tokens are refused, delete clears a token, and a click
								// selects it; comma, semicolon and space each end a token.
								recipientsView.AllowCollapse = false;
								recipientsView.AllowDuplicates = false;
								recipientsView.PerformBestGuess = false;
								recipientsView.TokenDeleteStyle = TokenCompleteTextView.TokenDeleteStyles.Clear;
								recipientsView.TokenClickStyle = TokenCompleteTextView.TokenClickStyles.Select;
								recipientsView.SplitChar = new[] { ',', ';', ' ' };
								recipientsView.ReadOnly = element.readOnly;
								recipientsView.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
								// Each text change resizes the element to the text layout height
								// plus 24 dip minus 1 pixel. At a DipToPixels result of 48 px, a
								// 100 px layout gives 147 px. The size is skipped while no layout
								// exists yet.
								recipientsView.TextChanged += (a, c) =>
								{
										if (recipientsView.Layout != null)
										{
												((RecipientsElement)this.element).Height = recipientsView.Layout.Height + Graphics.DipToPixels(24) - 1;
										}
								};
								recipientsView.SizeChanged += (a, c) =>
								{
										if (recipientsView.Layout != null)
										{
												((RecipientsElement)this.element).Height = recipientsView.Layout.Height + Graphics.DipToPixels(24) - 1;
										}
								};

								var recipientsViewLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
								// The negative right margin lets the field reach 12 dip past the
								// row's right edge.
								recipientsViewLayoutParams.SetMargins(0, 0, 0 - Graphics.DipToPixels(12), 0);
								recipientsViewLayoutParams.Weight = 1;
								recipientsView.LayoutParameters = recipientsViewLayoutParams;

								layout2.AddView(recipientsView);
						}
						public RecipientsElementView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
						{
								// Nothing to do here
						}

						protected override void Dispose(bool disposing)
						{
							// Teardown runs on the UI thread and takes the field out of its parent
							// before disposing it. stelle records how far it got, so an exception
							// is reported through Crashes.TrackError together with that step
							// instead of being rethrown.
							if (recipientsView != null)
							{
								App.RunOnUIThread(() =>
								{
									string stelle = "0";
									try
									{
										stelle = "1";

										if (recipientsView != null)
										{
											stelle = "1a";

											IViewParent parentView;
											try
											{
												// Reading Parent of an already disposed Java peer
												// can throw; that case counts as having no parent,
												// so removal is skipped.
												parentView = recipientsView.Parent;
											}
											catch (ObjectDisposedException)
											{
												parentView = null;
											}

											if (parentView is ViewGroup)
											{
												stelle = "1a1";
												((ViewGroup)parentView).RemoveView(recipientsView);
											}

											stelle = "1b";
											recipientsView.Dispose();
											recipientsView = null;
										}
									}
									catch (Exception ex)
									{
										Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string>() { { "stelle", stelle } });
									}
								});
							}
							base.Dispose(disposing);
						}

						internal IElement Element
						{
								get { return element; }
						}

						public LinearLayout Layout2
						{
								get { return layout2; }
						}

						public ZENREREX.Core.UI.TextView TextView
						{
								get { return textView; }
						}

						public RecipientsView RecipientsView
						{
								get { return recipientsView; }
						}
						/// <summary>
						/// Hides the base member. Reading needs recipientsView to still exist, so
						/// it cannot be used after Dispose.
						/// </summary>
						public new List<Recipient> Recipients
						{
								get { return recipientsView.Recipients; }
								set { recipientsView.Recipients = value; }
						}

						public override bool RequestFocus(FocusSearchDirection direction, AGraphics.Rect previouslyFocusedRect)
						{
								// Focus goes straight to the token field, and the soft keyboard
								// opens only when it accepts focus.
								if (recipientsView != null)
								{
										var result = recipientsView.RequestFocus(direction, previouslyFocusedRect);
										if (result) Device.ShowKeyboard(recipientsView);
										return result;
								}
								return false;
						}
				}
		}

		public class RecipientsView : TokenCompleteTextView, View.IOnFocusChangeListener
		{
				internal RecipientsElement element;

				public RecipientsView(Context context) : base(context)
				{
						// Email-address text that may wrap over several lines, drawn without
						// background so the element's colour shows through.
						InputType = (Android.Text.InputTypes)(
								Android.Text.InputTypes.ClassText |
								Android.Text.InputTypes.TextVariationEmailAddress |
								Android.Text.InputTypes.TextFlagMultiLine);
						// The font size is divided by Graphics.ScaleFactor before being applied in
						// sp units.
						SetTextSize(ComplexUnitType.Sp, FontSizes.Normal / Graphics.ScaleFactor);
						SetTypeface(ATypeface.SansSerif, Android.Graphics.TypefaceStyle.Normal);

						Background = null;

						var autoCompleteAdapter = new AutoCompleteAdapter<RecipientItem>(context, 2131427405, 0);
						// The adapter calls this with the text typed so far. It queries the server
						// only for three or more characters ("ab" gives an empty list, "abc" sends
						// a RecipientsRequest). It drops results already held as tokens, using
						// List.Contains.
						autoCompleteAdapter.AutoComplete += (string searchPattern) =>
						{
								var recipientItemItems = new List<RecipientItem>();

								if (searchPattern != null && searchPattern.Length > 2)
								{
										var recipientResponse = Client.Get<RecipientsResponse>(new RecipientsRequest() { SearchPattern = searchPattern });
										if (recipientResponse.Recipients != null)
										{
												var recipients = Recipients;
												foreach (var recipient in recipientResponse.Recipients)
												{
														if (recipients.Contains(recipient) == false)
														{
																recipientItemItems.Add(new RecipientItem(recipient));
														}
												}
										}
								}

								return recipientItemItems;
						};

						Adapter = autoCompleteAdapter;

						OnFocusChangeListener = this;
				}

				public List<Recipient> Recipients
				{
						get
						{
								// Builds a new list on every read from the token objects, keeping
								// only RecipientItem entries; changing the returned list leaves
								// the tokens as they are.
								var recipients = new List<Recipient>();

								foreach (var item in Objects)
								{
										if (item is RecipientItem)
										{
												recipients.Add(((RecipientItem)item).Recipient);
										}
								}

								return recipients;
						}

						set
						{
								// The tokens are replaced one millisecond later on the UI thread,
								// clearing first. A null value simply leaves the field empty.
								App.RunOnUIThreadDelayed(() =>
								{
										Clear();
										if (value != null)
										{
												foreach (var recipient in value)
												{
														var recipientItem = new RecipientItem(recipient);
														// Tokens show the short form without email address;
														// see RecipientItem.ToString(bool).
														AddObject(recipientItem, new Java.Lang.String(recipientItem.ToString(false)));
												}
										}
										// Assigning the element's height to itself runs the Height
										// setter again once the new tokens are in place.
										element.Height = element.Height;
								}, 1);
						}
				}

				/// <summary>
				/// Shared counter across all fields: each token view takes the next number as its
				/// id, so ids stay distinct within a field.
				/// </summary>
				private static int idTextView = 12345;

				private class SelectableLinearLayout : LinearLayout
				{
						public SelectableLinearLayout(Context context) : base(context) { }

						/// <summary>
						/// Raised after each assignment of Selected, whether or not the value
						/// changed, with the new and previous state.
						/// </summary>
						public event SelectedChangedEventHandler SelectedChanged;

						public override bool Selected
						{
								get { return base.Selected; }

								set
								{
										bool wasSelected = base.Selected;
										base.Selected = value;

										if (SelectedChanged != null)
										{
												SelectedChanged(this, value, wasSelected);
										}
								}
						}

						public delegate void SelectedChangedEventHandler(object sender, bool selected, bool wasSelected);
				}

				protected override View GetViewForObject(Java.Lang.Object obj)
				{
						// Each token is a SelectableLinearLayout holding one text view whose
						// colour depends on the recipient kind. User and UserGroup share a colour,
						// and any other kind falls back to the email address colour.
						RecipientItem recipientsItem = (RecipientItem)obj;

						var layout = new SelectableLinearLayout(Context);
						layout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

						var textView = new Android.Widget.TextView(Context);
						textView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
						textView.SetTextColor((AGraphics.Color)ZENREREX.Core.UI.Color.Foreground);
						textView.SetBackgroundColor((AGraphics.Color)Element.ColorBackground);
						switch (recipientsItem.Recipient.Kind)
						{
								case RecipientKinds.Category:
										textView.SetTextColor((AGraphics.Color)Global.ColorFromToCategory);
										break;
								case RecipientKinds.User:
										textView.SetTextColor((AGraphics.Color)Global.ColorFromToUserGroup);
										break;
								case RecipientKinds.UserGroup:
										textView.SetTextColor((AGraphics.Color)Global.ColorFromToUserGroup);
										break;
								case RecipientKinds.Contact:
										textView.SetTextColor((AGraphics.Color)Global.ColorFromToContact);
										break;
								case RecipientKinds.EmailAddress:
								default:
										textView.SetTextColor((AGraphics.Color)Global.ColorFromToEmailAddress);
										break;
						}

						textView.SetTextSize(ComplexUnitType.Sp, FontSizes.Normal / Graphics.ScaleFactor);
						++idTextView;
						// The id is captured per token, so the selection handler finds its own
						// text view and not the latest one created.
						var idTextViewLocal = idTextView;
						textView.Id = idTextViewLocal;
						textView.Tag = recipientsItem;

						// While the field is focused and editable, tokens end in ", " so they read
						// as a separated list during editing.
						if (IsFocused && !ReadOnly)
						{
								textView.Text = recipientsItem.Recipient.NameOrEmailAddress + ", ";
						}
						else
						{
								textView.Text = recipientsItem.Recipient.NameOrEmailAddress;
						}

						// Selecting recolours the token on a blue background and deselecting
						// restores the normal colours. Selecting a token that was already selected
						// opens its details. That applies to a Contact, a User or a UserGroup, and
						// only if it has a non-empty Guid.
						layout.SelectedChanged += async (object sender, bool selected, bool wasSelected) =>
						{
								var subTextView = (Android.Widget.TextView)((SelectableLinearLayout)sender).FindViewById(idTextViewLocal);

								var recipient = ((RecipientItem)subTextView.Tag).Recipient;

								if (selected)
								{
										subTextView.SetBackgroundColor((AGraphics.Color)Core.UI.Color.Blue);
										switch (recipientsItem.Recipient.Kind)
										{
												case RecipientKinds.Category:
														subTextView.SetTextColor((AGraphics.Color)Global.ColorFromToCategorySelected);
														break;
												case RecipientKinds.User:
														subTextView.SetTextColor((AGraphics.Color)Global.ColorFromToUserGroupSelected);
														break;
												case RecipientKinds.UserGroup:
														subTextView.SetTextColor((AGraphics.Color)Global.ColorFromToUserGroupSelected);
														break;
												case RecipientKinds.Contact:
														subTextView.SetTextColor((AGraphics.Color)Global.ColorFromToContactSelected);
														break;
												case RecipientKinds.EmailAddress:
												default:
														subTextView.SetTextColor((AGraphics.Color)Global.ColorFromToEmailAddressSelected);
														break;
										}

										if (wasSelected)
										{
												if (recipient.Kind == RecipientKinds.Contact)
												{
														if (recipient.Guid.HasValue && recipient.Guid.Value != Guid.Empty)
														{
																var contactsResponse = await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.ForListByGuid, Guid = recipient.Guid });
																var contactForList = contactsResponse.ContactForList;
																if (contactForList != null)
																{
																		// The keyboard is hidden before the contact is
																		// shown.
																		Device.HideKeyboard(this);
																		await contactForList.Show();
																}
														}
												}

												if (recipient.Kind == RecipientKinds.User || recipient.Kind == RecipientKinds.UserGroup)
												{
														if (recipient.Guid.HasValue && recipient.Guid.Value != Guid.Empty)
														{
																var usersResponse = await Client.GetAsync(new UsersRequest { Kind = UsersRequestKinds.ForListByGuid, Guid = recipient.Guid });
																var userForList = usersResponse.UserForList;
																if (userForList != null)
																{
																		Device.HideKeyboard(this);
																		await userForList.Show();
																}
														}
												}
										}
								}
								else
								{
										subTextView.SetBackgroundColor((AGraphics.Color)Element.ColorBackground);
										switch (recipientsItem.Recipient.Kind)
										{
												case RecipientKinds.Category:
														subTextView.SetTextColor((AGraphics.Color)Global.ColorFromToCategory);
														break;
												case RecipientKinds.User:
														subTextView.SetTextColor((AGraphics.Color)Global.ColorFromToUserGroup);
														break;
												case RecipientKinds.UserGroup:
														subTextView.SetTextColor((AGraphics.Color)Global.ColorFromToUserGroup);
														break;
												case RecipientKinds.Contact:
														subTextView.SetTextColor((AGraphics.Color)Global.ColorFromToContact);
														break;
												case RecipientKinds.EmailAddress:
												default:
														subTextView.SetTextColor((AGraphics.Color)Global.ColorFromToEmailAddress);
														break;
										}
								}
						};

						layout.AddView(textView);

						return layout;
				}

				private DateTime lastFocusTime = DateTime.MinValue;
				private int oldHeight;

				void View.IOnFocusChangeListener.OnFocusChange(View v, bool hasFocus)
				{
						if (hasFocus)
						{
								// Registers the element as the list's focused element and notes
								// the time and the list's height. The loss handler below compares
								// against both.
								if (element != null && element.ElementList != null && typeof(IFocusableElement).IsAssignableFrom(element.GetType()) && ((IFocusableElement)element).CanFocus)
								{
										element.ElementList.FocusedElement = (IFocusableElement)element;
								}
								lastFocusTime = DateTime.Now;
								if (element != null && element.ElementList != null)
										oldHeight = element.ElementList.Height;
						}
						else
						{
								// Nach dem Focusieren eines anderen Elementes wird (unnötigerweise) auch das Layout neu erstellt.
								// In solchen Fällen unnötiges Neuaufspielen ignorieren
								if ((DateTime.Now - lastFocusTime).TotalMilliseconds <= 500 && Environment.StackTrace.Contains("OnLayout"))
								{
										if (element != null && element.ElementList != null && element.ElementList.Height < oldHeight)
										{
												oldHeight = element.ElementList.Height;
												App.RunOnUIThreadDelayed(() =>
												{
														if (element != null) element.Focus();
												}, 100);
										}
										return;
								}

								// A real focus loss copies the current tokens into the element's
								// field, which is also used while no view exists.
								element.recipients = Recipients;
						}
				}

				protected override Java.Lang.Object DefaultObject(string completionText)
				{
						// Text that passes the email check becomes an EmailAddress recipient with
						// empty Guid and empty name; anything else returns null.
						if (Email.IsValidEmailAddress(completionText))
								return new RecipientItem(new Recipient { Kind = RecipientKinds.EmailAddress, Guid = Guid.Empty, EmailAddress = completionText, Name = "" });
						else
								return null;
				}
		}

		/// <summary>
		/// Wraps a Recipient as a Java object so it can be held as a token and as an autocomplete
		/// item.
		/// </summary>
		public class RecipientItem : Java.Lang.Object
		{
				private Recipient recipient;
				public RecipientItem(Recipient recipient)
				{
						this.recipient = recipient;
				}

				public Recipient Recipient => recipient;

				/// <summary>
				/// The parameterless form includes the email address where the kind allows it.
				/// </summary>
				public override string ToString()
				{
						return ToString(true);
				}

				public string ToString(bool includeEmailAddress)
				{
						var name = recipient.FullName;
						var emailAddress = Core.Text.Trim(recipient.EmailAddress);

						// Users, user groups and categories never show an email address, whatever
						// the caller asks.
						if (recipient.Kind == RecipientKinds.User || recipient.Kind == RecipientKinds.UserGroup || recipient.Kind == RecipientKinds.Category)
								includeEmailAddress = false;

						// Gives the name, followed by the trimmed email address in parentheses
						// when allowed and non-empty. An empty name gives the email address alone.
						if (name.Length > 0)
						{
								if (includeEmailAddress && emailAddress.Length > 0) return name + " (" + emailAddress + ")"; else return name;
						}
						else
								return emailAddress;
				}
		}
}
