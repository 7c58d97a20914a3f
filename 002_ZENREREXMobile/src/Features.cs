namespace ZENREREX.Mobile
{
    /// <summary>
    ///     Display certain functionality in mobile app. Set to false if the feature should be deactivated in app.
    /// </summary>
    public static class Features
    {
        /// <summary>
        /// Flags written with =&gt; read Client.ServerBuild on every access, so they follow
        /// whichever server is in use. The get-only flags are fixed once the class initializes. At
        /// build 170 the project flags are true and CopyContactsAsLinks is false; at 183 and above
        /// both are true. No flag here is derived from its module flag: ModuleCampaigns is false
        /// while ContactsCampaigns and ShowCampaigns are true, and AddToProjects is true whatever
        /// the build.
        /// </summary>
        public static bool SimulateReleaseModeInDebugMode = true;

        // Module MyZENREREX

        /// <summary>
        ///     Module MyZENREREX
        /// </summary>
        public static bool ModuleMyZENREREX { get; } = true;

        /// <summary>
        ///     Contacts/Reminders
        /// </summary>
        public static bool ContactsReminders { get; } = true;

        /// <summary>
        ///     Add reminders.
        /// </summary>
        public static bool AddReminders { get; } = true;

        /// <summary>
        ///     Show reminders.
        /// </summary>
        public static bool ShowReminders { get; } = true;

        /// <summary>
        ///     Modify reminders.
        /// </summary>
        public static bool ModifyReminders { get; } = true;

        /// <summary>
        ///     Delete reminders.
        /// </summary>
        public static bool DeleteReminders { get; } = true;

        // Module Contacts

        /// <summary>
        ///     Module Contacts
        /// </summary>
        public static bool ModuleContacts { get; } = true;

        /// <summary>
        ///     Add contacts/contact persons and add them to projects.
        /// </summary>
        public static bool AddContactsOrContactPersons { get; } = true;

        /// <summary>
        ///     Show contacts/contact persons.
        /// </summary>
        public static bool ShowContactsOrContactPersons { get; } = true;

        /// <summary>
        ///     Modify contacts/contact persons.
        /// </summary>
        public static bool ModifyContactsOrContactPersons { get; } = true;

        /// <summary>
        ///     Copy contacts as linked.
        /// </summary>
        public static bool CopyContactsAsLinks => Client.ServerBuild >= 183;

        /// <summary>
        ///     Move contacts.
        /// </summary>
        public static bool MoveContacts { get; } = true;

        /// <summary>
        ///     Delete contacts.
        /// </summary>
        public static bool DeleteContacts { get; } = true;

        /// <summary>
        ///     Delete contact persons.
        /// </summary>
        public static bool DeleteContactPersons { get; } = true;

        /// <summary>
        ///     Contacts/History entries
        /// </summary>
        public static bool ContactsHistoryEntries { get; } = true;

        /// <summary>
        ///     Add history entries.
        /// </summary>
        public static bool AddHistoryEntries { get; } = true;

        /// <summary>
        ///     Show history entries.
        /// </summary>
        public static bool ShowHistoryEntries { get; } = true;

        /// <summary>
        ///     Modify history entries.
        /// </summary>
        public static bool ModifyHistoryEntries { get; } = true;

        /// <summary>
        ///     Delete history entries.
        /// </summary>
        public static bool DeleteHistoryEntries { get; } = true;

        /// <summary>
        ///     Contacts/ERP 
        /// </summary>
        public static bool ContactsERP { get; } = true;

        // Module Messages

        /// <summary>
        ///     Module Messages
        /// </summary>
        public static bool ModuleMessages { get; } = true;

        /// <summary>
        ///     Contacts/Messages
        /// </summary>
        public static bool ContactsMessages { get; } = true;

        /// <summary>
        ///     Projects/Messages
        /// </summary>
        public static bool ProjectsMessages { get; } = true;

        /// <summary>
        ///     New short messages.
        /// </summary>
        public static bool NewShortMessages { get; } = true;

        /// <summary>
        ///     New emails (having confirmed or trusted credentials).
        /// </summary>
        public static bool NewEmails { get; } = true;

        /// <summary>
        ///     Show messages.
        /// </summary>
        public static bool ShowMessages { get; } = true;

        /// <summary>
        ///     Modify messages.
        /// </summary>
        public static bool ModifyMessages { get; } = true;

        /// <summary>
        ///     Move messages to users or public folder, archive messages.
        /// </summary>
        public static bool MoveMessages { get; } = true;

        /// <summary>
        ///     Approve messages.
        /// </summary>
        public static bool ApproveMessages { get; } = true;

        /// <summary>
        ///     Mark messages as trusted.
        /// </summary>
        public static bool MarkMessagesAsTrusted { get; } = true;

        /// <summary>
        ///     Print messages.
        /// </summary>
        public static bool PrintMessages { get; } = true;

        /// <summary>
        ///     Delete messages.
        /// </summary>
        public static bool DeleteMessages { get; } = true;

        // Module Documents

        /// <summary>
        ///     Module Documents
        /// </summary>
        public static bool ModuleDocuments { get; } = true;

        /// <summary>
        ///     Contacts/Documents
        /// </summary>
        public static bool ContactsDocuments { get; } = true;

        /// <summary>
        ///     Projects/Documents
        /// </summary>
        public static bool ProjectsDocuments { get; } = true;

        /// <summary>
        ///     Add documents.
        /// </summary>
        public static bool AddDocuments { get; } = true;

        /// <summary>
        ///     Show documents.
        /// </summary>
        public static bool ShowDocuments { get; } = true;

        /// <summary>
        ///     Modify documents.
        /// </summary>
        public static bool ModifyDocuments { get; } = true;

        /// <summary>
        ///     Move documents to users or public folder, archive documents.
        /// </summary>
        public static bool MoveDocuments { get; } = true;

        /// <summary>
        ///     Delete documents.
        /// </summary>
        public static bool DeleteDocuments { get; } = true;

        // Module Appointments

        /// <summary>
        ///     Module Appointments
        /// </summary>
        public static bool ModuleAppointments { get; } = true;

        /// <summary>
        ///     Contacts/Appointments
        /// </summary>
        public static bool ContactsAppointments { get; } = true;

        /// <summary>
        ///     Add appointments.
        /// </summary>
        public static bool AddAppointments { get; } = true;

        /// <summary>
        ///     Show appointments.
        /// </summary>
        public static bool ShowAppointments { get; } = true;

        /// <summary>
        ///     Modify appointments.
        /// </summary>
        public static bool ModifyAppointments { get; } = true;

        /// <summary>
        ///     Delete appointments.
        /// </summary>
        public static bool DeleteAppointments { get; } = true;

        // Module Tasks

        /// <summary>
        ///     Module Tasks
        /// </summary>
        public static bool ModuleTasks { get; } = true;

        /// <summary>
        ///     Contacts/Tasks
        /// </summary>
        public static bool ContactsTasks { get; } = true;

        /// <summary>
        ///     Projects/Tasks
        /// </summary>
        public static bool ProjectsTasks { get; } = true;

        /// <summary>
        ///     Add tasks.
        /// </summary>
        public static bool AddTasks { get; } = true;

        /// <summary>
        ///     Show tasks.
        /// </summary>
        public static bool ShowTasks { get; } = true;

        /// <summary>
        ///     Modify tasks.
        /// </summary>
        public static bool ModifyTasks { get; } = true;

        /// <summary>
        ///     Move tasks.
        /// </summary>
        public static bool MoveTasks { get; } = true;

        /// <summary>
        ///     Delete tasks.
        /// </summary>
        public static bool DeleteTasks { get; } = true;

        // Module Campaigns

        /// <summary>
        ///     Module Campaigns
        /// </summary>
        public static bool ModuleCampaigns { get; } = false;

        /// <summary>
        ///     Contacts/Campaigns
        /// </summary>
        public static bool ContactsCampaigns { get; } = true;

        /// <summary>
        ///     Add campaigns.
        /// </summary>
        public static bool AddCampaigns { get; } = false;

        /// <summary>
        ///     Show campaigns.
        /// </summary>
        public static bool ShowCampaigns { get; } = true;

        /// <summary>
        ///     Modify campaigns.
        /// </summary>
        public static bool ModifyCampaigns { get; } = false;

        /// <summary>
        ///     Delete campaigns.
        /// </summary>
        public static bool DeleteCampaigns { get; } = false;

        /// <summary>
        ///     Show campaign history entries.
        /// </summary>
        public static bool ShowCampaignHistoryEntries { get; } = false;

        /// <summary>
        ///     Modify campaign history entries.
        /// </summary>
        public static bool ModifyCampaignHistoryEntries { get; } = false;

        /// <summary>
        ///     Delete campaign history entries.
        /// </summary>
        public static bool DeleteCampaignHistoryEntries { get; } = false;

        /// <summary>
        ///     Show campaign members (this includes domain and email data for contacts and contact persons).
        /// </summary>
        public static bool ShowCampaignMembers { get; } = false;

        /// <summary>
        ///     Modify campaign members.
        /// </summary>
        public static bool ModifyCampaignMembers { get; } = false;

        /// <summary>
        ///     Delete campaign members.
        /// </summary>
        public static bool DeleteCampaignMembers { get; } = false;

        // Module Tickets

        /// <summary>
        ///     Module Tickets
        /// </summary>
        public static bool ModuleTickets { get; } = false;

        /// <summary>
        ///     Contacts/Tickets
        /// </summary>
        public static bool ContactsTickets { get; } = false;

        /// <summary>
        ///     Add tickets.
        /// </summary>
        public static bool AddTickets { get; } = false;

        /// <summary>
        ///     Show tickets.
        /// </summary>
        public static bool ShowTickets { get; } = false;

        /// <summary>
        ///     Modify tickets.
        /// </summary>
        public static bool ModifyTickets { get; } = false;

        /// <summary>
        ///     Delete tickets.
        /// </summary>
        public static bool DeleteTickets { get; } = false;


        // Module Projects

        /// <summary>
        ///     Module Projects
        /// </summary>
        public static bool ModuleProjects => Client.ServerBuild >= 160;

        /// <summary>
        ///     Contacts/Projects
        /// </summary>
        public static bool ContactsProjects => Client.ServerBuild >= 160;

        /// <summary>
        ///     Add projects.
        /// </summary>
        public static bool AddProjects => Client.ServerBuild >= 160;

        /// <summary>
        ///     Show project.
        /// </summary>
        public static bool ShowProjects => Client.ServerBuild >= 160;

        /// <summary>
        ///     Modify projects.
        /// </summary>
        public static bool ModifyProjects => Client.ServerBuild >= 160;

        /// <summary>
        ///     Delete projects.
        /// </summary>
        public static bool DeleteProjects => Client.ServerBuild >= 160;

        /// <summary>
        ///     Add to projects.
        /// </summary>
        public static bool AddToProjects { get; } = true;


        // Module Opportunities

        /// <summary>
        ///     Module Opportunities
        /// </summary>
        public static bool ModuleOpportunities { get; } = false;

        /// <summary>
        ///     Contacts/Opportunities
        /// </summary>
        public static bool ContactsOpportunities { get; } = false;

        /// <summary>
        ///     Add opportunities.
        /// </summary>
        public static bool AddOpportunities { get; } = false;

        /// <summary>
        ///     Show opportunities.
        /// </summary>
        public static bool ShowOpportunities { get; } = false;

        /// <summary>
        ///     Modify opportunities.
        /// </summary>
        public static bool ModifyOpportunities { get; } = false;

        /// <summary>
        ///     Delete opportunities.
        /// </summary>
        public static bool DeleteOpportunities { get; } = false;

        // Module Offers

        /// <summary>
        ///     Module Offers
        /// </summary>
        public static bool ModuleOffers { get; } = false;

        /// <summary>
        ///     Contacts/Offers
        /// </summary>
        public static bool ContactsOffers { get; } = false;

        /// <summary>
        ///     Add offers.
        /// </summary>
        public static bool AddOffers { get; } = false;

        /// <summary>
        ///     Show offers.
        /// </summary>
        public static bool ShowOffers { get; } = false;

        /// <summary>
        ///     Modify offers.
        /// </summary>
        public static bool ModifyOffers { get; } = false;

        /// <summary>
        ///     Delete offers.
        /// </summary>
        public static bool DeleteOffers { get; } = false;

        // Module Orders

        /// <summary>
        ///     Module Orders
        /// </summary>
        public static bool ModuleOrders { get; } = false;

        /// <summary>
        ///     Contacts/Orders
        /// </summary>
        public static bool ContactsOrders { get; } = false;

        /// <summary>
        ///     Add orders.
        /// </summary>
        public static bool AddOrders { get; } = false;

        /// <summary>
        ///     Show orders.
        /// </summary>
        public static bool ShowOrders { get; } = false;

        /// <summary>
        ///     Modify orders.
        /// </summary>
        public static bool ModifyOrders { get; } = false;

        /// <summary>
        ///     Delete orders.
        /// </summary>
        public static bool DeleteOrders { get; } = false;

        // Module Users

        /// <summary>
        ///     Module Users
        /// </summary>
        public static bool ModuleUsers { get; } = true;

        /// <summary>
        ///     Show user states.
        /// </summary>
        public static bool ShowUserStates { get; } = true;

        /// <summary>
        ///     Show users or groups.
        /// </summary>
        public static bool ShowUsersOrGroups { get; } = true;
    }
}
