/*
 * Lists the ask or bid orders of one asset and returns the price of the tapped order to the
 * activity that started it. OnCreate reads caller, decimals, asset id and order type from the
 * intent extras and starts the load. An order type of "sell" loads ask orders, and any other value
 * loads bid orders. Tapping a row converts that order's price, puts it under "price" in the result
 * intent, sets Result.Ok and finishes.
 */
using System;
using Android.OS;
using Android.App;
using Android.Widget;
using Android.Content;
using Android.Views;

using Android.Support.V7.Widget;
using System.Threading.Tasks;

namespace blockchain
{
	[Activity(Label = "@string/exchange")]
	public class PickOrderActivity : Activity
	{
		String _ClearText_Pin = "";		
		String _ClearText_SecretPhrase = "";		
		String _ClearText_AcctNo = "";		
		String _caller = "";
		string _action = "";
		string _decimals = "";
		string _assetNumber = "";
		string _orderType = "";
		string _selectedPrice = "0";
		appHelper apphelper = new appHelper();		
		
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);									
			
			_caller = Intent.Extras.GetString("caller") ?? "";
			// Decimals arrive as a string and are converted with Convert.ToInt16 for each price;
			// the setting default is used when the extra is missing.
			_decimals = Intent.Extras.GetString("decimals") ?? setting.default_decimal.ToString();
			_assetNumber = Intent.Extras.GetString("assetNumber") ?? "";
			_orderType = Intent.Extras.GetString("orderType") ?? "";
			
			SetContentView(Resource.Layout.pickorder);
					
			// The handler is async void, so this catch only sees exceptions raised before its
			// first await; network failures are handled inside the load methods.
			try
			{
				btn_RefreshTransaction_Click(this, null);
				
			}
			catch (System.Exception)
			{
				Toast toast = Toast.MakeText(this, "Error loading transaction. please check your internet connection", ToastLength.Long);
				toast.SetGravity(GravityFlags.Top, 0, 0);
				toast.Show();
			}
		}
							
		private async void btn_RefreshTransaction_Click(object sender, EventArgs e)
		{
			if (_orderType == "sell")
			{
				Askorder trans = await loadAskOrderTransaction();
				ListView listview = this.FindViewById<ListView>(Resource.Id.activequestionslist);
				var adapter = new TradeListDataAdapter(this, trans.askOrders, _decimals);
				listview.Adapter = adapter;
				// The row position indexes the same array given to the adapter, so the tapped
				// row's price is the one returned.
				listview.ItemClick += (listviewsender, args) => 
				{
					_selectedPrice = displayHelper.UnitToPrice(trans.askOrders[args.Position].priceNQT, Convert.ToInt16(_decimals));
					Intent intent = getCallerIntent(_caller);
					intent.PutExtra("price", _selectedPrice);
					SetResult(Result.Ok, intent);
					Finish();
				};
			}
			else
			{
				Bidorder trans = await loadBidOrderTransaction();
				ListView listview = this.FindViewById<ListView>(Resource.Id.activequestionslist);
				var adapter = new TradeListDataAdapter(this, trans.bidOrders, _decimals);
				listview.Adapter = adapter;
				listview.ItemClick += (listviewsender, args) => 
				{				
					_selectedPrice = displayHelper.UnitToPrice(trans.bidOrders[args.Position].priceNQT, Convert.ToInt16(_decimals));
					Intent intent = getCallerIntent(_caller);
					intent.PutExtra("price", _selectedPrice);
					SetResult(Result.Ok, intent);
					Finish();
				};
			}
			
        }
      
		/// <summary>
		/// On any failure it shows a network toast and returns an empty order array, so the list
		/// shows no rows.
		/// </summary>
		private async Task<Askorder> loadAskOrderTransaction()
		{
			try
			{					
				money moneytran = new money();
	
				return await moneytran.getAskOrder(_assetNumber);
			}
			catch (System.Exception) {
				Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.networkNotFound), ToastLength.Long);
				toast.SetGravity(GravityFlags.Top, 0, 0);
				toast.Show();
				return new Askorder { askOrders = new exgOrder[0] };
			}

		}
				
		private async Task<Bidorder> loadBidOrderTransaction()
		{
			try
			{					
				money moneytran = new money();
	
				return await moneytran.getBidOrder(_assetNumber);
			}
			catch (System.Exception) {
				Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.networkNotFound), ToastLength.Long);
				toast.SetGravity(GravityFlags.Top, 0, 0);
				toast.Show();
				return new Bidorder { bidOrders = new exgOrder[0] };
			}
		}		

		/// <summary>
		/// Builds the result intent for the two named callers; any other caller value gives null.
		/// </summary>
		Intent getCallerIntent(string caller)
		{
			Intent intent = null;
			switch (caller)
            	{
            		case "BuyOrderFragment" :            			
	            		intent = new Intent(this, typeof(BuyOrderFragment));                        
            			break;

            		case "SellOrderFragment" :            			
	            		intent = new Intent(this, typeof(SellOrderFragment));                        
            			break;

            	}
            	return intent;
            }

    }
}
