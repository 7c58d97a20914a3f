/*
 * Shows a text-input dialog from any part of the app and hands the answer back as an awaitable
 * Task. Show packs the title, message, initial text, editor kind and button set into an intent and
 * starts a translucent activity that hosts an AlertDialog. A fresh GUID links the two sides. Show
 * stores a TaskCompletionSource under it in a static dictionary. The activity looks the GUID up in
 * OnCreate, then completes the task and removes the entry once the user answers, cancels or backs
 * out.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using AlertDialog = Android.App.AlertDialog;

namespace ZENREREX.Core.UI
{
    public static class InputDialog
    {
        /// <summary>
        /// Runs once, when the class is first used, so the localized text fetched then stays the
        /// default title for the rest of the process.
        /// </summary>
        static string defaultTitle = Localization.GetString("Query");

        /// <summary>
        /// Each shorter overload fills in what it lacks with the default title, an empty initial
        /// text, TextEdit.Kinds.Normal or DialogButtons.OkCancel, and every chain ends in the
        /// five-argument Show below.
        /// </summary>
        public static Task<Result> Show(string message)
        {
            return Show(defaultTitle, message, "");
        }

        public static Task<Result> Show(string message, TextEdit.Kinds textEditKind)
        {
            return Show(defaultTitle, message, "", textEditKind);
        }

        public static Task<Result> Show(string message, DialogButtons buttons)
        {
            return Show(defaultTitle, message, "", TextEdit.Kinds.Normal, buttons);
        }

        public static Task<Result> Show(string message, TextEdit.Kinds textEditKind, DialogButtons buttons)
        {
            return Show(defaultTitle, message, "", textEditKind, buttons);
        }

        public static Task<Result> Show(string title, string message)
        {
            return Show(title, message, "");
        }

        public static Task<Result> Show(string title, string message, string text)
        {
            return Show(title, message, text, TextEdit.Kinds.Normal);
        }

        public static Task<Result> Show(string title, string message, TextEdit.Kinds textEditKind)
        {
            return Show(title, message, "", textEditKind);
        }

        public static Task<Result> Show(string title, string message, string text, TextEdit.Kinds textEditKind)
        {
            return Show(title, message, text, textEditKind, DialogButtons.OkCancel);
        }

        public static Task<Result> Show(string title, string message, DialogButtons buttons)
        {
            return Show(title, message, "", TextEdit.Kinds.Normal, buttons);
        }

        public static Task<Result> Show(string title, string message, string text, DialogButtons buttons)
        {
            return Show(title, message, text, TextEdit.Kinds.Normal, buttons);
        }

        public static Task<Result> Show(string title, string message, TextEdit.Kinds textEditKind, DialogButtons buttons)
        {
            return Show(title, message, "", textEditKind, buttons);
        }

        public static Task<Result> Show(string title, string message, string text, TextEdit.Kinds textEditKind, DialogButtons buttons)
        {
            // The returned task completes only when the activity calls SetResult, so an awaiting
            // caller waits until the dialog is answered, cancelled or backed out of.
            TaskCompletionSource<Result> taskCompletionSource = new TaskCompletionSource<Result>();
            Intent intent = new Intent(Application.Context, typeof(InputDialogActivity));
            Bundle bundle = new Bundle();
            string guid = Guid.NewGuid().ToString();
            bundle.PutString("id", guid);
            bundle.PutString("title", title);
            bundle.PutString("message", message);
            bundle.PutString("text", text);
            // The enum values travel as shorts, and OnCreate turns them back into enums with
            // Enum.ToObject.
            bundle.PutShort("textEditKind", Convert.ToInt16(textEditKind));
            bundle.PutShort("buttons", Convert.ToInt16(buttons));

            // Registered before the activity starts, so the entry already exists when OnCreate
            // looks it up; a new GUID per call keeps keys from colliding.
            InputDialogActivity.taskCompletionSources.Add(guid, taskCompletionSource);

            intent.PutExtras(bundle);
            // Application.Context is not an activity, and Android requires NewTask to start an
            // activity from such a context.
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// OK and YesNo are aliases with the same values as Ok and OkCancel, so YesNo gets the same
        /// Ok and Cancel buttons, since OnCreate and SetResult switch on the value.
        /// </summary>
        public enum DialogButtons
        {
            Ok,
            OkCancel,
            OK = Ok,
            YesNo = OkCancel
        }

        /// <summary>
        /// Yes equals Ok, so a caller that checks for Yes matches every Ok result.
        /// </summary>
        public enum DialogResult
        {
            Ok,
            Cancel,
            OK = Ok,
            Yes = Ok
        }

        public class Result
        {
            public DialogResult DialogResult { get; set; }
            public string Text { get; set; }
        }

        [Activity(Theme = "@style/Theme.AppCompat.Translucent")]
        class InputDialogActivity : AppCompatActivity
        {
            /// <summary>
            /// Shared by all open dialogs, keyed by the GUID Show generates; SetResult removes an
            /// entry once its task is completed.
            /// </summary>
            internal static Dictionary<string, TaskCompletionSource<Result>> taskCompletionSources = new Dictionary<string, TaskCompletionSource<Result>>();

            DialogButtons buttons;
            string guid;
            TaskCompletionSource<Result> taskCompletionSource;
            /// <summary>
            /// Keeps SetResult to one run per activity, because a button click, the dismiss event
            /// and the back key can each call it.
            /// </summary>
            bool resultSet = false;
            AlertDialog dialog;
            /// <summary>
            /// Set by the dismiss handler; OnBackPressed uses it to choose between dismissing the
            /// dialog and reporting directly.
            /// </summary>
            bool dialogDismissed = false;
            string text = "";
            TextEdit textEdit;

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                Bundle bundle = Intent.Extras;

                using (var builder = new AlertDialog.Builder(this))
                {
                    guid = bundle.GetString("id");

                    builder.SetTitle(bundle.GetString("title"));
                    // The message is only set when something is left after trimming, so a blank
                    // message adds nothing to the dialog.
                    if (Text.Trim(bundle.GetString("message")).Length > 0)
                        builder.SetMessage(bundle.GetString("message"));

                    buttons = (DialogButtons)Enum.ToObject(typeof(DialogButtons), bundle.GetShort("buttons"));

                    // If no entry matches the guid, for example when the activity is created again
                    // from the same intent after a result has already been delivered,
                    // taskCompletionSource stays null and no result is ever delivered.
                    // The entry is kept until a result is set, so a recreated instance finds it.
                    if (taskCompletionSources.ContainsKey(guid))
                    {
                        taskCompletionSource = taskCompletionSources[guid];
                    }

                    // This original text is what the task returns on cancel, while the edited text
                    // is read from textEdit on Ok.
                    text = bundle.GetString("text");
                    TextEdit.Kinds textEditKind = (TextEdit.Kinds)Enum.ToObject(typeof(TextEdit.Kinds), bundle.GetShort("textEditKind"));

                    textEdit = new TextEdit(builder.Context);
                    textEdit.Text = text;
                    textEdit.Kind = textEditKind;
                    textEdit.ShowClearButton = false;

                    builder.SetView(textEdit);

                    // Puts the cursor after any initial text so typing appends to it.
                    if (text != null && text.Length > 0)
                    {
                        textEdit.SetSelection(text.Length);
                    }

                    // Shared by the button handlers so only the first click sets a result and
                    // finishes.
                    var clicked = false;

                    switch (buttons)
                    {
                        case DialogButtons.Ok:
                            builder.SetPositiveButton(Localization.GetString("Buttons.Ok"), (sender, e) =>
                            {
                                if (clicked)
                                {
                                    return;
                                }

                                clicked = true;
                                // false means not cancelled, so the text from the editor is
                                // returned.
                                SetResult(false);
                                Finish();
                            });
                            break;
                        case DialogButtons.OkCancel:
                            builder.SetPositiveButton(Localization.GetString("Buttons.Ok"), (sender, e) =>
                            {
                                if (clicked)
                                {
                                    return;
                                }

                                clicked = true;
                                SetResult(false);
                                Finish();
                            });
                            builder.SetNegativeButton(Localization.GetString("Buttons.Cancel"), (sender, e) =>
                            {
                                if (clicked)
                                {
                                    return;
                                }

                                clicked = true;
                                SetResult(true);
                                Finish();
                            });
                            break;
                    }

                    dialog = builder.Create();

                    dialog.ShowEvent += delegate
                    {
                        Device.ShowKeyboard(textEdit);
                    };

                    // AlertDialog dismisses itself after a button click, so this handler also runs
                    // then. Because SetResult has already run, resultSet turns this call into a
                    // no-op. Only dismissals without a click report a cancel.
                    dialog.DismissEvent += delegate (object sender, EventArgs e)
                    {
                        dialogDismissed = true;
                        SetResult(true);
                        Finish();
                    };
                    // Touching outside does not close the dialog, so a cancel without a button
                    // comes only from the back key or a dismissal.
                    dialog.SetCanceledOnTouchOutside(false);
                    dialog.Show();
                }
            }

            /// <summary>
            /// cancelled selects the original text instead of the edited one. With initial text
            /// "abc" edited to "abcd" and then backed out of, OkCancel yields Cancel with "abc".
            /// The Ok-only set yields Ok with "abc", since it has no Cancel result.
            /// </summary>
            void SetResult(bool cancelled)
            {
                if (resultSet)
                {
                    return;
                }

                Device.HideKeyboard(textEdit);

                switch (buttons)
                {
                    case DialogButtons.Ok:
                        // With no task found in OnCreate nothing is delivered, but the entry is
                        // still removed and resultSet is still set below.
                        if (taskCompletionSource != null)
                        {
                            if (cancelled)
                            {
                                taskCompletionSource.SetResult(new Result() { DialogResult = DialogResult.Ok, Text = text });
                            }
                            else
                            {
                                taskCompletionSource.SetResult(new Result() { DialogResult = DialogResult.Ok, Text = textEdit.Text });
                            }
                        }
                        break;
                    case DialogButtons.OkCancel:
                        if (taskCompletionSource != null)
                        {
                            if (cancelled)
                            {
                                taskCompletionSource.SetResult(new Result() { DialogResult = DialogResult.Cancel, Text = text });
                            }
                            else
                            {
                                taskCompletionSource.SetResult(new Result() { DialogResult = DialogResult.Ok, Text = textEdit.Text });
                            }
                        }
                        break;
                }

                // Removing the entry here ends the link with the caller, so a later activity
                // started with the same GUID finds nothing.
                if (guid != null)
                {
                    taskCompletionSources.Remove(guid);
                }

                resultSet = true;
            }

            /// <summary>
            /// While the dialog is showing, back only dismisses it and the dismiss handler reports
            /// the cancel. Once dismissed, back reports the cancel itself, which the resultSet
            /// guard ignores if a result was already set.
            /// </summary>
            public override void OnBackPressed()
            {
                if (!dialogDismissed)
                {
                    dialog.Dismiss();
                    return;
                }

                SetResult(true);
                Finish();
            }
        }
    }
}
