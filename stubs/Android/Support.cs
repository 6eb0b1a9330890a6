// Stand-in for the Xamarin Android support libraries (V4 fragments, V7 RecyclerView, Design FloatingActionButton)
// and for ZXing.Net.Mobile's scanner, which reads what the device's camera is shown.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    public class Fragment
    {
        public Bundle Arguments { get; set; }
        public bool RetainInstance { get; set; }
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Resources Resources => Activity.Resources;

        public virtual void OnAttach(Context context) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => Droid.Start(intent, this, requestCode);
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this); }
        public FragmentManager SupportFragmentManager { get; }
    }

    public class FragmentManager
    {
        readonly FragmentActivity activity;
        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(activity);
    }

    public class FragmentTransaction
    {
        readonly FragmentActivity activity;
        readonly List<(int container, Fragment fragment)> replacements = new List<(int, Fragment)>();
        internal FragmentTransaction(FragmentActivity activity) { this.activity = activity; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            replacements.Add((containerViewId, fragment));
            return this;
        }

        // Attaches each fragment to the activity and puts its view in the container.
        public int Commit()
        {
            // Each fragment is attached and its view built at once, inside Commit, and the method
            // returns 0. Android's Commit only schedules the transaction for the main thread, and
            // it returns a negative number when nothing was added to the back stack.
            foreach (var (id, fragment) in replacements)
            {
                var container = activity.FindViewById<ViewGroup>(id);
                fragment.Activity = activity;
                fragment.OnAttach(activity);
                var view = fragment.OnCreateView(LayoutInflater.From(activity), container, null);
                container.RemoveAllViews();
                if (view != null) container.AddView(view);
            }
            return 0;
        }
    }
}

namespace Android.Support.V7.Widget
{
    // Its rows are its children, built through the adapter for each position.
    public class RecyclerView : ViewGroup
    {
        public RecyclerView(Context context) : base(context) { }
        public void SetLayoutManager(LayoutManager layout) { }

        public void SetAdapter(Adapter adapter)
        {
            RemoveAllViews();
            // Every row is built at once and none is recycled. The layout manager is ignored. A
            // real RecyclerView binds only the rows its layout manager shows.
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter
        {
            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
        }

        public abstract class ViewHolder
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
        }

        public abstract class LayoutManager { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }
}

namespace Android.Support.Design.Widget
{
    public class FloatingActionButton : View
    {
        public FloatingActionButton(Context context) : base(context) { }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static void Initialize(Application app) { }

        // What the device's camera is shown, or null when nothing is.
        public Task<ZXing.Result> Scan() =>
            Task.FromResult(Droid.Camera == null ? null : new ZXing.Result(Droid.Camera, null, null, ZXing.BarcodeFormat.QR_CODE));
    }
}
