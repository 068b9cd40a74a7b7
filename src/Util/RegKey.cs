/*
 * Reads and writes string and boolean values under HKEY_CURRENT_USER. The string pair goes through
 * a key and then a subkey, creating both when saving and only opening them when reading, and lets
 * registry exceptions reach the caller. The boolean pair uses one key path, stores the words true
 * and false as strings, and catches every exception, so a read falls back to the default and a
 * failed write is silent.
 */
using Microsoft.Win32;

namespace EvteTo.CustomControls.Util
{
   using System;

   public class RegKey
   {
      #region Private fields

      private const string TRUE = "true";
      private const string FALSE = "false";

      #endregion

      #region Public static methods

      /// <summary>
      /// Creates the key and subkey if missing and writes the value as a registry string.
      /// </summary>
      public static void SaveProp(string keyName, string subkeyName, string name, string val)
      {
         RegistryKey posKey = Registry.CurrentUser.CreateSubKey(keyName);

         if (posKey != null)
         {
            RegistryKey posSubKey = posKey.CreateSubKey(subkeyName);

            if (posSubKey != null)
            {
               posSubKey.SetValue(name, val);
               posSubKey.Close();
            }
            posKey.Close();
         }
      }

      /// <summary>
      /// val is left untouched when either key is missing, so callers should preset it to their
      /// default; a missing value name sets it to null, and a non-string value makes the cast
      /// throw.
      /// </summary>
      public static void GetProp(string keyName, string subkeyName, string name, ref string val)
      {
         RegistryKey posKey = Registry.CurrentUser.OpenSubKey(keyName);

         if (posKey != null)
         {
            RegistryKey posSubKey = posKey.OpenSubKey(subkeyName);

            if (posSubKey != null)
            {
               val = (string)posSubKey.GetValue(name);
               posSubKey.Close();
            }
            posKey.Close();
         }
      }

      public static bool GetBool(string key, string name, bool defaultValue)
      {
         try
         {
            RegistryKey rkey = Registry.CurrentUser.OpenSubKey(key);
            if (rkey == null)
            {
               return defaultValue;
            }
            // A missing value yields the default's ToString, "True" or "False", which the
            // lowercase comparison below maps back to the same default.
            string r = rkey.GetValue(name, defaultValue.ToString()).ToString();
            rkey.Close();
            return (r.ToLower() == TRUE);
         }
         catch
         {
            return defaultValue;
         }
      }

      /// <summary>
      /// Any failure, such as missing permission, is swallowed, so the caller gets no sign that
      /// nothing was written.
      /// </summary>
      public static void SetBool(string key, string name, bool value)
      {
         try
         {
            RegistryKey rkey = Registry.CurrentUser.CreateSubKey(key);
            if (rkey == null)
            {
               return;
            }
            rkey.SetValue(name, value ? RegKey.TRUE : RegKey.FALSE);
            rkey.Close();
         }
         catch
         {
         }
      }

      #endregion Methods
   }
}
