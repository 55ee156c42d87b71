/*
 * Reads and writes values under a fixed HKEY_LOCAL_MACHINE key named by QCrmRegKeys.QAT,
 * optionally below a subkey. Registry failures are turned into QCrmException with code 1026 for
 * reads and 1027 for writes or creation. GetQatRegistryKey opens or creates the key, and the value
 * helpers close it after a single read or write. DecryptLicenseSimple is a separate helper that
 * turns the hex text on the last line of a license string into characters.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace beltavia.MsCrm.Core
{
    public static class QCrmUtils
    {
        /// <summary>
        /// Returns an open key that the caller must close, or null when the key is missing and
        /// v_bCreateIfNotExist is false; an empty or null name means the QAT key itself.
        /// </summary>
        public static RegistryKey GetQatRegistryKey(string v_sKeyName, bool v_bForWritting, bool v_bCreateIfNotExist)
        {
            string sFullKeyName = string.IsNullOrEmpty(v_sKeyName) ?
                QCrmRegKeys.QAT :
                string.Format(@"{0}\{1}", QCrmRegKeys.QAT, v_sKeyName);

            try
            {
                // Jump over *all* range of security exceptions for this operation
                RegistryKey oKey = Registry.LocalMachine.OpenSubKey(sFullKeyName, v_bForWritting);
                if (oKey != null) return oKey;
                // When the key is missing and creation is allowed, control falls through to the
                // create block below.
                if (!v_bCreateIfNotExist) return null;
            }
            catch (Exception e)
            {
                throw new QCrmException(
                    "Cannot read system registry key",
                    e.Message,
                    1026,
                    e);
            }

            try
            {
                // Everyone may read the key created here; other rights are inherited from its
                // parent key
                RegistryAccessRule oRule = new RegistryAccessRule(
                    "Everyone",
                    RegistryRights.ReadKey,
                    System.Security.AccessControl.AccessControlType.Allow);

                System.Security.AccessControl.RegistrySecurity oRegSecurity = new System.Security.AccessControl.RegistrySecurity();
                oRegSecurity.AddAccessRule(oRule);

                // The permission check follows the requested access: write access gives the new
                // key read and write, otherwise it is read only.
                return v_bForWritting ?
                    Registry.LocalMachine.CreateSubKey(sFullKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree, oRegSecurity) :
                    Registry.LocalMachine.CreateSubKey(sFullKeyName, RegistryKeyPermissionCheck.ReadSubTree, oRegSecurity);
            }
            catch (Exception e)
            {
                throw new QCrmException(
                    "Cannot create system registry key",
                    e.Message,
                    1027,
                    e);
            }
        }

        public static object GetQatRegistryValue(string v_sValueName, object v_oDefaultValue)
        {
            return GetQatRegistryValue(string.Empty, v_sValueName, v_oDefaultValue);
        }

        public static object GetQatRegistryValue(string v_sSubKeyName, string v_sValueName, object v_oDefaultValue)
        {
            // Opens read-only without creating, and a missing key returns the default. Failures
            // while opening surface from GetQatRegistryKey with code 1026 before this try is
            // entered.
            RegistryKey oQatKey = QCrmUtils.GetQatRegistryKey(v_sSubKeyName, false, false);

            try
            {
                return oQatKey == null ? v_oDefaultValue : oQatKey.GetValue(v_sValueName, v_oDefaultValue);
            }
            catch (Exception e)
            {
                throw new QCrmException(
                    "Cannot read system registry value",
                    e.Message,
                    1026,
                    e);
            }
            finally
            {
                if (oQatKey != null) oQatKey.Close();
            }
        }

        public static object GetQatRegistryValueOrg(string v_sOrgName, string v_sSubKeyName, string v_sValueName, object v_oDefaultValue)
        {
            RegistryKey oQatKey = QCrmUtils.GetQatRegistryKey(v_sSubKeyName, false, false);

            try
            {
                string sOrgValueName = string.Format(@"{0}_{1}", v_sOrgName, v_sValueName);
                // Per-organization values sit beside the shared ones under the name
                // "<org>_<value>", so org "org1" and value "LogLevel" read "org1_LogLevel".
                return oQatKey == null ? v_oDefaultValue : oQatKey.GetValue(sOrgValueName, v_oDefaultValue);
            }
            catch (Exception e)
            {
                throw new QCrmException(
                    "Cannot read system registry value",
                    e.Message,
                    1026,
                    e);
            }
            finally
            {
                if (oQatKey != null) oQatKey.Close();
            }
        }

        /// <summary>
        /// Takes the text after the last newline up to its first '-', reads it as pairs of hex
        /// digits and decodes the bytes with code page 1252. For "header\nA1B2C3-tail" the hex part
        /// is "A1B2C3", which gives three bytes. The last line must contain '-', or Substring
        /// throws, and an odd final digit is dropped by the integer division.
        /// </summary>
        public static string DecryptLicenseSimple(string v_sLicData)
        {
            int iCryptedDataPos = v_sLicData.LastIndexOf("\n") + 1;
            string sRes = v_sLicData.Substring(iCryptedDataPos);

            sRes = sRes.Substring(sRes.LastIndexOf("\n") + 1);
            sRes = sRes.Substring(0, sRes.IndexOf("-"));

            byte[] aBuf = new byte[sRes.Length / 2];
            for (int i = 0; i < aBuf.Length; i++)
            {
                aBuf[i] = Byte.Parse(sRes.Substring(2 * i, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }

            return System.Text.Encoding.GetEncoding(1252).GetString(aBuf);
        }

        public static void SetQatRegistryValue(string v_sValueName, object v_oValue, RegistryValueKind v_eValueKind)
        {
            SetQatRegistryValue(string.Empty, v_sValueName, v_oValue, v_eValueKind);
        }

        public static void SetQatRegistryValue(string v_sKeyName, string v_sValueName, object v_oValue, RegistryValueKind v_eValueKind)
        {
            try
            {
                // The key is created if needed and disposed after the single write. A
                // QCrmException from GetQatRegistryKey passes through unchanged so its code 1026
                // or 1027 survives, while any other failure becomes 1027.
                using (RegistryKey oKey = GetQatRegistryKey(v_sKeyName, true, true))
                    oKey.SetValue(v_sValueName, v_oValue, v_eValueKind);
            }
            catch(QCrmException)
            {
                // keep rethrowing
                throw;
            }
            catch (Exception e)
            {
                throw new QCrmException(
                    "Cannot write system registry value",
                    e.Message,
                    1027,
                    e);
            }
        }
    }
}
