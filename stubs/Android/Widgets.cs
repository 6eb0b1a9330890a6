// Stand-in for Mono.Android's Android.Views and Android.Widget: a plain view tree inflated from the app's
// layout XML, list views built through their adapters, spinners and toasts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        Top = 48,
    }

    public class View
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        /// <summary>
        /// The resource is ignored here, whereas Android makes it the view's background.
        /// </summary>
        public void SetBackgroundResource(int resid) { }
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewById(int id)
        {
            if (Id == id) return this;
            return (this as ViewGroup)?.Children.Select(child => child.FindViewById(id)).FirstOrDefault(found => found != null);
        }

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
        internal void SetFocus(bool hasFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public void AddView(View child) => Children.Add(child);
        public void RemoveAllViews() => Children.Clear();
    }

    // Builds views from Resources/layout/<name>.xml: element name -> view class, android:id, android:text.
    public class LayoutInflater
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(Droid.Res.Layout(resource));
            // The inflated view is returned even when it was added to root. Android's Inflate
            // returns root in that case.
            if (root != null && attachToRoot) root.AddView(view);
            return view;
        }

        View Build(XElement element)
        {
            string name = element.Name.LocalName;
            var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && (name.Contains('.')
                ? string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase)
                : t.Name == name && (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views")))
                ?? throw new InvalidOperationException("Binary XML: error inflating class " + name);
            var view = (View)Activator.CreateInstance(type, context);
            // Only id, text and visibility are read, and text only on a TextView. Every other
            // attribute, such as sizes, margins or onClick, is ignored, unlike on Android.
            foreach (var attribute in element.Attributes())
            {
                if (attribute.Name.LocalName == "id") view.Id = Droid.Res.Id(attribute.Value.Substring(attribute.Value.IndexOf('/') + 1));
                else if (attribute.Name.LocalName == "text" && view is Android.Widget.TextView text) text.Text = Droid.Res.Resolve(attribute.Value);
                else if (attribute.Name.LocalName == "visibility") view.Visibility = Enum.Parse<ViewStates>(attribute.Value, true);
            }
            foreach (var child in element.Elements()) ((ViewGroup)view).AddView(Build(child));
            return view;
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; } = "";
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public int Progress { get; set; }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast
    {
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        /// <summary>
        /// Gravity and offsets are ignored. Show only records the text in Droid.Toasts, and nothing
        /// models the duration.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }
        public void Show() { lock (Droid.Toasts) Droid.Toasts.Add(text); }
    }

    public abstract class BaseAdapter
    {
        public abstract int Count { get; }
        public virtual object GetItem(int position) => null;
        public virtual long GetItemId(int position) => position;
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override object GetItem(int position) => this[position];
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly IList items;

        public ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            this.context = context;
            resource = textViewResourceId;
            items = objects;
        }

        public override int Count => items.Count;
        public override object GetItem(int position) => items[position];
        public int GetPosition(object item) => items.IndexOf(item);

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A new row view is inflated for every position and convertView is never used. Android
            // hands recycled rows back through convertView.
            var view = (TextView)LayoutInflater.From(context).Inflate(resource, parent, false);
            view.Text = items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects as IList ?? objects.ToList()) { }
    }

    // Its rows are its children, one per adapter position.
    public class AdapterView : ViewGroup
    {
        BaseAdapter adapter;
        public AdapterView(Context context) : base(context) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                RemoveAllViews();
                // All rows are built as soon as the adapter is set. A real ListView or Spinner
                // builds only the rows on screen.
                for (int i = 0; i < (value?.Count ?? 0); i++) AddView(value.GetView(i, null, this));
                OnAdapterSet();
            }
        }

        public object GetItemAtPosition(int position) => adapter.GetItem(position);
        internal virtual void OnAdapterSet() { }
        internal void ClickItem(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));
        internal void SelectItem(int position) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
        public int SelectedItemPosition { get; private set; } = -1;
        public object SelectedItem => SelectedItemPosition < 0 ? null : GetItemAtPosition(SelectedItemPosition);

        internal override void OnAdapterSet()
        {
            SelectedItemPosition = -1;
            SetSelection(0);
        }

        // A new selection raises one ItemSelected before the caller goes on, as on a phone, where Android's
        // next layout pass reports it before any network answer can come back.
        public void SetSelection(int position)
        {
            if (position < 0 || position >= (Adapter?.Count ?? 0) || position == SelectedItemPosition) return;
            SelectedItemPosition = position;
            SelectItem(position);
        }
    }

    public abstract class BaseExpandableListAdapter
    {
        public abstract int GroupCount { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
    }

    // Its rows are its children: each group, followed by its children when expanded.
    public class ExpandableListView : ViewGroup
    {
        BaseExpandableListAdapter adapter;
        readonly HashSet<int> expanded = new HashSet<int>();
        internal readonly Dictionary<View, int> Groups = new Dictionary<View, int>();
        public ExpandableListView(Context context) : base(context) { }

        public void SetAdapter(BaseExpandableListAdapter adapter)
        {
            this.adapter = adapter;
            expanded.Clear();
            Build();
        }

        internal void Toggle(int group)
        {
            if (!expanded.Remove(group)) expanded.Add(group);
            Build();
        }

        void Build()
        {
            RemoveAllViews();
            Groups.Clear();
            for (int g = 0; g < adapter.GroupCount; g++)
            {
                var row = adapter.GetGroupView(g, expanded.Contains(g), null, this);
                Groups[row] = g;
                AddView(row);
                if (!expanded.Contains(g)) continue;
                int count = adapter.GetChildrenCount(g);
                for (int c = 0; c < count; c++) AddView(adapter.GetChildView(g, c, c == count - 1, null, this));
            }
        }
    }
}
