/*
 * Builds the buy (bid) order screen for an asset exchange. On view creation it reads the account
 * number, PIN, caller and secret phrase from the fragment arguments and wires up the widgets. It
 * then loads, in turn, the account's asset balances, its currency balance and the best ask price,
 * and computes a total. The spinner handler sets the shared _decimals and _assetNumber, which the
 * price lookup, the sell-order picker and the detail screen read. Submitting validates the fields,
 * asks for confirmation and launches a PIN keypad. OnActivityResult checks the returned PIN
 * against the argument PIN before placing the order, and also receives prices picked from the
 * sell-order list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Android.OS;
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Newtonsoft.Json;


namespace blockchain
{
	[Activity(Label = "@string/buy")]
	public class BuyOrderFragment : Android.Support.V4.App.Fragment
	{		
		/// <summary>
		/// Request codes given to StartActivityForResult; OnActivityResult uses them to tell a PIN
		/// check apart from a picked order price.
		/// </summary>
		const int VALIDATE_PIN = 3;
		const int PICK_ORDER = 4;
		String _ClearText_Pin = "";		
		String _ClearText_SecretPhrase = "";		
		String _ClearText_AcctNo = "";		
		String _Caller = "";		
		String _RecipientPublicKey = "";
		/// <summary>
		/// Decimal places of the selected asset; it starts at the setting default and is replaced
		/// only when the spinner selects an asset found in _assetBalance.
		/// </summary>
		int _decimals = setting.default_decimal;
		EditText txtFromAccountNo;
		EditText txtQuantity;
		EditText txtPrice;
		EditText txtBalanceNQT;
					
		Spinner spinnerAssetType;
		TextView textPrice;
		string offerPrice;
		string balanceText;
		string defaultCurrency;
		/// <summary>
		/// Asset id of the selected asset, set only by the spinner handler; it stays null until a
		/// matching asset is selected.
		/// </summary>
		string _assetNumber;
		TextView textAssetBalance;
		TextView textBalanceNQT;
		TextView textTotalAmount;
		EditText txtTotalAmount;
				
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{					
			RetainInstance = true;			
			// pin, caller and secretPhrase fall back to an empty string when the argument is
			// absent; the account number has no fallback.
			_ClearText_AcctNo = Arguments.GetString("accountNo");
			_ClearText_Pin = Arguments.GetString("pin") ?? "";
			_Caller = Arguments.GetString("caller") ?? "";
			_ClearText_SecretPhrase = Arguments.GetString("secretPhrase") ?? "";
						
			var v = (ScrollView)inflater.Inflate(Resource.Layout.buyorder, container, false);

			setupView(v);
			return v;
		}

		/// <summary>
		/// Being async void, this lets OnCreateView return the view at once while balances and
		/// prices arrive later. GetBestPrice reads _assetNumber and _decimals, which the spinner
		/// handler sets once an item is selected after LoadAssetBalance fills the spinner.
		/// </summary>
		private async void setupView(View v)
		{
			spinnerAssetType = v.FindViewById<Spinner>(Resource.Id.assetType);
			spinnerAssetType.ItemSelected += spinnerAssetType_ItemSelected;
			
			txtFromAccountNo = v.FindViewById<EditText>(Resource.Id.fromaccountno);
			txtBalanceNQT = v.FindViewById<EditText>(Resource.Id.balanceNQT);
			txtQuantity = v.FindViewById<EditText>(Resource.Id.quantity);
			// A starting quantity of 1 lets a total appear as soon as a price loads.
			txtQuantity.Text = "1";
			txtPrice = v.FindViewById<EditText>(Resource.Id.price);
			textBalanceNQT = v.FindViewById<TextView>(Resource.Id.textbalanceNQT);
			textBalanceNQT.Text = Resources.GetText(Resource.String.balance) + "(" + setting.default_currency + ")";
			textPrice = v.FindViewById<TextView>(Resource.Id.textPrice);
			offerPrice = Resources.GetText(Resource.String.buyPrice);
			balanceText = Resources.GetText(Resource.String.balance);
			textAssetBalance = v.FindViewById<TextView>(Resource.Id.assetBalance);

			textTotalAmount = v.FindViewById<TextView>(Resource.Id.totalamount);			
			txtTotalAmount = v.FindViewById<EditText>(Resource.Id.amount);
			
			defaultCurrency = setting.default_currency;
			
            txtFromAccountNo.Text = _ClearText_AcctNo;
            
            v.FindViewById<FloatingActionButton>(Resource.Id.fab).Click += btn_Submit_Click;

			// The total is recomputed when focus enters or leaves the quantity or price field, not
			// on each keystroke.
			txtQuantity.FocusChange += (object sender, View.FocusChangeEventArgs e) =>
			{
				CalculateTotal();
			};

			txtPrice.FocusChange += (object sender, View.FocusChangeEventArgs e) =>
			{
				CalculateTotal();
			};


			v.FindViewById<Button>(Resource.Id.btn_ViewPrices).Click += btn_ViewSellOrder_Click;
			
			await LoadAssetBalance();
			await GetAccountBalance();
			await GetBestPrice();
			CalculateTotal();
		}

		/// <summary>
		/// Writes price × quantity to the amount field only when both fields parse as doubles;
		/// otherwise the previous total stays. For example, price 0.5 and quantity 4 give 2.
		/// </summary>
		private void CalculateTotal()
		{
			double price, quantity;
			if (double.TryParse(txtPrice.Text, out price) && double.TryParse(txtQuantity.Text, out quantity))
			{
				Double amount = price * quantity;
				txtTotalAmount.Text = amount.ToString();
			}
		}

		/// <summary>
		/// Asset balances, looked up by the spinner's displayed asset name when an order is placed;
		/// the dictionary is empty when loading fails.
		/// </summary>
		private Dictionary<string, AccountAsset> _assetBalance;

		/// <summary>
		/// Shows the currency-to-asset direction in the price label, then copies balance, decimals
		/// and id from the first asset whose name matches the selection. If none matches, only the
		/// label changes.
		/// </summary>
		private void spinnerAssetType_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			
			string s = ((Spinner)sender).GetItemAtPosition(e.Position).ToString();
			textPrice.Text = offerPrice + "(" + defaultCurrency + "->" + s + ")";

			foreach (var  account in _assetBalance.Values)
			{
				if (account.assetName == s)
				{				
					textAssetBalance.Text = " (" + balanceText + " : " + displayHelper.qntToUnit(account.quantityQNT, account.decimals) + ")";
					txtBalanceNQT.Text = displayHelper.qntToUnit(account.quantityQNT, account.decimals);					
					_decimals = account.decimals;
					_assetNumber = account.asset;
					return ;
				}			
			}	
		}



		/// <summary>
		/// Any failure of the balance request leaves an empty dictionary, so it is never null
		/// afterwards. Only when assets exist is the spinner filled, with every asset except the
		/// default currency, and preselected on the default asset.
		/// </summary>
		private async Task LoadAssetBalance()
		{
			money moneytran = new money();
			try
			{
				_assetBalance = await moneytran.getAssetBalance(_ClearText_AcctNo);
			}
			catch (System.Exception) {
				_assetBalance = new Dictionary<string, AccountAsset>();
			}

            if (_assetBalance.Count > 0)
			{
				List<string> assetList = new List<string>();
				foreach (AccountAsset a in _assetBalance.Values) {
					if (a.assetName != setting.default_currency) 
					{
					    assetList.Add(a.assetName); 
					}
				}
				
				var adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.support_simple_spinner_dropdown_item, assetList);
				spinnerAssetType.Adapter = adapter;

				
				// GetPosition returns -1 when the default asset is not in the list.
				int spinnerPosition = adapter.GetPosition(setting.default_asset);
				spinnerAssetType.SetSelection(spinnerPosition);

			}
		}


		/// <summary>
		/// Shows the account balance converted from NQT; on any failure the field shows 0 and a
		/// network error toast appears.
		/// </summary>
		private async Task GetAccountBalance()
		{
			try
			{
				//display balance in NQT
				money moneytran = new money();
				accountDTO v = await moneytran.getBalance(_ClearText_AcctNo);

				string balance = displayHelper.nqtToUnit(v.balanceNQT);
				
				// RunOnUiThread posts the text change to the UI thread.
				Activity.RunOnUiThread(() => { txtBalanceNQT.Text = balance; }); 
			}
			catch (System.Exception) {
				txtBalanceNQT.Text = "0";
				displayMsg(Resources.GetText(Resource.String.networkNotFound));
			}
		}


		/// <summary>
		/// Takes the first ask order's price as the best price, converted with the asset's
		/// decimals. When there are no ask orders, or the request fails, the price field shows 0.
		/// </summary>
		private async Task GetBestPrice()
		{
			try
			{
				
				money moneytran = new money();
				string bestPrice = "0";
				var askOrder = await moneytran.getAskOrder(_assetNumber);
				if (askOrder.askOrders.Length > 0)
				{
					bestPrice = displayHelper.UnitToPrice(askOrder.askOrders[0].priceNQT,_decimals);		
				}
				
				Activity.RunOnUiThread(() => { txtPrice.Text = bestPrice ; }); 
			}
			catch (System.Exception) {
				txtPrice.Text = "0";
				displayMsg(Resources.GetText(Resource.String.networkNotFound));
			}
		}


		/// <summary>
		/// Returns the account's public key, or the string "False" when the lookup throws or
		/// reports accountRS "Error".
		/// </summary>
		private async Task<string> IsValidAccount(string accountNo)
		{
			accountDTO accountdto = new accountDTO();
			try
			{
				money moneytran = new money();
				accountdto = await moneytran.getAccount(accountNo);				
				if (accountdto.accountRS == "Error")
				{
					return "False";
				}
			}
			catch (System.Exception) {
				return "False";
			}
			
			return accountdto.publicKey;
		}
		
		/// <summary>
		/// Opens the picker with the sell (ask) orders for the selected asset; the picked price
		/// comes back under PICK_ORDER.
		/// </summary>
		private void btn_ViewSellOrder_Click(object sender, EventArgs e)
		{
			Intent intent = new Intent(Context, typeof(PickOrderActivity));
			intent.PutExtra("orderType", "sell");
			intent.PutExtra("decimals", _decimals.ToString());
			intent.PutExtra("caller", "BuyOrderFragment");
			intent.PutExtra("assetNumber", _assetNumber);			
			StartActivityForResult(intent, PICK_ORDER);
		}
		
		/// <summary>
		/// Checks that quantity and then price are non-blank and parse as doubles, stopping with a
		/// top toast at the first failure. Only then is a confirmation dialog shown, and its yes
		/// button opens the PIN keypad; the order itself is placed in OnActivityResult.
		/// </summary>
		private void btn_Submit_Click(object sender, EventArgs e)
		{ 
			Activity.RunOnUiThread(() => { CalculateTotal(); }); 
			
			if (txtQuantity.Text.Trim() == "")
			{				
				Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.bidOrder_quantity), ToastLength.Long);
				toast.SetGravity(GravityFlags.Top, 0, 0);
				toast.Show();
				return;
			}

			double dummy;
			if (!double.TryParse(txtQuantity.Text, out dummy))
			{
				Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.bidOrder_quantity), ToastLength.Long);
				toast.SetGravity(GravityFlags.Top, 0, 0);
				toast.Show();
				return;
			}

			if (txtPrice.Text.Trim() == "")
			{
				Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.bidOrder_price), ToastLength.Long);
				toast.SetGravity(GravityFlags.Top, 0, 0);
				toast.Show();
				return;
			}
			
			double dummy2;
			if (!double.TryParse(txtPrice.Text, out dummy2))
			{
				Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.bidOrder_price), ToastLength.Long);
				toast.SetGravity(GravityFlags.Top, 0, 0);
				toast.Show();
				return;
			}
			
			var pinalert = new Android.App.AlertDialog.Builder(Context);
			pinalert.SetMessage(Resources.GetText(Resource.String.bidOrder_msg));
			
			pinalert.SetPositiveButton(Resources.GetText(Resource.String.bidOrder_yes), (object ok, DialogClickEventArgs evt) =>
			{				
				Intent intent = new Intent(Context, typeof(KeypadActivity));
				intent.PutExtra("action", "validatepin");
				intent.PutExtra("caller", "BuyOrderFragment");
				StartActivityForResult(intent, VALIDATE_PIN);
			});

			// Choosing no just closes the dialog.
			pinalert.SetNegativeButton(Resources.GetText(Resource.String.bidOrder_no), (object ok, DialogClickEventArgs evt) =>
			{	        
			}); 
			pinalert.Create().Show();
		}

        /// <summary>
        /// Opens the transaction detail screen only when the response carries transactionJSON;
        /// otherwise nothing happens. Decimals is sent as an int, while the timestamp is sent as a
        /// string.
        /// </summary>
        private void DisplayTransfer(BidOrderTransactionDTO o, string assetName)
        {
        	if (o.transactionJSON != null)
        	{
            	//display transaction detail in next form
            	Intent intent = new Intent(Context, typeof(ExgOrderDetailActivity));
            	intent.PutExtra("transaction", o.transactionJSON.transaction);
				intent.PutExtra("transactionType", "Bid Order");
				intent.PutExtra("senderRS", o.transactionJSON.senderRS);
				intent.PutExtra("assetName", assetName);
				intent.PutExtra("quantityQNT", o.transactionJSON.attachment.quantityQNT);
				intent.PutExtra("priceNQT", o.transactionJSON.attachment.priceNQT);
				intent.PutExtra("feeNQT", o.transactionJSON.feeNQT);
				intent.PutExtra("decimals", _decimals);
				intent.PutExtra("senderPublicKey", o.transactionJSON.senderPublicKey);
				intent.PutExtra("timestamp", o.transactionJSON.timestamp.ToString());
				// The block timestamp is shown as the pending text.
				intent.PutExtra("blockTimestamp", Resources.GetText(Resource.String.pending));
				StartActivity(intent);			
			}
         }
         
       
        /// <summary>
        /// Any exception from the network call yields a DTO whose errorDescription holds the
        /// process error text. The caller checks that field to choose between the error toast and
        /// the success path.
        /// </summary>
        private async Task<BidOrderTransactionDTO> PlaceBidOrder(string assetNumber, string quantityQNT, string priceNQT, string decimals, string secretPhrase)
        {
        	money moneytran = new money();
			BidOrderTransactionDTO bidOrderdto = new BidOrderTransactionDTO();
			try
			{
				bidOrderdto = await moneytran.placeBidOrder(assetNumber, quantityQNT, priceNQT, decimals, secretPhrase);
			}
			catch (System.Exception) {
				bidOrderdto.errorDescription = Resources.GetText(Resource.String.processError);
			}
            return bidOrderdto; 
        }
        
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
						
			// The order goes ahead only when the keypad returned Ok and its pin equals the PIN
			// from the arguments; a mismatch does nothing.
			if (requestCode == VALIDATE_PIN && resultCode == (int)Result.Ok) {
				if (data.GetStringExtra("pin") == _ClearText_Pin)
				{
					if (spinnerAssetType.SelectedItem == null) //no asset to trade
					{
						displayMsg(Resources.GetText(Resource.String.processError));
						return;
					}
					// Asset id and decimals come from _assetBalance, keyed by the spinner's
					// current text; quantity and price are sent as the raw field text.
					BidOrderTransactionDTO bidOrderdto = await PlaceBidOrder(_assetBalance[spinnerAssetType.SelectedItem.ToString()].asset, txtQuantity.Text, txtPrice.Text, _assetBalance[spinnerAssetType.SelectedItem.ToString()].decimals.ToString(),_ClearText_SecretPhrase);
					if (!String.IsNullOrEmpty(bidOrderdto.errorDescription))
					{
						displayMsg(bidOrderdto.errorDescription);
					}
					else
					{			
						// After success the quantity resets to 0 and the total is recomputed, then
						// the detail screen opens.
						Activity.RunOnUiThread(() => { txtQuantity.Text = "0"; CalculateTotal(); });
						DisplayTransfer(bidOrderdto,spinnerAssetType.SelectedItem.ToString());
					}	
				}
			}
			
			// A price picked in PickOrderActivity replaces the price field and refreshes the
			// total.
			if (requestCode == PICK_ORDER && resultCode == (int)Result.Ok)
			{
				string price = data.GetStringExtra("price");
				txtPrice.Text = price;
				CalculateTotal();
			}
		}
     
	   	/// <summary>
	   	/// Shows a long toast at the top of the screen.
	   	/// </summary>
	   	void displayMsg(string message)
		{
			Toast toast = Toast.MakeText(Context, message, ToastLength.Long);
			toast.SetGravity(GravityFlags.Top, 0, 0);
			toast.Show();
		}
	   
     }
}
