using System;

namespace blockchain
{
    static class network
    {
        public static void displayLog(Exception exc)
        {
            //write the exception to the device log
            Android.Util.Log.Error("blockchain", exc.ToString());
        }
    }
}
