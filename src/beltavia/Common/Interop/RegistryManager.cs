using Microsoft.Win32;
using System;
using System.Security.AccessControl;

namespace beltavia.Common.Interop
{
    /// <summary>
    /// Manages the registry.
    /// </summary>
    public class RegistryManager
    {
        private readonly bool _bCurrentUser;
        private readonly RegistryKey _oRootKey;
        private readonly string _sRootPath;
        private readonly bool _bWritePermissions;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryManager"/> class.
        /// </summary>
        /// <param name="key">The key to open.</param>
        /// <param name="writePermissions">Mark that <see cref="RegistryManager"/> allow to modify registry.</param>
        /// <param name="currentUser">Mark that <see cref="RegistryManager"/> will use current user context.</param>
        public RegistryManager(string key, bool writePermissions, bool currentUser)
        {
            _bCurrentUser = currentUser;
            _sRootPath = key;
            _bWritePermissions = writePermissions;
            // Failures while opening, such as a denied write request, are wrapped with code 1024.
            try
            {
                if (_bCurrentUser)
                {
                    _oRootKey = Registry.CurrentUser.OpenSubKey(_sRootPath, _bWritePermissions);
                }
                else
                {
                    _oRootKey = Registry.LocalMachine.OpenSubKey(_sRootPath, _bWritePermissions);
                }
            }
            catch (Exception ex)
            {
                throw new QRegistryException(ex, _sRootPath, _bWritePermissions, 1024);
            }

            // A missing key is an error (1025) for a read-only manager. With write permission it
            // is created instead.
            if (_oRootKey == null)
            {
                if (!_bWritePermissions)
                {
                    throw new QRegistryException(string.Format("Registry key does not exists: {0}", _sRootPath), _sRootPath, _bWritePermissions, 1025);
                }

                // we have write permissions, so we can create the key
                try
                {
                    // The new key is created with a security object holding one rule that grants
                    // Everyone read access. Creation failures are wrapped with code 1027.
                    var accessRule = new RegistryAccessRule("Everyone", RegistryRights.ReadKey, AccessControlType.Allow);
                    var security = new RegistrySecurity();
                    security.AddAccessRule(accessRule);
                    _oRootKey = _bCurrentUser
                              ? Registry.CurrentUser.CreateSubKey(_sRootPath, RegistryKeyPermissionCheck.ReadWriteSubTree, security)
                              : Registry.LocalMachine.CreateSubKey(_sRootPath, RegistryKeyPermissionCheck.ReadWriteSubTree, security);
                }
                catch (Exception ex)
                {
                    throw new QRegistryException(ex, _sRootPath, _bWritePermissions, 1027);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryManager"/> class.
        /// </summary>
        /// <param name="key">The key to open.</param>
        /// <param name="writePermissions">Mark that <see cref="RegistryManager"/> allow to modify registry.</param>
        public RegistryManager(string key, bool writePermissions)
          : this(key, writePermissions, false)
        {
        }

        /// <summary>
        /// Opens the key by subkey name.
        /// </summary>
        /// <param name="name">The name of subkey.</param>
        /// <returns>Returns <see cref="RegistryKey"/> object.</returns>
        /// <exception cref="QRegistryException">The key does not exist and cannot be created.</exception>
        private RegistryKey OpenSubKey(string name)
        {
            // The returned key belongs to the caller, which must dispose it; the public methods do
            // so with using.
            RegistryKey localKey = _oRootKey.OpenSubKey(name, _bWritePermissions);
            if (localKey != null)
            {
                return localKey;
            }

            // A missing subkey in read-only mode throws, so the public reads do not fall back to
            // their default value in this case.
            if (!_bWritePermissions)
            {
                string path = string.Format(@"{0}\{1}", _oRootKey.Name, name);
                throw new QRegistryException(string.Format("Registry key does not exists: {0}", path), path, _bWritePermissions, 1025);
            }

            try
            {
                // we have write permissions, so we can create the key
                var accessRule = new RegistryAccessRule("Everyone", RegistryRights.ReadKey, AccessControlType.Allow);
                var security = new RegistrySecurity();
                security.AddAccessRule(accessRule);
                return _oRootKey.CreateSubKey(name, RegistryKeyPermissionCheck.ReadWriteSubTree, security);
            }
            catch (Exception ex)
            {
                string path = string.Format(@"{0}\{1}", _oRootKey.Name, name);
                // A creation failure here carries code 1025 and only the inner message, not the
                // inner exception.
                throw new QRegistryException(ex.Message, path, _bWritePermissions, 1025);
            }
        }

        /// <summary>
        /// Reads the or create key and value.
        /// </summary>
        /// <param name="key">The <see cref="RegistryKey"/> object which is used to read value.</param>
        /// <param name="valueName">The name of the value.</param>
        /// <param name="defaultValue">The default value in case if <paramref name="valueName"/> was not found in <paramref name="key"/>.</param>
        /// <typeparam name="T">Return type of the <paramref name="valueName"/>.</typeparam>
        /// <returns>Returns the value read by <paramref name="valueName"/> or <paramref name="defaultValue"/>.</returns>
        private static T ReadValue<T>(RegistryKey key, string valueName, T defaultValue)
        {
            try
            {
                // GetValue returns defaultValue when the value is missing, and
                // RegistryValueOptions.None expands environment names in expandable strings. A
                // stored type that does not cast to T, such as a DWORD read as string, also yields
                // defaultValue, as does any other failure.
                return (T)key.GetValue(valueName, defaultValue, RegistryValueOptions.None);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes value to the registry.
        /// </summary>
        /// <param name="key">The <see cref="RegistryKey"/> object which is used to write value.</param>
        /// <param name="valueName">The name of the key value.</param>
        /// <param name="data">The data to write.</param>
        /// <param name="valueType">Value type.</param>
        public static void WriteValue(RegistryKey key, string valueName, object data, RegistryValueKind valueType)
        {
            try
            {
                key.SetValue(valueName, data, valueType);
            }
            catch (Exception ex)
            {
                // Wrapped with code 1027, naming the key and the value, with the write flag always
                // set.
                throw new QRegistryException(ex, key.Name, true, valueName, 1027);
            }
        }

        /// <summary>
        /// Reads the boolean value of the key.
        /// </summary>
        /// <param name="subKey">Name of subkey.</param>
        /// <param name="valueName">The name of the value to read.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Returns the value of the key.</returns>
        public bool ReadBoolValue(string subKey, string valueName, bool defaultValue)
        {
            // Reading as object avoids a cast failure, so any stored kind reaches ObjectToBool.
            // DWORD 1 and the string "yes" give true, DWORD 0 or 2 gives false, and a missing
            // value gives defaultValue.
            return Convert.ObjectToBool(ReadValue(subKey, valueName, (object)defaultValue));
        }

        /// <summary>
        /// Reads the boolean value of the key.
        /// </summary>
        /// <param name="valueName">The name of the value to read.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Returns the value of the key.</returns>
        public bool ReadBoolValue(string valueName, bool defaultValue)
        {
            return Convert.ObjectToBool(ReadValue(string.Empty, valueName, (object)defaultValue));
        }

        /// <summary>
        /// Reads the value of the key.
        /// </summary>
        /// <param name="subKey">Name of subkey.</param>
        /// <param name="valueName">The name of the value to read.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <typeparam name="T">Type of the value to read.</typeparam>
        /// <returns>Returns the value of the key.</returns>
        public T ReadValue<T>(string subKey, string valueName, T defaultValue)
        {
            // An empty subKey reads the root key, which stays open for the lifetime of this
            // instance and is not disposed here.
            if (string.IsNullOrEmpty(subKey))
            {
                return ReadValue(_oRootKey, valueName, defaultValue);
            }
            using (RegistryKey key = OpenSubKey(subKey))
            {
                return ReadValue(key, valueName, defaultValue);
            }
        }

        /// <summary>
        /// Reads the value of the key.
        /// </summary>
        /// <param name="valueName">The name of the value to read.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <typeparam name="T">Type of the value to read.</typeparam>
        /// <returns>Returns the value of the key.</returns>
        public T ReadValue<T>(string valueName, T defaultValue)
        {
            return ReadValue(string.Empty, valueName, defaultValue);
        }

        /// <summary>
        /// Writes the boolean value to SubKey.
        /// </summary>
        /// <param name="subKey">The name of the sub key.</param>
        /// <param name="valueName">The name of the value.</param>
        /// <param name="data">The data to write.</param>
        public void WriteBoolValue(string subKey, string valueName, bool data)
        {
            // Booleans are stored as DWORD 1 or 0, which ReadBoolValue reads back as "1" or "0".
            WriteValue(subKey, valueName, data ? 1 : 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Writes the boolean value to root key.
        /// </summary>
        /// <param name="valueName">The name of the value.</param>
        /// <param name="data">The data to write.</param>
        public void WriteBoolValue(string valueName, bool data)
        {
            WriteValue(valueName, data ? 1 : 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Writes the value to subKey.
        /// </summary>
        /// <param name="subKey">The name of the sub key.</param>
        /// <param name="valueName">The name of the value.</param>
        /// <param name="data">The data to write.</param>
        /// <param name="valueType">Value type.</param>
        public void WriteValue(string subKey, string valueName, object data, RegistryValueKind valueType)
        {
            // On a manager opened without write permission, SetValue throws
            // UnauthorizedAccessException, which the static overload wraps with code 1027. A
            // missing subkey throws 1025 before that.
            if (string.IsNullOrEmpty(subKey))
            {
                WriteValue(_oRootKey, valueName, data, valueType);
                return;
            }
            using (RegistryKey key = OpenSubKey(subKey))
            {
                WriteValue(key, valueName, data, valueType);
            }
        }

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="valueName">The name of the value.</param>
        /// <param name="data">The data to write.</param>
        /// <param name="valueType">Value type.</param>
        public void WriteValue(string valueName, object data, RegistryValueKind valueType)
        {
            WriteValue(string.Empty, valueName, data, valueType);
        }
    }
}
