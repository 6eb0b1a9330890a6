/*
 * Lists an account's open exchange orders below a header row, and opens a detail screen when a row
 * is tapped. When the view is created, the fragment reads the account number, secret phrase and
 * pin from its arguments. It then fetches the open orders and the full asset list through money.
 * Each order gets its asset name and decimals copied from the asset list before the adapter is
 * bound. The adapter reserves position 0 for the header and shifts every item position down by
 * one. A tap passes the order's fields, the pin and the secret phrase to OpenOrderDetailActivity.
 * Progress is reported to the hosting MainActivity, and any exception hides it and shows a toast.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Console = System.Console;
using Android.Content;

namespace blockchain
{
	public class OpenOrderFragment : Android.Support.V4.App.Fragment
	{
		private MainActivity _main;
		private String _ClearText_Pin = "";
		private String _ClearText_SecretPhrase = "";
		private String _ClearText_AcctNo = "";

		private String _caller = "";
		private String _action = "";

		private Openorder _trans =  new Openorder();

		public override void OnAttach(Android.Content.Context context)
		{
			base.OnAttach(context);

			// The cast throws if the host is not a MainActivity; every progress call depends on
			// this field.
			_main = (MainActivity)context;

		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			RetainInstance = true;
			_ClearText_AcctNo = Arguments.GetString("accountNo");
			// A missing secret phrase or pin becomes an empty string, so the adapter and the
			// intent never receive null.
			_ClearText_SecretPhrase = Arguments.GetString("secretPhrase") ?? "";
			_ClearText_Pin = Arguments.GetString("pin") ?? "";
			RecyclerView recyclerView = inflater.Inflate(Resource.Layout.fragment_action_headerlist, container, false).JavaCast<RecyclerView>();
			// This is an async void wrapper, so the view is returned before the orders arrive.
			loadServerData(recyclerView);
			return recyclerView;
		}

		/* handle the server call by async */
		async void loadServerData(RecyclerView recyclerView)
		{
			await refreshTransaction(this, null, recyclerView);
		}


		async System.Threading.Tasks.Task refreshTransaction(object sender, EventArgs e, RecyclerView recyclerView)
		{
			try
			{
			 
				_main.progressUpdate(0);
				_main.progressUpdate(true);

				_main.progressUpdate(10);

				// The result replaces _trans; fillAssetName and the adapter both read it from this
				// field.
				this._trans = await loadTransaction(_ClearText_AcctNo);

				_main.progressUpdate(30);
				money m = new money();
				AssetTypeDTO asset = await m.getAssetList();

				_main.progressUpdate(60);
				// Names and decimals must be filled before binding, because OnBindViewHolder
				// formats quantity and price with each order's decimals. If openOrders is null,
				// the loop throws and the catch below shows the toast.
				fillAssetName( asset);
				recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));
				if ((_trans != null)&& (_trans.openOrders != null))
				{
					recyclerView.SetAdapter(new OpenOrderListViewAdapter(this.Activity, _trans.openOrders,_ClearText_Pin, _ClearText_SecretPhrase));
					
					// Progress completes and hides only inside this branch.
					_main.progressUpdate(100);
					_main.progressUpdate(false);
				}
			}
			catch (Exception) {
				_main.progressUpdate(false);
				Toast toast = Toast.MakeText(this.Activity, Resources.GetText(Resource.String.networkNotFound), ToastLength.Long);
				toast.SetGravity(GravityFlags.Top, 0, 0);
				toast.Show();
			}


		}

		/// <summary>
		/// Scans the asset list for each order and stops at the first asset whose id matches.
		/// Orders whose asset is null or unmatched keep their existing assetName and decimals.
		/// </summary>
		private void fillAssetName(AssetTypeDTO asset )
		{
			foreach (exgOrder item in _trans.openOrders)
			{
				foreach (AssetType obj in asset.assets)
				{
					if ((item.asset!=null) && (obj.asset == item.asset))
					{
						item.assetName = obj.name;
						item.decimals = obj.decimals;
						break;
						}
					
				}

			}

		}

		async System.Threading.Tasks.Task<Openorder> loadTransaction(String accountNo)
		{

			
			money m = new money();



				Openorder tran = await m.getAccountOpenOrder(accountNo);


				return tran;
			

		}


		public class OpenOrderListViewAdapter : RecyclerView.Adapter
		{
			int background;
			exgOrder[] values;
			private Activity parent;
			public String GetValueAt(int position)
			{
				return values[position].ToString();
			}

			String _pin = "";
			String _secretPhrase = "";


			static int TYPE_HEADER = 0;
			static int TYPE_FOOTER = 1;
			static int TYPE_ITEM = 2;

			TypedValue typedValue = new TypedValue();

			/* Widget constructor */
			public OpenOrderListViewAdapter(Activity context, exgOrder[] items, String pin, String secretPhrase)
			{
				this.parent = context;
				context.Theme.ResolveAttribute(Resource.Attribute.selectableItemBackground, typedValue, true);
				background = typedValue.ResourceId;

				values = items;
				_secretPhrase = secretPhrase;
				_pin = pin;
			}

			public override int GetItemViewType(int position)
			{
				// Only position 0 is a header; every other position maps to an order.
				if (position == 0)
				{
					return TYPE_HEADER;
				}
				return TYPE_ITEM;
			}


			public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			{

				// GetItemViewType yields only header or item, so the final null return is not
				// reached from it.
				if (viewType == TYPE_ITEM)
				{
					View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.simple_item_holding, parent, false);
					view.SetBackgroundResource(background);

					return new ViewHolder(view);
				}
				else if (viewType == TYPE_HEADER)
				{
					View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.simple_item_holding_header, parent, false);
					view.SetBackgroundResource(background);

					return new ViewHolder(view);
				}

				return null;
			}

			public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
			{
				var viewHolder = holder as ViewHolder;

				// The header row binds no data. For item rows, adapter position 3 maps to
				// values[2].
				if (position == 0)
				{
					return;
				}
				position = position - 1;
				viewHolder.BoundString = values[position].order;

				// Only "ask" counts as a sell order; any other type, null included, is shown as a
				// buy.
				if(values[position].type =="ask")
				{
					// The localized label is stored on the order itself, so the click handler can
					// pass the same text to the detail screen.
					values[position].orderType = parent.Resources.GetText(Resource.String.sellOrder);
				}
				else
				{
					values[position].orderType= parent.Resources.GetText(Resource.String.buyOrder);
				}
					viewHolder.orderType.Text = values[position].orderType + "("+ values[position].assetName + ")";

				viewHolder.quantity.Text = displayHelper.qntToUnit(values[position].quantityQNT,values[position].decimals);

				viewHolder.price.Text = displayHelper.UnitToPrice( values[position].priceNQT,values[position].decimals);

				double totalAmt = System.Convert.ToDouble(displayHelper.UnitToPrice(values[position].priceNQT, values[position].decimals))
					* System.Convert.ToDouble(displayHelper.qntToUnit(values[position].quantityQNT, values[position].decimals));
				
				viewHolder.totalAmt.Text = totalAmt.ToString();

				if (viewHolder.ClickHandler != null)
				{
					viewHolder.View.Click -= viewHolder.ClickHandler;
				}

				// The lambda captures this binding's shifted position and totalAmt; rebinding the
				// holder replaces it with a new handler.
				viewHolder.ClickHandler = (sender, e) =>
				{
					var context = viewHolder.View.Context;
					Intent intent = new Intent(context, typeof(OpenOrderDetailActivity));
					intent.PutExtra("order", values[position].order);

					if (values[position].type == "ask")
					{
						intent.PutExtra("orderType", "sell");
					}
					else
					{
						intent.PutExtra("orderType", "buy");
					}
					
					intent.PutExtra("orderTypeDesc", values[position].orderType);
					intent.PutExtra("assetName", values[position].assetName);
					intent.PutExtra("decimals", values[position].decimals.ToString());
					// Quantity and price are sent exactly as displayed, not as raw QNT/NQT values.
					intent.PutExtra("quantity", viewHolder.quantity.Text);
					intent.PutExtra("price", viewHolder.price.Text);
					intent.PutExtra("totalAmt", totalAmt.ToString());
					intent.PutExtra("accountRS", values[position].accountRS);
					// The pin and secret phrase pass unchanged from the fragment arguments to the
					// detail activity.
					intent.PutExtra("pin", _pin);
					intent.PutExtra("secretPhrase", _secretPhrase);
					
					context.StartActivity(intent);

				};

				viewHolder.View.Click += viewHolder.ClickHandler;

			}

			public override int ItemCount
			{
				// One extra slot is added for the header, so an empty order array still shows the
				// header row.
				get { return values.Length + 1; }
			}

			public class ViewHolder : RecyclerView.ViewHolder
			{
				public String BoundString { get; set; }
				public View View { get; set; }
				public TextView orderType { get; set; }
				public TextView quantity { get; set; }
				public TextView price { get; set; }
				public TextView totalAmt { get; set; }


				public EventHandler ClickHandler { get; set; }

				public ViewHolder(View view) : base(view)
				{
					View = view;

					orderType = view.FindViewById<TextView>(Resource.Id.open_order_type);
					quantity = view.FindViewById<TextView>(Resource.Id.owner_quantity);
					price = view.FindViewById<TextView>(Resource.Id.price);
					totalAmt = view.FindViewById<TextView>(Resource.Id.totalAmt);
				}

				public override string ToString()
				{
					return base.ToString() + " '" + orderType.Text;
				}
			}
		}
	}
}
