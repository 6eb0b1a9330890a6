using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using static Android.Support.V7.Widget.RecyclerView;
using System.Threading.Tasks;

namespace blockchain
{
    public class AccountTransactionFragment : Android.Support.V4.App.Fragment
    {
        #region class variables
        MainActivity _main;
        string _ClearText_Pin = "";
        string _ClearText_SecretPhrase = "";
        string _ClearText_AcctNo = "";
        string _caller = "";
        string _action = "";
        blockChainTransactionDTO _trans = new blockChainTransactionDTO();
        #endregion

        public AccountTransactionFragment()
        { }

        public override void OnAttach(Android.Content.Context context)
         {
            base.OnAttach(context);
            _main = (MainActivity)context;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
       Bundle savedInstanceState)
        {
            RetainInstance = true;

            _ClearText_AcctNo = Arguments.GetString("accountNo");

            var recyclerView = (Android.Support.V7.Widget.RecyclerView)inflater.Inflate(Resource.Layout.accountTransactionList, container, false);
            loadServerData(recyclerView);
            return recyclerView;
        }

        private async void loadServerData(Android.Support.V7.Widget.RecyclerView recyclerView)
        {
            await refreshTransaction(this, null, recyclerView);
        }

        async Task refreshTransaction(object sender, EventArgs e, RecyclerView recyclerView)
        {
            try
            {
                _main.progressUpdate(0);
                _main.progressUpdate(true);
                _main.progressUpdate(10);

                _trans = await loadTransaction(_ClearText_AcctNo);
                _main.progressUpdate(30);

                money _money = new money();
                AssetTypeDTO _assetType = await _money.getAssetList();
                _main.progressUpdate(60);

                fillAssetName(_assetType);

                recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));
                if (_trans != null && _trans.transactions !=null)
                {
                    recyclerView.SetAdapter(new AccountTransactionFragment.SimpleStringRecyclerViewAdapter(Activity, _trans.transactions));
                    _main.progressUpdate(100);
                    _main.progressUpdate(false);
                }
            }
            catch (Exception exc)
            {
            #if DEBUG
                network.displayLog(exc);
            #endif
                _main.progressUpdate(false);
            }
        }

        private void fillAssetName(AssetTypeDTO asset)
        {
            foreach (transactionDTO trans in _trans.transactions)
            {
                foreach (AssetType listAsset in asset.assets)
                {
                    if (trans.attachment != null)
                    {
                        if (listAsset.asset == trans.attachment.asset)
                        {
                            trans.attachment.assetName = listAsset.name;
                            trans.attachment.decimals = listAsset.decimals;
                            break;
                        }
                    }
                }
            }
        }

        private async Task<blockChainTransactionDTO> loadTransaction(string accountNo)
        {
            money _money = new money();
            var trans = await _money.getBlockChainTransactions(accountNo);
            return trans;
        }


        /// <summary>
        /// populate the item
        /// </summary>
        public class SimpleStringRecyclerViewAdapter : RecyclerView.Adapter
        {
            private int background;
            private transactionDTO[] values;
            Android.App.Activity parent;

            public string GetValueAt(int position)
            { return values[position].ToString(); }


            private TypedValue typedValue = new TypedValue();


            public SimpleStringRecyclerViewAdapter(Activity context,
                                                   transactionDTO[] items)
            {
                //layout
                parent = context;
                context.Theme.ResolveAttribute(Resource.Attribute.selectableItemBackground, typedValue, true);
                background = typedValue.ResourceId;
                values = items;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View view = LayoutInflater.From(parent.Context)
                                          .Inflate(Resource.Layout.accountTransactionItem, parent, false);
                view.SetBackgroundResource(background);
                return new ViewHolder(view);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var myHolder = holder as ViewHolder;

                myHolder.BoundString = values[position].transaction;

                myHolder.FromAccountRS.Text = parent.GetText(Resource.String.transactionListSource) + " : " + values[position].senderRS;
                myHolder.ToAccountRS.Text = parent.GetText(Resource.String.transactionListTarget) + " : " + values[position].recipientRS;
                myHolder.feeNQT.Text = parent.GetText(Resource.String.transactionFee) + " : " + displayHelper.nqtToUnit(values[position].feeNQT);
                myHolder.amountNQT.Text = parent.GetText(Resource.String.transactionAmount) + " : " + displayHelper.nqtToUnit(values[position].amountNQT);
                myHolder.TransDate.Text = parent.GetText(Resource.String.transactionDate) + " : " + displayHelper.unixToDate(Convert.ToString(values[position].timestamp));
                myHolder.TranType.Text = parent.GetText(Resource.String.transactionType) + " : " + parent.GetText(displayHelper.GetTranType(values[position].type.ToString(), values[position].subtype.ToString()));
                if (values[position].type != 0 && values[position].subtype != 0)
                {
                    myHolder.Quantity.Text = parent.GetText(Resource.String.transactionQuantity) + " : " + displayHelper.qntToUnit(values[position].attachment.quantityQNT, values[position].attachment.decimals) + "(" + values[position].attachment.assetName + ")";
                } else
                {
                    myHolder.Quantity.Text = parent.GetText(Resource.String.transactionQuantity) + " : -";
                }
                //Load a new intent so we can show the details transaction
                if (myHolder.ClickHandler != null)
                {
                    myHolder.View.Click -= myHolder.ClickHandler;
                }
                myHolder.ClickHandler = (sender, e) =>
                {
                    Android.Content.Context context = myHolder.View.Context;
                    Android.Content.Intent intent = new Android.Content.Intent(context, typeof(TransactionDetailActivity));

                    intent.PutExtra("transaction",values[position].transaction);
                    intent.PutExtra("transactionType", parent.GetText(displayHelper.GetTranType(values[position].type.ToString(), values[position].subtype.ToString())));
                    intent.PutExtra("senderRS", values[position].senderRS);
                    intent.PutExtra("recipientRS", values[position].recipientRS);
                    intent.PutExtra("amountNQT",values[position].amountNQT);
                    if (values[position].attachment != null)
                    {
                        intent.PutExtra("quantity",values[position].attachment.quantityQNT);
                        if (string.IsNullOrEmpty(values[position].attachment.assetName))
                        {
                            intent.PutExtra("assetName",setting.default_currency);
                            intent.PutExtra("decimals",setting.default_decimal);
                        }
                        else
                        {
                            intent.PutExtra("assetName",values[position].attachment.assetName);
                            intent.PutExtra("decimals",values[position].attachment.decimals);
                        }
                    }
                    else
                    {
                        intent.PutExtra("quantity","");
                        intent.PutExtra("assetName",setting.default_currency);
                        intent.PutExtra("decimals",setting.default_decimal);
                    }
                    intent.PutExtra("feeNQT",values[position].feeNQT);
                    intent.PutExtra("senderPublicKey",values[position].senderPublicKey);
                    intent.PutExtra("timestamp",values[position].timestamp.ToString());
                    intent.PutExtra("blockTimestamp",values[position].blockTimestamp.ToString());
                    context.StartActivity(intent);
                };
                myHolder.View.Click += myHolder.ClickHandler;
            }

            public override int ItemCount
            {
                get { return this.values.Length; }
            }

            public class ViewHolder : RecyclerView.ViewHolder
            {
                public string BoundString { get; set; }

                public View View { get; set; }
                public TextView TransDate { get; set; }
                public TextView TranType { get; set; }
                public TextView FromAccountRS { get; set; }
                public TextView ToAccountRS { get; set; }
                public TextView amountNQT { get; set; }
                public TextView Quantity { get; set; }
                public TextView feeNQT { get; set; }
                public System.EventHandler ClickHandler { get; set; }

                public ViewHolder(View view)
                    : base(view)
                {
                    View = view;

                    TransDate = view.FindViewById<TextView>(Resource.Id.transactionDate);
                    TranType = view.FindViewById<TextView>(Resource.Id.transactionType);
                    FromAccountRS = view.FindViewById<TextView>(Resource.Id.transactionListSource);
                    ToAccountRS = view.FindViewById<TextView>(Resource.Id.transactionListTarget);
                    amountNQT = view.FindViewById<TextView>(Resource.Id.transactionAmount);
                    feeNQT = view.FindViewById<TextView>(Resource.Id.transactionFee);
                    Quantity = view.FindViewById<TextView>(Resource.Id.transactionQuantity);
                }

                public override string ToString()
                {
                    return base.ToString() + " '" + TransDate.Text;
                }
            }
        }
    }
}
