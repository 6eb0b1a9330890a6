/*
 * Feeds an expandable list with one group row per transaction and four detail rows under each.
 * Group rows show date, type/subtype and amount. Detail rows show sender, recipient, fee and
 * transaction id, picked by child position. Both kinds of row reuse the recycled view when the
 * list passes one, and inflate their layout otherwise.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;

namespace blockchain
{
    public class ExpandableDataAdapter : BaseExpandableListAdapter
    {
        /// <summary>
        /// Must equal the number of cases in GetChildView's switch; a larger value would add rows
        /// with empty text.
        /// </summary>
        const int DETAIL_COUNT = 4;

        readonly Activity _context;
        readonly transactionDTO[] _items;

        public ExpandableDataAdapter(Activity context, transactionDTO[] items)
        {
            _context = context;
            _items = items;
        }

        public override int GroupCount
        {
            // A null array counts as an empty list.
            get { return (_items == null) ? 0 : _items.Length; }
        }

        public override int GetChildrenCount(int groupPosition)
        {
            // Every transaction gets the same four detail rows, whatever its fields hold.
            return DETAIL_COUNT;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
            {
                // Inflated with no root, so the row comes back unattached for the list to add.
                view = LayoutInflater.From(_context).Inflate(Resource.Layout.transactionGroup, null, false);
            }
            transactionDTO item = _items[groupPosition];

            view.FindViewById<TextView>(Resource.Id.groupDate).Text = displayHelper.unixToDate(item.timestamp.ToString());
            view.FindViewById<TextView>(Resource.Id.groupType).Text = _context.GetText(Resource.String.transactionType) + " : " + item.type + "/" + item.subtype;
            // amountNQT is turned into whole currency units and followed by
            // setting.default_currency.
            view.FindViewById<TextView>(Resource.Id.groupAmount).Text = _context.GetText(Resource.String.transactionAmount) + " : " + displayHelper.nqtToUnit(item.amountNQT) + " " + setting.default_currency;
            return view;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
            {
                view = LayoutInflater.From(_context).Inflate(Resource.Layout.transactionChild, null, false);
            }
            transactionDTO item = _items[groupPosition];

            string text = "";
            // A child position outside 0 to 3 leaves the row's text empty.
            switch (childPosition)
            {
                case 0:
                    text = _context.GetText(Resource.String.transactionListSource) + " : " + item.senderRS;
                    break;
                case 1:
                    text = _context.GetText(Resource.String.transactionListTarget) + " : " + item.recipientRS;
                    break;
                case 2:
                    text = _context.GetText(Resource.String.transactionFee) + " : " + displayHelper.nqtToUnit(item.feeNQT) + " " + setting.default_currency;
                    break;
                case 3:
                    text = _context.GetText(Resource.String.transactionId) + " : " + item.transaction;
                    break;
            }
            view.FindViewById<TextView>(Resource.Id.childText).Text = text;
            return view;
        }
    }
}
