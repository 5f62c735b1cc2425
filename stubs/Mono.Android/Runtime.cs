// Stand-in for the Android host API: Xamarin runtime hooks, and the host state (UI queue, resources, records).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace Android.Runtime
{
	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception e) { Exception = e; }
		public Exception Exception { get; }
		public bool Handled { get; set; }
	}

	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
		internal static bool Raise(Exception e)
		{
			var args = new RaiseThrowableEventArgs(e);
			UnhandledExceptionRaiser?.Invoke(null, args);
			return args.Handled;
		}
	}

	/// <summary>
	/// Only DoNotTransfer is defined here, while Xamarin's enum also has TransferLocalRef and
	/// TransferGlobalRef.
	/// </summary>
	public enum JniHandleOwnership { DoNotTransfer = 0 }

	[AttributeUsage(AttributeTargets.Assembly)]
	public class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
		public string FullName { get; }
		public bool IsApplication { get; set; }
	}

	/// <summary>What the Android host keeps: the one UI thread queue, the app's resources and data folder, and what it records.</summary>
	public static class HostState
	{
		class Item { public long Due; public long Seq; public bool Idle; public Action Run; }
		static readonly List<Item> queue = new List<Item>();
		static long seq;
		static Thread ui;
		public static bool Ended;
		/// <summary>True on the UI thread, the one that runs the queue.</summary>
		public static bool OnUiThread => Thread.CurrentThread == ui;

		/// <summary>Queues an action for the UI thread; an idle one (the host's input) runs only when nothing else is due.</summary>
		public static void Post(Action action, long delayMs = 0, bool idle = false)
		{
			lock (queue)
			{
				queue.Add(new Item { Due = Environment.TickCount + delayMs, Seq = seq++, Idle = idle, Run = action });
				Monitor.PulseAll(queue);
			}
		}

		/// <summary>Runs posted actions on the calling (UI) thread as they fall due, for waitMs.</summary>
		public static void RunQueue(int waitMs)
		{
			long end = Environment.TickCount + waitMs;
			ui = Thread.CurrentThread;
			while (!Ended)
			{
				Item next = null;
				lock (queue)
				{
					long now = Environment.TickCount;
					var ready = queue.Where(i => i.Due <= now).OrderBy(i => i.Idle).ThenBy(i => i.Due).ThenBy(i => i.Seq).FirstOrDefault();
					if (ready != null) { queue.Remove(ready); next = ready; }
					else
					{
						long left = end - now;
						if (left <= 0) return;
						long due = queue.Count > 0 ? queue.Min(i => i.Due) - now : left;
						Monitor.Wait(queue, (int)Math.Max(1, Math.Min(left, due)));
						continue;
					}
				}
				Run(next.Run);
			}
		}

		public static void Run(Action action)
		{
			try { action(); }
			catch (Exception e)
			{
				// As on Android: unless a handler of UnhandledExceptionRaiser marks it handled, the app ends.
				if (AndroidEnvironment.Raise(e)) return;
				Record("app crashed: " + e);
				Kill(1);
			}
		}

		// Records printed by the host
		public static event Action<string> Recorded;
		public static void Record(string line) => Recorded?.Invoke(line);

		public static event Action<int> Killed;
		public static void Kill(int code) { Ended = true; Killed?.Invoke(code); }

		public static readonly List<Android.App.Dialog> Dialogs = new List<Android.App.Dialog>();
		public static Android.App.Application Application;

		// Data folder and resources
		public static string DataDir
		{
			get
			{
				string d = Path.GetFullPath(System.Environment.GetEnvironmentVariable("ANDROID_DATA_DIR") ?? "android-data");
				Directory.CreateDirectory(d);
				return d;
			}
		}

		public static string Dir(params string[] parts)
		{
			string d = Path.Combine(new[] { DataDir }.Concat(parts).ToArray());
			Directory.CreateDirectory(d);
			return d;
		}

		static Type resourceClass;
		public static Type ResourceClass
		{
			get
			{
				if (resourceClass != null) return resourceClass;
				foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
				{
					var attr = a.GetCustomAttributes(typeof(ResourceDesignerAttribute), false).OfType<ResourceDesignerAttribute>().FirstOrDefault(x => x.IsApplication);
					var t = attr != null ? a.GetType(attr.FullName) : a.GetType("GarneTia.Resource");
					if (t != null) return resourceClass = t;
				}
				throw new InvalidOperationException("app Resource class not found");
			}
		}

		public static string AppDir => Path.GetDirectoryName(ResourceClass.Assembly.Location);

		static readonly Dictionary<string, Dictionary<int, string>> names = new Dictionary<string, Dictionary<int, string>>();
		public static string ResourceName(string kind, int id)
		{
			Dictionary<int, string> map;
			lock (names)
				if (!names.TryGetValue(kind, out map))
				{
					map = new Dictionary<int, string>();
					foreach (var f in ResourceClass.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0])
						map[Convert.ToInt32(f.GetValue(null))] = f.Name;
					names[kind] = map;
				}
			if (!map.TryGetValue(id, out var name)) throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x} ({kind})");
			return name;
		}

		public static int ResourceId(string kind, string name)
		{
			var f = ResourceClass.GetNestedType(kind)?.GetField(name, BindingFlags.Public | BindingFlags.Static);
			if (f == null) throw new Android.Content.Res.Resources.NotFoundException($"{kind}/{name}");
			return Convert.ToInt32(f.GetValue(null));
		}

		/// <summary>The resource file of that kind and id: Resources/&lt;folder&gt;/&lt;name&gt;.* (name compared without case, as aapt lowers it).</summary>
		static readonly Dictionary<string, string[]> folders = new Dictionary<string, string[]>();
		public static string ResourceFile(string folder, string kind, int id)
		{
			string name = ResourceName(kind, id);
			string dir = Path.Combine(AppDir, "Resources", folder);
			string[] files;
			lock (folders)
				if (!folders.TryGetValue(dir, out files)) folders[dir] = files = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
			// Only the unqualified folder is searched and the first name match wins, whereas
			// Android chooses among qualified folders such as drawable-hdpi by the device's
			// configuration.
			var file = files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
			if (file == null) throw new Android.Content.Res.Resources.NotFoundException(Path.Combine(dir, name));
			return file;
		}

		static Dictionary<string, string> strings;
		public static string GetString(int id)
		{
			if (strings == null)
			{
				string dir = Path.Combine(AppDir, "Resources", "values");
				string file = Directory.GetFiles(dir).First(f => string.Equals(Path.GetFileName(f), "Strings.xml", StringComparison.OrdinalIgnoreCase));
				strings = XDocument.Load(file).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value.Replace("\\'", "'").Replace("\\n", "\n").Replace("\\\"", "\""));
			}
			string name = ResourceName("String", id);
			if (!strings.TryGetValue(name, out var s)) throw new Android.Content.Res.Resources.NotFoundException("String resource " + name);
			return s;
		}

		static XElement manifest;
		public static XElement Manifest => manifest ?? (manifest = XDocument.Load(Path.Combine(AppDir, "Properties", "AndroidManifest.xml")).Root);
		public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
	}
}
