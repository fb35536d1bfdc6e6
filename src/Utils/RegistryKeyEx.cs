/*
 * Wraps an open RegistryKey with its path string Name and forwards reads, writes and deletes to
 * it. Most methods turn a null name into a no-op or a default return instead of an exception.
 * Created subkeys are wrapped with Name and the subkey joined by a backslash, while OpenSubKey
 * passes Name and the subkey to Reg64Utils.OpenRegKey instead of using the wrapped key. After
 * Close the wrapped key is closed, and RegistryKey then throws on further use.
 */
using Microsoft.Win32;
using System;

namespace ValvoZa.DW.Utils
{
    public sealed class RegistryKeyEx
    {
        private RegistryKey key;

        public string Name { get; private set; }
        public int ValueCount { get { return key.ValueCount; } }
        public int SubKeyCount { get { return key.SubKeyCount; } }

        /// <summary>
        /// Either argument being null throws ArgumentNullException, which is also what the
        /// CreateSubKey overloads produce when the underlying call returns null.
        /// </summary>
        internal RegistryKeyEx(RegistryKey rKey, string name)
        {
            if (rKey == null)
            {
                throw new ArgumentNullException("Null registry key");
            }

            if (name == null)
            {
                throw new ArgumentNullException("Null name");
            }

            key = rKey;
            Name = name;
        }

        public string[] GetValueNames()
        {
            return key.GetValueNames();
        }


        public string[] GetSubKeyNames()
        {
            return key.GetSubKeyNames();
        }

        public RegistryValueKind GetValueKind(string name)
        {
            // A null name gives Unknown without reaching RegistryKey.
            if (name == null)
                return RegistryValueKind.Unknown;

            return key.GetValueKind(name);
        }

        public object GetValue(string name)
        {
            if (name == null)
                return null;

            return key.GetValue(name);
        }

        public object GetValue(string name, Object defValue)
        {
            // A null name returns null, not defValue.
            if (name == null)
                return null;

            return key.GetValue(name, defValue);
        }

        public void SetValue(string name, object value)
        {
            if (name == null)
                return;

            key.SetValue(name, value);
        }
        
        /// <summary>
        /// Deletes a value of this key, not a subkey, named by subKey; passing false for
        /// throwOnMissingValue makes a missing value a no-op.
        /// </summary>
        public void DeleteValue(string subKey, bool throwOnMissingValue = true)
        {
            if (subKey == null)
                return;

            key.DeleteValue(subKey, throwOnMissingValue);
        }

        public void DeleteSubKey(string subKey)
        {
            if (subKey == null)
                return;

            key.DeleteSubKey(subKey);
        }

        public void DeleteSubKeyTree(string subKey)
        {
            if (subKey == null)
                return;

            key.DeleteSubKeyTree(subKey);
        }

        public void Close()
        {
            key.Close();
        }

        public RegistryKeyEx OpenSubKey(string subKey, bool writable = false)
        {
            if (subKey == null)
                return null;

            // Opens by path through Reg64Utils rather than from the wrapped key, so the result
            // depends on Name holding this key's path.
            return Reg64Utils.OpenRegKey(Name, subKey, writable);
        }

        public RegistryKeyEx CreateSubKey(string subKey, RegistryKeyPermissionCheck permissionCheck)
        {
            if (string.IsNullOrEmpty(subKey))
                return null;

            var rkey = key.CreateSubKey(subKey, permissionCheck);
            // With Name "Software" and subKey "ValvoZa", the new wrapper is named
            // "Software\ValvoZa".
            return new RegistryKeyEx(rkey, Name + '\\' + subKey);
        }

        public RegistryKeyEx CreateSubKey(string subKey, RegistryKeyPermissionCheck permissionCheck, System.Security.AccessControl.RegistrySecurity registrySecurity)
        {
            if (string.IsNullOrEmpty(subKey))
                return null;

            var rkey = key.CreateSubKey(subKey, permissionCheck, registrySecurity);
            return new RegistryKeyEx(rkey, Name + '\\' + subKey);
        }

        public RegistryKeyEx CreateSubKey(string subKey)
        {
            if (string.IsNullOrEmpty(subKey))
                return null;

            var rkey = key.CreateSubKey(subKey);
            return new RegistryKeyEx(rkey, Name + '\\' + subKey);
        }

        public override string ToString()
        {
            try 
            {
                return Name;
            }
            catch
            {
            }

            return string.Empty;
        }
    }
}
