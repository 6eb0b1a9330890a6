using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace blockchain.Tests
{
    // One run of the app: a stand-in node on a free port, a device on a fresh data folder.
    sealed class Wallet : IDisposable
    {
        public const string Pin = "12345678";
        public const string Alice = "NXT-43NN-GJYE-27PY-SYRJB";
        public const string AlicePhrase = "alice walks her old dog along the quiet river every morning";
        public const string Bob = "NXT-Y7VM-6F7Z-AKV5-T5V5R";
        public const string BobPhrase = "bob keeps seven green bottles on the kitchen window shelf";

        /// <summary>
        /// A field initializer runs before the constructor, so Node.Url is ready when the settings
        /// are set.
        /// </summary>
        public readonly nxt.NodeServer Node = new nxt.NodeServer();
        /// <summary>
        /// Each run gets its own folder; Restart reuses it so that stored data survives.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "wallet-test-" + Guid.NewGuid().ToString("N"));
        public Device Device { get; private set; }

        public Wallet()
        {
            // These settings are static and shared by all tests, so tests must not run in
            // parallel, which the assembly attribute enforces.
            setting.node_url = Node.Url + "/nxt";
            setting.payment_url = Node.Url + "/payment";
            Device = new Device(Dir);
        }

        // First start through SetupPin and LinkSetting with alice's account, ending on MainActivity.
        public static Wallet Linked()
        {
            var w = new Wallet();
            w.Launch();
            w.SetupPin(Pin, Pin);
            w.Link(Alice, AlicePhrase);
            w.Device.Click("btn_LinkAccountSave");
            Assert.Contains("[MainActivity]", w.Screen());
            return w;
        }

        public void Launch() => Device.Launch(typeof(StartupActivity).Assembly);

        public void SetupPin(string pin, string confirm)
        {
            Device.Type("txtNewPin", pin);
            Device.Type("txtConfirmNewPin", confirm);
            Device.Click("btnOk");
        }

        public void Link(string account, string phrase)
        {
            Device.Type("txt_LinkAccountAccountNo", account);
            Device.Type("txt_LinkAccountSecretPhrase", phrase);
            Device.Click("btn_LinkAccountRetrieve");
        }

        // A later start of the app on the same data folder: it asks for the PIN.
        public void Restart()
        {
            // The old device is closed before a new one opens on the same folder.
            Device.Dispose();
            Device = new Device(Dir);
            Launch();
        }

        public void Keypad(string digits)
        {
            // Each digit is one key press, on the key named "key" plus that digit.
            foreach (char c in digits)
                Device.Click("key" + c);
        }

        public string Screen() => Device.Screen();

        // Confirm dialog's Yes, then the PIN on the keypad.
        public void ConfirmWithPin()
        {
            Assert.Contains("dialog:", Screen());
            Device.Dialog("positive");
            Assert.Contains("[KeypadActivity]", Screen());
            Keypad(Pin);
        }

        // What the node holds for the account, in units (NXT or the asset's units).
        public static async Task<decimal> Holding(string account, string name)
        {
            AccountAsset a = (await new money().getAssetBalance(account))[name];
            // For example, 125 QNT with 2 decimals is 125 / 10^2 = 1.25 units.
            return decimal.Parse(a.quantityQNT) / (decimal)Math.Pow(10, a.decimals);
        }

        public static async Task<string> AssetId(string name) =>
            (await new money().getAssetList()).assets.Single(a => a.name == name).asset;

        public void Dispose()
        {
            // The device closes first, so it no longer uses the node or the folder.
            Device.Dispose();
            Node.Dispose();
            // A folder that is still held is left in place rather than failing the test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
