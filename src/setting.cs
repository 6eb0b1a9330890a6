using System;

namespace blockchain
{
    static class setting
    {
        public const bool app_never_expired = false; //the trial always applies, only a payment lifts it

        public const long amtNQTRatio = 100000000; //1 NXT = 100000000 NQT
        public const String default_currency = "NXT";
        public const int default_decimal = 8;
        public const String default_asset = "VOON"; //the app's own asset
        public const int default_asset_decimal = 4;
        public const String transfer_fees = "1"; //in NXT
        public const bool enable_asset = true;

        //where the node and the payment check live, a test may point them elsewhere
        public static String node_url = "http://localhost:7876/nxt";
        public static String payment_url = "http://localhost:7876/payment";

        public static DateTime getNewExpiryDate()
        {
            //trial period from the first start
            return DateTime.Today.AddDays(30);
        }

        public static DateTime getNeverExpiryDate()
        {
            return new DateTime(9999, 12, 31);
        }
    }
}
