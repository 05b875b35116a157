/*
 * Reads, lists, writes and deletes registry data under CurrentUser or LocalMachine. Reads and key
 * listings look in the 64-bit view first and fall back to the 32-bit view when the key or value is
 * missing there. The extended hive lets a CurrentUser read fall back to LocalMachine. Writes go to
 * the view that matches the process and create missing keys, while deletion removes the key tree
 * from both views.
 */
using System.Collections.Generic;
using Talvezo.DotNet.Utils.Extensions;
using Microsoft.Win32;

namespace Talvezo.DotNet.WinUtils
{
    public static class RegistryUtils
    {
        /// <summary>
        /// Adds a combined choice to RegistryHive: CurrentUserOrLocalMachine reads the user's value
        /// first, then the machine's.
        /// </summary>
        public enum RegistryHiveExtended
        {
            CurrentUser,
            LocalMachine,
            CurrentUserOrLocalMachine,
        }

        public static string Read3264ValueAsString(RegistryHiveExtended hiveExtended, string subKeyPath, string valueName)
        {
            string val = null;

            // Any value outside the three cases leaves val null.
            switch (hiveExtended)
            {
                case RegistryHiveExtended.CurrentUser:
                    val = Read3264ValueAsString(RegistryHive.CurrentUser, subKeyPath, valueName);
                    break;
                case RegistryHiveExtended.LocalMachine:
                    val = Read3264ValueAsString(RegistryHive.LocalMachine, subKeyPath, valueName);
                    break;
                // Example: with no value under CurrentUser the first read gives null,
                // IsNullOrWhiteSpace flags it, and the LocalMachine value is returned, which may
                // itself be null.
                case RegistryHiveExtended.CurrentUserOrLocalMachine:
                    val = Read3264ValueAsString(RegistryHive.CurrentUser, subKeyPath, valueName);
                    if (val.IsNullOrWhiteSpace())
                    {
                        val = Read3264ValueAsString(RegistryHive.LocalMachine, subKeyPath, valueName);
                    }
                    break;
            }

            return val;
        }

        public static string Read3264ValueAsString(RegistryHive hive, string subKeyPath, string valueName)
        {
            return Read3264Value(hive, subKeyPath, valueName)?.ToString();
        }

        /// <summary>
        /// Tries the 64-bit view and reads the 32-bit view only if the first gives null, so a value
        /// present in both views comes from the 64-bit one.
        /// </summary>
        public static object Read3264Value(RegistryHive hive, string subKeyPath, string valueName)
        {
            object o = Read3264Value(hive, subKeyPath, valueName, RegistryView.Registry64);

            if (o == null)
            {
                o = Read3264Value(hive, subKeyPath, valueName, RegistryView.Registry32);
            }

            return o;
        }

        public static List<string> Enum3264Keys(RegistryHive hive, string subKeyPath)
        {
            List<string> sl = Enum3264Keys(hive, subKeyPath, RegistryView.Registry64);

            // Null means the key is missing in the 64-bit view; an existing key without subkeys
            // returns an empty list and skips the 32-bit view.
            if (sl == null)
            {
                sl = Enum3264Keys(hive, subKeyPath, RegistryView.Registry32);
            }

            return sl;
        }

        private static void DeleteKey(RegistryHive hive, string subKeyPath, RegistryView view)
        {
            using (var view64 = RegistryKey.OpenBaseKey(hive, view))
            {
                // Passing false makes a missing key a no-op instead of an exception, so deleting
                // from a view that lacks the key is harmless.
                view64.DeleteSubKeyTree(subKeyPath, false);
            }
        }

        /// <summary>
        /// Delete key Ignoring Exception
        /// </summary>
        /// <param name="hive"></param>
        /// <param name="subKeyPath"></param>
        public static void Delete3264Key(RegistryHive hive, string subKeyPath)
        {
            // Both views are tried so the key is removed wherever 32-bit or 64-bit code placed it.
            DeleteKey(hive, subKeyPath, RegistryView.Registry64);
            DeleteKey(hive, subKeyPath, RegistryView.Registry32);
        }

        public static bool WriteRegistryValue(RegistryHive hive, string subKeyPath, string valueName, ulong val)
        {
            // RegistryView.Default follows the bitness of the running process, unlike the reads,
            // which try both views.
            using (var view64 = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                // note that big chance will be upon HKCU so no admin is needed (SubTree means so)
                using (var subKey = view64.CreateSubKey(subKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    // CreateSubKey opens the key or creates it with any missing parents; the value
                    // is stored as a DWORD, and true is returned once SetValue completes.
                    if (subKey != null)
                    {
                        subKey.SetValue(valueName, val, RegistryValueKind.DWord);
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool WriteRegistryValue(RegistryHive hive, string subKeyPath, string valueName, string val)
        {
            using (var view64 = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                // note that big chance will be upon HKCU so no admin is needed (SubTree means so)
                using (var subKey = view64.CreateSubKey(subKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    // Same flow as the numeric overload, storing a string value.
                    if (subKey != null)
                    {
                        subKey.SetValue(valueName, val, RegistryValueKind.String);
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Returns the subkey names of subKeyPath in one view, or null when the key is absent
        /// there.
        /// </summary>
        private static List<string> Enum3264Keys(RegistryHive hive, string subKeyPath, RegistryView registryView)
        {
            using (var view64 = RegistryKey.OpenBaseKey(hive, registryView))
            {
                using (var subKey = view64.OpenSubKey(subKeyPath))
                {
                    if (subKey != null)
                    {
                        var ret = new List<string>();

                        ret.AddRange(subKey.GetSubKeyNames());

                        return ret;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when either the key or the value is missing in this view, which triggers
        /// the 32-bit fallback.
        /// </summary>
        private static object Read3264Value (RegistryHive hive, string subKeyPath, string valueName, RegistryView registryView)
        {
            object o = null;

            using (var view64 = RegistryKey.OpenBaseKey(hive, registryView))
            {
                using (var subKey = view64.OpenSubKey(subKeyPath))
                {
                    if (subKey != null)
                    {
                        o = subKey.GetValue(valueName);
                    }
                }
            }

            return o;
        }
    }
}
