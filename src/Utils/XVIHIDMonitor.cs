/*
 * Watches local HID devices through HidSharp and reports arrivals and removals of MI_02 interface
 * paths to a caller-set callback, keyed by the USB root device they sit under. StartMonitor takes
 * a baseline of HID devices by path, builds a map from USB root instance ID to the trusted-vendor
 * HID paths under it, then subscribes to the list's Changed event; StopMonitor unsubscribes. On
 * each change, paths added or gone since the baseline are checked, roots are found by climbing the
 * Windows device tree with configuration manager calls, and a root is reported only if its ID
 * holds a trusted vendor ID.
 */
using HidSharp;
using HidSharp.Platform.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using static HidSharp.Platform.Windows.NativeMethods;

namespace Utils
{
    public class XVIHIDMonitor
    {
        /// <summary>
        /// Vendor IDs that decide both which HID devices enter the root map and which roots are
        /// reported; the constructor seeds one.
        /// </summary>
        private List<int> trustedVendorIds;
        private string trustedMacAddress;

        private Dictionary<string, List<string>> lastDeviceList; //父USB路径->HID路径列表
        private DeviceList hidDeviceList;
        /// <summary>
        /// Snapshot keyed by device path, diffed against on every change; it stays null until
        /// StartMonitor runs.
        /// </summary>
        private Dictionary<string, HidDevice> lastHidDevices;

        /// <summary>
        /// May stay null, in which case notifyDev does nothing.
        /// </summary>
        public DeviceNotifyCallbackFn scbDeviceNotifyFn;

        /// <summary>
        /// device is a root USB instance ID, eventType is "DeviceArrived" or "DeviceRemoved", and
        /// the array holds the HID paths the map lists under that root.
        /// </summary>
        public delegate void DeviceNotifyCallbackFn(string device, string eventType, string[] hidDeviceList);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void notifyDev(string parentUSB, string eventType, string[] hidDeviceList)
        {
            if (scbDeviceNotifyFn != null)
            {
                scbDeviceNotifyFn.Invoke(parentUSB, eventType, hidDeviceList);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public XVIHIDMonitor() //构造函数
        {
            trustedVendorIds = new List<int>();
            trustedMacAddress = "";
            hidDeviceList = DeviceList.Local;
            trustedVendorIds.Add(0x374a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        ~XVIHIDMonitor() //析构函数
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool StartMonitor()
        {
            // The baseline is taken before subscribing so the first Changed event has something to
            // diff against.
            lastHidDevices = hidDeviceList.GetHidDevices().ToDictionary(x => x.DevicePath, x => x);
            lastDeviceList = GetLocalDeviceList();
            hidDeviceList.Changed += onDevListChanged;

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void onDevListChanged(object sender, DeviceListChangedEventArgs e)
        {
            Dictionary<string, HidDevice> currentHid = hidDeviceList.GetHidDevices().ToDictionary(x => x.DevicePath, x => x);

            // 枚举新增HID
            foreach (string path in currentHid.Keys.Except(lastHidDevices.Keys))
            {
                HidDevice device = currentHid[path];
                // Only paths containing MI_02, in any case, raise events; other HID paths are
                // still tracked in the snapshot.
                if (device.DevicePath.ToUpperInvariant().Contains("MI_02"))
                {
                    // The map is rebuilt before lookup so the new parent's key exists: an allowed
                    // parent has a trusted VID, and so do the devices the map holds.
                    lastDeviceList = GetLocalDeviceList();
                    string parent = GetParentUSB2(device);
                    if (parent != "" && ParentUsbIsAllow(parent))
                    {
                        notifyDev(parent, "DeviceArrived", lastDeviceList[parent].ToArray());
                    }
                }
            }

            // 枚举移除HID
            foreach (string path in lastHidDevices.Keys.Except(currentHid.Keys))
            {
                HidDevice device = lastHidDevices[path];
                if (device.DevicePath.ToUpperInvariant().Contains("MI_02"))
                {
                    // A removed device can no longer be walked in the device tree, so its root is
                    // looked up in the map built earlier instead.
                    string parent = "";
                    foreach (KeyValuePair<string, List<string>> kv in lastDeviceList)
                    {
                        if (kv.Value.Contains(device.DevicePath))
                        {
                            parent = kv.Key;
                            break;
                        }
                    }
                    // parent stays "" when no map entry holds the path, and then nothing is
                    // reported.
                    if (parent != "" && ParentUsbIsAllow(parent))
                    {
                        // The map is not rebuilt on removal, so the reported list still includes
                        // the path that just left.
                        notifyDev(parent, "DeviceRemoved", lastDeviceList[parent].ToArray());
                    }
                }
            }
            // 更新列表
            lastHidDevices = currentHid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ParentUsbIsAllow(string parentUSB)
        {
            foreach (int vid in trustedVendorIds)
            {
                // Vendor IDs are matched in the ID's VID field, e.g. 0x374a becomes "VID_374A".
                if (parentUSB.ToUpperInvariant().Contains("VID_" + vid.ToString("X4")))
                {
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopMonitor()
        {
            hidDeviceList.Changed -= onDevListChanged;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetComId(string hidPath)
        {
            // Returns the hex group after the first number, e.g. "#8&2fedd896&1&0000#" gives
            // "2fedd896"; null when the pattern is absent.
            var match = Regex.Match(hidPath, @"#(\d+)&([a-fA-F0-9]+)&\d+&\d+#"); //HID结构:.....#8&2fedd896&1&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}
            if (match.Success)
            {
                return match.Groups[2].Value;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddDevicePath(Dictionary<string, List<string>> dict, string parentUSB, string devicePath)
        {
            List<string> paths;
            if (dict.TryGetValue(parentUSB, out paths))
            {
                paths.Add(devicePath);
            }
            else
            {
                dict[parentUSB] = new List<string> { devicePath };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, List<string>> GetLocalDeviceList()
            {
                var result = new Dictionary<string, List<string>>();
                var hidDevices = DeviceList.Local.GetHidDevices().ToArray();
                foreach (var dev in hidDevices)
                {
                    // Paths carrying the Bluetooth HID service UUID are left out of the map.
                    bool isBluetooth = dev.DevicePath.Contains("00001812-0000-1000-8000-00805f9b34fb");
                    if (isBluetooth)
                    {
                        continue;
                    }
                    if (trustedVendorIds.Contains(dev.VendorID))
                    {
                        // When the tree walk fails, the path is grouped under whatever partial ID
                        // or "" the walk left.
                        string parentUSB = GetParentUSB2(dev);
                        AddDevicePath(result, parentUSB, dev.DevicePath);
                    }
                }
                return result;
            }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetParentUSB2(HidDevice dev)
        {
            string parentUSB = "";
            uint devInstance;
            // The walk's bool result is ignored; on failure rootUsb holds the last USB\ or HID\
            // ancestor it visited, or "" if none.
            TryGetDeviceUsbRoot(out devInstance, ref parentUSB, dev);
            return parentUSB;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetDeviceUsbRoot(out uint devInst, ref string rootUsb, HidDevice dev) //通过WINAPI函数获取USB真父节点
        {
            // The cast to WinHidDevice ties this to the Windows backend; on any other device type
            // it throws.
            string devId = ((WinHidDevice)dev)._id;
            if (CM_Locate_DevNode(out devInst, devId, 0) == 0)
            {
                // Climbs one parent per pass, e.g. an HID\ node, then a USB\ node with MI_ (kept,
                // keep climbing), then a USB\VID_xxxx&PID_yyyy\ node without MI_, which ends the
                // walk with true.
                while (true)
                {
                    if (CM_Get_Parent(out uint parentInst, devInst, 0) != 0)
                        break;

                    if (CM_Get_Device_ID(parentInst, out string devInstanceID) != 0)
                        break;

                    // Any ancestor outside the USB and HID branches ends the climb with failure.
                    if (!devInstanceID.StartsWith(@"USB\") && !devInstanceID.StartsWith(@"HID\"))
                        break;  // 停在 USB 或 HID 层

                    rootUsb = devInstanceID; // 更新当前父 USB
                    devInst = parentInst; // 往上爬

                    if (!devInstanceID.Contains("MI_"))
                    {
                        // Needs uppercase hex and a backslash right after the PID, so only a
                        // whole-device node, not an interface node, counts as the root.
                        Regex regex = new Regex(@"^USB\\VID_[0-9A-F]{4}&PID_[0-9A-F]{4}\\");
                        if (regex.IsMatch(devInstanceID))
                            return true; // 成功找到 USB 根节点
                    }
                }
            }
            // On failure devInst is reset to 0, but rootUsb keeps the last ID reached.
            devInst = 0;
            return false;
        }
    }
}
