#region using

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Hardware.Fingerprint;
using Java.Lang;
using static ZENREREX.Core.Network;
using ZENREREX.Core.UI;
using ZENREREX.Core;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.CurrentActivity;
using Java.IO;
using Android.Graphics;
using Client = ZENREREX.Mobile.Client;
using Android.Support.V4.Content;
using Android.Support.V4.OS;
using Android.Support.V7.App;
using Android.Security.Keystore;
using Java.Security;
using Javax.Crypto;
using Android.Preferences;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Mobile.Lists;

#endregion

namespace ZENREREX.Mobile.Containers
{
    public class LoginContainer : ElementListContainer<LoginGroupedList>
    {
        static bool firstLogin = true;

        bool useSavedPassword;
        AlertDialog fingerprintAlertDialog;
        CancellationSignal fingerprintCancellation;
        bool autoLoginStarted;

        public LoginContainer(bool useSavedPassword)
        {
            Title = Localization.GetString("Login.Title");

            var platform = "Android";
            var version = MainActivity.Instance.PackageManager.GetPackageInfo(MainActivity.Instance.PackageName, 0).VersionName;
            var debug = "false";
            this.useSavedPassword = useSavedPassword;
#if DEBUG
            debug = "true";
#endif
#if IB
            platform += " (In-House)";
#endif

            if (firstLogin == true)
            {
                firstLogin = false;

                Logging.Log($"ZENREREX Mobile for {platform} loaded (version: {version}, debug: {debug}, culture: {Localization.Culture})", true);
                var telemetryEvent = "Loaded";
                var telemetryParameters = new Dictionary<string, string>();
                telemetryParameters.Add("Platform", platform);
                telemetryParameters.Add("Version", version);
                telemetryParameters.Add("Debug", debug);
                telemetryParameters.Add("Culture", Localization.Culture);
                Analytics.TrackEvent(telemetryEvent, telemetryParameters);
            }
        }

        protected override void SetActions()
        {
            base.SetActions();
            if (List.Visibility == ViewStates.Visible)
                SetDoneAction(new Func<Task>(HandleDoneAction), true);
        }

        internal async Task HandleDoneAction()
        {
            SetDoneAction(new Func<Task>(HandleDoneAction), false);

            List.UnfocusElement();
            Core.Device.HideKeyboard(View);
            List.SaveData();

            if (List.CanLogin == false)
            {
                var dlgResult = await MessageDialog.Show(Localization.GetString("Login.IncompleteSettings"), Localization.GetString("Login.YourSettingsAreIncomplete"), MessageDialog.DialogButtons.Ok);
                SetDoneAction(new Func<Task>(HandleDoneAction), true);
                return;
            }

            await DoLogin();
        }

        private async Task DoLogin()
        {
            using (var progress = new ProgressDialog(Activity))
            {
                progress.Title = Localization.GetString("Login.Title") + "...";
                progress.Message = Localization.GetString("Login.ConnectingToServer") + "...";
                progress.Indeterminate = true;
                progress.Show();

                using (var networkOperation = new NetworkOperation())
                {
                    Logging.Log("Connecting to server " + Client.CompleteServer(List.HostName + ":" + List.Port, List.Ssl) + "...", true);

                    var telemetryEvent = "Logging in";
                    var telemetryParameters = new Dictionary<string, string>();
                    telemetryParameters.Add("HostName", List.HostName);
                    telemetryParameters.Add("Port", List.Port.ToString());
                    telemetryParameters.Add("Ssl", List.Ssl.ToString());
                    telemetryParameters.Add("SslAcceptAllCertificates", List.SslAcceptCallCertificates.ToString());
                    telemetryParameters.Add("UserName", List.UserName);
                    Analytics.TrackEvent(telemetryEvent, telemetryParameters);

                    var result = await Client.ConnectAsync(List.HostName + ":" + List.Port, List.Ssl, List.SslAcceptCallCertificates, List.UserName, List.PasswordHash);
                    if (result != Client.ConnectResults.Ok)
                    {
                        if (result == Client.ConnectResults.CouldNotConnectToServer)
                        {
                            Logging.Log("Connecting to server failed", true);
                            Analytics.TrackEvent("Connecting to server failed");
                        }

                        if (result == Client.ConnectResults.WrongUserNameOrPassword)
                        {
                            Logging.Log("Logging in failed", true);
                            Analytics.TrackEvent("Logging in failed");
                        }

                        App.RunOnUIThread(async () =>
                        {
                            progress.Hide();

                            if (result == Client.ConnectResults.CouldNotConnectToServer)
                                await MessageDialog.Show(Localization.GetString("Login.Failed"), Localization.GetString("Login.CouldNotConnectToServer"), MessageDialog.DialogButtons.Ok);

                            if (result == Client.ConnectResults.WrongUserNameOrPassword)
                                await MessageDialog.Show(Localization.GetString("Login.Failed"), Localization.GetString("Login.WrongUserNameOrPassword"), MessageDialog.DialogButtons.Ok);

                            List.Visibility = ViewStates.Visible;
                            SetDoneAction(new Func<Task>(HandleDoneAction), true);
                            base.DisplayActions();
                        });

                        return;
                    }

                    telemetryEvent = "Logged in successfully";
                    telemetryParameters = new Dictionary<string, string>();
                    telemetryParameters.Add("Server version", Client.ServerVersion);
                    telemetryParameters.Add("User", Client.User.Guid.GetValueOrDefault().ToString());
                    Analytics.TrackEvent(telemetryEvent, telemetryParameters);

                    Logging.Log("Connected to server (version: " + Client.ServerVersion + ")", true);

                    await MainActivity.Instance.DoAfterLogin();

                    await Close();
                }
            }
        }

        protected override LoginGroupedList CreateElementList()
        {
            return new LoginGroupedList(useSavedPassword);
        }

        protected override void DisplayActions()
        {
            base.DisplayActions();

            App.RunOnUIThread(() =>
                {
                    if (List.CanLogin == true && autoLoginStarted == false)
                    {
                        autoLoginStarted = true;

                        List.Visibility = ViewStates.Invisible;
                        base.DisplayActions();

                        if (Settings.UseFingerprint == true)
                        {
                            bool fingerprintAuthenticationAvailable;
                            FingerprintManagerCompat fingerprintManager = FingerprintManagerCompat.From(Context);
                            if (fingerprintManager.IsHardwareDetected == true && fingerprintManager.HasEnrolledFingerprints == true)
                            {
                                var hasPermission = ContextCompat.CheckSelfPermission(
                                    Context, Android.Manifest.Permission.UseFingerprint);

                                if (hasPermission == Android.Content.PM.Permission.Granted)
                                    fingerprintAuthenticationAvailable = true;
                                else
                                    fingerprintAuthenticationAvailable = false;
                            }
                            else
                            {
                                fingerprintAuthenticationAvailable = false;
                            }

                            if (fingerprintAuthenticationAvailable == true)
                            {
                                var fingerprintCancellationSignal = new CancellationSignal();
                                fingerprintCancellation = fingerprintCancellationSignal;

                                var alert = new AlertDialog.Builder(Context);
                                alert.SetTitle(Localization.GetString("Fingerprint"));
                                alert.SetIcon(Resource.Drawable.AppIcon);
                                alert.SetMessage(Localization.GetString("LoginWithFingerprint"));
                                alert.SetNegativeButton(Localization.GetString("Cancel"), (object sender, DialogClickEventArgs args) =>
                                {
                                    fingerprintCancellationSignal.Cancel();
                                });
                                fingerprintAlertDialog = alert.Create();
                                fingerprintAlertDialog.SetCanceledOnTouchOutside(false);

                                fingerprintAlertDialog.Show();

                                var cryptoObjectHelper = new CryptoObjectHelper();
                                var fingerprintAuthenticationCallback = new FingerprintAuthenticationCallback(this);
                                fingerprintManager.Authenticate(cryptoObjectHelper.BuildCryptoObject(), 0, fingerprintCancellationSignal, fingerprintAuthenticationCallback, null);
                            }
                            else
                            {
                                if (fingerprintAlertDialog != null)
                                {
                                    fingerprintAlertDialog.Dismiss();
                                    fingerprintAlertDialog.Dispose();
                                    fingerprintAlertDialog = null;
                                }

                                List.RemovePassword();
                                List.Visibility = ViewStates.Visible;
                                base.DisplayActions();
                                List.ActivatePassword();
                            }
                        }
                        else
                        {
                            HandleDoneAction();
                        }
                    }
                });
        }

        internal void FingerprintAuthenticationResult(bool ok)
        {
            if (ok == true)
            {
                HandleDoneAction();

                if (fingerprintAlertDialog != null)
                {
                    fingerprintAlertDialog.Dismiss();
                    fingerprintAlertDialog.Dispose();
                    fingerprintAlertDialog = null;
                }
            }
            else
            {
                if (fingerprintCancellation != null)
                {
                    var signal = fingerprintCancellation;
                    fingerprintCancellation = null;
                    signal.Cancel();
                }

                if (fingerprintAlertDialog != null)
                {
                    fingerprintAlertDialog.Dismiss();
                    fingerprintAlertDialog.Dispose();
                    fingerprintAlertDialog = null;
                }

                List.RemovePassword();
                List.Visibility = ViewStates.Visible;
                base.DisplayActions();
                List.ActivatePassword();
            }
        }

        public class CryptoObjectHelper
        {
            private static readonly string KEY_NAME = "com.zenrerex.android.fingerprint_authentication_key";
            private static readonly string KEYSTORE_NAME = "AndroidKeyStore";
            private static readonly string KEY_ALGORITHM = KeyProperties.KeyAlgorithmAes;
            private static readonly string BLOCK_MODE = KeyProperties.BlockModeCbc;
            private static readonly string ENCRYPTION_PADDING = KeyProperties.EncryptionPaddingPkcs7;
            private static readonly string TRANSFORMATION = KEY_ALGORITHM + "/"
                    + BLOCK_MODE + "/"
                    + ENCRYPTION_PADDING;

            private readonly KeyStore _keystore;

            public CryptoObjectHelper()
            {
                _keystore = KeyStore.GetInstance(KEYSTORE_NAME);
                _keystore.Load(null);
            }

            public FingerprintManagerCompat.CryptoObject BuildCryptoObject()
            {
                var cipher = CreateCipher();
                return new FingerprintManagerCompat.CryptoObject(cipher);
            }

            Cipher CreateCipher(bool retry = true)
            {
                var key = GetKey();
                var cipher = Cipher.GetInstance(TRANSFORMATION);

                try
                {
                    cipher.Init(CipherMode.EncryptMode, key);
                }
                catch (KeyPermanentlyInvalidatedException e)
                {
                    _keystore.DeleteEntry(KEY_NAME);

                    if (retry == true)
                        return CreateCipher(false);
                    else
                        throw new System.Exception("Could not create the cipher for fingerprint authentication.", e);
                }

                return cipher;
            }

            IKey GetKey()
            {
                if (_keystore.IsKeyEntry(KEY_NAME) == false)
                    CreateKey();

                var secretKey = _keystore.GetKey(KEY_NAME, null);
                return secretKey;
            }

            void CreateKey()
            {
                var keyGen = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, KEYSTORE_NAME);

                var builder = new KeyGenParameterSpec.Builder(KEY_NAME, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                        .SetBlockModes(BLOCK_MODE)
                        .SetEncryptionPaddings(ENCRYPTION_PADDING)
                        .SetUserAuthenticationRequired(true);

                var keyGenParameterSpec = builder.Build();
                keyGen.Init(keyGenParameterSpec);

                keyGen.GenerateKey();
            }
        }

        private class FingerprintAuthenticationCallback : FingerprintManagerCompat.AuthenticationCallback
        {
            static readonly byte[] SECRET_BYTES = { 1, 2, 3, 4, 5, 6, 7, 8, 9 };

            private LoginContainer loginContainer;

            public FingerprintAuthenticationCallback(LoginContainer loginContainer)
            {
                this.loginContainer = loginContainer;
            }

            public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
            {
                var ok = false;

                if (result.CryptoObject.Cipher != null)
                {
                    try
                    {
                        var encrypted = result.CryptoObject.Cipher.DoFinal(SECRET_BYTES);
                        ok = true;
                    }
                    catch (Javax.Crypto.BadPaddingException)
                    {
                    }
                    catch (Javax.Crypto.IllegalBlockSizeException)
                    {
                    }
                    catch (System.Exception)
                    {
                    }
                }

                loginContainer.FingerprintAuthenticationResult(ok);
            }

            public override void OnAuthenticationError(int errMsgId, ICharSequence errString)
            {
                loginContainer.FingerprintAuthenticationResult(false);
            }

            public override void OnAuthenticationFailed()
            {
                loginContainer.FingerprintAuthenticationResult(false);
            }

            public override void OnAuthenticationHelp(int helpMsgId, ICharSequence helpString)
            {
            }
        }
    }
}
