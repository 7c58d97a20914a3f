/*
 * Performs bulk actions on a list of appointments: mark done, mark not done, change the user's
 * participant state, and delete. Each action collects the Guids of items that have one and sends a
 * single AppointmentsActionsRequest of the matching kind through Client.PostOrGetAsync. Only when
 * the response reports Ok does it update the local items and raise a refresh or removal per item
 * through Refreshs. In the three update actions, items without a Guid are left out of the request
 * but still get their local field changed on success. Each action returns false for an empty list,
 * a non-Ok response or, for delete, a declined confirmation.
 */
using ZENREREX.Mobile.Server;
using MessageDialog = ZENREREX.Core.UI.MessageDialog;

namespace ZENREREX.Mobile
{

    ///<summary>Represents a list of multiple appointments.</summary>
    public class Appointments : List<AppointmentBase>
    {
        public async Task<bool> MarkAsDone()
        {
            // An empty list sends nothing and reports false.
            if (Count == 0) return false;

            var guids = new List<Guid>();
            var someNotDone = false;            
            foreach (var e in this)
            {
                if (e.Guid != null) guids.Add(e.Guid.Value);
                // The test is != true, so Done == null counts as not done as well as false.
                if (e.Done != true) someNotDone = true;
            }
            // If every item already has Done == true, no request is made and false is returned.
            if (!someNotDone) return false;

            // Guids covers every item that has one, including items already done, so the server
            // gets the whole selection.
            var result = await Client.PostOrGetAsync<AppointmentsActionsResponse>(new AppointmentsActionsRequest
            {
                Kind = AppointmentsActionsRequestKinds.MarkAsDone,
                Guids = guids
            });
            if (result.Ok)
            {
                foreach (var e in this)
                {
                    e.Done = true;
                    // Each refresh is awaited in turn, so the items are refreshed one after
                    // another.
                    if (e.Guid != null) await Refreshs.InvokeRefreshAppointment(e.Guid.Value);
                }
                return true;
            }
            return false;
        }

        public async Task<bool> MarkAsNotDone()
        {
            if (Count == 0) return false;

            var guids = new List<Guid>();
            var someDone = false;
            foreach (var e in this)
            {
                if (e.Guid != null) guids.Add(e.Guid.Value);
                // Only Done == true counts here, so a list whose items are all null or false
                // returns false without a request.
                if (e.Done == true) someDone = true;
            }
            if (!someDone) return false;

            var result = await Client.PostOrGetAsync<AppointmentsActionsResponse>(new AppointmentsActionsRequest
            {
                Kind = AppointmentsActionsRequestKinds.MarkAsNotDone,
                Guids = guids
            });
            if (result.Ok)
            {
                foreach (var e in this)
                {
                    e.Done = false;
                    if (e.Guid != null) await Refreshs.InvokeRefreshAppointment(e.Guid.Value);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Unlike the done actions, this does not check current values: the request is sent even if
        /// every item already has this state.
        /// </summary>
        public async Task<bool> ChangeState(AppointmentParticipantStates state)
        {
            if (Count == 0) return false;

            var guids = new List<Guid>();
            foreach (var e in this)
            {
                if (e.Guid != null) guids.Add(e.Guid.Value);
            }

            var result = await Client.PostOrGetAsync<AppointmentsActionsResponse>(new AppointmentsActionsRequest
            {
                Kind = AppointmentsActionsRequestKinds.ChangeState,
                Guids = guids,
                State = state
            });
            if (result.Ok)
            {
                foreach (var e in this)
                {
                    e.StateOfUser = state;
                    if (e.Guid != null) await Refreshs.InvokeRefreshAppointment(e.Guid.Value);
                }
                return true;
            }
            return false;

        }

        public async Task<bool> Delete()
        {
            if (Count == 0) return false;

            var guids = new List<Guid>();
            foreach (var e in this)
            {
                if (e.Guid != null) guids.Add(e.Guid.Value);
            }

            string header;
            string text;
            // The singular or plural wording is chosen by Count, which includes items without a
            // Guid.
            if (Count == 1)
            {
                header = Core.Localization.GetString("DeleteAppointment");
                text = Core.Localization.GetString("ConfirmDeleteAppointment");
            }
            else
            {
                header = Core.Localization.GetString("DeleteAppointments");
                text = Core.Localization.GetString("ConfirmDeleteAppointments");
            }

            // Nothing is sent unless the user picks Yes; any other dialog result returns false.
            if (await MessageDialog.Show(header, text, MessageDialog.DialogButtons.YesNo) == MessageDialog.DialogResult.Yes)
            {
                var result = await Client.PostOrGetAsync<AppointmentsActionsResponse>(new AppointmentsActionsRequest
                {
                    Kind = AppointmentsActionsRequestKinds.Delete,
                    Guids = guids
                });

                if (result.Ok)
                {
                    foreach (var e in this)
                    {
                        // Items stay in this list; only a removal notice is raised for each Guid.
                        if (e.Guid != null) await Refreshs.InvokeRemoveAppointment(e.Guid.Value);
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

    }

}
