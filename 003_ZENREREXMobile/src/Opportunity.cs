/*
 * Models sales opportunities. OpportunityBase holds the description and dates and links itself to
 * reminders, appointments, tasks and projects through explicit interface members that report the
 * Opportunity kind and its Guid, falling back to Guid.Empty. Opportunity adds budget with its
 * currency, probability, state, phase, assignee and contact. Show, Edit and New only raise static
 * handlers and do nothing when none is registered. A single Delete wraps the object in an
 * Opportunities list, whose Delete confirms with the user, posts one delete request carrying every
 * known Guid and, once the server accepts it, raises a removal refresh for each entry.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZENREREX.Mobile.Server;
using Core = ZENREREX.Core;

namespace ZENREREX.Mobile
{
    public class Opportunity : OpportunityBase
	{
		[Association]
		public ContactForList ContactOrContactPerson { get; set; }
		[Association]
		public UserBase AssignedTo { get; set; }
		public double? Budget { get; set; }
		[Association]
		public Currency BudgetCurrency { get; set; }
		public float? Probability { get; set; }
		[Association]
		public OpportunityState State { get; set; }
		[Association]
		public OpportunityPhase Phase { get; set; }
		public bool? Closed { get; set; }
		public string Notes { get; set; }
		
		public void LinkSubEntries()
		{
		}
		
		public delegate Task NewOpportunityEventHandler(ContactBase contactOrContactPerson);
		/// <summary>
		/// Being a public field instead of an event, assigning it drops any previous handler, and
		/// any code can call it.
		/// </summary>
		public static NewOpportunityEventHandler NewOpportunity;
		
		/// <summary>
		/// Opens creation with no contact or contact person passed.
		/// </summary>
		public static async Task New()
		{
			await New(null);
		}
		
		public static async Task New(Mobile.ContactBase contactOrContactPerson)
		{
			if (NewOpportunity != null) await NewOpportunity(contactOrContactPerson);
		}
	}

	public class OpportunityBase : ObjectWithImageBase, IReminderLinkedObject, IAppointmentLinkedObject, ITaskLinkedObject, IProjectLinkedObject
	{
		public string Description { get; set; }
		public DateTime? Date { get; set; }
		public DateTime? PlannedDate { get; set; }
		[IgnoreDifference]
		public bool? CanModify { get; set; }
		[IgnoreDifference]
		public bool? CanDelete { get; set; }

		[IgnoreDataMember]
		ReminderLinkedObjectTypes IReminderLinkedObject.Type { get { return ReminderLinkedObjectTypes.Opportunity; } }
		[IgnoreDataMember]
		Guid IReminderLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

		[IgnoreDataMember]
		AppointmentLinkedObjectTypes IAppointmentLinkedObject.Type { get { return AppointmentLinkedObjectTypes.Opportunity; } }
		[IgnoreDataMember]
		Guid IAppointmentLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

		[IgnoreDataMember]
		TaskLinkedObjectTypes ITaskLinkedObject.Type { get { return TaskLinkedObjectTypes.Opportunity; } }
		[IgnoreDataMember]
		Guid ITaskLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

		[IgnoreDataMember]
		ProjectLinkedObjectTypes IProjectLinkedObject.Type { get { return ProjectLinkedObjectTypes.Opportunity; } }
		[IgnoreDataMember]
		Guid IProjectLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }
		
		#region Show

		public delegate Task ShowOpportunityEventHandler(OpportunityBase opportunity, Core.UI.IElement showForElement);
		public static event ShowOpportunityEventHandler ShowOpportunity;

		public async Task Show()
		{
			await Show(null);
		}
		
		public async Task Show(Core.UI.IElement showForElement)
		{
			// If several handlers are attached, all run but only the Task from the last one is
			// awaited.
			if (ShowOpportunity != null) await ShowOpportunity(this, showForElement);
		}
		
		#endregion
		
		#region Edit

		public delegate Task EditOpportunityEventHandler(OpportunityBase opportunity);
		public static event EditOpportunityEventHandler EditOpportunity;

		public async Task Edit()
		{
			if (EditOpportunity != null) await EditOpportunity(this);
		}
		
		#endregion
		
		#region Delete

		/// <summary>
		/// Routes through the list so one and many opportunities use the same dialog and request.
		/// </summary>
		public async Task<bool> Delete()
		{
			Opportunities opportunities = new Opportunities();
			opportunities.Add(this);

			return await opportunities.Delete();
		}

		#endregion
		
		public override string ToString()
		{
			// The text form is only the trimmed description, with no number prefix.
			return Core.Text.Trim(Description);
		}
	}

	public class OpportunityForList : OpportunityBase
	{
	}
	
	public class Opportunities : List<OpportunityBase>
	{
		public async Task<bool> Delete()
		{
			// An empty list returns false before any dialog appears.
			if (this.Count == 0) return false;
			
			List<Guid> guids = new List<Guid>();
			foreach (OpportunityBase opportunity in this)
			{
				// Entries without a Guid are skipped for the request but still decide the singular
				// or plural dialog text.
				if (opportunity.Guid != null) guids.Add(opportunity.Guid.Value);
			}
			
			bool doDelete;
			
			string title;
			string message;

			if (this.Count == 1)
			{
				title = Core.Localization.GetString((System.Reflection.Assembly)null, "DeleteOpportunity");
				message = Core.Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteOpportunity");
			}
			else
			{
				title = Core.Localization.GetString((System.Reflection.Assembly)null, "DeleteOpportunities");
				message = Core.Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteOpportunities");
			}
			
			// Only a Yes answer proceeds; any other result ends with false and sends no request.
			if (await Core.UI.MessageDialog.Show(title, message, Core.UI.MessageDialog.DialogButtons.YesNo) == Core.UI.MessageDialog.DialogResult.Yes) doDelete = true;
			else doDelete = false;
			
			if (doDelete)
			{
				OpportunitiesActionsResponse response = await Client.PostOrGetAsync<OpportunitiesActionsResponse>(new OpportunitiesActionsRequest
					{
						Kind = OpportunitiesActionsRequestKinds.Delete,
						Guids = guids
					});
			
				// Removal refreshes are raised one after another, each awaited, and only once the
				// server has accepted the delete.
				if (response.Ok)
				{
					foreach (OpportunityBase opportunity in this)
					{
						if (opportunity.Guid != null) await Refreshs.InvokeRemoveOpportunity(opportunity.Guid.Value);
					}
					
					return true;
				}
				else return false;
			}
			else return false;
		}
	}
}
