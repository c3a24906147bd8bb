/*
 * Gives the tests a HID device and a device list that the form's HidSharp code can use.
 * FakeHidDevice keeps a copy of every feature request in Requests and every output report in
 * Writes, and counts each open in Opens. Each feature read is answered by the test's function,
 * applied to the most recent request, so a SetFeature has to come before any GetFeature: with
 * Requests empty, the index -1 throws. FakeDeviceList installs itself as DeviceList.Local when it
 * is built and puts the earlier list back when it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HidSharp;

namespace CombineFirmwareUpdate.Tests
{
    /// <summary>
    /// A HID device for the tests: it records every report it is sent and answers each feature
    /// read with what the test's function makes of the last request.
    /// </summary>
    internal class FakeHidDevice : HidDevice
    {
        /// <summary>
        /// Reported as the maximum input, output and feature report length alike.
        /// </summary>
        private readonly int featureLength;
        /// <summary>
        /// Gets the last recorded request; whatever it returns is copied into the read buffer.
        /// </summary>
        private readonly Func<byte[], byte[]> answer;

        /// <summary>
        /// One copy per SetFeature, in the order they were sent.
        /// </summary>
        public readonly List<byte[]> Requests = new List<byte[]>();
        public readonly List<byte[]> Writes = new List<byte[]>();
        /// <summary>
        /// Incremented once per stream opened, so a test can check that a call never opened the
        /// device.
        /// </summary>
        public int Opens;

        public FakeHidDevice(int featureLength, Func<byte[], byte[]> answer)
        {
            this.featureLength = featureLength;
            this.answer = answer;
        }

        /// <summary>A reply of the given length with the given bytes at the given places.</summary>
        public static byte[] Reply(int length, params int[] placesAndValues)
        {
            // Takes the arguments in pairs of place and value. For example, Reply(4, 1, 0xA1)
            // gives {0, 0xA1, 0, 0}. An odd count of arguments makes the last i + 1 run past the
            // end and throw, and each value is cut to its low byte.
            var reply = new byte[length];
            for (int i = 0; i < placesAndValues.Length; i += 2)
                reply[placesAndValues[i]] = (byte)placesAndValues[i + 1];
            return reply;
        }

        /// <summary>
        /// These IDs match the VID and PID in App.MouseUpdater's name.
        /// </summary>
        public override string DevicePath { get { return "fake"; } }
        public override int VendorID { get { return 0x1234; } }
        public override int ProductID { get { return 0x5678; } }
        public override int ReleaseNumberBcd { get { return 0; } }
        public override int GetMaxInputReportLength() { return featureLength; }
        public override int GetMaxOutputReportLength() { return featureLength; }
        public override int GetMaxFeatureReportLength() { return featureLength; }
        public override string GetFileSystemName() { return "fake"; }
        public override string GetFriendlyName() { return "fake"; }

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            // Every open creates a new stream, but each stream writes into this device's shared
            // lists.
            Opens++;
            return new Stream(this);
        }

        private class Stream : HidStream
        {
            private readonly FakeHidDevice device;

            public Stream(FakeHidDevice device) : base(device)
            {
                this.device = device;
            }

            public override void SetFeature(byte[] buffer, int offset, int count)
            {
                // Copies from offset, so a caller that reuses its buffer cannot alter what was
                // already recorded.
                var request = new byte[count];
                Array.Copy(buffer, offset, request, 0, count);
                device.Requests.Add(request);
            }

            public override void GetFeature(byte[] buffer, int offset, int count)
            {
                byte[] reply = device.answer(device.Requests[device.Requests.Count - 1]);
                // The copy stops at the shorter of count and the reply's length, so bytes past a
                // short reply stay as they were in the buffer.
                Array.Copy(reply, 0, buffer, offset, Math.Min(count, reply.Length));
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                var report = new byte[count];
                Array.Copy(buffer, offset, report, 0, count);
                device.Writes.Add(report);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Returns zero bytes on every call, so no input report ever arrives.
                return 0;
            }

            public override void Flush()
            {
            }

            public override int ReadTimeout { get; set; }
            public override int WriteTimeout { get; set; }
        }
    }

    /// <summary>
    /// A device list that holds only the given devices: it is HidSharp's local list, where the
    /// form looks for its devices, until it is disposed.
    /// </summary>
    internal class FakeDeviceList : DeviceList, IDisposable
    {
        /// <summary>
        /// GetSetMethod(true) also finds a non-public setter, which is what lets Local be replaced.
        /// </summary>
        private static readonly MethodInfo setLocal = typeof(DeviceList).GetProperty("Local").GetSetMethod(true);
        /// <summary>
        /// Runs as a field initializer, before the constructor body, so it captures the list that
        /// was in force before this one replaces it.
        /// </summary>
        private readonly DeviceList previous = Local;
        private readonly Device[] devices;

        public FakeDeviceList(params Device[] devices)
        {
            this.devices = devices;
            setLocal.Invoke(null, new object[] { this });
        }

        public override IEnumerable<Device> GetAllDevices() { return devices; }
        public override bool AreDriversBeingInstalled { get { return false; } }

        public void Dispose()
        {
            // Lists nested in using blocks are disposed in reverse order, so each one puts back
            // the list it found.
            setLocal.Invoke(null, new object[] { previous });
        }
    }
}
