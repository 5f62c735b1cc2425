// Stand-in for the Android host API: Android.App, Android.Content, Android.OS, Android.Net and their neighbours.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	public static class Resource
	{
		public static class Layout { public const int SelectDialogItem = 17367058; }
		public static class Id { public const int Button1 = 16908313, Button2 = 16908314, Button3 = 16908315, Title = 16908310; }
	}
}

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string LayoutInflaterService = "layout_inflater";
		public const string InputMethodService = "input_method";
		public const string WifiService = "wifi";

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case LayoutInflaterService: return new LayoutInflater(this);
				case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
				case WifiService: return new Android.Net.Wifi.WifiManager();
				default: return null;
			}
		}
		public string GetString(int resId) => HostState.GetString(resId);
		public virtual Resources Resources => new Resources();
		public virtual Java.IO.File FilesDir => new Java.IO.File(HostState.Dir("files"));
		public virtual Java.IO.File GetFileStreamPath(string name) => new Java.IO.File(Path.Combine(FilesDir.AbsolutePath, name));
		public virtual Stream OpenFileInput(string name) => new FileStream(GetFileStreamPath(name).AbsolutePath, FileMode.Open, FileAccess.Read);
		/// <summary>
		/// The mode argument is ignored: the file is always created or truncated, and it is never
		/// shared with other apps. On Android, MODE_WORLD_READABLE throws a SecurityException from
		/// API 24 on.
		/// </summary>
		public virtual Stream OpenFileOutput(string name, FileCreationMode mode)
			=> new FileStream(GetFileStreamPath(name).AbsolutePath, FileMode.Create, FileAccess.Write);
		public virtual PackageManager PackageManager => new PackageManager();
		public virtual string PackageName => (string)HostState.Manifest.Attribute("package");
		/// <summary>
		/// Every permission counts as granted here, whereas Android checks whether the calling
		/// process or the app actually holds it.
		/// </summary>
		public virtual Permission CheckCallingOrSelfPermission(string permission) => Permission.Granted;

		/// <summary>
		/// No activity is launched; the intent is only recorded. Android would start the matching
		/// activity, or throw ActivityNotFoundException when none matches.
		/// </summary>
		public virtual void StartActivity(Intent intent) => HostState.Record("activity started: " + intent);

		/// <summary>
		/// Unlike Android, where startService returns at once and OnCreate and OnStartCommand run
		/// later on the main thread, here both run synchronously on the calling thread. The
		/// returned ComponentName is empty and names no service.
		/// </summary>
		public virtual ComponentName StartService(Intent service)
		{
			var running = Android.App.Service.Running;
			if (!running.TryGetValue(service.Component, out var s))
			{
				s = (Android.App.Service)Activator.CreateInstance(service.Component);
				running[service.Component] = s;
				s.OnCreate();
			}
			s.OnStartCommand(service, Android.App.StartCommandFlags.None, ++Android.App.Service.StartId);
			return new ComponentName();
		}
	}

	public class ContextWrapper : Context
	{
		Context baseContext;
		public Context BaseContext => baseContext ?? (baseContext = new Context());
	}

	public class ComponentName : Java.Lang.Object { }

	[Flags] public enum FileCreationMode { WorldReadable = 1 }

	public interface IDialogInterface { void Dismiss(); void Cancel(); }

	public class DialogClickEventArgs : EventArgs { }

	public class Intent : Java.Lang.Object
	{
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";

		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { Component = type; }

		public string Action { get; }
		public Android.Net.Uri Data { get; }
		public string Type { get; private set; }
		public Type Component { get; }
		public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

		public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
		public Intent PutExtra(string name, string[] value) { Extras[name] = value; return this; }
		public Intent PutExtra(string name, IParcelable value) { Extras[name] = value; return this; }
		public Intent SetType(string type) { Type = type; return this; }

		public override string ToString()
		{
			var parts = new List<string> { "action=" + Action };
			if (Data != null) parts.Add("data=" + Data);
			if (Type != null) parts.Add("type=" + Type);
			foreach (var e in Extras)
			{
				string v = e.Value is string[] a ? string.Join(",", a) : e.Value?.ToString();
				if (e.Value is Android.Net.Uri u && u.FilePath != null)
					v += $" (attached file {u.FilePath}, {(System.IO.File.Exists(u.FilePath) ? new FileInfo(u.FilePath).Length + " bytes" : "missing")})";
				parts.Add(e.Key + "=" + v?.Replace("\r", "\\r").Replace("\n", "\\n"));
			}
			return string.Join(" ", parts);
		}
	}
}

namespace Android.Content.PM
{
	public enum Permission { Granted = 0 }
	[Flags] public enum PackageInfoFlags { }
	[Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
	public enum ScreenOrientation { SensorLandscape = 6 }

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		/// <summary>
		/// The package name and flags are ignored, and the values always come from the manifest.
		/// Android throws NameNotFoundException for a package that is not installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var m = HostState.Manifest;
			return new PackageInfo { VersionName = (string)m.Attribute(HostState.AndroidNs + "versionName"), VersionCode = (int)m.Attribute(HostState.AndroidNs + "versionCode") };
		}
	}
}

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object { }

	public class Resources : Java.Lang.Object
	{
		public class NotFoundException : System.Exception { public NotFoundException(string m) : base(m) { } }
		public Stream OpenRawResource(int id) => new FileStream(HostState.ResourceFile("raw", "Raw", id), FileMode.Open, FileAccess.Read);
		public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();
	}
}

namespace Android.OS
{
	public interface IBinder { }
	public interface IParcelable { }
	class Binder : Java.Lang.Object, IBinder { }

	public class Bundle : Java.Lang.Object { }

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// The SDK level is fixed at 28 here, whereas Android reports the device's actual
			/// level.
			/// </summary>
			public static string Sdk => "28";
		}
	}

	public enum BuildVersionCodes { }

	public static class Environment
	{
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(HostState.Dir("sdcard"));
	}

	public static class Process
	{
		public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;
		/// <summary>
		/// The pid argument is ignored, unlike Android, which signals the process with that pid.
		/// </summary>
		public static void KillProcess(int pid) => HostState.Kill(0);
	}
}

namespace Android.App
{
	public enum Result { Ok = -1 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Theme { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute { }

	public class Application : ContextWrapper
	{
		public Application() { }
		public Application(IntPtr javaReference, JniHandleOwnership transfer) { }
		public virtual void OnCreate() { }
	}

	public abstract class Service : ContextWrapper
	{
		internal static readonly Dictionary<Type, Service> Running = new Dictionary<Type, Service>();
		internal static int StartId;
		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public abstract IBinder OnBind(Intent intent);
		public virtual void OnDestroy() { }
		public void StopSelf()
		{
			if (Running.TryGetValue(GetType(), out var s) && s == this) Running.Remove(GetType());
			HostState.Post(OnDestroy);
		}
	}

	public enum StartCommandResult { Sticky = 1 }
	[Flags] public enum StartCommandFlags { None = 0 }

	public class Activity : ContextThemeWrapper
	{
		View content;
		public Application Application => HostState.Application;
		public View ContentView => content;

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		public virtual void OnConfigurationChanged(Configuration newConfig) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => keyCode == Keycode.Back;
		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			if (keyCode != Keycode.Back || e.IsCanceled) return false;
			OnBackPressed();
			return true;
		}
		public virtual bool OnKeyLongPress(Keycode keyCode, KeyEvent e) => false;
		public virtual void OnBackPressed() => Finish();
		public virtual void Finish() { HostState.Post(() => { OnPause(); OnStop(); OnDestroy(); HostState.Kill(0); }); }

		/// <summary>The host's way in: the lifecycle calls Android makes.</summary>
		public void PerformCreate(Bundle b) => OnCreate(b);
		public void PerformStart() => OnStart();
		public void PerformResume() => OnResume();

		/// <summary>As Android's: at once on the UI thread, else posted to it.</summary>
		public void RunOnUiThread(Action action) { if (HostState.OnUiThread) action(); else HostState.Post(action); }
		public void SetContentView(int layoutResID) => content = new LayoutInflater(this).Inflate(layoutResID, null);
		public T FindViewById<T>(int id) where T : View => (T)content?.FindViewById(id);
		/// <summary>
		/// Nothing is asked and no OnRequestPermissionsResult callback follows. Android shows the
		/// request to the user and later reports the outcome.
		/// </summary>
		public void RequestPermissions(string[] permissions, int requestCode) { }
		/// <summary>
		/// The result is dropped, whereas Android keeps it for the activity that started this one.
		/// </summary>
		public void SetResult(Result resultCode, Intent data) { }

		/// <summary>
		/// The result is always Ok with null data, posted without waiting for the started activity.
		/// Android delivers whatever that activity sets with SetResult once it finishes.
		/// </summary>
		public void StartActivityForResult(Intent intent, int requestCode)
		{
			StartActivity(intent);
			HostState.Post(() => OnActivityResult(requestCode, Result.Ok, null));
		}

		/// <summary>Hands a key over as Android does: an open dialog takes BACK; ENTER goes to the focused text field; else down, long press when held, up.</summary>
		public void DispatchKey(Keycode code, bool longPress)
		{
			if (HostState.Dialogs.Count > 0)
			{
				if (code == Keycode.Back) HostState.Dialogs.Last().Cancel();
				return;
			}
			var focus = View.Focused;
			if (code == Keycode.Enter && focus != null && focus.IsShown && focus.DispatchKey(new KeyEvent(KeyEventActions.Down, code)))
			{
				focus.DispatchKey(new KeyEvent(KeyEventActions.Up, code));
				return;
			}
			var down = new KeyEvent(KeyEventActions.Down, code);
			OnKeyDown(code, down);
			if (longPress) OnKeyLongPress(code, down);
			OnKeyUp(code, new KeyEvent(KeyEventActions.Up, code) { IsCanceled = longPress });
		}
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		protected readonly Context context;
		public Dialog(Context context) { this.context = context; }
		public string Title { get; protected set; }
		public View View { get; protected set; }
		bool showing;
		public virtual void SetTitle(string title) => Title = title;
		public void Show()
		{
			if (showing) return;
			showing = true;
			lock (HostState.Dialogs) HostState.Dialogs.Add(this);
			HostState.Record("dialog: " + this);
		}
		public void Dismiss() { showing = false; lock (HostState.Dialogs) HostState.Dialogs.Remove(this); }
		public void Cancel() => Dismiss();
		public virtual View Root => View;
	}

	public class AlertDialog : Dialog
	{
		internal readonly (string text, EventHandler<DialogClickEventArgs> handler)[] buttons = new (string, EventHandler<DialogClickEventArgs>)[3];
		View root;

		public AlertDialog(Context context) : base(context) { }
		public void SetView(View view) { View = view; root = null; }
		public override void SetTitle(string title) { base.SetTitle(title); root = null; }

		public override string ToString()
			=> $"\"{Title}\"" + (View != null ? " +view" : "") + string.Concat(buttons.Select((b, i) => b.text == null ? "" : $" [button{i + 1} \"{b.text}\"]"));

		/// <summary>The dialog as views the host can press: title, the custom view, buttons button1..3.</summary>
		public override View Root
		{
			get
			{
				if (root != null) return root;
				var lin = new LinearLayout(context);
				if (Title != null) lin.AddView(new TextView(context) { Id = Android.Resource.Id.Title, Text = Title });
				if (View != null) { (View.Parent as ViewGroup)?.RemoveView(View); lin.AddView(View); }
				int[] ids = { Android.Resource.Id.Button1, Android.Resource.Id.Button2, Android.Resource.Id.Button3 };
				for (int i = 0; i < 3; i++)
				{
					if (buttons[i].text == null) continue;
					var h = buttons[i].handler;
					var b = new Button(context) { Id = ids[i], Text = buttons[i].text };
					b.Click += (s, e) => { h?.Invoke(this, new DialogClickEventArgs()); Dismiss(); };
					lin.AddView(b);
				}
				return root = lin;
			}
		}

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			string title;
			readonly (string, EventHandler<DialogClickEventArgs>)[] buttons = new (string, EventHandler<DialogClickEventArgs>)[3];

			public Builder(Context context) { this.context = context; }
			public Builder SetTitle(string title) { this.title = title; return this; }
			public Builder SetTitle(int titleId) => SetTitle(context.GetString(titleId));
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[0] = (text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[1] = (text, handler); return this; }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[2] = (text, handler); return this; }
			public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(context.GetString(textId), handler);

			public AlertDialog Create()
			{
				var d = new AlertDialog(context) { Title = title };
				Array.Copy(buttons, d.buttons, 3);
				return d;
			}

			public AlertDialog Show() { var d = Create(); d.Show(); return d; }
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string text;
		Uri(string text, string filePath) { this.text = text; FilePath = filePath; }
		/// <summary>The local file behind a file: or content: uri, if any.</summary>
		public string FilePath { get; }
		public static Uri Parse(string uriString) => new Uri(uriString, null);
		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath, file.AbsolutePath);
		internal static Uri Content(string authority, string path, string filePath) => new Uri("content://" + authority + "/" + System.Uri.EscapeUriString(path), filePath);
		public override string ToString() => text;
	}
}

namespace Android.Net.Wifi
{
	public class WifiInfo : Java.Lang.Object
	{
		/// <summary>The address as Android gives it: IPv4 bytes in little-endian order.</summary>
		public int IpAddress => BitConverter.ToInt32(System.Net.IPAddress.Parse(System.Environment.GetEnvironmentVariable("ANDROID_WIFI_IP") ?? "127.0.0.1").GetAddressBytes(), 0);
	}

	public class WifiManager : Java.Lang.Object
	{
		public WifiInfo ConnectionInfo => new WifiInfo();
	}
}

namespace Android.Support.V4.Content
{
	public static class FileProvider
	{
		/// <summary>As Android's: only for a provider the manifest declares and a file under a root it shares (here external storage and the files folder).</summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			if (!HostState.Manifest.Descendants("provider").Any(p => (string)p.Attribute(HostState.AndroidNs + "authorities") == authority))
				throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
			foreach (var root in new[] { "sdcard", "files" })
			{
				string dir = HostState.Dir(root) + Path.DirectorySeparatorChar;
				if (file.AbsolutePath.StartsWith(dir)) return Android.Net.Uri.Content(authority, root + "/" + file.AbsolutePath.Substring(dir.Length), file.AbsolutePath);
			}
			throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
		}
	}
}

namespace Android.Text.Format
{
	public static class Formatter
	{
		public static string FormatIpAddress(int ipv4) => new System.Net.IPAddress(BitConverter.GetBytes(ipv4)).ToString();
	}
}
