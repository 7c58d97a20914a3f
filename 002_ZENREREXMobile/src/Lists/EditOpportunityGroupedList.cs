/*
 * Builds an editable form for one opportunity and sends the user's changes back to the server.
 * GetElements fetches the opportunity details, either by the Guid of the opportunity passed in or,
 * for a new one, under a parent Guid. The opportunity it returns is kept as the baseline, and the
 * edit elements it creates are kept in fields. GetOpportunity reads those elements back into a
 * fresh copy. Modified and Save compare that copy against the baseline, so they depend on
 * GetElements having run and returned a non-null opportunity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile;
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Lists
{
	public class EditOpportunityGroupedList : EditGroupedList
	{
		private OpportunityBase					opportunityToLoad;
		private ContactBase						contactOrContactPersonForNewOpportunity;
		private Opportunity 					opportunity; 
		/// <summary>
		/// True only when no opportunity was passed to the constructor. It selects the create
		/// request in Save and focuses the description field in ActivateFirstElement.
		/// </summary>
		private bool							isNew;

		private TextEditElement					descriptionElement;
		private PickerEditElement				assignedToElement;
		private TextEditElement					notesElement;

		public EditOpportunityGroupedList (OpportunityBase opportunity, ContactBase contactOrContactPersonForNewOpportunity)
		{
			this.opportunityToLoad					= opportunity;
			this.contactOrContactPersonForNewOpportunity	= contactOrContactPersonForNewOpportunity;
			this.isNew							= opportunity == null;
		}

		protected override async Task<List<IElement>> GetElements ()
		{
			List<UserBase>	availableAssignedToValues;

			if (opportunityToLoad != null)
			{
				OpportunitiesResponse	response = await Client.GetAsync<OpportunitiesResponse> (new OpportunitiesRequest ()
				{
					Kind = OpportunitiesRequestKinds.GetOpportunityDetails,
					Guid = opportunityToLoad.Guid
				});

				opportunity  = response.Opportunity;

				availableAssignedToValues = response.AssignedToValues;
			}
			else
			{
				OpportunitiesResponse	response = await Client.GetAsync<OpportunitiesResponse> (new OpportunitiesRequest ()
				{
					Kind 	= OpportunitiesRequestKinds.GetOpportunityDetails,
					Parent	= contactOrContactPersonForNewOpportunity != null ? contactOrContactPersonForNewOpportunity.Guid : Client.User.Guid
				});

				opportunity  = response.Opportunity;

				availableAssignedToValues = response.AssignedToValues;
			}

			List<IElement>	result = new List<IElement> ();

			if (opportunity != null)
			{
				opportunity.LinkSubEntries ();

				result.Add (new HeaderElement (Localization.GetString ("General")));

				descriptionElement = new TextEditElement (Text.Trim (opportunity.Description), false, Localization.GetString ("Description"));
				result.Add (descriptionElement);

				assignedToElement = new PickerEditElement (Localization.GetString ("AssignedTo"), opportunity.AssignedTo, availableAssignedToValues)
				{
					Image 		= Client.ImageFromName ("UserGroup"),
					TextColor	= Color.ForegroundGray
				};
				result.Add (assignedToElement);
	
				// The contact section appears only when the loaded opportunity has a contact or
				// contact person. That element is not kept in a field, so it is never read back by
				// GetOpportunity.
				if (opportunity.ContactOrContactPerson != null)
				{
					result.Add (new HeaderElement (Localization.GetString ("ContactOrContactPerson")));
					result.Add (new ContactOrContactPersonElement (opportunity.ContactOrContactPerson));
				}

				result.Add (new HeaderElement (Localization.GetString ("Notes")));
				notesElement = new TextEditElement (Text.Trim (opportunity.Notes), true)
				{
					MaximumHeight = 0
				};
				result.Add (notesElement);
			}

			return result;
		}

		protected override void Dispose (bool disposing)
		{
			// GetOpportunity dereferences these fields, so Modified and Save must not be called
			// after disposal.
			descriptionElement				= null;
			assignedToElement				= null;
			notesElement					= null;

			base.Dispose (disposing);
		}

		protected override void ActivateFirstElement ()
		{
			if (isNew)
				FocusElement (descriptionElement);
		}

		/// <summary>
		/// Copies the baseline Guid and the current element values into a new Opportunity, setting
		/// only Guid, Description, AssignedTo and Notes.
		/// </summary>
		private Opportunity GetOpportunity ()
		{
			Opportunity		result = new Opportunity ();

			result.Guid			= opportunity.Guid;
			result.Description 	= descriptionElement.Text;
			// Any picker value that is not a UserBase, including null, is saved as no assignee.
			if (assignedToElement.Value is UserBase)
				result.AssignedTo = (UserBase) assignedToElement.Value;
			else
				result.AssignedTo = null;
			// Notes get their line breaks normalized and surrounding whitespace trimmed. Null
			// stays null, and the description is taken as typed.
			result.Notes 		= notesElement.Text != null ? Text.NormalizeLineBreaks (notesElement.Text).Trim () : null;
				
			return result;
		}

		public override bool Modified
		{
			get
			{
				return IsDifferent (opportunity, GetOpportunity ());
			}
		}

		public override async Task<bool> Save ()
		{
			bool					anyValueModified;
			// If GetDifferences reports nothing changed, Save returns success without contacting
			// the server.
			Opportunity 	  		differences = (Opportunity) GetDifferences (opportunity, GetOpportunity (), isNew, out anyValueModified);

			if (!anyValueModified)
				return true;

			OpportunitiesActionsResponse	response = await Client.PostOrGetAsync<OpportunitiesActionsResponse> (new OpportunitiesActionsRequest ()
			{
				Kind 		= isNew ? OpportunitiesActionsRequestKinds.CreateOpportunity : OpportunitiesActionsRequestKinds.ModifyOpportunity,
				Opportunity = differences
			});

			if (response.Ok)
			{
				// The refresh is raised only when the server sends back the saved opportunity. Ok
				// alone still counts as success.
				if (response.Opportunity != null)
					await Refreshs.InvokeRefreshOpportunity (response.Opportunity, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons);

				return true;
			}
			else
			{
				// On failure the server's error text is stored for the caller, and false is
				// returned.
				saveErrorMessage = response.Error;

				return false;
			}
		}
	}
}
