/*
 * Holds one process-wide ServiceStack JSV client and its session state, and sends the app's server
 * calls through static methods. Connect or ConnectAsync must run first. They normalise the server
 * address, create or re-point the shared instance, post an AuthRequest, and copy the session id,
 * versions, user and special category ids from the response into static fields. The Get, Post and
 * upload wrappers send requests through that instance; after certain failures they log in again
 * with the stored credentials and retry once. Images are cached in memory and as files in the temp
 * directory, and name-to-hash lookups in a text file keyed by server version.
 */
using ZENREREX.Core.UI;
using static ZENREREX.Core.Network;
using ZENREREX.Core;
using ZENREREX.Mobile.Server;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceClient.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
    /// <summary>
    /// Every member is static, and requests go through the private instance field, so the class is
    /// used as a single shared facade and never constructed by callers.
    /// </summary>
    public class Client : JsvServiceClient
    {
        /// <summary>
        /// Created by the first Connect or ConnectAsync and re-pointed by later ones. Every request
        /// wrapper dereferences it, so a connect must come before any request.
        /// </summary>
        private static Client instance = null;

        /// <summary>
        /// Set true only after a complete login response has been copied, and false when a connect
        /// attempt throws. The request wrappers never read it.
        /// </summary>
        private static bool connected = false;
        /// <summary>
        /// Holds the result of CompleteServer: it has a scheme and no trailing slash. The file
        /// uploads append route paths to it directly.
        /// </summary>
        private static string server = null;
        private static bool ssl = false;
        /// <summary>
        /// The certificate callback reads this at validation time, so the value from the latest
        /// connect governs every later TLS handshake.
        /// </summary>
        private static bool sslAcceptAllCertificates = false;
        private static string userId = null;
        /// <summary>
        /// Kept together with userId so the request wrappers can log in again without asking the
        /// caller.
        /// </summary>
        private static string passwordHash = null;

        /// <summary>
        /// A later failed connect does not clear this, so it keeps the last successful value.
        /// </summary>
        private static string sessionId = null;
        private static string version = null;
        /// <summary>
        /// Version is read from the package once and then served from the version field.
        /// </summary>
        private static bool versionDetermined = false;

        private static string serverVersion = null;
        private static int serverBuild = -1;
        /// <summary>
        /// serverBuild is parsed from serverVersion on the first read of ServerBuild and then
        /// frozen by serverBuildDetermined. Nothing in this class resets that flag.
        /// </summary>
        private static bool serverBuildDetermined = false;

        /// <summary>
        /// Falls back to 5.1 when the login response carries no value.
        /// </summary>
        private static string zenrerexVersion = null;

        private static User user = null;

        /// <summary>
        /// These category ids come from the login response and stay Guid.Empty until the first
        /// successful connect.
        /// </summary>
        private static Guid contactsSpecialCategoryFavorites = Guid.Empty;
        private static Guid documentsSpecialCategoryFavorites = Guid.Empty;
        private static Guid messagesSpecialCategoryInbound = Guid.Empty;
        private static Guid messagesSpecialCategoryNotifications = Guid.Empty;
        private static Guid messagesSpecialCategoryUnread = Guid.Empty;
        private static Guid messagesSpecialCategoryFavorites = Guid.Empty;
        private static Guid messagesSpecialCategoryProcessing = Guid.Empty;
        private static Guid messagesSpecialCategoryDrafts = Guid.Empty;
        private static Guid messagesSpecialCategoryOutbound = Guid.Empty;
        private static Guid messagesSpecialCategoryApprove = Guid.Empty;
        private static Guid messagesSpecialCategorySent = Guid.Empty;
        private static Guid messagesSpecialCategorySpam = Guid.Empty;
        private static Guid messagesSpecialCategoryDeleted = Guid.Empty;
        private static Guid tasksSpecialCategoryFavorites = Guid.Empty;

        /// <summary>
        /// Each cache has its own lock object, so image lookups and hash-map updates do not block
        /// each other.
        /// </summary>
        private static object imagesSyncRoot = new Object();
        private static Dictionary<string, Image> images = new Dictionary<string, Image>();
        private static object imageHashesSyncRoot = new Object();
        /// <summary>
        /// Stays null until IconHashFromName loads it from disk while holding imageHashesSyncRoot.
        /// </summary>
        private static Dictionary<string, string> imageHashes = null;

        /// <summary>
        /// Runs once per process, before Client is first used. It adds the validator to the global
        /// ServicePointManager callback, so the rule applies to HTTPS connections made through
        /// ServicePointManager, not only to this client's.
        /// </summary>
        static Client()
        {
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
        }

        /// <summary>
        /// Returns true for any certificate when the latest connect set SslAcceptAllCertificates.
        /// Otherwise it returns true only when the platform reported no policy error. For example,
        /// a name mismatch or an untrusted chain gives false, and the request then fails.
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors)
        {
            if (Client.SslAcceptAllCertificates)
            {
                return true;
            }
            if (policyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Private, so the only instance is the one the connect methods create.
        /// </summary>
        private Client(string baseUri) : base(baseUri)
        {
            // Keeps automatic compression enabled on the shared client.
            DisableAutoCompression = false;
            UseNewPredefinedRoutes = true;
        }

        /// <summary>
        /// The alias names share values with the originals: CouldNotConnectToServer equals
        /// ConnectFailed (1) and WrongUserNameOrPassword equals LoginFailed (2), so a switch can
        /// list only one of each pair.
        /// </summary>
        public enum ConnectResults : short
        {
            Ok,
            ConnectFailed,
            CouldNotConnectToServer = ConnectFailed,
            LoginFailed,
            WrongUserNameOrPassword = LoginFailed
        }

        public static bool Connected
        {
            get
            {
                return connected;
            }
        }

        /// <summary>
        /// Logs in and fills all session fields. It returns Ok, LoginFailed or ConnectFailed and
        /// never throws for a failed request. GetAsync, PostAsync and the async upload call it
        /// again when a session has to be renewed.
        /// </summary>
        public static async Task<ConnectResults> ConnectAsync(string server, bool ssl, bool sslAcceptAllCertificates, string userId, string passwordHash)
        {
            // The inputs are stored before the request is sent, even if the login later fails, so
            // the Server property and the reconnect paths always see the newest values.
            Client.server = CompleteServer(server, ssl);
            Client.ssl = ssl;
            Client.sslAcceptAllCertificates = sslAcceptAllCertificates;
            Client.userId = userId;
            Client.passwordHash = passwordHash;

            string url = Client.server.Trim();
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            using (new NetworkOperation())
            {
                // The instance is reused and only its BaseUri changes, so settings made in the
                // constructor survive a change of server.
                if (Client.instance == null)
                {
                    Client.instance = new Client(url);
                }
                else
                {
                    Client.instance.BaseUri = url;
                }

                try
                {
                    string culture = Localization.Culture;
                    // The placeholder culture name default is replaced by en-US before it is sent
                    // as DeviceCulture.
                    if (culture == "default")
                    {
                        culture = "en-US";
                    }
                    // Goes through PostAsync. Its AuthRequest check rethrows web errors at once,
                    // so a failed login cannot start a nested reconnect.
                    var response = await Client.PostAsync
                    (
                        new AuthRequest { UserName = Client.userId, Password = Client.passwordHash, RememberMe = true, DeviceId = ZENREREX.Core.Device.Id, DevicePlatform = ZENREREX.Mobile.Server.Platforms.Android, DeviceVersion = Client.Version, DeviceDebug = false, DevicePushNotificationsToken = null, DeviceCulture = culture }
                    );
                    Client.sessionId = response.SessionId;
                    Client.serverVersion = response.Version;
                    Client.zenrerexVersion = response.ZENREREXVersion ?? "5.1";
                    Client.user = response.User;
                    Client.contactsSpecialCategoryFavorites = response.ContactsSpecialCategoryFavorites;
                    Client.documentsSpecialCategoryFavorites = response.DocumentsSpecialCategoryFavorites;
                    Client.messagesSpecialCategoryInbound = response.MessagesSpecialCategoryInbound;
                    Client.messagesSpecialCategoryNotifications = response.MessagesSpecialCategoryNotifications;
                    Client.messagesSpecialCategoryUnread = response.MessagesSpecialCategoryUnread;
                    Client.messagesSpecialCategoryFavorites = response.MessagesSpecialCategoryFavorites;
                    Client.messagesSpecialCategoryProcessing = response.MessagesSpecialCategoryProcessing;
                    Client.messagesSpecialCategoryDrafts = response.MessagesSpecialCategoryDrafts;
                    Client.messagesSpecialCategoryOutbound = response.MessagesSpecialCategoryOutbound;
                    Client.messagesSpecialCategoryApprove = response.MessagesSpecialCategoryApprove;
                    Client.messagesSpecialCategorySent = response.MessagesSpecialCategorySent;
                    Client.messagesSpecialCategorySpam = response.MessagesSpecialCategorySpam;
                    Client.messagesSpecialCategoryDeleted = response.MessagesSpecialCategoryDeleted;
                    Client.tasksSpecialCategoryFavorites = response.TasksSpecialCategoryFavorites;
                    // Set only after every field has been copied, so a response that throws
                    // partway leaves connected false.
                    Client.connected = true;

                    return ConnectResults.Ok;
                }
                catch (Exception e)
                {
                    // Any exception ends here, whether from the request or from copying the
                    // response.
                    Client.connected = false;

                    // Only this exact message text maps to LoginFailed; every other exception
                    // gives ConnectFailed.
                    if (e.Message == "Invalid UserName or Password")
                    {
                        return ConnectResults.LoginFailed;
                    }

                    return ConnectResults.ConnectFailed;
                }
            }
        }

        /// <summary>
        /// Blocking twin of ConnectAsync, with the same steps and results. The synchronous Get,
        /// Post and upload wrappers call it to log in again.
        /// </summary>
        public static ConnectResults Connect(string server, bool ssl, bool sslAcceptAllCertificates, string userId, string passwordHash)
        {
            Client.server = CompleteServer(server, ssl);
            Client.ssl = ssl;
            Client.sslAcceptAllCertificates = sslAcceptAllCertificates;
            Client.userId = userId;
            Client.passwordHash = passwordHash;

            string url = Client.server.Trim();
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            using (new NetworkOperation())
            {
                if (Client.instance == null)
                {
                    Client.instance = new Client(url);
                }
                else
                {
                    Client.instance.BaseUri = url;
                }

                try
                {
                    string culture = Localization.Culture;
                    if (culture == "default")
                    {
                        culture = "en-US";
                    }
                    // Client.Post applies the same AuthRequest rule as PostAsync, so login errors
                    // are rethrown at once instead of retried.
                    var response = Client.Post
                    (
                        new AuthRequest { UserName = Client.userId, Password = Client.passwordHash, RememberMe = true, DeviceId = ZENREREX.Core.Device.Id, DevicePlatform = ZENREREX.Mobile.Server.Platforms.Android, DeviceVersion = Client.Version, DeviceDebug = false, DevicePushNotificationsToken = null, DeviceCulture = culture }
                    );
                    Client.sessionId = response.SessionId;
                    Client.serverVersion = response.Version;
                    Client.zenrerexVersion = response.ZENREREXVersion ?? "5.1";
                    Client.user = response.User;
                    Client.contactsSpecialCategoryFavorites = response.ContactsSpecialCategoryFavorites;
                    Client.documentsSpecialCategoryFavorites = response.DocumentsSpecialCategoryFavorites;
                    Client.messagesSpecialCategoryInbound = response.MessagesSpecialCategoryInbound;
                    Client.messagesSpecialCategoryNotifications = response.MessagesSpecialCategoryNotifications;
                    Client.messagesSpecialCategoryUnread = response.MessagesSpecialCategoryUnread;
                    Client.messagesSpecialCategoryFavorites = response.MessagesSpecialCategoryFavorites;
                    Client.messagesSpecialCategoryProcessing = response.MessagesSpecialCategoryProcessing;
                    Client.messagesSpecialCategoryDrafts = response.MessagesSpecialCategoryDrafts;
                    Client.messagesSpecialCategoryOutbound = response.MessagesSpecialCategoryOutbound;
                    Client.messagesSpecialCategoryApprove = response.MessagesSpecialCategoryApprove;
                    Client.messagesSpecialCategorySent = response.MessagesSpecialCategorySent;
                    Client.messagesSpecialCategorySpam = response.MessagesSpecialCategorySpam;
                    Client.messagesSpecialCategoryDeleted = response.MessagesSpecialCategoryDeleted;
                    Client.tasksSpecialCategoryFavorites = response.TasksSpecialCategoryFavorites;
                    Client.connected = true;

                    return ConnectResults.Ok;
                }
                catch (Exception e)
                {
                    Client.connected = false;

                    if (e.Message == "Invalid UserName or Password")
                    {
                        return ConnectResults.LoginFailed;
                    }

                    return ConnectResults.ConnectFailed;
                }
            }
        }

        /// <summary>
        /// Trims the address, adds a scheme if missing, and removes one trailing slash. An empty or
        /// blank address comes back empty. A null address throws at Trim.
        /// </summary>
        public static string CompleteServer(string server, bool ssl)
        {
            string result = server.Trim();
            if (result.Length > 0)
            {
                if (ssl)
                {
                    if (!result.ToLower().StartsWith("https://"))
                    {
                        result = "https://" + result;
                    }
                }
                else
                {
                    if (!result.ToLower().StartsWith("http://"))
                    {
                        result = "http://" + result;
                    }
                }
                if (result.EndsWith("/"))
                {
                    result = result.Substring(0, result.Length - 1).Trim();
                }
            }
            return result;
        }

        /// <summary>
        /// Sends a GET through the shared instance on a thread-pool thread. On a 401 Unauthorized
        /// or a connection failure it logs in again and retries once. The 401 invalid-login case,
        /// server errors and anything else reach the caller.
        /// </summary>
        public static async Task<TResponse> GetAsync<TResponse>(IReturn<TResponse> request)
        {
            using (new NetworkOperation())
            {
                // Allows at most two attempts. needsReconnect marks a failure worth a new login,
                // and reconnected marks that the single retry has been used.
                bool needsReconnect = false;
                bool reconnected = false;

                while (true)
                {
                    try
                    {
                        if (needsReconnect)
                        {
                            // The ConnectResults value is ignored. If the login fails, the retried
                            // request fails too and that exception is rethrown.
                            await ConnectAsync(Client.server, Client.ssl, Client.sslAcceptAllCertificates, Client.userId, Client.passwordHash);
                        }

                        // Awaiting the task rethrows the original exception rather than an
                        // AggregateException, which the type checks below depend on.
                        return await Task.Run<TResponse>(() =>
                        {
                            var result = ((ServiceClientBase)Client.instance).Get<TResponse>(request);
                            if (result == null)
                            {
                                // A null result is reported to App Center but still returned to
                                // the caller.
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(new NullReferenceException("Client result is null"));
                            }
                            return result;
                        });
                    }
                    catch (Exception e)
                    {
                        if (e is WebServiceException)
                        {
                            WebServiceException webServiceException = (WebServiceException)e;
                            // A 401 with this description goes straight to the caller, with no
                            // reconnect.
                            if (webServiceException.StatusCode == 401 && webServiceException.StatusDescription == "Invalid UserId or Password")
                            {
                                // invalid login exception
                                throw e;
                            }
                            else if (webServiceException.StatusCode == 401 && webServiceException.ErrorCode == "Unauthorized")
                            {
                                // The session is no longer accepted, so the next loop pass logs in
                                // before resending.
                                needsReconnect = true;
                            }
                            else if (webServiceException.StatusCode == 500 && webServiceException.StatusDescription == "Exception")
                            {
                                // Server-side exceptions are reported along with the response
                                // body, or the text null, and are then rethrown because
                                // needsReconnect stays false.
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(e, new Dictionary<string, string>() { { "ResponseBody", webServiceException.ResponseBody != null ? webServiceException.ResponseBody : "null" } });
                            }
                        }
                        else if (e is WebException)
                        {
                            WebException webException = (WebException)e;
                            // Only ConnectFailure triggers a reconnect; timeouts and other
                            // statuses are rethrown.
                            if (webException.Status == WebExceptionStatus.ConnectFailure)
                            {
                                needsReconnect = true;
                            }
                        }
                        if (e is WebServiceException || e is WebException)
                        {
                            // A login request is never retried here, because retrying would mean
                            // calling ConnectAsync, which sends this same request again.
                            if (request is AuthRequest)
                            {
                                throw e;
                            }
                        }
                        // For example, a first 401 Unauthorized sets both flags and the loop logs
                        // in and resends. A second 401 finds reconnected already true and is
                        // rethrown with its original stack.
                        if (!needsReconnect || reconnected)
                        {
                            throw;
                        }
                        reconnected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Uses POST only when a server version is known and its build is 192 or higher. Before any
        /// connect, and for builds of -1 or 128, it uses GET. Testing serverVersion first keeps
        /// ServerBuild from parsing a null string.
        /// </summary>
        public static async Task<TResponse> PostOrGetAsync<TResponse>(IReturn<TResponse> request)
        {
            if (Client.serverVersion != null && Client.ServerBuild >= 192)
            {
                return await Client.PostAsync(request); ;
            }
            return await Client.GetAsync(request);
        }

        /// <summary>
        /// Same retry loop and error rules as GetAsync, but it sends a POST, and it reports 500
        /// errors without the response body.
        /// </summary>
        public static async Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> request)
        {
            using (new NetworkOperation())
            {
                bool needsReconnect = false;
                bool reconnected = false;

                while (true)
                {
                    try
                    {
                        if (needsReconnect)
                        {
                            await ConnectAsync(Client.server, Client.ssl, Client.sslAcceptAllCertificates, Client.userId, Client.passwordHash);
                        }

                        return await Task.Run<TResponse>(() =>
                        {
                            return ((ServiceClientBase)Client.instance).Post<TResponse>(request);
                        });
                    }
                    catch (Exception e)
                    {
                        if (e is WebServiceException)
                        {
                            WebServiceException webServiceException = (WebServiceException)e;
                            if (webServiceException.StatusCode == 401 && webServiceException.StatusDescription == "Invalid UserId or Password")
                            {
                                // invalid login exception
                                throw e;
                            }
                            else if (webServiceException.StatusCode == 401 && webServiceException.ErrorCode == "Unauthorized")
                            {
                                needsReconnect = true;
                            }
                            else if (webServiceException.StatusCode == 500 && webServiceException.StatusDescription == "Exception")
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                            }
                        }
                        else if (e is WebException)
                        {
                            WebException webException = (WebException)e;
                            if (webException.Status == WebExceptionStatus.ConnectFailure)
                            {
                                needsReconnect = true;
                            }
                        }
                        if (e is WebServiceException || e is WebException)
                        {
                            if (request is AuthRequest)
                            {
                                throw e;
                            }
                        }
                        if (!needsReconnect || reconnected)
                        {
                            throw;
                        }
                        reconnected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Blocking GET. It logs in again inside the catch block, and only a WebServiceException
        /// with status 401 and error code Unauthorized earns the single retry, so connection
        /// failures are rethrown at once.
        /// </summary>
        public static TResponse Get<TResponse>(IReturn<TResponse> request)
        {
            using (new NetworkOperation())
            {
                bool reconnected = false;

                while (true)
                {
                    try
                    {
                        return ((ServiceClientBase)Client.instance).Get<TResponse>(request);
                    }
                    catch (Exception e)
                    {
                        if (e is WebServiceException)
                        {
                            WebServiceException webServiceException = (WebServiceException)e;
                            if (webServiceException.StatusCode == 401 && webServiceException.StatusDescription == "Invalid UserId or Password")
                            {
                                // invalid login exception
                                throw e;
                            }
                            else if (webServiceException.StatusCode == 401 && webServiceException.ErrorCode == "Unauthorized")
                            {
                                // The result of Connect is ignored; the retry that follows shows
                                // whether the login worked.
                                Client.Connect(Client.server, Client.ssl, Client.sslAcceptAllCertificates, Client.userId, Client.passwordHash);
                            }
                            else if (webServiceException.StatusCode == 500 && webServiceException.StatusDescription == "Exception")
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                            }
                        }
                        if (e is WebServiceException || e is WebException)
                        {
                            if (request is AuthRequest)
                            {
                                throw e;
                            }
                        }
                        // Rethrows unless this is the first 401 Unauthorized. That makes the
                        // session renewal above the only case that loops.
                        if (reconnected || !(e is WebServiceException) || ((WebServiceException)e).StatusCode != 401 || ((WebServiceException)e).ErrorCode != "Unauthorized")
                        {
                            throw;
                        }
                        reconnected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses between POST and GET by the same build-192 rule as PostOrGetAsync, but blocks
        /// the calling thread.
        /// </summary>
        public static TResponse PostOrGet<TResponse>(IReturn<TResponse> request)
        {
            if (Client.serverVersion != null && Client.ServerBuild >= 192)
            {
                return Client.Post<TResponse>(request);
            }
            return Client.Get<TResponse>(request);
        }

        /// <summary>
        /// Blocking POST with the same single-retry rule as the blocking Get.
        /// </summary>
        public static TResponse Post<TResponse>(IReturn<TResponse> request)
        {
            using (new NetworkOperation())
            {
                bool reconnected = false;

                while (true)
                {
                    try
                    {
                        return ((ServiceClientBase)Client.instance).Post<TResponse>(request);
                    }
                    catch (Exception e)
                    {
                        if (e is WebServiceException)
                        {
                            WebServiceException webServiceException = (WebServiceException)e;
                            if (webServiceException.StatusCode == 401 && webServiceException.StatusDescription == "Invalid UserId or Password")
                            {
                                // invalid login exception
                                throw e;
                            }
                            else if (webServiceException.StatusCode == 401 && webServiceException.ErrorCode == "Unauthorized")
                            {
                                Client.Connect(Client.server, Client.ssl, Client.sslAcceptAllCertificates, Client.userId, Client.passwordHash);
                            }
                            else if (webServiceException.StatusCode == 500 && webServiceException.StatusDescription == "Exception")
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                            }
                        }
                        if (e is WebServiceException || e is WebException)
                        {
                            if (request is AuthRequest)
                            {
                                throw e;
                            }
                        }
                        if (reconnected || !(e is WebServiceException) || ((WebServiceException)e).StatusCode != 401 || ((WebServiceException)e).ErrorCode != "Unauthorized")
                        {
                            throw;
                        }
                        reconnected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Uploads a file from disk with no progress dialog. fileNameToSend is the name the server
        /// receives, not the path that is read.
        /// </summary>
        public static async Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> request, string fileName, string fileNameToSend)
        {
            return await Client.PostAsync<TResponse>(request, fileName, fileNameToSend, null);
        }

        /// <summary>
        /// Opens the file read-only through a ProgressFileStream that is given the dialog, which
        /// may be null. The stream is disposed when the upload finishes or throws.
        /// </summary>
        public static async Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> request, string fileName, string fileNameToSend, ProgressDialog progressDialog)
        {
            using (var fs = new ZENREREX.Core.IO.ProgressFileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, progressDialog))
            {
                return await Client.PostAsync<TResponse>(request, fs, fileNameToSend, progressDialog);
            }
        }

        /// <summary>
        /// Uploads the caller's stream without a progress dialog. The caller keeps ownership of the
        /// stream and must dispose it.
        /// </summary>
        public static async Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> request, Stream stream, string fileName)
        {
            return await Client.PostAsync<TResponse>(request, stream, fileName, null);
        }

        /// <summary>
        /// Upload with retry: it posts the stream and the request to the request's route, and
        /// renews the session once on 401 Unauthorized or on a connection failure.
        /// </summary>
        private static async Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> request, Stream stream, string fileName, ProgressDialog progressDialog)
        {
            using (new NetworkOperation())
            {
                bool needsReconnect = false;
                bool reconnected = false;
                // Recorded once, so each attempt rewinds a seekable stream to where the caller
                // left it. A non-seekable stream is sent from its current position.
                long startPosition = stream.CanSeek ? stream.Position : 0;

                while (true)
                {
                    try
                    {
                        string url = null;
                        // The URL is the server address followed by the Path of a RouteAttribute
                        // on the request type. If there are several, the one enumerated last is
                        // used.
                        foreach (var attribute in request.GetType().GetCustomAttributes(false))
                        {
                            if (attribute is RouteAttribute)
                            {
                                url = Client.server + ((RouteAttribute)attribute).Path;
                            }
                        }
                        if (url != null)
                        {
                            if (needsReconnect)
                            {
                                // The login happens before the upload is resent, and the stream is
                                // rewound inside the task below.
                                await ConnectAsync(Client.server, Client.ssl, Client.sslAcceptAllCertificates, Client.userId, Client.passwordHash);
                            }

                            return await Task.Run<TResponse>(() =>
                            {
                                if (stream.CanSeek)
                                {
                                    stream.Position = startPosition;
                                }
                                return Client.instance.PostFileWithRequest<TResponse>(url, stream, fileName, request);
                            });
                        }
                        else
                        {
                            // A request type with no route gives default(TResponse), which is null
                            // for reference types, and nothing is sent.
                            return default(TResponse);
                        }
                    }
                    catch (Exception e)
                    {
                        // Server 500 errors are not reported to App Center here; they fall through
                        // and are rethrown.
                        if (e is WebServiceException)
                        {
                            WebServiceException webServiceException = (WebServiceException)e;
                            if (webServiceException.StatusCode == 401 && webServiceException.StatusDescription == "Invalid UserId or Password")
                            {
                                // invalid login exception
                                throw e;
                            }
                            else if (webServiceException.StatusCode == 401 && webServiceException.ErrorCode == "Unauthorized")
                            {
                                needsReconnect = true;
                            }
                        }
                        else if (e is WebException)
                        {
                            WebException webException = (WebException)e;
                            if (webException.Status == WebExceptionStatus.ConnectFailure)
                            {
                                needsReconnect = true;
                            }
                        }
                        if (e is WebServiceException && request is AuthRequest)
                        {
                            throw e;
                        }
                        // Rethrows every failure except the first one that set needsReconnect.
                        if (!needsReconnect || reconnected)
                        {
                            throw;
                        }
                        reconnected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Blocking upload with the same route lookup and rewind. It logs in again via Connect on
        /// 401 Unauthorized and retries once, and rethrows every other failure.
        /// </summary>
        public static TResponse Post<TResponse>(IReturn<TResponse> request, Stream stream, string fileName)
        {
            using (new NetworkOperation())
            {
                bool reconnected = false;
                long startPosition = stream.CanSeek ? stream.Position : 0;

                while (true)
                {
                    try
                    {
                        string url = null;
                        foreach (var attribute in request.GetType().GetCustomAttributes(false))
                        {
                            if (attribute is RouteAttribute)
                            {
                                url = Client.server + ((RouteAttribute)attribute).Path;
                            }
                        }
                        if (url != null)
                        {
                            if (stream.CanSeek)
                            {
                                stream.Position = startPosition;
                            }
                            return Client.instance.PostFileWithRequest<TResponse>(url, stream, fileName, request);
                        }
                        else
                        {
                            return default(TResponse);
                        }
                    }
                    catch (Exception e)
                    {
                        if (e is WebServiceException)
                        {
                            WebServiceException webServiceException = (WebServiceException)e;
                            if (webServiceException.StatusCode == 401 && webServiceException.StatusDescription == "Invalid UserId or Password")
                            {
                                // invalid login exception
                                throw e;
                            }
                            else if (webServiceException.StatusCode == 401 && webServiceException.ErrorCode == "Unauthorized")
                            {
                                Client.Connect(Client.server, Client.ssl, Client.sslAcceptAllCertificates, Client.userId, Client.passwordHash);
                            }
                        }
                        if (e is WebServiceException && request is AuthRequest)
                        {
                            throw e;
                        }
                        // Same condition as in the blocking Get: only the first 401 Unauthorized
                        // loops back.
                        if (reconnected || !(e is WebServiceException) || ((WebServiceException)e).StatusCode != 401 || ((WebServiceException)e).ErrorCode != "Unauthorized")
                        {
                            throw;
                        }
                        reconnected = true;
                    }
                }
            }
        }

        public static string Server
        {
            get
            {
                return server;
            }
        }

        public static bool Ssl
        {
            get
            {
                return ssl;
            }
        }

        public static bool SslAcceptAllCertificates
        {
            get
            {
                return sslAcceptAllCertificates;
            }
        }

        public static string UserId
        {
            get
            {
                return userId;
            }
        }

        public static string PasswordHash
        {
            get
            {
                return passwordHash;
            }
        }

        public static string SessionId
        {
            get
            {
                return sessionId;
            }
        }

        /// <summary>
        /// Read from the running app's Android package info on first use and then cached. It is
        /// sent to the server as DeviceVersion at each login.
        /// </summary>
        public static string Version
        {
            get
            {
                if (!versionDetermined)
                {
                    version = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName;
                    versionDetermined = true;
                }
                return version;
            }
        }

        public static string ServerVersion
        {
            get
            {
                return serverVersion;
            }
        }

        /// <summary>
        /// Parses the build number from the last dot-separated part of the server version. Only a
        /// successful connect sets serverVersion, so reading this before one throws; the PostOrGet
        /// methods check for null first.
        /// </summary>
        public static int ServerBuild
        {
            get
            {
                if (!serverBuildDetermined)
                {
                    // Versions not starting with 3. are reported and treated as build 128, which
                    // is below the 192 the PostOrGet methods need, so those servers get GET
                    // requests.
                    if (!Client.serverVersion.StartsWith("3."))
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("Old server version"), new Dictionary<string, string>() { { "Server version", Client.serverVersion } });
                        Client.serverBuild = 128;
                    }
                    else
                    {
                        // For example, 3.0.192 yields 192 and 3.0.x yields -1. A 3. version always
                        // contains a dot, so the else branch below is not reached from here.
                        int idx = Client.serverVersion.LastIndexOf('.');
                        if (idx != -1)
                        {
                            try
                            {
                                Client.serverBuild = Convert.ToInt32(Client.serverVersion.Substring(idx + 1));
                            }
                            catch
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("Could not determine server version"), new Dictionary<string, string>() { { "Server version", Client.serverVersion } });
                                Client.serverBuild = -1;
                            }
                        }
                        else
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("Could not determine server version"), new Dictionary<string, string>() { { "Server version", Client.serverVersion } });
                            Client.serverBuild = -1;
                        }
                    }

                    serverBuildDetermined = true;
                }
                return serverBuild;
            }
        }

        public static string ZENREREXVersion
        {
            get
            {
                return zenrerexVersion;
            }
        }

        /// <summary>
        /// Compares the server's major.minor version with the given one, numerically and part by
        /// part. It returns false when no server version is known or when either string fails to
        /// parse.
        /// </summary>
        public static bool ZENREREXVersionGreaterOrEqual(string version)
        {
            if (zenrerexVersion == null)
            {
                return false;
            }
            try
            {
                var idx = Client.zenrerexVersion.IndexOf('.');
                // A version without a dot, or with a non-numeric part, throws here and ends in the
                // catch as false; for example, 5.1.2 gives the minor text 1.2, which fails to
                // convert.
                int major1 = Convert.ToInt32(Client.zenrerexVersion.Substring(0, idx));
                int minor1 = Convert.ToInt32(Client.zenrerexVersion.Substring(idx + 1));

                idx = version.IndexOf('.');
                int major2 = Convert.ToInt32(version.Substring(0, idx));
                int minor2 = Convert.ToInt32(version.Substring(idx + 1));

                // Minor parts compare as numbers, so 5.10 is at least 5.9, and 6.0 is at least 5.9
                // because the major part decides first.
                if (major1 < major2)
                {
                    return false;
                }
                else if (major1 > major2)
                {
                    return true;
                }
                else if (minor1 >= minor2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public static User User
        {
            get
            {
                return user;
            }
        }

        /// <summary>
        /// Like the Guid properties below, this returns the id from the last successful login, or
        /// Guid.Empty before one.
        /// </summary>
        public static Guid ContactsSpecialCategoryFavorites
        {
            get
            {
                return contactsSpecialCategoryFavorites;
            }
        }

        public static Guid DocumentsSpecialCategoryFavorites
        {
            get
            {
                return documentsSpecialCategoryFavorites;
            }
        }

        public static Guid MessagesSpecialCategoryInbound
        {
            get
            {
                return messagesSpecialCategoryInbound;
            }
        }

        public static Guid MessagesSpecialCategoryNotifications
        {
            get
            {
                return messagesSpecialCategoryNotifications;
            }
        }

        public static Guid MessagesSpecialCategoryUnread
        {
            get
            {
                return messagesSpecialCategoryUnread;
            }
        }

        public static Guid MessagesSpecialCategoryFavorites
        {
            get
            {
                return messagesSpecialCategoryFavorites;
            }
        }

        public static Guid MessagesSpecialCategoryProcessing
        {
            get
            {
                return messagesSpecialCategoryProcessing;
            }
        }

        public static Guid MessagesSpecialCategoryDrafts
        {
            get
            {
                return messagesSpecialCategoryDrafts;
            }
        }

        public static Guid MessagesSpecialCategoryOutbound
        {
            get
            {
                return messagesSpecialCategoryOutbound;
            }
        }

        public static Guid MessagesSpecialCategoryApprove
        {
            get
            {
                return messagesSpecialCategoryApprove;
            }
        }

        public static Guid MessagesSpecialCategorySent
        {
            get
            {
                return messagesSpecialCategorySent;
            }
        }

        public static Guid MessagesSpecialCategorySpam
        {
            get
            {
                return messagesSpecialCategorySpam;
            }
        }

        public static Guid MessagesSpecialCategoryDeleted
        {
            get
            {
                return messagesSpecialCategoryDeleted;
            }
        }

        public static Guid TasksSpecialCategoryFavorites
        {
            get
            {
                return tasksSpecialCategoryFavorites;
            }
        }

        /// <summary>
        /// Keeps only the RRULE lines of a recurrence text. It re-serialises each one through
        /// RecurrenceRule and joins them with CRLF, with no separator after the last. It returns
        /// null when the text is blank or contains no usable RRULE line.
        /// </summary>
        public static string GenerateRecurrenceRulesString(string recurrenceRules)
        {
            string text = Text.Trim(recurrenceRules);
            if (text.Length == 0)
            {
                return null;
            }
            List<string> rrules = new List<string>();
            using (StringReader reader = new StringReader(text))
            {
                var s = reader.ReadLine();
                while (s != null)
                {
                    // Lines are trimmed and upper-cased before matching, so rrule:freq=daily is
                    // recognised as RRULE:FREQ=DAILY.
                    s = Text.Trim(s).ToUpper();
                    if (s.Length > 0)
                    {
                        // The length test needs something after the six-character prefix, so a
                        // bare RRULE: line is skipped.
                        if (s.StartsWith("RRULE:") && s.Length > 6)
                        {
                            RecurrenceRule rrule = new RecurrenceRule(s.Substring(6));
                            rrules.Add(rrule.ToString());
                        }
                        if (s.StartsWith("RDATE:") && s.Length > 6)
                        {
                            RecurrenceDate rdate = new RecurrenceDate(s.Substring(6));
                        }
                        if (s.StartsWith("EXRULE:") && s.Length > 7)
                        {
                            RecurrenceRule exrule = new RecurrenceRule(s.Substring(7));
                        }
                        if (s.StartsWith("EXDATE:") && s.Length > 7)
                        {
                            RecurrenceDate exdate = new RecurrenceDate(s.Substring(7));
                        }
                    }
                    s = reader.ReadLine();
                }
            }
            // For example, two RRULE lines produce the first rule, a CRLF, then the second rule.
            if (rrules.Count > 0)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < rrules.Count - 1; i++)
                {
                    sb.Append(rrules[i]);
                    sb.Append("\r\n");
                }
                sb.Append(rrules[rrules.Count - 1]);
                return sb.ToString();
            }
            return null;
        }

        /// <summary>
        /// Returns the image for a hash, looking first in the in-memory cache, then in a file in
        /// the temp directory, then on the server. A fetched image is saved to that file and added
        /// to the memory cache. A null hash gives null. Errors from the server request reach the
        /// caller.
        /// </summary>
        public static Image ImageFromHash(string hash)
        {
            if (hash == null)
            {
                return null;
            }

            Image image = null;

            // The lock covers only the dictionary lookup, so the file and network work below runs
            // unlocked and two threads may load the same hash at once.
            lock (Client.imagesSyncRoot)
            {
                if (Client.images.TryGetValue(hash, out image))
                {
                    return image;
                }
            }

            // The file name comes from the hash through StringToFileName, so each hash has one
            // fixed cache file.
            string fileName = ZENREREX.Core.IO.TempDirectory + ZENREREX.Core.IO.StringToFileName(hash) + ".png";

            if (File.Exists(fileName))
            {
                try
                {
                    image = Image.FromFile(fileName);
                    // A null or zero-sized image is only logged here. A zero-sized image is kept
                    // and returned, while a null one leads to the file being deleted and fetched
                    // again.
                    if (image == null)
                    {
                        long length;
                        try
                        {
                            FileInfo fileInfo = new FileInfo(fileName);
                            length = fileInfo.Length;
                        }
                        catch
                        {
                            length = -1;
                        }
                        Logging.Log("Client.ImageFromHash(" + hash + "): Image.FromFile returned null image for file: " + fileName + " (" + length.ToString() + " bytes)", true);
                    }
                    else if (image.Width == 0 || image.Height == 0)
                    {
                        long length;
                        try
                        {
                            FileInfo fileInfo = new FileInfo(fileName);
                            length = fileInfo.Length;
                        }
                        catch
                        {
                            length = -1;
                        }
                        Logging.Log("Client.ImageFromHash(" + hash + "): Width=" + image.Width.ToString() + ", Height=" + image.Height.ToString() + " (" + length.ToString() + " bytes)", true);
                    }
                }
                catch (Exception e)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                    Logging.Log("Client.ImageFromHash(" + hash + "): Image.FromFile failed for file: " + fileName + ". Exception: " + e.Message, true);
                    image = null;
                }
                // An unreadable file is deleted so the fresh download below can replace it. A
                // failed delete is logged and does not stop the download.
                if (image == null)
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception e)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                        Logging.Log("Client.ImageFromHash(" + hash + "): failed to delete file: " + fileName + ". Exception: " + e.Message, true);
                    }
                }
            }

            if (image == null)
            {
                // Uses the blocking Get, so the download runs on the calling thread. The image is
                // written to the same file path so later calls find it on disk.
                image = Image.FromBase64String(Client.Get<ImageResponse>(new ImageRequest { Hash = hash }).Data);
                image.SaveToFile(fileName);
            }

            lock (Client.imagesSyncRoot)
            {
                // Another thread may have stored this hash since the first lock. The stored image
                // is then kept, although this call returns its own copy.
                if (!Client.images.ContainsKey(hash))
                {
                    Client.images.Add(hash, image);
                }
            }

            return image;
        }

        /// <summary>
        /// Maps an icon name to an image hash. It uses the persisted map when the image for the
        /// cached hash can still be loaded, and otherwise asks the server and records the answer.
        /// It may return null when the server knows no hash for the name.
        /// </summary>
        public static string IconHashFromName(string name)
        {
            string hash = null;

            lock (Client.imageHashesSyncRoot)
            {
                // The map is loaded while the lock is held, so concurrent first calls read the
                // file only once.
                if (Client.imageHashes == null)
                {
                    LoadImageHashes();
                }
                if (!Client.imageHashes.TryGetValue(name, out hash))
                {
                    hash = null;
                }
            }

            if (hash != null)
            {
                // Checking the hash also loads the image, downloading it if needed, so a hash
                // returned from here has an image behind it.
                if (ImageFromHash(hash) != null)
                {
                    return hash;
                }
                else
                {
                    Client.imageHashes.Remove(name);
                }
            }

            // Reached on a cache miss, or when the cached hash gave no image. A null Hash from the
            // server is returned but neither stored nor saved.
            var response = Client.Get<ImageHashResponse>(new ImageHashRequest { Name = name });

            lock (Client.imageHashesSyncRoot)
            {
                if (response.Hash != null)
                {
                    // An existing entry for the name is left unchanged, but the whole file is
                    // still rewritten.
                    if (!Client.imageHashes.ContainsKey(name))
                    {
                        Client.imageHashes.Add(name, response.Hash);
                    }
                    Client.SaveImageHashes();
                }
            }

            return response.Hash;
        }

        /// <summary>
        /// Resolves a name to a hash and then to an image, and logs a null or zero-sized result.
        /// The image is returned either way, so callers must handle null.
        /// </summary>
        public static Image ImageFromName(string name)
        {
            string hash = Client.IconHashFromName(name);
            Image result = ImageFromHash(hash);
            if (result == null)
            {
                Logging.Log("Client.ImageFromName(" + name + ", " + (hash != null ? hash : "null") + "): null", true);
            }
            else if (result.Width == 0 || result.Height == 0)
            {
                Logging.Log("Client.ImageFromName(" + name + ", " + (hash != null ? hash : "null") + "): Width=" + result.Width.ToString() + ", Height=" + result.Height.ToString(), true);
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the name-to-hash map from the file for the current server version. If the file
        /// is missing the map starts empty. The caller must hold imageHashesSyncRoot.
        /// </summary>
        private static void LoadImageHashes()
        {
            Client.imageHashes = new Dictionary<string, string>();
            // Keying the file by ServerVersion gives each server version its own cache. A null
            // version makes the name ImageHashes_.dat, because concatenating null adds nothing.
            if (File.Exists(ZENREREX.Core.IO.TempDirectory + "ImageHashes_" + Client.ServerVersion + ".dat"))
            {
                using (StreamReader reader = new StreamReader(ZENREREX.Core.IO.TempDirectory + "ImageHashes_" + Client.ServerVersion + ".dat"))
                {
                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        line = Text.Trim(line);
                        int index = line.IndexOf('|');
                        // Splits at the first '|' and requires text on both sides, so a|b gives
                        // name a and hash b, while |b and a| are skipped.
                        if (index > 0 && index < line.Length - 1)
                        {
                            string name = line.Substring(0, index);
                            string hash = line.Substring(index + 1);
                            if (hash.Length > 0)
                            {
                                if (!Client.imageHashes.ContainsKey(name))
                                {
                                    Client.imageHashes.Add(name, hash);
                                }
                                else
                                {
                                    // When a name appears on several lines, the last line wins.
                                    Client.imageHashes[name] = hash;
                                }
                            }
                        }
                        line = reader.ReadLine();
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the whole file with one name|hash line per entry, replacing what was there.
        /// IconHashFromName calls it while holding imageHashesSyncRoot.
        /// </summary>
        private static void SaveImageHashes()
        {
            using (StreamWriter writer = new StreamWriter(ZENREREX.Core.IO.TempDirectory + "ImageHashes_" + Client.ServerVersion + ".dat", false))
            {
                foreach (string name in Client.imageHashes.Keys)
                {
                    writer.WriteLine(name + "|" + Client.imageHashes[name]);
                }
                writer.Flush();
            }
        }
    }
}
