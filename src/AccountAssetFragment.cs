/*
 * Shows an account's asset balances as a scrolling list. When the view is created, the fragment
 * reads the account number from its arguments and starts an asynchronous load through
 * money.getAssetBalance. It copies the returned dictionary's values into an array and binds that
 * array to the nested adapter, which shows each asset's name, quantity and unconfirmed quantity.
 * Progress goes to the hosting MainActivity in stages. Any exception hides the progress indicator
 * and shows a toast. OnAttach must run before OnCreateView, because every progress call uses the
 * activity stored there.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Console = System.Console;
using System.Threading.Tasks;
using Android.Content;
using Newtonsoft.Json;

namespace blockchain
{
	public class AccountAssetFragment : Android.Support.V4.App.Fragment
	{
		private AccountAsset[] _trans;
		private MainActivity _main;
		private String _ClearText_Pin = "";
		private String _ClearText_SecretPhrase = "";
		private String _ClearText_AcctNo = "";

		private String _caller = "";
		private String _action = "";

		private String _lblQuantity = "";
		private String _lblUnconfirmQuantity = "";

		public override void OnAttach(Android.Content.Context context)
		{
			base.OnAttach(context);
			// The cast throws InvalidCastException if the host is not a MainActivity.
			_main = (MainActivity)context;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Arguments must be supplied by whoever creates the fragment; with no bundle this call
			// fails.
			_ClearText_AcctNo = Arguments.GetString("accountNo");
			// Keeps this fragment instance across configuration changes, so the loaded array
			// survives a rotation.
			RetainInstance = true;

			_main.progressUpdate(0);
			_main.progressUpdate(true);

			View root = inflater.Inflate(Resource.Layout.fragment_action_headerlist, container, false);

			_main.progressUpdate(20);

			// The inflated layout's root is used directly as the RecyclerView, so the layout's
			// root element must be one.
			RecyclerView recyclerView = root.JavaCast<RecyclerView>();
			// The call is async void and returns at its first await, so the empty list is returned
			// at once and gets filled later.
			refreshTransaction(this, null, recyclerView);
			return recyclerView;
		}



		async void refreshTransaction(object sender, EventArgs e, RecyclerView recyclerView)
		{

			try
			{
				// The balances come back keyed by string; only the values are kept, in the
				// dictionary's enumeration order.
				Dictionary<String, AccountAsset> balanceItem = await loadTransaction(_ClearText_AcctNo);
				_main.progressUpdate(30);
				// Yielding lets the UI thread handle the pending progress update before work
				// continues.
				await Task.Yield();

				_trans = new AccountAsset[balanceItem.Count];
				balanceItem.Values.CopyTo(_trans, 0);
				_main.progressUpdate(60);
				await Task.Yield();

				recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));
				// With no assets no adapter is set, so the list stays empty, but progress still
				// completes and hides.
				if ((_trans != null) && (_trans.Length > 0))
				{
					_main.progressUpdate(80);
					await Task.Yield();

					recyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(this.Activity, _trans));
					
				}
				_main.progressUpdate(100);
				_main.progressUpdate(false);
			}
			catch (Exception)
			{
				_main.progressUpdate(false);
				// Any exception shows the same network-not-found message, whatever its actual
				// cause.
				Toast toast = Toast.MakeText(this.Activity, Resources.GetText(Resource.String.networkNotFound), ToastLength.Long);
				toast.SetGravity(GravityFlags.Top, 0, 0);
				toast.Show();
			}
		}

		async Task<Dictionary<String, AccountAsset>> loadTransaction(String accountNo)
		{
			await Task.Yield();
			money m = new money();

			Dictionary<String, AccountAsset> balanceItem = await m.getAssetBalance(accountNo);
			return balanceItem;
		}

		public class SimpleStringRecyclerViewAdapter : RecyclerView.Adapter
		{
			int background;
			AccountAsset[] values;

			private Activity parent;
			public String GetValueAt(int position)
			{
				return values[position].ToString();
			}

		

			TypedValue typedValue = new TypedValue();

			public SimpleStringRecyclerViewAdapter(Activity context, AccountAsset[] items)
			{
				this.parent = context;
				// Resolves the theme's selectableItemBackground once, so each row created later
				// gets the standard touch highlight.
				context.Theme.ResolveAttribute(Resource.Attribute.selectableItemBackground, typedValue, true);
				background = typedValue.ResourceId;

				values = items;
			}

			public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			{
				View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.simple_item, parent, false);
				view.SetBackgroundResource(background);

				return new ViewHolder(view);
			}

			public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
			{
				var viewHolder = holder as ViewHolder;

				viewHolder.BoundString = values[position].assetName;
				viewHolder.AssetName.Text = values[position].assetName;
				// Raw quantities are converted to display units with the asset's own decimals, and
				// each is prefixed with a localized label.
				viewHolder.Quantity.Text = parent.GetText(Resource.String.quantity) +" : " + displayHelper.qntToUnit( values[position].quantityQNT,values[position].decimals);
				viewHolder.UnconfirmQuantity.Text = parent.GetText(Resource.String.unconfirmQuantity) + " : " + displayHelper.qntToUnit( values[position].unconfirmedQuantityQNT,values[position].decimals);

				// Holders are recycled, so the earlier handler is detached first; otherwise one
				// click would fire once for every past binding.
				if (viewHolder.ClickHandler != null)
				{
					viewHolder.View.Click -= viewHolder.ClickHandler;
				}

				viewHolder.ClickHandler = (sender, e) =>
				{
					var context = viewHolder.View.Context;
		
				};

				viewHolder.View.Click += viewHolder.ClickHandler;

			}

			public override int ItemCount
			{
				get { return values.Length; }
			}

			public class ViewHolder : RecyclerView.ViewHolder
			{
				public String BoundString { get; set; }
				public View View { get; set; }
				public TextView AssetName { get; set; }
				public TextView Quantity { get; set; }
				public TextView UnconfirmQuantity { get; set; }

				public EventHandler ClickHandler { get; set; }

				public ViewHolder(View view) : base(view)
				{
					View = view;
					AssetName = view.FindViewById<TextView>(Resource.Id.account_asset_name);
					Quantity = view.FindViewById<TextView>(Resource.Id.account_asset_quantity);
					UnconfirmQuantity = view.FindViewById<TextView>(Resource.Id.account_asset_unconfirm_quantity);
				}

				public override string ToString()
				{
					return base.ToString() + " '" + AssetName.Text;
				}
			}
		}

	}


}
