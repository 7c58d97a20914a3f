// Stand-in for the Xamarin plugins Plugin.Media (camera and photo picker), Plugin.Permissions and Plugin.CurrentActivity: the picker hands over the file the host put in place, permissions give the host's answer (granted unless it says otherwise).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;

namespace Plugin.Media.Abstractions
{
	public interface IMedia
	{
		Task<bool> Initialize();
		bool IsCameraAvailable { get; }
		bool IsTakePhotoSupported { get; }
		bool IsPickPhotoSupported { get; }
		Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
		Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
	}

	public class MediaFile
	{
		public MediaFile(string path) { Path = path; }

		public string Path { get; private set; }
	}

	public class StoreCameraMediaOptions
	{
		public string Name { get; set; }
	}

	public class PickMediaOptions
	{
	}
}

namespace Plugin.Media
{
	public static class CrossMedia
	{
		static readonly MediaImplementation current = new MediaImplementation();

		public static bool IsSupported { get { return true; } }
		public static IMedia Current { get { return current; } }
	}

	/// <summary>
	/// The camera and the gallery are other apps; what the user takes or picks there comes from
	/// the host through ChosenFile.
	/// </summary>
	public class MediaImplementation : IMedia
	{
		bool initialized;

		public Task<bool> Initialize()
		{
			initialized = true;
			return Task.FromResult(true);
		}

		public bool IsCameraAvailable { get { return initialized; } }
		public bool IsTakePhotoSupported { get { return initialized; } }
		public bool IsPickPhotoSupported { get { return initialized; } }

		/// <summary>The camera stores the shot under the options' name in the app's external pictures folder (Android/data/PACKAGE/files/Pictures).</summary>
		public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
		{
			string chosen = TakeChosenFile();
			if (chosen == null)
				return Task.FromResult<MediaFile>(null);
			string folder = System.IO.Path.Combine(Android.App.AndroidHost.FilesDirectory, "Android", "data", Android.App.AndroidHost.PackageName, "files", "Pictures");
			Directory.CreateDirectory(folder);
			string name = options != null && !string.IsNullOrEmpty(options.Name) ? options.Name : System.IO.Path.GetFileName(chosen);
			string path = System.IO.Path.Combine(folder, name);
			File.Copy(chosen, path, true);
			return Task.FromResult(new MediaFile(path));
		}

		public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
		{
			string chosen = TakeChosenFile();
			return Task.FromResult(chosen == null ? null : new MediaFile(chosen));
		}

		string TakeChosenFile()
		{
			string chosen = ChosenFile;
			ChosenFile = null;
			return chosen != null && File.Exists(chosen) ? chosen : null;
		}

		/// <summary>
		/// HOST HOOK (not plugin API): the picture file the user takes or picks next; used once.
		/// Null (or a missing file) means the user cancels.
		/// </summary>
		public static string ChosenFile { get; set; }
	}
}

namespace Plugin.Permissions.Abstractions
{
	public enum Permission
	{
		Camera,
		Location,
		Photos,
		Storage,
	}

	public enum PermissionStatus
	{
		Denied,
		Granted,
	}

	public interface IPermissions
	{
		Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
		Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
	}
}

namespace Plugin.Permissions
{
	public static class CrossPermissions
	{
		public static IPermissions Current { get { return PermissionsImplementation.Current; } }
	}

	/// <summary>Requests are answered at once with the host's Answer; no dialog is shown.</summary>
	public class PermissionsImplementation : IPermissions
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
		{
			return Task.FromResult(Answer);
		}

		public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
		{
			var results = new Dictionary<Permission, PermissionStatus>();
			foreach (var permission in permissions)
				results[permission] = Answer;
			return Task.FromResult(results);
		}

		/// <summary>The activity's answer from the system; requests here never wait for it.</summary>
		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
		}

		/// <summary>HOST HOOK (not plugin API): what the user answers to every permission; Granted unless set.</summary>
		public PermissionStatus Answer { get; set; } = PermissionStatus.Granted;
	}
}

namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		Android.App.Activity Activity { get; set; }
	}

	public static class CrossCurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
	}

	class CurrentActivityImplementation : ICurrentActivity
	{
		public Android.App.Activity Activity { get; set; }
	}
}
