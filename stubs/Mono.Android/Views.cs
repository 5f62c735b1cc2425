// Stand-in for the Android host API: Android.Views (view tree, events, layout inflater), Android.Text, Android.Util.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Java.Lang
{
	public partial class Object
	{
		public static implicit operator Object(string s) => s == null ? null : new Android.Runtime.JavaWrapper(s);
	}
}

namespace Android.Runtime
{
	/// <summary>A .NET value handed out where Android gives a Java object (tags, adapter items).</summary>
	public class JavaWrapper : Java.Lang.Object
	{
		public JavaWrapper(object value) { Value = value; }
		public object Value { get; }
		public override string ToString() => Value?.ToString();
	}
}

namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object { }
}

namespace Android.Text
{
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string text) { Text = text; }
		public IEnumerable<char> Text { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs() { }
	}

	[Flags]
	public enum InputTypes { ClassText = 1, ClassNumber = 2, NumberFlagDecimal = 8192, TextVariationPassword = 128, TextFlagNoSuggestions = 524288 }
}

namespace Android.Views.InputMethods
{
	[Flags] public enum HideSoftInputFlags { ImplicitOnly = 1 }
	[Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }

	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
		/// <summary>
		/// Android needs the view to be focused already before it shows the soft keyboard, and it
		/// moves no focus, while this stub makes the view the focused one.
		/// </summary>
		public bool ShowSoftInput(View view, ShowFlags flags) { view.RequestFocus(); return true; }
		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
	}
}

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	[Flags] public enum GravityFlags { CenterHorizontal = 1 }
	[Flags] public enum SoftInput { StateHidden = 2 }
	public enum Keycode { Back = 4, Menu = 82, Enter = 66, Del = 67 }
	public enum KeyEventActions { Down = 0, Up = 1 }
	[Flags] public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Mask = 255 }

	public interface IViewParent { }

	public class ContextThemeWrapper : ContextWrapper { }

	public abstract class InputEvent : Java.Lang.Object { }

	public class KeyEvent : InputEvent
	{
		public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
		public bool IsCanceled { get; internal set; }
	}

	public class MotionEvent : InputEvent
	{
		float x, y;
		public MotionEventActions Action { get; private set; }
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
			=> new MotionEvent { Action = action, x = x, y = y };
		public float GetX() => x;
		public float GetY() => y;
	}

	public class ViewConfiguration : Java.Lang.Object
	{
		public static ViewConfiguration Get(Context c) => new ViewConfiguration();
	}

	public class View : Java.Lang.Object
	{
		public const int NoId = -1;
		/// <summary>The view that has the focus (last asked for it or typed into).</summary>
		public static View Focused;

		public View(Context context) { Context = context; }

		public Context Context { get; }
		public int Id { get; set; } = NoId;
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Selected { get; set; }
		public bool Pressed { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public IViewParent Parent { get; internal set; }
		public IBinder WindowToken { get; } = new Android.OS.Binder();

		// Nothing is drawn: sizes come from the layout params when they are fixed, else fixed numbers.
		public int Width => LayoutParameters?.Width > 0 ? LayoutParameters.Width : 480;
		public int Height => LayoutParameters?.Height > 0 ? LayoutParameters.Height : 96;
		public int MeasuredWidth => Width;
		public int MeasuredHeight => Height;

		/// <summary>Shown: visible, and so is every parent up to the root.</summary>
		public bool IsShown => Visibility == ViewStates.Visible && (!(Parent is View p) || p.IsShown);

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<KeyEventArgs> KeyPress;

		public virtual View FindViewById(int id) => Id == id ? this : null;
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		/// <summary>
		/// Each call posts its own Draw, whereas Android merges invalidations into one draw per
		/// frame.
		/// </summary>
		public void Invalidate() => HostState.Post(Draw);
		/// <summary>The host's way in: a shown view draws (after layout, on Invalidate) on a canvas of its size; nothing is drawn.</summary>
		public void Draw() { if (IsShown) OnDraw(new Canvas(Width, Height)); }
		public void RequestLayout() { }
		public bool RequestFocus() { Focused = this; return true; }
		public bool RequestFocusFromTouch() => RequestFocus();
		public void SetBackgroundColor(Color color) { }
		public bool Post(Action action) { HostState.Post(action); return true; }

		protected virtual void OnDraw(Canvas canvas) { }

		public virtual bool PerformClick()
		{
			if (Click == null) return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		public virtual bool PerformLongClick()
		{
			if (LongClick == null || !Enabled) return false;
			var a = new LongClickEventArgs(true);
			LongClick(this, a);
			return a.Handled;
		}

		public bool DispatchTouchEvent(MotionEvent e)
		{
			if (Touch != null && Enabled)
			{
				var a = new TouchEventArgs(true, e);
				Touch(this, a);
				if (a.Handled) return true;
			}
			return OnTouchEvent(e);
		}

		/// <summary>
		/// Android clicks only on an Up that follows a Down inside the view, and it makes a long
		/// click from a held touch. Here any Up clicks, and no long click ever comes from touch.
		/// </summary>
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			bool clickable = Click != null || LongClick != null;
			if (Enabled && clickable && e.Action == MotionEventActions.Up) PerformClick();
			return clickable;
		}

		public bool DispatchKey(KeyEvent e)
		{
			if (KeyPress == null || !Enabled) return false;
			var a = new KeyEventArgs(true, e.KeyCode, e);
			KeyPress(this, a);
			return a.Handled;
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
			public bool Handled { get; set; }
			public Keycode KeyCode { get; }
			public KeyEvent Event { get; }
		}
	}

	public class ViewGroup : View, IViewParent
	{
		readonly List<View> children = new List<View>();
		public ViewGroup(Context context) : base(context) { }

		public int ChildCount { get { lock (children) return children.Count; } }
		public View GetChildAt(int index) { lock (children) return index >= 0 && index < children.Count ? children[index] : null; }
		public View[] Children { get { lock (children) return children.ToArray(); } }

		public virtual void AddView(View child) => AddView(child, -1);
		public void AddView(View child, int index)
		{
			if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			if (child.LayoutParameters == null) child.LayoutParameters = GenerateDefaultLayoutParams();
			lock (children) { if (index < 0) children.Add(child); else children.Insert(index, child); }
			child.Parent = this;
		}
		protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

		public void RemoveView(View view)
		{
			lock (children) if (!children.Remove(view)) return;
			view.Parent = null;
		}
		public void RemoveAllViews()
		{
			View[] old;
			lock (children) { old = children.ToArray(); children.Clear(); }
			foreach (var v in old) v.Parent = null;
		}
		public void RemoveAllViewsInLayout() => RemoveAllViews();

		public override View FindViewById(int id)
		{
			if (Id == id) return this;
			foreach (var c in Children) { var v = c.FindViewById(id); if (v != null) return v; }
			return null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
		}
	}

	/// <summary>Builds views from the app's layout files (Resources/layout/*.axml next to the app).</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
		public LayoutInflater(Context context) { Context = context; }
		public Context Context { get; }

		public View Inflate(int resource, ViewGroup root)
		{
			var view = Build(XDocument.Load(HostState.ResourceFile("layout", "Layout", resource)).Root, root);
			if (root == null) return view;
			root.AddView(view);
			return root;
		}

		View Build(XElement e, ViewGroup parent)
		{
			string name = e.Name.LocalName;
			// Only bare class names from Android.Widget or Android.Views are found. Android's
			// inflater also takes fully qualified custom view names and the include and merge
			// tags, which throw here.
			var type = typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
			if (type == null) throw new InvalidOperationException("layout: unknown view " + name);
			var v = (View)Activator.CreateInstance(type, Context);

			string a(string n) => (string)e.Attribute(A + n);
			if (a("id") is string id)
			{
				var f = HostState.ResourceClass.GetNestedType("Id")?.GetField(id.Substring(id.IndexOf('/') + 1));
				if (f != null) v.Id = Convert.ToInt32(f.GetValue(null));
			}
			if (a("tag") is string tag) v.Tag = tag;
			if (a("visibility") is string vis) v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if (a("enabled") is string en) v.Enabled = en == "true";
			if (a("text") is string text && v is TextView tv)
				tv.Text = text.StartsWith("@string/") ? HostState.GetString(HostState.ResourceId("String", text.Substring(8))) : text;
			if (a("checked") is string ch && v is CompoundButton cb) cb.Checked = ch == "true";
			// Units are dropped, so 48dp gives 48 whatever the density, where Android scales dp
			// and sp. A dimension reference such as @dimen/x has no leading digits and makes
			// int.Parse throw.
			int size(string s) => s == null || s == "wrap_content" ? ViewGroup.LayoutParams.WrapContent : s == "match_parent" || s == "fill_parent" ? ViewGroup.LayoutParams.MatchParent
				: int.Parse(new string(s.TakeWhile(char.IsDigit).ToArray()));
			int w = size(a("layout_width")), h = size(a("layout_height"));
			v.LayoutParameters = parent is LinearLayout
				? new LinearLayout.LayoutParams(w, h, float.TryParse(a("layout_weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var wt) ? wt : 0)
				: new ViewGroup.MarginLayoutParams(w, h);
			if (v is ViewGroup g)
				foreach (var c in e.Elements()) g.AddView(Build(c, g));
			return v;
		}
	}
}
