/*
 * Shows the transaction history of the account number passed in the intent extras. OnCreate stores
 * the extras, sets the layout and calls the refresh handler directly; that handler awaits
 * loadTransaction, which asks money for the account's block chain transactions, and binds the
 * result to the expandable list through a new ExpandableDataAdapter.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Threading.Tasks;

namespace blockchain
{
    [Activity(Label = "@string/listTransaction")]
    public class ListTransactionActivity : Activity
    {

        string _ClearText_Pin = "";
        string _ClearText_SecretPhrase = "";
        string _ClearText_AcctNo = "";

        string _caller = "";
        string _action = "";

        appHelper apphelper = new appHelper();

        blockChainTransactionDTO _trans = new blockChainTransactionDTO();
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _ClearText_Pin = Intent.Extras.GetString("pin") ?? "";
            _caller = Intent.Extras.GetString("caller") ?? "";
            _action = Intent.Extras.GetString("action") ?? "";
            _ClearText_SecretPhrase = Intent.Extras.GetString("secretPhrase") ?? "";
            _ClearText_AcctNo = Intent.Extras.GetString("accountNo") ?? "";

            SetContentView(Resource.Layout.TransactionList);
            try
            {
                // The handler is async void, so this catch sees only exceptions raised before its
                // first await yields; network failures are handled inside loadTransaction instead.
                btn_RefreshTransaction_Click(this, null);
            }
            catch (Exception)
            {
                Toast toast = Toast.MakeText(this, "Error loading transaction. please check your internet connection", ToastLength.Short);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
            }

        }

        private async void btn_RefreshTransaction_Click(object sender, EventArgs e)
        {
            _trans = await loadTransaction(_ClearText_AcctNo);
            var transactionList = this.FindViewById<ExpandableListView>(Resource.Id.transactionListView);

            // Each refresh replaces the adapter instead of updating the existing one.
            transactionList.SetAdapter(new ExpandableDataAdapter(this, _trans.transactions));
        }

        /// <summary>
        /// Any exception from the lookup shows the network toast and yields an empty DTO, so the
        /// caller always gets an object to bind.
        /// </summary>
        private async Task<blockChainTransactionDTO> loadTransaction(string accountNo)
        {
            try {

                money mon = new money();
                blockChainTransactionDTO transactions = await mon.getBlockChainTransactions(accountNo);

                return transactions;
            }
            catch (Exception)
            {
                Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.networkNotFound), ToastLength.Short);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
                blockChainTransactionDTO transactions = new blockChainTransactionDTO();
                return transactions;
            }
        }
    }

}
