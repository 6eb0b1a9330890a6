/*
 * Compile-time constants shared by other code: the buy and sell order strings, a minimum PIN
 * length, two integer codes and an asset decimal limit.
 */
namespace blockchain
{
    internal static class constant
    {
        public const string ORDER_TYPE_BUY = "buy";
        public const string ORDER_TYPE_SELL = "sell";

        public const int MIN_PIN_SIZE = 8;

        public const int VALIDATE_PIN = 3;
        public const int SCAN_ACCOUNT_NO = 4;

        public const int MAX_ASSET_DECIMAL = 8;
    }
}
