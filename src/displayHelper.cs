using Android.Widget;
using System;

namespace blockchain
{
    static class displayHelper
    {
        private const long TIMESTEMP_OFFSET = 1385297999; //const for converting unix timestamp to epoch timestamp


        public static String nqtToUnit(String nqt)
        {
            //meh, not comfortable with messing around with the string, parse it into double
            //Reference in Doubles.  
            //  In C#, the double keyword denotes a simple type 
            //  that stores 64-bit floating-point values.  
            //  In Java, the keyword denotes an object that wraps and immutable
            //  double value. In C#, double is the equivalent of the Double keyword in Java. 

            double unit = Convert.ToDouble(nqt);
            if (unit != 0)
                unit /= setting.amtNQTRatio;
            else
                unit = 0;
            return Convert.ToString(unit);
        }

        public static String UnitToPrice(String unit, int decimals)
        {
            int power = setting.default_decimal - decimals;
            // Gives 10 to the power of (default_decimal - decimals), e.g. 4 gives 10000. A
            // negative power throws ArgumentOutOfRangeException, and a power above 9 overflows
            // Int32.
            int divisor = Convert.ToInt32("1" + new String('0', power));
            double price = Convert.ToDouble(unit);
            if (price != 0)
                price /= divisor;
            else
                price = 0;
            return Convert.ToString(price);
        }

        public static String qntToUnit(String qty, int decimals)
        {
            // 10 to the power of decimals, so decimals must be 0 to 9; e.g. "12345" with 2
            // decimals gives 123.45.
            int power = Convert.ToInt32("1" + new String('0', decimals));
            double quantity = Convert.ToDouble(qty);
            if (quantity != 0)
                quantity /= power;
            else
                quantity = 0;
            return Convert.ToString(quantity);
        }

        public static String unixToDate(String timestamp) //convert unix timestamp to epoch timestamp
        {
            if (String.IsNullOrEmpty(timestamp))
                return "";
            // A non-numeric string throws FormatException here.
            long val = Convert.ToInt64(timestamp);
            long epochStamp = TIMESTEMP_OFFSET + val; //unix base month is December,
                                                     //epoch timestamp is based on January

            //then convert to date
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            date = date.AddSeconds(epochStamp);
            // The date is shown in the device's time zone.
            date = date.ToLocalTime();

            //umm date stem difference 1 hour, oh yeah, summer time
            date = date.AddHours(-1);

            return string.Format("{0:dd/MM/yyyy HH:mm:ss}", date);
        }

        public static String timestampToDate(String timestamp) //a timestamp as a date, a text such as "Pending" as it is
        {
            long seconds;
            // Only whole numbers in long range are treated as timestamps. Any other text is
            // returned as it is, and null is returned as "".
            if (long.TryParse(timestamp, out seconds))
                return unixToDate(timestamp);
            return timestamp ?? "";
        }

        /// <summary>
        /// A single shared instance, so quick repeated calls do not build new generators.
        /// </summary>
        private static Random rnd = new Random();

        public static int GetTranType(String type, String subtype)
        {
            // The two strings are joined, so type "2" with subtype "1" gives "21".
            switch (type + subtype)
            {
                case "21": //alias sell
                    return Resource.Drawable.trans_aliasicon;
                case "00": //send
                    return Resource.Drawable.trans_sendicon;
                default:
                    return Resource.Drawable.trans_miscicon;
            }
        }

        public static int GetRandomBackground()
        {
            // Next(5) yields 0 to 4, and both 0 and 4 return BG1, so BG1 comes up twice as often
            // as each other background and default is never reached.
            switch (rnd.Next(5))
            {
                case 0:
                    return Resource.Drawable.BG1;
                case 1:
                    return Resource.Drawable.BG2;
                case 2:
                    return Resource.Drawable.BG3;
                case 3:
                    return Resource.Drawable.BG4;
                case 4:
                    return Resource.Drawable.BG1;
                default:
                    return 0;
            }
        }
    }
}
