// Stand-in for the Android host: starts the app as Android would and reads typed commands standing in for the touch screen.
//
// Commands, one a line on standard input (end of input ends the host):
//   tree                  print the shown views (type, #id name, "text", checked, disabled, image), open dialogs first
//   click ID [N]          tap the view: its click (a CompoundButton toggles first)
//   longclick ID [N]      long-press the view (its LongClick; without LongClick listeners the touch is held 1.5 s)
//   touch ID [N]          touch down then up on the view (Touch handlers, else OnTouchEvent; a parent takes what the view doesn't)
//   drag ID X1 Y1 X2 Y2   finger down at X1,Y1 on the view (a group passes it to its last shown child), ten moves to X2,Y2, up
//   text ID TEXT          type TEXT into the EditText (focus moves there; TextChanged/AfterTextChanged fire)
//   item ID N             tap row N (0-based adapter position) of a list, scrolling it into view; on a Spinner, select item N
//   key BACK|MENU|ENTER [long]   press a key (held with "long"); ENTER goes to the focused text field
//   wait MS               let the UI thread run for MS milliseconds
//   quit                  end the host
// ID is the app's resource id name (Resource.Id); N picks the Nth (0-based, default 0) shown view with that id,
// searching the open dialogs (newest first), then the activity's screen.
// Dialogs (AlertDialog) are shown as views: the title "title", the app's own view (SetView) with its own ids,
// and the buttons "button1" (positive), "button2" (negative), "button3" (neutral), as Android's android.R.id
// names. BACK closes the newest dialog.
// Printed as they happen: "toast: ...", "activity started: ...", "dialog: ...".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;

static class Program
{
	static readonly object console = new object();
	static Dictionary<int, string> idNames;

	static int Main(string[] args)
	{
		// Xamarin gives the app's Personal folder as its files folder; Mono takes it from HOME at start.
		string data = Path.GetFullPath(Environment.GetEnvironmentVariable("ANDROID_DATA_DIR") ?? "android-data");
		string home = Path.Combine(data, "files");
		if (Environment.GetEnvironmentVariable("HOME") != home)
		{
			Directory.CreateDirectory(home);
			var psi = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + Assembly.GetEntryAssembly().Location + "\"") { UseShellExecute = false };
			psi.EnvironmentVariables["HOME"] = home;
			psi.EnvironmentVariables["ANDROID_DATA_DIR"] = data;
			psi.EnvironmentVariables["ANDROID_HOST_PARENT"] = Process.GetCurrentProcess().Id.ToString();
			using (var p = Process.Start(psi)) { p.WaitForExit(); return p.ExitCode; }
		}

		if (int.TryParse(Environment.GetEnvironmentVariable("ANDROID_HOST_PARENT"), out int parent))
			new Thread(() => { while (true) { Thread.Sleep(1000); try { if (!Process.GetProcessById(parent).HasExited) continue; } catch (ArgumentException) { } Environment.Exit(1); } }) { IsBackground = true }.Start();
		// The app parks many sleeping work items on the pool; a phone has room for them, two cores under Mono would not.
		ThreadPool.SetMinThreads(50, 50);
		HostState.Recorded += Print;
		HostState.Killed += code => { lock (console) Console.Out.Flush(); Environment.Exit(code); };

		var app = Assembly.Load("GarneTia");
		var types = app.GetTypes();
		var appType = types.FirstOrDefault(t => t.GetCustomAttributes(typeof(ApplicationAttribute), false).Length > 0);
		var mainType = types.First(t => t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));
		Activity activity = null;
		HostState.Post(() =>
		{
			// Xamarin constructs the app's [Application] class with its (IntPtr, JniHandleOwnership) constructor.
			HostState.Application = appType == null ? new Application() : (Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
			HostState.Application.OnCreate();
			activity = (Activity)Activator.CreateInstance(mainType);
			activity.PerformCreate(null);
			activity.PerformStart();
			activity.PerformResume();
		});

		var reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0) continue;
				var done = new ManualResetEventSlim();
				HostState.Post(() =>
				{
					bool now = true;
					try { now = Execute(line, activity, done); }
					catch (HostError e) { Print("error: " + e.Message); }
					finally { if (now) done.Set(); }
				}, 0, true);
				done.Wait();
			}
			HostState.Post(() => HostState.Kill(0));
		}) { IsBackground = true };
		reader.Start();
		while (!HostState.Ended) HostState.RunQueue(1000);
		return 0;
	}

	static void Print(string line) { lock (console) Console.WriteLine(line); }

	/// <summary>A fault in the typed command, not in the app.</summary>
	class HostError : Exception { public HostError(string m) : base(m) { } }

	/// <summary>Runs one command on the UI thread; false when it sets done later (wait). The app's exceptions go on to the UI thread's handling.</summary>
	static bool Execute(string line, Activity activity, ManualResetEventSlim done)
	{
		Print("> " + line);
		var w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		int n(int i) => w.Length <= i ? 0 : int.TryParse(w[i], out var k) ? k : throw new HostError("not a number: " + w[i]);
		if (w[0] != "tree" && w[0] != "wait" && w[0] != "quit" && w.Length < 2) throw new HostError("missing argument");
		LayoutPass(activity);
		switch (w[0])
		{
			case "tree":
				foreach (var d in Dialogs()) { Print("Dialog"); Dump(d.Root, 1); }
				Dump(activity.ContentView, 0);
				break;
			case "click": { var v = Find(activity, w[1], n(2)); if (Usable(v)) v.PerformClick(); break; }
			case "longclick":
			{
				// A view with LongClick listeners gets its long click; else the finger is held down for 1.5 s.
				var v = Find(activity, w[1], n(2));
				if (!Usable(v) || v.PerformLongClick()) break;
				var target = Down(v);
				if (target == null) break;
				HostState.Post(() => { try { target.DispatchTouchEvent(Motion(target, MotionEventActions.Up)); } finally { done.Set(); } }, 1500);
				return false;
			}
			case "touch": { var v = Find(activity, w[1], n(2)); if (Usable(v)) Touch(v); break; }
			case "drag":
			{
				var v = Find(activity, w[1], 0);
				var p = (w.Length > 2 ? w[2] : "").Split(' ').Select(s => int.TryParse(s, out var k) ? k : throw new HostError("not a number: " + s)).ToArray();
				if (p.Length != 4) throw new HostError("drag ID X1 Y1 X2 Y2");
				while (v is ViewGroup g && g.Children.LastOrDefault(c => c.Visibility == ViewStates.Visible) is View c) v = c;
				if (!Usable(v)) break;
				for (int i = 0; i <= 11; i++)
				{
					var action = i == 0 ? MotionEventActions.Down : i == 11 ? MotionEventActions.Up : MotionEventActions.Move;
					float f = Math.Min(i, 10) / 10f;
					var e = MotionEvent.Obtain(0, Environment.TickCount, action, p[0] + (p[2] - p[0]) * f, p[1] + (p[3] - p[1]) * f, 0);
					HostState.Post(() => { try { v.DispatchTouchEvent(e); } finally { if (action == MotionEventActions.Up) done.Set(); } }, i * 50);
				}
				return false;
			}
			case "text":
			{
				var v = Find(activity, w[1], 0) as EditText ?? throw new HostError(w[1] + " is not an EditText");
				if (Usable(v)) { v.RequestFocus(); v.Text = w.Length > 2 ? w[2] : ""; }
				break;
			}
			case "item":
			{
				var v = Find(activity, w[1], 0);
				int pos = n(2);
				if (v is AbsSpinner sp) sp.SetSelection(pos);
				else if (v is AbsListView list)
				{
					var row = list.RowAt(pos);
					if (row == null) throw new HostError($"no row {pos} in {w[1]}");
					Touch(row);
				}
				else throw new HostError(w[1] + " is not a list");
				break;
			}
			case "key":
			{
				if (!Enum.TryParse(w[1], true, out Keycode code)) throw new HostError("unknown key " + w[1]);
				activity.DispatchKey(code, w.Length > 2 && w[2] == "long");
				break;
			}
			case "wait":
				HostState.Post(done.Set, n(1));
				return false;
			case "quit":
				HostState.Kill(0);
				break;
			default:
				throw new HostError("unknown command " + w[0]);
		}
		return true;
	}

	static bool Usable(View v)
	{
		if (!v.Enabled) Print("view is disabled");
		return v.Enabled;
	}

	static MotionEvent Motion(View v, MotionEventActions action) => MotionEvent.Obtain(0, Environment.TickCount, action, v.Width / 2f, v.Height / 2f, 0);

	/// <summary>Finger down on the view: as Android, the view or the first parent up the tree that takes the Down gets the touch; null if none.</summary>
	static View Down(View v)
	{
		for (; v != null; v = v.Parent as View)
			if (v.DispatchTouchEvent(Motion(v, MotionEventActions.Down))) return v;
		return null;
	}

	static void Touch(View v) => Down(v)?.DispatchTouchEvent(Motion(v, MotionEventActions.Up));

	static Dialog[] Dialogs() { lock (HostState.Dialogs) return HostState.Dialogs.AsEnumerable().Reverse().ToArray(); }

	static IEnumerable<View> Roots(Activity activity) => Dialogs().Select(d => d.Root).Concat(new[] { activity.ContentView }).Where(r => r != null);

	static IEnumerable<View> Shown(View v)
	{
		if (v.Visibility != ViewStates.Visible) yield break;
		yield return v;
		if (v is ViewGroup g)
			foreach (var c in g.Children)
				foreach (var x in Shown(c)) yield return x;
	}

	/// <summary>As Android before a frame: lists lay out their rows, then the shown views draw.</summary>
	static void LayoutPass(Activity activity)
	{
		foreach (var v in Roots(activity).SelectMany(Shown).OfType<AbsListView>().ToList()) v.Layout();
		foreach (var v in Roots(activity).SelectMany(Shown).ToList()) v.Draw();
	}

	static string IdName(int id)
	{
		if (idNames == null)
		{
			idNames = new Dictionary<int, string>();
			foreach (var t in new[] { HostState.ResourceClass.GetNestedType("Id"), typeof(Android.Resource.Id) })
				foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
					idNames[Convert.ToInt32(f.GetValue(null))] = t == typeof(Android.Resource.Id) ? f.Name.ToLowerInvariant() : f.Name;
		}
		return idNames.TryGetValue(id, out var s) ? s : null;
	}

	static View Find(Activity activity, string idName, int index)
	{
		var all = Roots(activity).SelectMany(Shown).Where(v => IdName(v.Id) == idName).ToList();
		if (index >= all.Count) throw new HostError($"no shown view {idName} [{index}] ({all.Count} found)");
		return all[index];
	}

	static void Dump(View v, int depth)
	{
		if (v == null || v.Visibility != ViewStates.Visible) return;
		var s = new System.Text.StringBuilder(new string(' ', depth * 2) + v.GetType().Name);
		if (IdName(v.Id) is string id) s.Append(" #" + id);
		if (v is TextView tv && tv.Text != "") s.Append(" \"" + tv.Text.Replace("\n", "\\n") + "\"");
		if (v is CompoundButton cb) s.Append(cb.Checked ? " checked" : " unchecked");
		if (v is ImageView iv && iv.ImageResource != 0) s.Append(" img=" + HostState.ResourceName("Drawable", iv.ImageResource));
		if (v is AbsListView lv) s.Append($" rows={lv.Adapter?.Count ?? 0} first={lv.FirstVisiblePosition}");
		if (v is AbsSpinner sp && sp.SelectedItemPosition >= 0) s.Append($" selected=\"{sp.GetItemAtPosition(sp.SelectedItemPosition)}\"");
		if (!v.Enabled) s.Append(" disabled");
		Print(s.ToString());
		if (v is ViewGroup g) foreach (var c in g.Children) Dump(c, depth + 1);
	}
}
