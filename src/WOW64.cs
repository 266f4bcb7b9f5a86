/*
 * Reads the Windows registry through direct advapi32 calls so a caller can pick the 32-bit or
 * 64-bit registry view explicitly. Each public method opens a key with RegOpenKey, does its work
 * on the raw handle through a private helper, and closes the handle before returning. Failures are
 * not thrown: a key that cannot be opened yields false, null or an empty array. A value is read by
 * first asking for its type and byte size, then querying again with a buffer suited to that type
 * and converting the result to a .NET object.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace IxviVex
{
    //http://stackoverflow.com/questions/3168412/how-to-access-wow6432node-registry-view-from-a-32-bit-application
    //https://msdn.microsoft.com/en-us/library/windows/desktop/ms724911(v=vs.85).aspx#windows_result_codes
    public class WOW64
    {
        //https://msdn.microsoft.com/en-us/library/windows/desktop/ms724878(v=vs.85).aspx
        // Registry constant definitions.
        //http://www.pinvoke.net/default.aspx/advapi32.RegOpenKeyEx
        private const int KEY_QUERY_VALUE = 1;
        private const int KEY_SET_VALUE = 2;
        private const int KEY_CREATE_SUB_KEY = 4;
        private const int KEY_ENUMERATE_SUB_KEYS = 8;
        private const int KEY_NOTIFY = 16;
        /// <summary>
        /// KEY_READ and KEY_WRITE are the standard Win32 combined access masks, and they are the
        /// only rights RegOpenKey requests, chosen by its writable flag.
        /// </summary>
        private const int KEY_READ = 131097;
        private const int KEY_WRITE = 131103;
        private const int KEY_CREATE_LINK = 32;
        //https://msdn.microsoft.com/en-au/library/windows/desktop/ms724875(v=vs.85).aspx
        //http://www.pinvoke.net/default.aspx/advapi32.RegCloseKey
        //http://www.pinvoke.net/default.aspx/advapi32.RegQueryValueEx
        //http://www.pinvoke.net/default.aspx/advapi32.RegEnumKeyEx
        //http://www.pinvoke.net/default.aspx/advapi32.RegEnumValue

        //http://www.pinvoke.net/default.aspx/advapi32/RegQueryValueEx.html

        public enum RegHive : uint
        {
            /// <summary>
            /// These are the predefined Win32 root key handles, passed to RegOpenKeyEx after being
            /// cast to a pointer.
            /// </summary>
            HKEY_CLASSES_ROOT = 0x80000000,
            HKEY_CURRENT_USER = 0x80000001,
            HKEY_LOCAL_MACHINE = 0x80000002,
            HKEY_USERS = 0x80000003,
            HKEY_CURRENT_CONFIG = 0x80000005
        }
        public enum RegView : int
        {
            /// <summary>
            /// RegOpenKey ORs these into the access mask: Default adds no bits, so the process's
            /// own view applies, while the other two force the 32-bit or 64-bit view.
            /// </summary>
            Default = 0,
            KEY_WOW64_32KEY = 0x0200,
            KEY_WOW64_64KEY = 0x0100
        }

        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(
            UIntPtr hKey, string subKey, uint options,
            int sam, out UIntPtr phkResult);
        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", CharSet = CharSet.Unicode)]
        public static extern int RegCloseKey(
            UIntPtr hKey);
        /// <summary>
        /// RegGetSubKeyCount passes null for each optional output it does not need, so the API
        /// fills in only the counts.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryInfoKey", CharSet = CharSet.Auto)]
        internal static extern Int32 RegQueryInfoKey(
            UIntPtr hKey,
            StringBuilder lpClass,
            int[] lpcbClass,
            IntPtr lpReserved_MustBeZero,
            ref Int32 lpcSubKeys,
            int[] lpcbMaxSubKeyLen,
            int[] lpcbMaxClassLen,
            ref Int32 lpcValues,
            int[] lpcbMaxValueNameLen,
            int[] lpcbMaxValueLen,
            int[] lpcbSecurityDescriptor,
            int[] lpftLastWriteTime);
        [DllImport("advapi32.dll", EntryPoint = "RegEnumValue", CharSet = CharSet.Unicode)]
        internal static extern int RegEnumValue(
            UIntPtr hKey, int dwIndex, ref byte lpValueName,
            ref int lpcbValueName, int lpReserved, ref int lpType,
            ref byte lpData, ref int lpcbData);
        [DllImport("advapi32.dll", EntryPoint = "RegEnumKeyEx", CharSet = CharSet.Auto)]
        internal static extern int RegEnumKeyEx(
            UIntPtr hKey, int dwIndex, StringBuilder lpName,
            out int lpcbName, int[] lpReserved, StringBuilder lpClass,
            int[] lpcbClass, long[] lpftLastWriteTime);
        [DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode)]
        public static extern int RegSetValueEx(
            UIntPtr hKey, string lpSubKey, int reserved,
            int dwType, ref byte lpData, int cbData);
        //--------------------------------------------------
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        internal static extern int RegQueryValueEx_Binary(
            UIntPtr hKey, string lpValueName, int[] lpReserved,
            ref int lpType, [Out] byte[] lpData, ref int lpcbData);
        /// <summary>
        /// These entries all bind the same native RegQueryValueEx with different buffer types, so
        /// RegGetValue can choose the one matching the value's registry type.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        internal static extern int RegQueryValueEx_Unicode(
            UIntPtr hKey, string lpValueName, int[] lpReserved,
            ref int lpType, StringBuilder lpData, ref int lpcbData);
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        internal static extern int RegQueryValueEx_Dword(
            UIntPtr hKey, string lpValueName, int[] lpReserved,
            ref int lpType, ref int lpData, ref int lpcbData);
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        internal static extern int RegQueryValueEx_CharArr(
            UIntPtr hKey, string lpValueName, int[] lpReserved,
            ref int lpType, [Out] char[] lpData, ref int lpcbData);
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        internal static extern int RegQueryValueEx_QWord(
            UIntPtr hKey, string lpValueName, int[] lpReserved,
            ref int lpType, ref Int64 lpData, ref int lpcbData);
        //--------------------------------------------------
        private static UIntPtr RegOpenKey(
            WOW64.RegHive hive, WOW64.RegView view, string key,
            bool writable)
        {
            UIntPtr handle;
            int rights;
            UIntPtr rVal;

            // The result is either an open handle that the caller must release with RegCloseKey,
            // or zero when opening fails; callers test for zero instead of an error code.
            handle = System.UIntPtr.Zero;
            if (writable)
            {
                rights = KEY_WRITE;
            }
            else
            {
                rights = KEY_READ;
            }
            // With writable false and view KEY_WOW64_64KEY, the mask becomes KEY_READ with 0x0100
            // added, requesting read access to the 64-bit view.
            rights |= (int)view;

            // Success needs both a zero return code and a non-zero handle; anything else is
            // reported as a zero handle.
            if (RegOpenKeyEx(new UIntPtr((uint)hive), key, 0, rights, out handle) != 0 ? false : handle != System.UIntPtr.Zero)
            {
                rVal = handle;
            }
            else
            {
                rVal = System.UIntPtr.Zero;
            }
            return rVal;
        }
        private static int RegGetSubKeyCount(UIntPtr hKey)
        {
            // Returns the number of direct subkeys, or -1 when RegQueryInfoKey reports any error.
            int rVal;
            int chClass = 0;
            int rc;

            rVal = 0;
            // chClass receives the value count, which is not used.
            rc = RegQueryInfoKey(hKey, null, null, System.IntPtr.Zero, ref rVal, null, null, ref chClass, null, null, null, null);
            if (rc != 0)
            {
                rVal = -1;
            }
            return rVal;
        }
        private static string[] RegGetSubKeyNames(UIntPtr hKey)
        {
            int subKeyCount;
            string[] rVal;
            StringBuilder szName;
            int rc;
            int n;
            int len;

            subKeyCount = RegGetSubKeyCount(hKey);
            if (subKeyCount == -1)
            {
                // A failed count query is treated as having no subkeys, so an empty array comes
                // back.
                subKeyCount = 0;
            }
            rVal = new string[subKeyCount];
            if (subKeyCount > 0)
            {
                // One 256-character buffer is reused for every subkey name.
                szName = new StringBuilder(256);
                for (n = 0; n < subKeyCount; n++)
                {
                    // len is reset to the buffer capacity before each call.
                    len = szName.Capacity;

                    // The first non-zero result stops the loop, and any entries not yet filled
                    // stay null.
                    if (!((rc = RegEnumKeyEx(hKey, n, szName, out len, null, null, null, null)) != 0))
                    {
                        rVal[n] = szName.ToString();
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return rVal;
        }
        private static object RegGetValue(
            UIntPtr hKey, string name)
        {
            object rVal;
            int rc;
            int lpType;
            int dwLen;

            rVal = null;
            lpType = 0;
            dwLen = 0;

            // With no buffer and a zero length, this first call only reports the value's type and
            // its size in bytes; 234 is ERROR_MORE_DATA, accepted because it still carries them.
            // Any other code, such as a missing value, leaves the result null.
            rc = RegQueryValueEx_Binary(hKey, name, null, ref lpType, null, ref dwLen);
            if (rc == 0 || rc == 234)
            {
                switch (lpType)
                {
                    // REG_SZ: dwLen is in bytes and UTF-16 uses two per character, so 12 bytes
                    // gives a 6-character buffer.
                    case 1:
                        System.Text.StringBuilder sz = new StringBuilder(dwLen / 2);
                        rc = RegQueryValueEx_Unicode(hKey, name, null, ref lpType,
                                    sz, ref dwLen);
                        rVal = sz.ToString();
                        break;
                    case 2:
                        System.Text.StringBuilder sb = new StringBuilder(dwLen / 2);
                        rc = RegQueryValueEx_Unicode(hKey, name, null, ref lpType,
                                    sb, ref dwLen);
                        // REG_EXPAND_SZ: %NAME% references are expanded against the current
                        // process environment.
                        rVal = Environment.ExpandEnvironmentVariables(sb.ToString());
                        break;
                    // REG_DWORD comes back as a boxed int.
                    case 4:
                        int reserved = 0;
                        rc = RegQueryValueEx_Dword(hKey, name, null, ref lpType,
                                ref reserved, ref dwLen);
                        rVal = reserved;
                        break;
                    // REG_BINARY and REG_DWORD_BIG_ENDIAN are both returned as the raw byte array.
                    case 3:
                    case 5:
                        byte[] bytes = new byte[dwLen];
                        rc = RegQueryValueEx_Binary(hKey, name, null, ref lpType,
                                bytes, ref dwLen);
                        rVal = bytes;
                        break;
                    // REG_MULTI_SZ is a run of null-terminated strings; the loop below splits it
                    // into a string array.
                    case 7:
                        ArrayList list = new ArrayList();
                        char[] charr = new char[dwLen / 2];
                        rc = RegQueryValueEx_CharArr(hKey, name, null, ref lpType,
                                charr, ref dwLen);
                        int count = charr.Length;
                        int start = 0;
                        // Example: chars a,0,0,b,0,0 (count 6) give "a", then "" from the empty
                        // slot at index 2, then "b", while the last null at index 5 is skipped as
                        // the list terminator.
                        while (rc == 0 && start < count)
                        {
                            int i = start;
                            while (i < count && charr[i] != 0)
                            {
                                i++;
                            }
                            if (i < count)
                            {
                                // An empty segment is kept unless it sits at the final position,
                                // which marks the end of the list.
                                if (i - start > 0)
                                    list.Add(new string(charr, start, i - start));
                                else if (i != count - 1)
                                    list.Add(string.Empty);
                            }
                            else
                            {
                                // A trailing segment with no terminating null is still added.
                                list.Add(new string(charr, start, count - start));
                            }
                            start = i + 1;
                        }
                        string[] strs = new string[list.Count];
                        list.CopyTo(strs, 0);
                        rVal = strs;
                        break;
                    // REG_QWORD comes back as a boxed long.
                    case 11:
                        Int64 qword = 0;
                        rc = RegQueryValueEx_QWord(hKey, name, null, ref lpType,
                                ref qword, ref dwLen);
                        rVal = qword;
                        break;
                    // Any other registry type yields null.
                    default:
                        rVal = null;
                        break;
                }
            }
            return rVal;
        }
        public static bool RegCanOpenKey(RegHive hive, RegView view, string key, bool writable)
        {
            bool rVal;
            UIntPtr hKey;

            // The key is opened only to test access and is closed again at once.
            hKey = RegOpenKey(hive, view, key, writable);
            rVal = hKey != System.UIntPtr.Zero;
            if (rVal)
            {
                RegCloseKey(hKey);
            }
            return rVal;
        }
        public static object RegGetValue(
            WOW64.RegHive hive, WOW64.RegView view,
            string key, string name)
        {
            object rVal;
            UIntPtr hKey;

            rVal = null;
            // The result is null when the key cannot be opened, the value is missing, or its type
            // is not handled.
            hKey = RegOpenKey(hive, view, key, false);
            if (hKey != System.UIntPtr.Zero)
            {
                rVal = RegGetValue(hKey, name);
                RegCloseKey(hKey);
            }
            return rVal;
        }
        public static string[] RegGetSubKeyNames(
            WOW64.RegHive hive, WOW64.RegView view,
            string key)
        {
            string[] rVal;
            UIntPtr hKey;

            // An empty array, not null, is returned when the key cannot be opened.
            rVal = new string[0];
            hKey = RegOpenKey(hive, view, key, false);
            if (hKey != System.UIntPtr.Zero)
            {
                rVal = RegGetSubKeyNames(hKey);
                RegCloseKey(hKey);
            }
            return rVal;
        }
    }
}
