using Android.App;
using Android.Content;
using Android.OS;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZENREREX.Core.UI
{
    /// <summary>
    /// Shows a message with buttons and tells which one was pressed. Works like InputDialog
    /// without the text field: a translucent activity shows the dialog, so it can be called from
    /// any thread and from any screen.
    /// </summary>
    public static class MessageDialog
    {
        public static string TitleQuestion { get { return Localization.GetString("Question"); } }

        private static string TitleInformation { get { return Localization.GetString("Information"); } }

        public static Task<DialogResult> Show(string message)
        {
            return Show(TitleInformation, message, DialogButtons.Ok);
        }

        public static Task<DialogResult> Show(string message, DialogButtons buttons)
        {
            return Show(buttons == DialogButtons.Ok ? TitleInformation : TitleQuestion, message, buttons);
        }

        /// <summary>
        /// okButtonTitle replaces the title of the Ok button; null keeps it.
        /// </summary>
        public static Task<DialogResult> Show(string message, DialogButtons buttons, string okButtonTitle)
        {
            return Show(buttons == DialogButtons.Ok ? TitleInformation : TitleQuestion, message, buttons, okButtonTitle);
        }

        public static Task<DialogResult> Show(string title, string message)
        {
            return Show(title, message, DialogButtons.Ok);
        }

        public static Task<DialogResult> Show(string title, string message, DialogButtons buttons)
        {
            return Show(title, message, buttons, null);
        }

        private static async Task<DialogResult> Show(string title, string message, DialogButtons buttons, string okButtonTitle)
        {
            string[] titles;
            DialogResult[] results;
            int defaultButton = 0;
            int cancelButton;
            switch (buttons)
            {
                case DialogButtons.OkCancel:
                    titles = new string[] { okButtonTitle ?? Localization.GetString("Buttons.Ok"), Localization.GetString("Buttons.Cancel") };
                    results = new DialogResult[] { DialogResult.Ok, DialogResult.Cancel };
                    cancelButton = 1;
                    break;
                case DialogButtons.YesNo:
                    titles = new string[] { Localization.GetString("Buttons.Yes"), Localization.GetString("Buttons.No") };
                    results = new DialogResult[] { DialogResult.Yes, DialogResult.No };
                    cancelButton = 1;
                    break;
                case DialogButtons.YesNoCancel:
                    titles = new string[] { Localization.GetString("Buttons.Yes"), Localization.GetString("Buttons.No"), Localization.GetString("Buttons.Cancel") };
                    results = new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                    cancelButton = 2;
                    break;
                default:
                    // With only an OK button, closing the dialog in any way reports Ok.
                    titles = new string[] { okButtonTitle ?? Localization.GetString("Buttons.Ok") };
                    results = new DialogResult[] { DialogResult.Ok };
                    cancelButton = 0;
                    break;
            }
            return results[await Show(title, message, titles, defaultButton, cancelButton)];
        }

        /// <summary>
        /// Shows the message with the given button titles and returns the index of the button
        /// pressed. Closing the dialog without a button (back key) gives cancelButton. Up to three
        /// buttons are shown as buttons (defaultButton as the positive one, cancelButton as the
        /// negative one); more are shown as a list.
        /// </summary>
        public static Task<int> Show(string title, string message, string[] buttons, int defaultButton, int cancelButton)
        {
            TaskCompletionSource<int> taskCompletionSource = new TaskCompletionSource<int>();
            Intent intent = new Intent(Application.Context, typeof(MessageDialogActivity));
            Bundle bundle = new Bundle();
            string guid = Guid.NewGuid().ToString();
            bundle.PutString("id", guid);
            bundle.PutString("title", title);
            bundle.PutString("message", message);
            bundle.PutStringArray("buttons", buttons);
            bundle.PutInt("defaultButton", defaultButton);
            bundle.PutInt("cancelButton", cancelButton);

            // As in InputDialog, the pending task is handed to the activity through this map.
            lock (MessageDialogActivity.taskCompletionSources)
            {
                MessageDialogActivity.taskCompletionSources.Add(guid, taskCompletionSource);
            }

            intent.PutExtras(bundle);
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);

            return taskCompletionSource.Task;
        }

        public enum DialogButtons
        {
            Ok,
            OkCancel,
            YesNo,
            YesNoCancel,
            OK = Ok
        }

        public enum DialogResult
        {
            Ok,
            Cancel,
            Yes,
            No
        }

        [Activity(Theme = "@style/Theme.AppCompat.Translucent")]
        class MessageDialogActivity : Android.Support.V7.App.AppCompatActivity
        {
            internal static Dictionary<string, TaskCompletionSource<int>> taskCompletionSources = new Dictionary<string, TaskCompletionSource<int>>();

            string guid;
            TaskCompletionSource<int> taskCompletionSource;
            int cancelButton;
            bool resultSet = false;
            AlertDialog dialog;
            bool dialogDismissed = false;

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                Bundle bundle = Intent.Extras;
                guid = bundle.GetString("id");
                // The entry is kept until a result is set, so an instance created again finds it.
                lock (taskCompletionSources)
                {
                    if (taskCompletionSources.ContainsKey(guid))
                    {
                        taskCompletionSource = taskCompletionSources[guid];
                    }
                }

                string[] buttons = bundle.GetStringArray("buttons");
                int defaultButton = bundle.GetInt("defaultButton");
                cancelButton = bundle.GetInt("cancelButton");

                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle(bundle.GetString("title"));
                if (buttons.Length <= 3)
                {
                    if (Text.Trim(bundle.GetString("message")).Length > 0)
                        builder.SetMessage(bundle.GetString("message"));
                    // The default button is the positive one, the cancel button the negative one,
                    // and a third one the neutral one.
                    for (int i = 0; i < buttons.Length; i++)
                    {
                        int index = i;
                        EventHandler<DialogClickEventArgs> handler = (sender, e) => SetResult(index);
                        if (i == defaultButton)
                            builder.SetPositiveButton(buttons[i], handler);
                        else if (i == cancelButton)
                            builder.SetNegativeButton(buttons[i], handler);
                        else
                            builder.SetNeutralButton(buttons[i], handler);
                    }
                }
                else
                {
                    // A list has no room for the message, so the message joins the title.
                    if (Text.Trim(bundle.GetString("message")).Length > 0)
                        builder.SetTitle(bundle.GetString("title") + "\n" + bundle.GetString("message"));
                    builder.SetItems(buttons, (sender, e) => SetResult(e.Which));
                }

                dialog = builder.Create();
                // Dismiss fires after every close, also after a button; then the result set first
                // stays, otherwise the cancel button counts.
                dialog.DismissEvent += delegate (object sender, EventArgs e)
                {
                    dialogDismissed = true;
                    SetResult(cancelButton);
                };
                dialog.SetCanceledOnTouchOutside(false);
                dialog.Show();
            }

            /// <summary>
            /// Only the first call counts; it completes the task and closes the activity.
            /// </summary>
            void SetResult(int button)
            {
                if (resultSet)
                    return;
                resultSet = true;
                lock (taskCompletionSources)
                    taskCompletionSources.Remove(guid);
                if (taskCompletionSource != null)
                    taskCompletionSource.SetResult(button);
                Finish();
            }

            public override void OnBackPressed()
            {
                if (!dialogDismissed)
                {
                    dialog.Dismiss();
                    return;
                }

                SetResult(cancelButton);
            }
        }
    }
}
