/*
 * Opens a registry subkey in an explicitly chosen 32-bit or 64-bit view by calling RegOpenKeyEx
 * directly, then wraps the native handle it returns in a managed RegistryKey.
 * _getRegistryKeyHandle reads the parent key's private hkey field by reflection to get the raw
 * handle. _pointerToRegistryKey builds a SafeRegistryHandle and a RegistryKey through their
 * non-public constructors. The requested access is always read rights OR-ed with the chosen WOW64
 * flag.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Reflection;
using System;
using System.ComponentModel;

namespace simpleCustomerInstall {

    public static class registryRead {

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int RegOpenKeyEx(
            IntPtr hKey,
            string subKey,
            int ulOptions,
            int samDesired,
            out IntPtr phkResult);

        public enum RegWow64Options {
            None = 0,
            /// <summary>
            /// These flags are OR-ed into the access mask to select the 64-bit or 32-bit registry
            /// view regardless of the process's own bitness.
            /// </summary>
            KEY_WOW64_64KEY = 0x0100,
            KEY_WOW64_32KEY = 0x0200
        }

        public static RegistryKey _openSubKey(RegistryKey parentKey, string subKeyName, bool writable, RegWow64Options options) {
            // Returns null rather than throwing when the parent is missing or its handle is zero.
            if (parentKey == null || _getRegistryKeyHandle(parentKey) == IntPtr.Zero) return null;

            IntPtr result;
            int rc = registryRead.RegOpenKeyEx(_getRegistryKeyHandle(parentKey), subKeyName, 0, (int)RegistryRights.ReadKey | (int)options, out result);
            // A nonzero return code is the Win32 error code, which is kept as the inner
            // Win32Exception.
            if (rc != 0) {
                Console.WriteLine("Error getting key");
                throw new Exception("Exception encountered opening registry key.", new Win32Exception(rc));
            }
            // Passing ownsHandle as true makes the new key's SafeHandle close the native handle
            // when it is disposed.
            return _pointerToRegistryKey(result, writable, true);
        }

        public static IntPtr _getRegistryKeyHandle(RegistryKey registryKey) {
            SafeHandle safeHandle =
                (SafeHandle)typeof(RegistryKey).GetField("hkey", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(registryKey);
            return safeHandle.DangerousGetHandle();
        }

        private static RegistryKey _pointerToRegistryKey(IntPtr hKey, bool writable, bool ownsHandle) {
            // Create a new Registry SafeHandles 
            var privateConstructors = BindingFlags.Instance | BindingFlags.NonPublic;
            var safeRegistryHandleType = typeof(SafeHandleZeroOrMinusOneIsInvalid).Assembly.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
            var safeRegistryConstructor = safeRegistryHandleType.GetConstructor(privateConstructors | BindingFlags.Public, null, new[] { typeof(IntPtr), typeof(bool) }, null);
            var safeHandle = safeRegistryConstructor.Invoke(new object[] { hKey, ownsHandle });

            // Create a new Registry key using the private constructor using the above SafeHandle 
            var registryKeyConstructor = typeof(RegistryKey).GetConstructor(privateConstructors, null, new[] { safeRegistryHandleType, typeof(bool) }, null);
            return (RegistryKey)registryKeyConstructor.Invoke(new object[] { safeHandle, writable });
        }

        private enum RegistryRights {
            ReadKey = 131097,
            WriteKey = 131078
        }
    }
}
