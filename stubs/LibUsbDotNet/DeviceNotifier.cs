// Stand-in for LibUsbDotNet's device notifier, which no package registry here serves. It watches
// the system's USB device list (/sys/bus/usb/devices/*/idVendor and idProduct) and raises
// DeviceArrival for a device that appears and DeviceRemoveComplete for one that goes, with that
// device's vendor and product IDs. Where the folder does not exist it raises nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace LibUsbDotNet.DeviceNotify
{
    public enum EventType { DeviceArrival, DeviceRemoveComplete }

    public interface IDeviceNotifier
    {
        event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;
    }

    public class UsbDeviceNotifyInfo
    {
        public UsbDeviceNotifyInfo(int idVendor, int idProduct)
        {
            IdVendor = idVendor;
            IdProduct = idProduct;
        }

        public int IdVendor { get; private set; }
        public int IdProduct { get; private set; }
    }

    public class DeviceNotifyEventArgs : EventArgs
    {
        public DeviceNotifyEventArgs(EventType eventType, UsbDeviceNotifyInfo device)
        {
            EventType = eventType;
            Device = device;
        }

        public EventType EventType { get; private set; }
        public UsbDeviceNotifyInfo Device { get; private set; }
    }

    public static class DeviceNotifier
    {
        public static IDeviceNotifier OpenDeviceNotifier()
        {
            return new SysfsDeviceNotifier("/sys/bus/usb/devices");
        }
    }

    /// <summary>
    /// Polls the device folder and compares it with the last snapshot. Events are raised on the
    /// thread that opened the notifier when it has a synchronization context (a window's thread),
    /// as a notifier window would raise them.
    /// </summary>
    internal class SysfsDeviceNotifier : IDeviceNotifier
    {
        private readonly string root;
        private readonly SynchronizationContext context;
        private readonly Timer timer;
        private Dictionary<string, UsbDeviceNotifyInfo> known;

        public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;

        public SysfsDeviceNotifier(string root)
        {
            this.root = root;
            context = SynchronizationContext.Current;
            known = Scan();
            timer = new Timer(delegate { Poll(); }, null, 500, 500);
        }

        private Dictionary<string, UsbDeviceNotifyInfo> Scan()
        {
            var devices = new Dictionary<string, UsbDeviceNotifyInfo>();
            if (!Directory.Exists(root))
                return devices;
            foreach (string dir in Directory.GetDirectories(root))
            {
                try
                {
                    string vendorFile = Path.Combine(dir, "idVendor");
                    string productFile = Path.Combine(dir, "idProduct");
                    if (!File.Exists(vendorFile) || !File.Exists(productFile))
                        continue;
                    devices[Path.GetFileName(dir)] = new UsbDeviceNotifyInfo(
                        Convert.ToInt32(File.ReadAllText(vendorFile).Trim(), 16),
                        Convert.ToInt32(File.ReadAllText(productFile).Trim(), 16));
                }
                catch (Exception)
                {
                    // A device that goes while it is read is seen as gone on the next poll.
                }
            }
            return devices;
        }

        private void Poll()
        {
            Dictionary<string, UsbDeviceNotifyInfo> now = Scan();
            var events = new List<DeviceNotifyEventArgs>();
            foreach (var device in known)
            {
                if (!now.ContainsKey(device.Key))
                    events.Add(new DeviceNotifyEventArgs(EventType.DeviceRemoveComplete, device.Value));
            }
            foreach (var device in now)
            {
                if (!known.ContainsKey(device.Key))
                    events.Add(new DeviceNotifyEventArgs(EventType.DeviceArrival, device.Value));
            }
            known = now;
            foreach (DeviceNotifyEventArgs e in events)
            {
                if (context != null)
                    context.Post(delegate { Raise(e); }, null);
                else
                    Raise(e);
            }
        }

        private void Raise(DeviceNotifyEventArgs e)
        {
            EventHandler<DeviceNotifyEventArgs> handler = OnDeviceNotify;
            if (handler != null)
                handler(this, e);
        }
    }
}
