using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.App;

namespace blockchain
{
    class appHelper
    {
        private const String PIN_SURFIX = "<PIN_SUFFIX_PLACEHOLDER>"; //for expiry date encryption

        public Dictionary<String, accountConfigDTO> LoadAccountSetting(String pin)
        {
            //retrieve all account no and secret phrase from the preferences
            String[] accountNoConfigs = security.AccountNoConfig();
            String[] secretPhraseConfigs = security.SecretPhraseConfig();
            Dictionary<String, accountConfigDTO> accRec = new Dictionary<string, accountConfigDTO>();

            //fill result data into the list
            for (int i = 0; i < accountNoConfigs.Length; i++)
            {
                accountConfigDTO account = new accountConfigDTO();
                // Slots with an empty config name are skipped. Index i pairs the two arrays, so
                // secretPhraseConfigs must be at least as long as accountNoConfigs.
                if (!String.IsNullOrEmpty(accountNoConfigs[i]))
                {
                    account.secretPhraseConfigName = secretPhraseConfigs[i];
                    account.accountNoConfigName = accountNoConfigs[i];
                    // Both values must have been saved with this same pin, or they will not
                    // decrypt correctly.
                    account.secretPhrase = security.getSecretPhrase(retrieveset(secretPhraseConfigs[i]), pin);
                    account.accountNo = security.getSecretPhrase(retrieveset(accountNoConfigs[i]), pin);
                    // Dictionary.Add throws if the same config name appears twice.
                    accRec.Add(accountNoConfigs[i], account);
                }
            }
            return accRec;
        }

        public accountConfigDTO FindAccount(Dictionary<String, accountConfigDTO> accounts, String accountNo)
        {
            //find account data based on account number
            foreach (KeyValuePair<String, accountConfigDTO> accRec in accounts)
            {
                // The first match in enumeration order is returned; null means no account matched.
                if (accRec.Value.accountNo == accountNo)
                {
                    return accRec.Value;
                }
            }
            return null;
        }

        public void save_account_setting(accountConfigDTO o, String pin)
        {
            //save data after encrypted based on pin
            saveset(o.secretPhraseConfigName, security.getEncryptedSecredPhrase(o.secretPhrase, pin));
            saveset(o.accountNoConfigName, security.getEncryptedAcctNo(o.accountNo, pin));
        }

        public bool isExpired()
        {
            try
            {
                String val1, val2, val3;
                //retrieve encrypted data
                val1 = retrieveset("T3_1");
                val2 = retrieveset("T3_2");
                val3 = retrieveset("T3_3");
                // retrieveset gives "" for a missing key, so a device with nothing saved counts as
                // expired.
                if (val1 == "") //no expiry date saved
                    return true;

                //decrypt
                int day = Convert.ToInt16(security.AES_Decrypt(val1, PIN_SURFIX));
                int month = Convert.ToInt16(security.AES_Decrypt(val2, PIN_SURFIX));
                int year = Convert.ToInt16(security.AES_Decrypt(val3, PIN_SURFIX));

                // The time is 00:00:00, so expiry starts at the beginning of the saved day, not
                // its end.
                DateTime date = new DateTime(year, month, day, 0, 0, 0);

                //check if current date is beyond the expiry date
                if (DateTime.Now > date)
                    return true;
            }
            catch (Exception) //some how unable to decrypt, expired it is
            {
                return true;
            }
            return false;
        }
        public void save_expiryDate()
        {
            DateTime date = setting.getNewExpiryDate();
            //encrypt and save each element day, month and year
            saveset("T3_1", security.AES_Encrypt(date.Day.ToString().PadLeft(2, '0'), PIN_SURFIX));
            saveset("T3_2", security.AES_Encrypt(date.Month.ToString().PadLeft(2, '0'), PIN_SURFIX));
            saveset("T3_3", security.AES_Encrypt(date.Year.ToString(), PIN_SURFIX));
        }

        public void save_neverExpiredDate()
        {
            DateTime date = setting.getNeverExpiryDate();
            //encrypt and save each element day, month and year
            saveset("T3_1", security.AES_Encrypt(date.Day.ToString().PadLeft(2, '0'), PIN_SURFIX));
            saveset("T3_2", security.AES_Encrypt(date.Month.ToString().PadLeft(2, '0'), PIN_SURFIX));
            saveset("T3_3", security.AES_Encrypt(date.Year.ToString(), PIN_SURFIX));
        }

        public String retrieveset(String setting)
        {
            //retrieve a data from preference
            var prefs = Application.Context.GetSharedPreferences("blockChainWallet", FileCreationMode.Private);
            var settingResult = prefs.GetString(setting, null);
            if (settingResult == null)
                return "";
            return settingResult;
        }

        public void saveset(String setting, String value)
        {
            //punch in a setting and its value into preference
            var prefs = Application.Context.GetSharedPreferences("blockChainWallet", FileCreationMode.Private);
            var prefEditor = prefs.Edit();
            prefEditor.PutString(setting, value);
            // Commit writes to storage before returning.
            prefEditor.Commit();
        }


    }
}
