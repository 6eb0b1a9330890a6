/*
 * Binds an array of exchange orders to a list view, one row per order showing account, quantity,
 * unit price and total. Quantity and price are converted with the decimal count, which is passed
 * in as a string. The row total is computed from the displayed texts.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Content;


namespace blockchain
{
    public class TradeListDataAdapter : BaseAdapter<exgOrder>
    {
        private readonly Android.App.Activity Context;        
		string _decimals;
        
		/// <summary>
		/// Keeps the activity for inflating rows and stores the order array as given.
		/// </summary>
		public TradeListDataAdapter(Android.App.Activity newContext, exgOrder[] newList, string decimals) 
        {
            Context = newContext;
            DataList = newList;
            _decimals = decimals;
        }

        protected exgOrder[] DataList { get; set; }
                
				
        public override exgOrder this[int position]
        {
            get { return DataList[position]; }
        }

        public override int Count
        {
            get { return DataList.Length; }
        }

        /// <summary>
        /// The row position doubles as its id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView; 
            // A conversion error is swallowed, so the row may be only partly filled, but it is
            // still returned.
            try
            {
                if (row == null)
                {
                    // A new row is inflated only when there is no convertView to reuse.
                    row = LayoutInflater.From(Context).Inflate(Resource.Layout.tradelistitem, null, false);
                }

                row.FindViewById<TextView>(Resource.Id.accountno).Text = DataList[position].accountRS;
                                                
                TextView txtqntAmt = row.FindViewById<TextView>(Resource.Id.qntamt);
				txtqntAmt.Text = displayHelper.qntToUnit(DataList[position].quantityQNT, Convert.ToInt16(_decimals));
				
                TextView txtdefaultCurr = row.FindViewById<TextView>(Resource.Id.defaultCurr);
                
                txtdefaultCurr.Text = displayHelper.UnitToPrice(DataList[position].priceNQT, Convert.ToInt16(_decimals));
                
                TextView txttotalamt = row.FindViewById<TextView>(Resource.Id.totalpaid);
                // The total parses the formatted price and quantity back into numbers; for
                // example, price text 0.5 and quantity text 4 show 2.
                txttotalamt.Text = (Convert.ToDouble(txtdefaultCurr.Text) * Convert.ToDouble(txtqntAmt.Text)).ToString();
            }
            catch (System.Exception) {
            }
            return row;

        }
    }
}
