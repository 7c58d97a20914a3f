/*
 * Defines the authentication message pair. An AuthRequest routed to /Auth carries credentials and
 * device details, and its IReturn marker names AuthResponse as the reply type. The reply carries
 * the session id, version strings, the signed-in user and the Guids of the special categories for
 * contacts, messages, documents and tasks.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using System;

namespace ZENREREX.Mobile
{
	[ServiceStack.ServiceHost.Route ("/Auth")]
	public class AuthRequest: ServiceStack.ServiceHost.IReturn <AuthResponse>
	{
		public string UserName { get; set; }
		public string Password { get; set; }
		public bool RememberMe { get; set; }
		/// <summary>
		/// Nullable, so a caller can leave the platform and the debug flag unset instead of sending
		/// a default value.
		/// </summary>
		public Platforms? DevicePlatform { get; set; }
		public string DeviceVersion { get; set; }
		public bool? DeviceDebug { get; set; }
		public string DeviceId { get; set; }
		public string DevicePushNotificationsToken { get; set; }
		public string DeviceCulture { get; set; }
	}

	public class AuthResponse
	{
		public string SessionId { get; set; }
		public string Version { get; set; }
		public string ZENREREXVersion { get; set; }

		public User User { get; set; }
		/// <summary>
		/// The category Guids below are not nullable, so any that are never set hold Guid.Empty.
		/// </summary>
		public Guid ContactsSpecialCategoryFavorites { get; set; }
		public Guid MessagesSpecialCategoryInbound { get; set; }
		public Guid MessagesSpecialCategoryNotifications { get; set; }
		public Guid MessagesSpecialCategoryUnread { get; set; }
		public Guid MessagesSpecialCategoryFavorites { get; set; }
		public Guid MessagesSpecialCategoryProcessing { get; set; }
		public Guid MessagesSpecialCategoryDrafts { get; set; }
		public Guid MessagesSpecialCategoryOutbound { get; set; }
		public Guid MessagesSpecialCategoryApprove { get; set; }
		public Guid MessagesSpecialCategorySent { get; set; }
		public Guid MessagesSpecialCategorySpam { get; set; }
		public Guid MessagesSpecialCategoryDeleted { get; set; }
		public Guid DocumentsSpecialCategoryFavorites { get; set; }
		public Guid TasksSpecialCategoryFavorites { get; set; }
	}
}
