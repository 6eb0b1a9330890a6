/*
 * Shows the account's trade history as a list. Creating the view starts an asynchronous load that
 * fetches the trades and the full asset list, then rewrites each trade in place before binding the
 * trades to the adapter. The rewrite replaces the user's own account with "Me" and copies each
 * trade's asset name and decimal count from the asset list; the row binding needs those values to
 * scale quantities and prices. The host activity must be MainActivity, whose progress calls mark
 * each stage of the load.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace blockchain
{
	public class TradeHistoryFragment : Android.Support.V4.App.Fragment
	{
        /// <summary>
        /// Set in OnAttach by casting the context, so attaching to an activity of any other type
        /// throws InvalidCastException.
        /// </summary>
        private MainActivity _main;
        string _ClearText_Pin = "";
        string _ClearText_SecretPhrase = "";
        string _ClearText_AcctNo = "";
        string _caller = "";
        string _action = "";
        /// <summary>
        /// Latest trade history loaded; fillAssetName edits its trades in place before they are
        /// bound.
        /// </summary>
        TradeTransactionDTO _trans = new TradeTransactionDTO();

        public TradeHistoryFragment()
        {
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);
            _main = (MainActivity)context;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
            // Keeps this instance, and the loaded trades with it, across configuration changes.
            base.RetainInstance = true;
            _ClearText_AcctNo = Arguments.GetString("accountNo");
            var view = inflater.Inflate(Resource.Layout.simple_list, container, false).JavaCast<RecyclerView>();
            // Started without waiting, so the list is returned empty and filled when the load
            // completes.
            loadServerData(view);
            return view;
        }
        async void loadServerData(RecyclerView recyclerView)
        {
            await refreshTransaction(this, null, recyclerView);
        }

        /// <summary>
        /// Reports progress at fixed steps (0, 10, 30, 60, 100) around the two network calls. An
        /// exception from either call or from the rewrite hides the progress indicator and shows
        /// the network toast.
        /// </summary>
        async Task refreshTransaction(object sender, EventArgs e, RecyclerView recyclerView)
        {
            try
            {
                _main.progressUpdate(0);
                _main.progressUpdate(true);
                _main.progressUpdate(10);
                _trans = await loadTransaction(_ClearText_AcctNo);
                _main.progressUpdate(30);
                var oMoney = new money();
                AssetTypeDTO asset = await oMoney.getAssetList();
                _main.progressUpdate(60);
                fillAssetName(asset, _ClearText_AcctNo);

                recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));
                if (_trans != null && _trans.trades != null)
                {
                    recyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(this.Activity, _trans.trades));
                    _main.progressUpdate(100);
                    _main.progressUpdate(false);
                }
            }
            catch (Exception ex)
            {
                _main.progressUpdate(false);
                Toast toast = Toast.MakeText(this.Activity, Resources.GetText(Resource.String.networkNotFound), ToastLength.Long);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
            }
        }

        /// <summary>
        /// For each trade, replaces the seller or buyer RS with "Me" when it equals the given
        /// account. It then searches the asset list for the trade's asset id and copies the name
        /// and decimals, stopping at the first match. A trade with no matching asset keeps its old
        /// name and decimals.
        /// </summary>
        void fillAssetName(AssetTypeDTO asset, string clearText_AcctNo)
        {
            foreach (var line in _trans.trades)
            {
                if (line.sellerRS == clearText_AcctNo)
                {
                    line.sellerRS = "Me";
                }
                if (line.buyerRS == clearText_AcctNo)
                {
                    line.buyerRS = "Me";
                }
                foreach (var item in asset.assets)
                {
                    if (item.asset == line.asset)
                    {
                        line.assetName = item.name;
                        line.decimals = item.decimals;
                        break;
                    }
                }
            }

        }
        async System.Threading.Tasks.Task<TradeTransactionDTO> loadTransaction(String accountNo)
        {
            var oMoney = new money();
            var trans = await oMoney.getTradeHistory(accountNo);
            return trans;
        }

        /// <summary>
        /// Binds the trade array to rows; parent is the activity used to read localized labels, and
        /// background is the theme's selectable-item background, resolved once.
        /// </summary>
        public class SimpleStringRecyclerViewAdapter : RecyclerView.Adapter
        {
            int background;
            TradeDTO[] values;
            Activity parent;

            public string GetValueAt(int position) { return values[position].ToString(); }

            TypedValue typedValue = new TypedValue();

            public SimpleStringRecyclerViewAdapter(Activity context, TradeDTO[] items)
            {
                parent = context;
                // Resolves the theme attribute into typedValue so its resource id can be applied
                // to every row created later.
                context.Theme.ResolveAttribute(
                    Resource.Attribute.selectableItemBackground, typedValue, true);
                background = typedValue.ResourceId;
                values = items;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.tradehistory_row, parent, false);
                view.SetBackgroundResource(background);
                return new ViewHolder(view);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var trans = holder as ViewHolder;

                trans.AssetName.Text = values[position].assetName;
                // The numeric timestamp is turned into a string because unixToDate takes one.
                trans.TransDate.Text = parent.GetText(Resource.String.date) + " : " + displayHelper.unixToDate(Convert.ToString(values[position].timestamp));
                // Any tradeType other than "buy" is labelled as sell.
                if (values[position].tradeType == "buy")
                {
                    trans.TradeType.Text = parent.GetText(Resource.String.trade_type) + " : " + parent.GetText(Resource.String.buy);
                }
                else
                {
                    trans.TradeType.Text = parent.GetText(Resource.String.trade_type) + " : " + parent.GetText(Resource.String.sell);
                }
                trans.BuyerAccountRS.Text = parent.GetText(Resource.String.buyer_account_rs) + " : " + values[position].buyerRS;
                trans.SellerAccountRS.Text = parent.GetText(Resource.String.seller_account_rs) + " : " + values[position].sellerRS;
                // Quantity and unit price are scaled with the decimals that fillAssetName copied
                // from the asset list.
                trans.Quantity.Text = parent.GetText(Resource.String.quantity) + " : " + displayHelper.qntToUnit(values[position].quantityQNT, values[position].decimals);
                trans.PriceNQT.Text = parent.GetText(Resource.String.unitPrice) + " : " + displayHelper.UnitToPrice(values[position].priceNQT, values[position].decimals);
                // Total is priceNQT times quantityQNT, computed as 64-bit integers before
                // conversion; for example, a price of 200 and a quantity of 3 give 600, which is
                // passed to nqtToUnit.
                trans.TotalAmt.Text = parent.GetText(Resource.String.totalPrice) + " : " + displayHelper.nqtToUnit((Convert.ToInt64(values[position].priceNQT) * Convert.ToInt64(values[position].quantityQNT)).ToString());  

            }

            /// <summary>
            /// Row count is the length of the array handed to the constructor, whose reference the
            /// adapter keeps.
            /// </summary>
            public override int ItemCount
            {
                get { return values.Length; }
            }

            /// <summary>
            /// Looks up the row's text views once, so that binding does not search the view tree
            /// again.
            /// </summary>
            public class ViewHolder : RecyclerView.ViewHolder
            {
                public View View { get; set; }
                public TextView AssetName { get; set; }
                public TextView TransDate { get; set; }
                public TextView TradeType { get; set; }
                public TextView PriceNQT { get; set; }
                public TextView Quantity { get; set; }
                public TextView TotalAmt { get; set; }
                public TextView SellerAccountRS { get; set; }
                public TextView BuyerAccountRS { get; set; }

                public EventHandler ClickHandler { get; set; }

                public ViewHolder(View view)
                    : base(view)
                {
                    View = view;
                    AssetName = view.FindViewById<TextView>(Resource.Id.assetName);
                    TransDate = view.FindViewById<TextView>(Resource.Id.transDate);
                    TradeType = view.FindViewById<TextView>(Resource.Id.tradeType);
                    PriceNQT = view.FindViewById<TextView>(Resource.Id.priceNQT);
                    Quantity = view.FindViewById<TextView>(Resource.Id.quantity);
                    TotalAmt = view.FindViewById<TextView>(Resource.Id.totalAmt);
                    SellerAccountRS = view.FindViewById<TextView>(Resource.Id.sellerAccountRS);
                    BuyerAccountRS = view.FindViewById<TextView>(Resource.Id.buyerAccountRS);
                }

                /// <summary>
                /// Adds the row's date text to the base description.
                /// </summary>
                public override string ToString()
                {
                    return base.ToString() + " '" + TransDate.Text;
                }
            }
        }
    }
}
