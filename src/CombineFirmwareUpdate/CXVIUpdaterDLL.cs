/*
 * Declares the managed entry points of a native firmware updater library, all called with the
 * cdecl convention. A caller loads an updater by path and starts it. It can start it with progress
 * callbacks, or without callbacks and then poll the percentage and result. It unloads the updater
 * at the end. The three delegate types define the callback shapes that native code calls back
 * into.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace CombineFirmwareUpdate
{
    /// <summary>
    /// P/Invoke into MelradexUpdaterDLL.dll with the cdecl convention. Load an updater first and
    /// unload it when done.
    /// </summary>
    public class CXVIUpdaterDLL
    {
        /// <summary>
        /// Delegates passed to the start functions are marshaled as native function pointers. Keep
        /// each delegate referenced until the updater is unloaded, because the garbage collector
        /// does not track the copy that native code holds.
        /// </summary>
        public delegate void ReportPercentCallbackFn(int per);
        public delegate void ReportPassCallbackFn();
        public delegate void ReportPerMcuCallbackFn(int per, int index);
     
        /// <summary>
        /// CharSet.Auto marshals the path as a UTF-16 string on Windows. SetLastError lets
        /// Marshal.GetLastWin32Error read the native error code after the call.
        /// </summary>
        [DllImport("MelradexUpdaterDLL.dll", EntryPoint = "melradex_load_updater", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void melradex_load_updater(string updaterPath);
        /// <summary>
        /// With default marshaling, a bool return is read as a 4-byte Win32 BOOL, so any nonzero
        /// value means true.
        /// </summary>
        [DllImport("MelradexUpdaterDLL.dll", EntryPoint = "melradex_start_updater", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool melradex_start_updater(ReportPercentCallbackFn reportPerFn, ReportPassCallbackFn reportPassFn);
        [DllImport("MelradexUpdaterDLL.dll", EntryPoint = "melradex_start_updater_plus", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool melradex_start_updater_plus(ReportPercentCallbackFn reportPerFn, ReportPassCallbackFn reportPassFn, ReportPerMcuCallbackFn reportPerMcuFn);
        [DllImport("MelradexUpdaterDLL.dll", EntryPoint = "melradex_start_updater_no_callback", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void melradex_start_updater_no_callback();
        [DllImport("MelradexUpdaterDLL.dll", EntryPoint = "melradex_get_per", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int melradex_get_per();
        [DllImport("MelradexUpdaterDLL.dll", EntryPoint = "melradex_unload_updater", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void melradex_unload_updater();
        [DllImport("MelradexUpdaterDLL.dll", EntryPoint = "melradex_get_result", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool melradex_get_result();
    }
}
