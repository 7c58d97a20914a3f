/*
 * Keeps the app's user preferences in static fields. The static constructor loads them once from a
 * name=value text file in the application directory. Every property setter acts only when the
 * value actually changes, then rewrites the whole file through SaveSettings. Some setters also
 * refresh MainActivity or raise an event. The nested Messages class exposes its fields as
 * internal, so the outer loader and writer can read and set them directly. On load, unknown keys
 * and lines without "=" are skipped, and two settings also accept an older key name.
 */
using System;
using System.IO;

namespace ZENREREX.Mobile
{
    public static class Settings
    {
        /// <summary>
        /// Stored in the file as its short number. For example, Small is saved as "Scale=2". On
        /// load, Enum.Parse accepts either "2" or "Small".
        /// </summary>
        public enum Scales : short
        {
            Normal = 1,
            Small = 2,
            ExtraSmall = 3
        }

        /// <summary>
        /// Appended directly to Core.IO.ApplicationDirectory, so that directory string must end
        /// with a path separator.
        /// </summary>
        private static string fileName = "Settings.DAT";

        /// <summary>
        /// These initial values are the defaults whenever the file is missing or lacks a key. They
        /// are set before the static constructor body overwrites them from the file.
        /// </summary>
        private static bool useFingerprint = false;
        private static bool needsLoginOnReactivation = false;
        private static bool hideTitleBar = false;
        private static bool hideFab = false;
        private static Scales scale = Scales.Normal;
        private static bool pushNotifications = true;
        /// <summary>
        /// Null means no token is known, and in that case SaveSettings writes no
        /// PushNotificationsToken line.
        /// </summary>
        private static string pushNotificationsToken = null;
        /// <summary>
        /// The tablet-dependent defaults are read once, when the type is first used.
        /// </summary>
        private static bool useTabletMode = Core.Device.IsTablet;
        private static bool openDefaultCategory = Core.Device.IsTablet;
        private static bool overviewShowBirthdays = true;
        private static bool overviewShowTasks = true;
        private static bool calendarShowDoneAppointments = false;
        private static bool calendarShowReminders = true;
        private static bool calendarShowBirthdays = true;
        private static bool calendarShowTasks = false;
        private static bool documentsGroupByKeywords = false;
        private static bool contactDocumentsGroupByCategory = false;
        private static bool contactDocumentsGroupByKeywords = false;

        /// <summary>
        /// Runs once, before the first access to any Settings member, so every getter sees the
        /// loaded values.
        /// </summary>
        static Settings()
        {
            if (File.Exists(Core.IO.ApplicationDirectory + fileName))
            {
                using (StreamReader reader = new StreamReader(Core.IO.ApplicationDirectory + fileName))
                {
                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        line = Core.Text.Trim(line);
                        // Only the first "=" splits the line, so values may contain "=". For
                        // example, "PushNotificationsToken=ab=c" gives the name
                        // "PushNotificationsToken" and the value "ab=c".
                        int pos = line.IndexOf('=');
                        if (pos != -1)
                        {
                            string name = line.Substring(0, pos);
                            string val = line.Substring(pos + 1);
                            // The older key names UseTouchId and HideNavigationBar are still read,
                            // but SaveSettings writes only the current names.
                            if (name == "UseFingerprint" || name == "UseTouchId")
                                useFingerprint = val == "1";
                            if (name == "NeedsLoginOnReactivation")
                                needsLoginOnReactivation = val == "1";
                            if (name == "HideTitleBar" || name == "HideNavigationBar")
                                hideTitleBar = val == "1";
                            if (name == "HideFab")
                                hideFab = val == "1";
                            if (name == "Scale")
                            {
                                try
                                {
                                    scale = (Scales)Enum.Parse(typeof(Scales), val);
                                }
                                catch { scale = Scales.Normal; }
                            }
                            if (name == "PushNotifications")
                                pushNotifications = val == "1";
                            if (name == "PushNotificationsToken")
                                pushNotificationsToken = val;
                            if (name == "UseTabletMode")
                                useTabletMode = val == "1";
                            if (name == "OpenDefaultCategory")
                                openDefaultCategory = val == "1";
                            if (name == "Messages.ShowUnreadCategory")
                                Messages.showUnreadCategory = val == "1";
                            if (name == "Messages.AutoExpandCategories")
                                Messages.autoExpandCategories = val == "1";
                            if (name == "Messages.UseDefaultTemplate")
                                Messages.useDefaultTemplate = val == "1";
                            if (name == "OverviewShowBirthdays")
                                overviewShowBirthdays = val == "1";
                            if (name == "OverviewShowTasks")
                                overviewShowTasks = val == "1";
                            if (name == "AppointmentsShowDoneAppointments")
                                calendarShowDoneAppointments = val == "1";
                            if (name == "AppointmentsShowReminders")
                                calendarShowReminders = val == "1";
                            if (name == "AppointmentsShowBirthdays")
                                calendarShowBirthdays = val == "1";
                            if (name == "AppointmentsShowTasks")
                                calendarShowTasks = val == "1";
                            if (name == "DocumentsGroupByKeywords")
                                documentsGroupByKeywords = val == "1";
                            if (name == "ContactDocumentsGroupByCategory")
                                contactDocumentsGroupByCategory = val == "1";
                            if (name == "ContactDocumentsGroupByKeywords")
                                contactDocumentsGroupByKeywords = val == "1";
                        }
                        // Keys are matched with independent if statements, so a duplicated key
                        // lets its last line win.
                        line = reader.ReadLine();
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the whole file (append is false) with every key in a fixed order, using "1" or
        /// "0" for flags. Any I/O exception reaches the caller of the setter that triggered the
        /// save.
        /// </summary>
        private static void SaveSettings()
        {
            using (StreamWriter writer = new StreamWriter(Core.IO.ApplicationDirectory + fileName, false))
            {
                writer.WriteLine("UseFingerprint=" + (useFingerprint ? "1" : "0"));
                writer.WriteLine("NeedsLoginOnReactivation=" + (needsLoginOnReactivation ? "1" : "0"));
                writer.WriteLine("HideTitleBar=" + (hideTitleBar ? "1" : "0"));
                writer.WriteLine("HideFab=" + (hideFab ? "1" : "0"));
                writer.WriteLine("Scale=" + ((short)scale).ToString());
                writer.WriteLine("PushNotifications=" + (pushNotifications ? "1" : "0"));
                if (pushNotificationsToken != null)
                    writer.WriteLine("PushNotificationsToken=" + pushNotificationsToken);
                writer.WriteLine("UseTabletMode=" + (useTabletMode ? "1" : "0"));
                writer.WriteLine("OpenDefaultCategory=" + (openDefaultCategory ? "1" : "0"));
                writer.WriteLine("Messages.ShowUnreadCategory=" + (Messages.showUnreadCategory ? "1" : "0"));
                writer.WriteLine("Messages.AutoExpandCategories=" + (Messages.autoExpandCategories ? "1" : "0"));
                writer.WriteLine("Messages.UseDefaultTemplate=" + (Messages.useDefaultTemplate ? "1" : "0"));
                writer.WriteLine("OverviewShowBirthdays=" + (overviewShowBirthdays ? "1" : "0"));
                writer.WriteLine("OverviewShowTasks=" + (overviewShowTasks ? "1" : "0"));
                writer.WriteLine("AppointmentsShowDoneAppointments=" + (calendarShowDoneAppointments ? "1" : "0"));
                writer.WriteLine("AppointmentsShowReminders=" + (calendarShowReminders ? "1" : "0"));
                writer.WriteLine("AppointmentsShowBirthdays=" + (calendarShowBirthdays ? "1" : "0"));
                writer.WriteLine("AppointmentsShowTasks=" + (calendarShowTasks ? "1" : "0"));
                writer.WriteLine("DocumentsGroupByKeywords=" + (documentsGroupByKeywords ? "1" : "0"));
                writer.WriteLine("ContactDocumentsGroupByCategory=" + (contactDocumentsGroupByCategory ? "1" : "0"));
                writer.WriteLine("ContactDocumentsGroupByKeywords=" + (contactDocumentsGroupByKeywords ? "1" : "0"));
            }
        }
        
        public static bool UseFingerprint
        {
            get { return useFingerprint; }
            set
            {
                // Each setter follows this pattern: assigning the current value again does nothing
                // and causes no file write.
                if (useFingerprint != value)
                {
                    useFingerprint = value;
                    SaveSettings();
                }
            }
        }

        public static bool NeedsLoginOnReactivation
        {
            get { return needsLoginOnReactivation; }
            set
            {
                if (needsLoginOnReactivation != value)
                {
                    needsLoginOnReactivation = value;
                    SaveSettings();
                }
            }
        }

        public static bool HideTitleBar
        {
            // On tablets the title bar is always reported as shown, whatever value is stored. The
            // stored flag is still saved and returns on a phone.
            get { return !Core.Device.IsTablet && hideTitleBar; }
            set
            {
                if (hideTitleBar != value)
                {
                    hideTitleBar = value;
                    // The activity refreshes its layout before the file is written, so the screen
                    // changes even if saving fails.
                    MainActivity.Instance.UpdateHideTitleBar();
                    SaveSettings();
                }
            }
        }

        public static bool HideFab
        {
            get { return hideFab; }
            set
            {
                if (hideFab != value)
                {
                    hideFab = value;
                    // The FAB flag also goes through UpdateHideTitleBar to refresh the layout.
                    MainActivity.Instance.UpdateHideTitleBar();
                    SaveSettings();
                }
            }
        }

        public static Scales Scale
        {
            get { return scale; }
            set
            {
                if (scale != value)
                {
                    scale = value;
                    SaveSettings();
                }
            }
        }

        public static bool PushNotifications
        {
            get { return pushNotifications; }
            set
            {
                if (pushNotifications != value)
                {
                    pushNotifications = value;
                    // Push registration is redone as soon as the flag changes, before it is saved.
                    MainActivity.RegisterForPushNotifications();
                    SaveSettings();
                }
            }
        }

        public static string PushNotificationsToken
        {
            get { return pushNotificationsToken; }
            set
            {
                // Strings are compared by value here. Setting null removes the token line at the
                // next save.
                if (pushNotificationsToken != value)
                {
                    pushNotificationsToken = value;
                    SaveSettings();
                }
            }
        }

        public static bool UseTabletMode
        {
            get { return useTabletMode; }
            set
            {
                if (useTabletMode != value)
                {
                    useTabletMode = value;
                    SaveSettings();
                }
            }
        }

        public static bool OpenDefaultCategory
        {
            get { return openDefaultCategory; }
            set
            {
                if (openDefaultCategory != value)
                {
                    openDefaultCategory = value;
                    SaveSettings();
                }
            }
        }

        /// <summary>
        /// Message-list options, grouped under their own class but persisted in the same file with
        /// a "Messages." key prefix.
        /// </summary>
        public static class Messages
        {
            /// <summary>
            /// Raised with a null sender, because the setting is static.
            /// </summary>
            public static event EventHandler ShowUnreadCategoryChanged;

            /// <summary>
            /// Internal so the outer static constructor and SaveSettings can reach it without going
            /// through the property.
            /// </summary>
            internal static bool showUnreadCategory = true;
            public static bool ShowUnreadCategory
            {
                get { return showUnreadCategory; }
                set
                {
                    if (showUnreadCategory != value)
                    {
                        showUnreadCategory = value;
                        SaveSettings();
                        // Raised only after the field and the file are updated, so handlers
                        // reading ShowUnreadCategory see the new value.
                        ShowUnreadCategoryChanged?.Invoke(null, EventArgs.Empty);
                    }
                }
            }

            internal static bool autoExpandCategories = false;
            public static bool AutoExpandCategories
            {
                get { return autoExpandCategories; }
                set
                {
                    if (autoExpandCategories != value)
                    {
                        autoExpandCategories = value;
                        SaveSettings();
                    }
                }
            }

            internal static bool useDefaultTemplate = true;
            public static bool UseDefaultTemplate
            {
                get { return useDefaultTemplate; }
                set
                {
                    if (useDefaultTemplate != value)
                    {
                        useDefaultTemplate = value;
                        SaveSettings();
                    }
                }
            }
        }

        /// <summary>
        /// Controls whether the overview includes birthdays, saved under OverviewShowBirthdays.
        /// </summary>
        public static bool OverviewShowBirthdays
        {
            get { return overviewShowBirthdays; }
            set
            {
                if (overviewShowBirthdays != value)
                {
                    overviewShowBirthdays = value;
                    SaveSettings();
                }
            }
        }

        public static bool OverviewShowTasks
        {
            get { return overviewShowTasks; }
            set
            {
                if (overviewShowTasks != value)
                {
                    overviewShowTasks = value;
                    SaveSettings();
                }
            }
        }

        /// <summary>
        /// The four calendar flags are stored under "Appointments..." keys, e.g. CalendarShowTasks
        /// is saved as AppointmentsShowTasks.
        /// </summary>
        public static bool CalendarShowDoneAppointments
        {
            get { return calendarShowDoneAppointments; }
            set
            {
                if (calendarShowDoneAppointments != value)
                {
                    calendarShowDoneAppointments = value;
                    SaveSettings();
                }
            }
        }

        public static bool CalendarShowReminders
        {
            get { return calendarShowReminders; }
            set
            {
                if (calendarShowReminders != value)
                {
                    calendarShowReminders = value;
                    SaveSettings();
                }
            }
        }

        public static bool CalendarShowBirthdays
        {
            get { return calendarShowBirthdays; }
            set
            {
                if (calendarShowBirthdays != value)
                {
                    calendarShowBirthdays = value;
                    SaveSettings();
                }
            }
        }

        public static bool CalendarShowTasks
        {
            get { return calendarShowTasks; }
            set
            {
                if (calendarShowTasks != value)
                {
                    calendarShowTasks = value;
                    SaveSettings();
                }
            }
        }

        /// <summary>
        /// Grouping flag for the document list; the key in the file matches the property name.
        /// </summary>
        public static bool DocumentsGroupByKeywords
        {
            get { return documentsGroupByKeywords; }
            set
            {
                if (documentsGroupByKeywords != value)
                {
                    documentsGroupByKeywords = value;
                    SaveSettings();
                }
            }
        }

        /// <summary>
        /// Grouping flags for a contact's documents; each is saved under a key equal to its
        /// property name.
        /// </summary>
        public static bool ContactDocumentsGroupByCategory
        {
            get { return contactDocumentsGroupByCategory; }
            set
            {
                if (contactDocumentsGroupByCategory != value)
                {
                    contactDocumentsGroupByCategory = value;
                    SaveSettings();
                }
            }
        }

        public static bool ContactDocumentsGroupByKeywords
        {
            get { return contactDocumentsGroupByKeywords; }
            set
            {
                if (contactDocumentsGroupByKeywords != value)
                {
                    contactDocumentsGroupByKeywords = value;
                    SaveSettings();
                }
            }
        }
    }
}
