using System;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

using Microsoft.Win32;

namespace PriroMex
{
    /// <summary>
    /// Class to handle license etc. checks for product purchase by checking
    /// keys. Used by toolstrip add-in on startup to check
    /// what actions can be done to establish what type of Nag/startup form should be
    /// displayed to prompt for keys.
    /// Keys can be REGENERATED (if typed in by mistake).
    /// 
    /// Keys are stored in three locations to ensure that if one is lost
    /// the other two form a database from which a key can be obtained:
    /// * Current user registry
    /// * Local application data folder
    /// * Global application data folder
    /// 
    /// KeyStore is an encoded structure with an embedded checksum byte; designed
    /// to ensure that corruption is highly likely to cause an entry (per location) to be invalid:
    /// * Name
    /// * Key (Time)
    /// * Key (Key)
    /// 
    /// Key structure starts with a uint64:
    /// 1) Upper 32-bits = hash of the registered name
    /// 2) Bits 8-31 = serial number, bits 0-7 = license type
    /// followed by three 32-bit subkeys and a 16-bit checksum.
    /// </summary>
    internal class KeyVerifier
    {
        /// <summary>
        /// A fixed culture makes the timestamp written by EncodeKeyStore parse back the same way in
        /// DecodeKeyStore on any machine locale.
        /// </summary>
        static private CultureInfo   ciFormat = new CultureInfo("en-US");

        private Adler16     checkSum;
        private Jenkins96   hash;
        private ulong       sn;
        private uint        sum;
        private byte[]      data;

        private string      sName;
        private string      sKey;
        private DateTime    dtStamp;
        private int         nDaysLeft;

        /// <summary>
        /// These flags are only set by the constructor, CheckKeyOkay and CheckAndSetKey.
        /// </summary>
        private bool        bExpired;               // Indicates that trial should have closed
        private bool        bValidKey;              // Indicates a valid registration key with nothing left to pay
        private bool        bTrialExtensionHasBeenUsed;  // For Trial licenses - side effects of 14 day limit
        private bool        bUpgradable;            // Indicates that its a valid key BUT is upgradable

        internal bool        TrialLicense { get { return !bValidKey; } }
        internal bool        Expired { get { return bExpired; } }
        internal bool        ValidKey { get { return bValidKey; } }
        internal bool        Upgradable { get { return bUpgradable; } }
        internal int        DaysLeft { get { return nDaysLeft; } }
        internal string     RegisteredName { get { return sName; } }

        /// <summary>
        /// Loads the keystore from the registry or one of the key files (creating
        /// a new trial keystore if none is found), writes it back to all three
        /// locations and evaluates the stored key.
        /// </summary>
        public KeyVerifier()
        {
            // The lookup order is registry, then local app data, then common app data. The first
            // non-empty store found is used and is then copied to all three places.
            bool bVersion1Key = false;
            bTrialExtensionHasBeenUsed = false;
            bUpgradable = false;

            string sRegKey = GetRegistryKey();
            if (sRegKey == "")
            {
                sRegKey = GetFileKey(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                if (sRegKey == "")
                {
                    sRegKey = GetFileKey(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                    if (sRegKey == "")
                    {
                        // No keystore anywhere: start a new trial
                        sName = "TRIAL";
                        // The trial clock is kept in UTC, so time-zone changes do not move the
                        // trial start.
                        dtStamp = DateTime.Now.ToUniversalTime();
                        sRegKey = EncodeKeyStore(sName, dtStamp, "", false, false);
                    }
                }
            }

            if (sRegKey != "")
            {
                DecodeKeyStore(sRegKey, out sName, out dtStamp, out sKey,
                    out bTrialExtensionHasBeenUsed, out bVersion1Key);
            }

            // Make sure all three locations hold the keystore
            SetRegistryKey(sRegKey);
            SetFileKey(sRegKey, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            SetFileKey(sRegKey, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

            // Whole days since the stamp are counted against 14. For example, a stamp made 3 days
            // and 5 hours ago gives 11.
            nDaysLeft = 14 - DateTime.Now.ToUniversalTime().Subtract(dtStamp).Days;
            if (nDaysLeft < 0)
                nDaysLeft = 0;

            checkSum = new Adler16();
            hash = new Jenkins96();

            // With no key, the result depends only on the trial days, and the key parsing below is
            // skipped.
            if (sKey.Length == 0)
            {
                bValidKey = false;
                bExpired = (nDaysLeft <= 0);
                return;
            }

            // Remove the potential '-' marks; as they are artifacts from 'pretty' formatting
            sKey = sKey.ToUpperInvariant();
            // Dashes are removed and letters upper-cased before Base32 decoding, so keys typed in
            // grouped or lower-case form decode the same way.
            int dashi = sKey.IndexOf('-');
            while (dashi > -1)
            {
                sKey = sKey.Remove(dashi, 1);
                dashi = sKey.IndexOf('-');
            }

            // Key bytes: 0-7 hold sn, 8-19 hold the three subkeys, and the last 2 bytes hold the
            // Adler16 checksum.
            data = Base32.FromBase32(sKey);
            sum = (checkSum.Size == 2) ?
                BitConverter.ToUInt16(data, data.Length - 2) :
                BitConverter.ToUInt32(data, data.Length - 4);
            sn = BitConverter.ToUInt64(data, 0);

            // VerifyName comes first so the later checks only run for a key that matches the
            // stored name. The subkey constants must match the ones used when the key was made.
            bValidKey = (VerifyName(sName) &&
                VerifyChecksum() &&
                VerifyLicenseType() &&
                VerifySubKey(0, 0x0000000B) &&
                VerifySubKey(1, 0x00000016) &&
                VerifySubKey(2, 0x00000021));
            bUpgradable = VerifyLicenseIsUpgradable();
            bExpired = (!bValidKey && (nDaysLeft <= 0));            // If invalid && time expired

            // Has the user upgraded to a full version
            if (bUpgradable && !bVersion1Key)
            {
                dtStamp = DateTime.Now.ToUniversalTime();
                sRegKey = EncodeKeyStore(sName, dtStamp, sKey,
                        false, true);
                SetRegistryKey(sRegKey);
                SetFileKey(sRegKey, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                SetFileKey(sRegKey, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                nDaysLeft = 14;
                bExpired = false;
                bValidKey = true;
            }
        }

        /// <summary>
        /// Creates an encoded checked keystore from the raw data.
        /// </summary>
        /// <param name="name">Customers Name</param>
        /// <param name="time">Time of last update</param>
        /// <param name="key">Registered Key</param>
        /// <param name="trialExtensionUsed">Indication trial extension has been used at the time of writing</param>
        /// <param name="version1Trial">Indication trial is Version 1 Trial</param>
        /// <returns></returns>
        internal string EncodeKeyStore(string name, DateTime time, string key,
            bool trialExtensionUsed, bool version1Trial)
        {
            string sEnc;
            string sName;
            string sTime;
            string sPadEnc;
            string sPadName;
            string sPadTime;
            string sPadKey;
            string sAll;
            byte[]  bData;
            int     i, nSum;
            byte    bXOR;

            // Field lengths are written as 4 digits, for example "0005" for "TRIAL", so names and
            // keys must be under 10000 characters.
            sName = name.Length.ToString("D4");

            sTime = time.ToString(ciFormat);
            sPadTime = sTime.Length.ToString("D4");

            sPadKey = key.Length.ToString("D4");

            // Layout: a fixed "1", one flag character ("1" = version 1, "T" = extension used, "F"
            // = neither), three 4-digit lengths, then the name, time and key. DecodeKeyStore reads
            // fields at these same offsets.
            sPadEnc = "1";
            if (version1Trial)
                sPadName = "1";
                else if (trialExtensionUsed)
                    sPadName = "T";
                    else
                        sPadName = "F";

            sAll = sPadEnc + sPadName + sName + sPadTime + sPadKey + name + sTime + key;

            // Convert to bytearray
            bData = new byte[sAll.Length + 1];

            // The low byte of the character sum is stored first and seeds the XOR chain, so a
            // change to any byte is likely to garble every byte after it.
            nSum = 0;
            for (i = 0; i < sAll.Length; i++) nSum += (byte)sAll[i];

            bData[0] = (byte)(nSum & 0xFF);
            bXOR = (byte)(((byte)(nSum & 0xFF)) ^ 43);
            for (i = 0; i < sAll.Length; i++)
            {
                bData[i + 1] = (byte)(((byte)sAll[i]) ^ bXOR);
                // The chain advances by the plain byte, so decoding must add the recovered byte,
                // not the encoded one.
                bXOR = (byte)(0xFF & (bXOR + (byte)(sAll[i])));
            }


            // Convert bytes into Base32:
            sEnc = Base32.ToBase32(bData);

            return sEnc;
        }

        /// <summary>
        /// Extracts the raw data from KeyStore, validating the checksum in the process.
        /// </summary>
        /// <param name="sdata">The Base32 encoded keystore</param>
        /// <param name="sName">The customers name</param>
        /// <param name="time">The time stamp</param>
        /// <param name="key">The key</param>
        /// <param name="trialExtensionUsed">Indication trial extension is used</param>
        /// <param name="version1Trial">Indication trial was version 1</param>
        internal void DecodeKeyStore(string sdata, out string sName, out DateTime time, out string key, out bool trialExtensionUsed, out bool version1Trial)
        {
         
            int nKeyLen;        // Not currently used
            string sTrialExtension;
            int nNameLen;
            int nTimeLen;
            int nKeyKeyLen;

            trialExtensionUsed = false;
            version1Trial = false;
            try
            {
                byte[] bData;
                string sAll;
                byte bVal;
                string sInterpret;
                int i;

                // Convert from Base32 into raw data:
                // The encoded data is XOR'd by a seed set to the first byte in the stream
                // and is updated for each block by the original encoded data
                bData = Base32.FromBase32(sdata);
                sAll = "";

                // This must match the seed in EncodeKeyStore: the stored sum byte XOR 43.
                byte bXOR = (byte)(((byte)(bData[0])) ^ 43);
                for (i = 1; i < bData.Length; i++)
                {
                    bVal = (byte)(((byte)(bData[i])) ^ bXOR);
                    sAll = sAll + (char)bVal;
                    bXOR = (byte)(0xFF & (bXOR + bVal));
                }

                // Now extract the name, time, key type, and key:
                sInterpret = sAll.Substring(0, 1);
                // The leading digit is parsed only so a malformed store throws and falls into the
                // catch.
                nKeyLen = Convert.ToInt32(sInterpret);
                sTrialExtension = sAll.Substring(1, 1);
                nNameLen = Convert.ToInt32(sAll.Substring(2, 4));
                nTimeLen = Convert.ToInt32(sAll.Substring(2 + 4, 4));
                nKeyKeyLen = Convert.ToInt32(sAll.Substring(2 + 8, 4));

                trialExtensionUsed = sTrialExtension == "T";
                version1Trial = sTrialExtension == "1";

                String sGetName = sAll.Substring(2 + 12, nNameLen);
                String sGetTime = sAll.Substring(2 + 12 + nNameLen, nTimeLen);
                string sGetKeyKey = sAll.Substring(2 + 12 + nNameLen + nTimeLen, nKeyKeyLen);

                sName = sGetName;
                time = DateTime.Parse(sGetTime, ciFormat);
                key = sGetKeyKey;
            }
            catch
            {
                sName = "(corrupt keystore)";
                // A corrupt store is dated 15 days back, so the trial counts as already over.
                time = DateTime.Now.ToUniversalTime().AddDays(-15);
                key = "";
            }
        }

        /// <summary>
        /// CheckKeyOkay
        /// 
        /// Summary
        ///
        /// This function checks to see if the key is valid for this session.
        /// If no keystore is found, or the key is invalid or upgradable,
        /// the nag form is displayed to prompt for a key.
        /// Returns whether the session may continue.
        /// </summary>
        internal bool CheckKeyOkay()
        {
            string sRegKey;

            sRegKey = GetRegistryKey();
            // With no registry entry, the nag form is shown in its "no keystore" mode, even if a
            // key file exists.
            if (sRegKey.Length == 0)
            {
                bExpired = true;
                bValidKey = false;
                using (NagForm nag = new NagForm(this, nDaysLeft, true))
                {
                    return (nag.ShowDialog() == DialogResult.OK);
                }
            }

            bool        bVersion1Key;       // Not currently used

            // This re-reads the registry copy only. nDaysLeft keeps the value set in the
            // constructor.
            DecodeKeyStore(sRegKey, out sName,out dtStamp, out sKey,
                out bTrialExtensionHasBeenUsed,out bVersion1Key);
            if (sKey.Length == 0)
            {
                bValidKey = false;
                bExpired = (nDaysLeft <= 0);
            }
            else
            {
                // Remove the potential '-' marks; as they are artifacts from 'pretty' formatting
                sKey = sKey.ToUpperInvariant();
                int dashi = sKey.IndexOf('-');
                while (dashi > -1)
                {
                    sKey = sKey.Remove(dashi, 1);
                    dashi = sKey.IndexOf('-');
                }


                data = Base32.FromBase32(sKey);
                // Fewer than 8 bytes cannot hold sn, so the key is rejected before BitConverter
                // reads past the end.
                if (data.Length < 8)
                {
                    bValidKey = false;
                }
                else
                {
                    sum = (checkSum.Size == 2) ?
                        BitConverter.ToUInt16(data, data.Length - 2) :
                        BitConverter.ToUInt32(data, data.Length - 4);
                    sn = BitConverter.ToUInt64(data, 0); ;

                    // Unlike the constructor, this check only accepts type 3 here. Type 1 and 2
                    // keys still lead to the nag form.
                    bValidKey = (VerifyName(sName) &&
                        VerifyChecksum() &&
                        VerifyLicenseTypeIsNotTrial() &&
                        VerifySubKey(0, 0x0000000B) &&
                        VerifySubKey(1, 0x00000016) &&
                        VerifySubKey(2, 0x00000021));
                }

                bExpired = (!bValidKey && (nDaysLeft <= 0));            // If invalid && time expired
                bUpgradable = VerifyLicenseIsUpgradable();
            }

            // Ask the user for a key if !valid key or upgradable
            NagForm kq;
            bool retval;
            // An upgradable key is still prompted for, even when it is valid.
            if (!bValidKey || bUpgradable)
            {
                kq = new NagForm(this, nDaysLeft, false);
                try
                {
                    retval = (kq.ShowDialog() == DialogResult.OK);
                }
                finally
                {
                    if (kq != null)
                        kq.Dispose();
                }
            }
            else
                return (bValidKey || (!bExpired));        // Weird formula no?

            return retval;
        }

        /// <summary>
        /// Check the Customer Name / Key
        /// </summary>
        /// <param name="name"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool CheckAndSetKey(string name, string key)
        {
            // The key is normalised only for decoding. The key is stored in the keystore exactly
            // as typed.
            string dashkey = key.ToUpperInvariant();
            int dashi = dashkey.IndexOf('-');
            while( dashi > -1 )
            {
                dashkey = dashkey.Remove(dashi,1);
                dashi = dashkey.IndexOf('-');
            }

            // Make backup in case the key is invalid
            byte[] dataBackup = data;
            uint sumBackup = sum;
            ulong snBackup = sn;
            int nDaysLeftBackup = nDaysLeft;


            data = Base32.FromBase32(dashkey);
            // On a short key, only data is restored. sum, sn and nDaysLeft have not been changed
            // yet.
            if (data.Length < 8)
            {
                // CORRUPT KEY
                data = dataBackup;
                return false;
            }
            
            
            
            
            // Mod restore nDaysLeft not key status
            nDaysLeft = 14;

            sum = (checkSum.Size == 2) ?
                BitConverter.ToUInt16(data, data.Length - 2) :
                BitConverter.ToUInt32(data, data.Length - 4);

            sn = BitConverter.ToUInt64(data, 0);;

            // Verify the name, checksum, then the key
            // as this is a long term console; all tests are applied
            // before doing anything else as we might want to have
            // persistent tracking applied as a result
            if (VerifyName(name) &&
                VerifyChecksum() &&
                VerifyLicenseType() &&
                VerifySubKey(0, 0x0000000B) &&
                VerifySubKey(1, 0x00000016) &&
                VerifySubKey(2, 0x00000021))
            {
                sName = name;
                // Only type 3 counts as a full key. Type 1 and 2 keys are accepted but leave the
                // product on trial.
                bValidKey = VerifyLicenseTypeIsNotTrial();
                bTrialExtensionHasBeenUsed = (!VerifyLicenseTypeIsNotTrial());
                // Accepting a key restarts the 14-day clock from now.
                dtStamp = DateTime.Now.ToUniversalTime();
                bExpired = false;

                string sRegKey = EncodeKeyStore(sName,dtStamp,key,
                    bTrialExtensionHasBeenUsed,
                    VerifyLicenseIsUpgradable());
                SetRegistryKey(sRegKey);
                SetFileKey(sRegKey, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                SetFileKey(sRegKey, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

                return true;
            }

            else
            {
                // CORRUPT KEY  - RESTORE DATA
                // The key was wrong; so restore and return
                // indicate to user; e.g. display an error message
                data = dataBackup;
                sum = sumBackup;
                sn = snBackup;
                nDaysLeft = nDaysLeftBackup;
                return false;
            }
        }

        /// <summary>
        /// Verify the supplied name against the stored hash.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool VerifyName(string name)
        {
            // The upper 32 bits of sn must equal the hash of the name. Only 7-bit characters of
            // the name count toward it.
            ulong nameHash = hash.Compute(name);
            ulong keyHash = (sn >> 32);

            return (nameHash == keyHash);
        }

        /// <summary>
        /// Verify the checksum over the range of values. The range should
        /// include the Key values (subkeys, serial, product code). It does
        /// not include the checksum itself, nor does it include the name
        /// (which was used to seed this value).
        /// </summary>
        /// <returns></returns>
        public bool VerifyChecksum()
        {
            // data must be longer than 2 bytes, or the array size is negative.
            byte[] tmp = new byte[data.Length - checkSum.Size];
            System.Buffer.BlockCopy(data, 0, tmp, 0, tmp.Length);

            return (sum == checkSum.Compute(tmp));
        }

        /// <summary>
        /// Verify a subkey's hash by rebuilding the pair and 
        /// comparing it against the supplied hash.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool VerifySubKey(int index, uint value)
        {
            // tmp is the sum of sn's two halves, truncated to 32 bits, then XORed with the subkey
            // constant. For index 2, the subkey is read from bytes 16-19.
            uint tmp = (uint)((sn >> 32) + (sn & 0xFFFFFFFF)) ^ value;
            int start = (index * 4) + 8;

            uint hsh = hash.Compute(BitConverter.GetBytes(tmp));
            uint key = BitConverter.ToUInt32(data, start);

            return (hsh == key);
        }

        /// <summary>
        /// Returns the license type held in the lowest byte of the key.
        /// </summary>
        /// <returns></returns>
        public byte GetLicenseType()
        {
            return ((byte)(sn & 0xFF)); 
        }

        /// <summary>
        /// Verify that the license type is acceptable:
        /// Type 3 = the registered account.
        /// Type 1 = additional purchase licenses, while days are left.
        /// Type 2 = early commitment, while days are left and the
        /// trial extension has not been used.
        /// </summary>
        /// <returns></returns>
        public bool VerifyLicenseType()
        {
            // Types 1 and 2 depend on DaysLeft, so the same key can pass or fail depending on when
            // it is checked.
            return ((GetLicenseType() == (byte)1 && DaysLeft >0) ||
                (GetLicenseType() == (byte)3) ||
                ( !bTrialExtensionHasBeenUsed &&  GetLicenseType() == (byte)2 && DaysLeft >0));
        }

        public bool VerifyLicenseIsUpgradable()
        {
            return GetLicenseType() == 1;
        }

        public bool VerifyLicenseTypeIsNotTrial()
        {
            return (GetLicenseType() == 3);  
        }

        /// <summary>
        /// Obtain the Serial number from the key
        /// This is 24bit so we can fit 16M+ serial numbers which should be enough
        /// for our needs!
        /// </summary>
        /// <returns></returns>
        public uint GetSerialNumber()
        {
            // The serial sits in bits 8-31, giving 16,777,216 possible values.
            return (uint)((sn >> 8) & 0xFFFFFF);
        }

        /// <summary>
        /// Obtains the key from the registry file structure.
        /// </summary>
        /// <returns>The encoded registration key</returns>
        internal string GetRegistryKey()
        {
            // Retrieve the value from the registry
            RegistryKey rk;
            // Returns "" when the key or the value is missing, which callers treat as "no
            // keystore".
            rk = Registry.CurrentUser.OpenSubKey("Software\\Ixtetec Software Technology\\MPSS");
            if (rk == null)
                return "";

            object o;
            o = rk.GetValue("K");
            if (o != null)
                return o.ToString();
            return "";
        }

        /// <summary>
        /// Sets the key in the registry hive.
        /// </summary>
        /// <param name="sData"></param>
        internal void SetRegistryKey(string sData)
        {
            // Ensure values exist
            RegistryKey rk;

            // The key is opened for writing, so the key or value is created if absent.
            rk = Registry.CurrentUser.OpenSubKey("Software\\Ixtetec Software Technology\\MPSS", true);
            if (rk == null)
                rk = Registry.CurrentUser.CreateSubKey("Software\\Ixtetec Software Technology\\MPSS");

            rk.SetValue("K",sData);
        }

        /// <summary>
        /// Reads the key from the local application data folder.
        /// </summary>
        /// <param name="sDir">The actual folder; e.g. grabbed from environment local app data or common app data</param>
        /// <returns>The encoded key</returns>
        internal string GetFileKey(string sDir)
        {
            // Retrieve the value from the key file
            string sData;
            try
            {
                string sFolder = sDir + "\\Ixtetec\\mpss_kfv.bin";
                // The hidden attribute is cleared before reading and set again afterwards. Any
                // failure, including a missing file, returns "".
                File.SetAttributes(sFolder, File.GetAttributes(sFolder) & ~FileAttributes.Hidden);
                FileInfo f = new FileInfo(sFolder);
                StreamReader tr = f.OpenText();
                string sLine;
                sData = "";
                if (tr != null)
                {
                    do
                    {
                        sLine = tr.ReadLine();
                        if (sLine != null)
                        {
                            // Line breaks are dropped, so a store split over several lines is read
                            // back as one string.
                            sData = sData + sLine;
                        }
                    } while (sLine != null);
                    tr.Close();
                }
                File.SetAttributes(sFolder, File.GetAttributes(sFolder) | FileAttributes.Hidden);
            }
            catch
            {
                sData = "";
            }
            return sData;
        }

        /// <summary>
        /// Sets the key in the local application data, or common application data, folder structure.
        /// </summary>
        /// <param name="sData">The encoded key</param>
        /// <param name="sDir">The actual folder; e.g. grabbed from environment local app data or common app data</param>
        internal void SetFileKey(string sData, string sDir)
        {
            // Ensure values exist
            string sFolder = sDir + "\\Ixtetec\\mpss_kfv.bin";
            try
            {
                // Clearing the hidden attribute first lets the StreamWriter overwrite the file.
                File.SetAttributes(sFolder, File.GetAttributes(sFolder) & ~FileAttributes.Hidden);
            }
            catch
            {
                // Suppress error not important
            }
            if (!Directory.Exists(sFolder))
                Directory.CreateDirectory(sDir + "\\Ixtetec\\");
            
            // Failures here are not caught, so they reach the caller, including the constructor.
            StreamWriter sw = new StreamWriter(sFolder, false);
            sw.Write(sData);
            sw.Close();
            File.SetAttributes(sFolder, File.GetAttributes(sFolder) | FileAttributes.Hidden);

        }
    }
}
