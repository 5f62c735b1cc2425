// Stand-in for the Android host API: Android.Widget (widgets with their state, lists and adapters, toasts).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Database
{
	public class DataSetObserver : Java.Lang.Object
	{
		public virtual void OnChanged() { }
		public virtual void OnInvalidated() { }
	}
}

namespace Android.Widget
{
	public enum ToastLength { Short = 0, Long = 1 }
	public enum ChoiceMode { Single = 1 }

	public class Toast : Java.Lang.Object
	{
		string text;
		/// <summary>
		/// Context and duration are ignored here, and Show only records the text through HostState;
		/// on Android, Long keeps the toast on screen longer than Short.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
		public void Show() => HostState.Record("toast: " + text);
	}

	public class TextView : View
	{
		string text = "";
		public TextView(Context context) : base(context) { }

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		/// <summary>Setting the text tells the text watchers, as Android's setText does.</summary>
		public string Text
		{
			get => text;
			set
			{
				text = value ?? "";
				SelectionStart = text.Length;
				TextChanged?.Invoke(this, new TextChangedEventArgs(text));
				AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
			}
		}
		public GravityFlags Gravity { get; set; }
		public InputTypes InputType { get; set; }
		public int SelectionStart { get; private set; }
		/// <summary>
		/// SetTextColor and SetCursorVisible have empty bodies in this stub, while Android changes
		/// the text colour or the cursor.
		/// </summary>
		public void SetTextColor(Color color) { }
		public void SetCursorVisible(bool visible) { }
		/// <summary>
		/// Only the start is kept and the stop is dropped, with no range check; Android's
		/// setSelection throws IndexOutOfBoundsException for an index past the end of the text.
		/// </summary>
		protected void Select(int start, int stop) => SelectionStart = start;
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public void SelectAll() => Select(0, Text.Length);
		public void SetSelection(int index) => Select(index, index);
		public void SetSelection(int start, int stop) => Select(start, stop);
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
	}

	public class CompoundButton : Button
	{
		public CompoundButton(Context context) : base(context) { }
		public bool Checked { get; set; }
		/// <summary>A tap toggles, then the click listeners run, as Android's performClick does.</summary>
		public override bool PerformClick()
		{
			Checked = !Checked;
			base.PerformClick();
			// Always true in this stub, where Android's performClick returns whether a click
			// listener was called.
			return true;
		}
	}

	public class ToggleButton : CompoundButton
	{
		public ToggleButton(Context context) : base(context) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }

		public Drawable Drawable { get; private set; }
		/// <summary>The drawable resource last set (0 when a bitmap or drawable was set).</summary>
		public int ImageResource { get; private set; }
		public int ImageAlpha { get; set; } = 255;

		public void SetImageResource(int resId)
		{
			ImageResource = resId;
			Drawable = new BitmapDrawable(BitmapFactory.DecodeResource(Context?.Resources, resId));
		}
		public void SetImageBitmap(Bitmap bm) { ImageResource = 0; Drawable = bm == null ? null : new BitmapDrawable(bm); }
		public void SetImageDrawable(Drawable drawable) { ImageResource = 0; Drawable = drawable; }
		public void SetScaleType(ScaleType scaleType) { }

		public sealed class ScaleType : Java.Lang.Object
		{
			public static ScaleType Center { get; } = new ScaleType();
			public static ScaleType CenterInside { get; } = new ScaleType();
			public static ScaleType FitCenter { get; } = new ScaleType();
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public int Max { get; set; } = 100;
		/// <summary>
		/// No clamping here, unlike Android's setProgress, which keeps the value between 0 and Max.
		/// </summary>
		public int Progress { get; set; }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
			public float Weight { get; set; }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
	}

	public class AbsoluteLayout : ViewGroup
	{
		public AbsoluteLayout(Context context) : base(context) { }
	}

	// Adapters

	public interface IAdapter
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		void RegisterDataSetObserver(DataSetObserver observer);
		void UnregisterDataSetObserver(DataSetObserver observer);
	}
	public interface IListAdapter : IAdapter { }
	public interface ISpinnerAdapter : IAdapter { }

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		readonly List<DataSetObserver> observers = new List<DataSetObserver>();
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public void RegisterDataSetObserver(DataSetObserver observer) { lock (observers) observers.Add(observer); }
		public void UnregisterDataSetObserver(DataSetObserver observer) { lock (observers) observers.Remove(observer); }
		DataSetObserver[] Observers { get { lock (observers) return observers.ToArray(); } }
		public void NotifyDataSetChanged() { foreach (var o in Observers) o.OnChanged(); }
		public void NotifyDataSetInvalidated() { foreach (var o in Observers) o.OnInvalidated(); }
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
		public override Java.Lang.Object GetItem(int position) => this[position] is Java.Lang.Object o ? o : new JavaWrapper(this[position]);
	}

	public abstract class ArrayAdapter : BaseAdapter
	{
		protected readonly Context context;
		protected ArrayAdapter(Context context) { this.context = context; }
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		readonly List<T> items;
		/// <summary>
		/// textViewResourceId is ignored; GetView builds a plain TextView rather than inflating
		/// that layout as Android's ArrayAdapter does.
		/// </summary>
		public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context) { items = objects.ToList(); }
		public override int Count => items.Count;
		public override Java.Lang.Object GetItem(int position) => items[position] is Java.Lang.Object o ? o : new JavaWrapper(items[position]);
		public override long GetItemId(int position) => position;
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var tv = convertView as TextView ?? new TextView(context);
			tv.Text = items[position]?.ToString();
			return tv;
		}
	}

	// Adapter views

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }
		internal abstract IAdapter RawAdapter { get; }

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public int SelectedItemPosition { get; protected set; } = -1;

		public Java.Lang.Object GetItemAtPosition(int position) => position >= 0 && RawAdapter != null && position < RawAdapter.Count ? RawAdapter.GetItem(position) : null;

		protected void Select(int position)
		{
			SelectedItemPosition = position;
			ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(int position) { Position = position; }
			public int Position { get; }
		}
	}

	public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		protected AdapterView(Context context) : base(context) { }
		public abstract T Adapter { get; set; }
		internal override IAdapter RawAdapter => Adapter;
	}

	public abstract class AbsListView : AdapterView<IListAdapter>
	{
		/// <summary>Rows built at one time, standing in for what fits on the screen.</summary>
		public const int VisibleRows = 12;
		IListAdapter adapter;
		readonly Observer observer;
		bool dirty, layoutPosted;
		int first;
		readonly Dictionary<int, bool> checkedItems = new Dictionary<int, bool>();

		protected AbsListView(Context context) : base(context) { observer = new Observer(this); }

		public event EventHandler<ScrollEventArgs> Scroll;
		public ChoiceMode ChoiceMode { get; set; }
		public bool FastScrollEnabled { get; set; }
		public int FirstVisiblePosition => first;

		public override IListAdapter Adapter
		{
			get => adapter;
			set
			{
				adapter?.UnregisterDataSetObserver(observer);
				adapter = value;
				adapter?.RegisterDataSetObserver(observer);
				first = 0;
				RemoveAllViews();
				Changed();
			}
		}

		void Changed()
		{
			dirty = true;
			lock (observer) { if (layoutPosted) return; layoutPosted = true; }
			HostState.Post(() => { lock (observer) layoutPosted = false; Layout(); });
		}

		/// <summary>The layout pass: builds the visible rows through the adapter, reusing the old ones, and tells Scroll.</summary>
		public void Layout()
		{
			if (!dirty) return;
			dirty = false;
			int count = adapter?.Count ?? 0;
			first = Math.Max(0, Math.Min(first, count - VisibleRows));
			var old = Children;
			RemoveAllViews();
			int n = Math.Min(VisibleRows, count - first);
			for (int i = 0; i < n; i++)
			{
				var row = adapter.GetView(first + i, i < old.Length ? old[i] : null, this);
				if (row == null) continue;
				(row.Parent as ViewGroup)?.RemoveView(row);
				AddView(row);
			}
			Scroll?.Invoke(this, new ScrollEventArgs(first, n));
		}

		/// <summary>Scrolls so that position is shown, lays out, and returns its row.</summary>
		public View RowAt(int position)
		{
			Layout();
			if (position < first || position >= first + ChildCount) { SetSelection(position); Layout(); }
			return GetChildAt(position - first);
		}

		public void SetSelection(int position) { first = Math.Max(0, position); dirty = true; }
		public void SmoothScrollToPosition(int position) { if (position < first || position >= first + VisibleRows) SetSelection(position - VisibleRows + 1); }
		/// <summary>
		/// Stored whatever the ChoiceMode is; on Android, single-choice mode unchecks the other
		/// items when one is checked, and the call is ignored when there is no choice mode.
		/// </summary>
		public void SetItemChecked(int position, bool value) => checkedItems[position] = value;
		public bool IsItemChecked(int position) => checkedItems.TryGetValue(position, out var c) && c;

		class Observer : DataSetObserver
		{
			readonly AbsListView list;
			public Observer(AbsListView list) { this.list = list; }
			public override void OnChanged() => list.Changed();
			public override void OnInvalidated() => list.Changed();
		}

		public class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs(int first, int visible) { FirstVisibleItem = first; VisibleItemCount = visible; }
			public int FirstVisibleItem { get; }
			public int VisibleItemCount { get; }
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
		public Drawable Divider { get; set; }
		public int DividerHeight { get; set; }
	}

	public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
	{
		ISpinnerAdapter adapter;
		protected AbsSpinner(Context context) : base(context) { }

		/// <summary>Setting the adapter selects its first item, told through ItemSelected on the next layout as Android does.</summary>
		public override ISpinnerAdapter Adapter
		{
			get => adapter;
			set
			{
				adapter = value;
				if (adapter != null && adapter.Count > 0) HostState.Post(() => Select(0));
			}
		}

		/// <summary>
		/// ItemSelected fires at once here, where Android tells the listener only after the next
		/// layout.
		/// </summary>
		public void SetSelection(int position) { if (position != SelectedItemPosition) Select(position); }
	}

	public class Spinner : AbsSpinner
	{
		public Spinner(Context context) : base(context) { }
	}
}
