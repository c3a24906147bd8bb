/*
 * Drives a HID device through two of its interfaces: a command interface that exchanges fixed-size
 * feature reports, and a notification interface whose input reports a background thread reads and
 * hands to NtfHandler as hex text. OpenDevice has to succeed first: it picks both interfaces from
 * the device paths that XVIHIDMonitor groups under a parent USB key, then starts the reader
 * thread. CloseDevice stops that thread through a shared exit flag. Most setting methods fill a
 * zeroed request buffer, send it with SetReport, wait nDelaymsBetweenSetGet milliseconds and read
 * the reply into a second buffer with GetReport. Many then call a retry helper that repeats the
 * exchange until byte 1 of the reply is 0xA1. Every feature exchange opens its own stream on the
 * command interface and closes it again, so no stream stays open between calls.
 */
using HidSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Utils
{
    public class XVIHIDLib
    {
        /// <summary>
        /// Returned by GetDLLVer; the constructor sets it.
        /// </summary>
        public string LibVer;
        //runtime
        public int nCmdLength, nDelaymsBetweenSetGet, nDelaymsBetweenSetGetMin;
        /// <summary>
        /// Supplies the map from parent USB key to device paths that both open methods search.
        /// </summary>
        private XVIHIDMonitor xvihidmonitor;
        /// <summary>
        /// errorCode starts as None. The open methods set it to DeviceNotFound only when parentUSB
        /// is empty, and no other code here assigns it.
        /// </summary>
        public enum ErrorCode
        {
            Success = 0,
            DeviceNotFound = 1001,
            InvalidParameter = 1002,
            AccessDenied = 1003,
            UnknownError = 9999,
            None = -1
        }

        public delegate void LogCallbackFn(string log);
        /// <summary>
        /// Optional sink for appendLog; while it is null, appendLog drops the text.
        /// </summary>
        public LogCallbackFn scbLogFn;
        public delegate void NTFCallbackFn(string ntfData);
        /// <summary>
        /// Receives each notification report as space-separated hex through appendNTF. It is called
        /// on the reader thread, so a handler that updates UI state has to switch threads itself.
        /// </summary>
        public LogCallbackFn NtfHandler;

        /// <summary>
        /// Command interface, chosen because its maximum feature report length is 65; every Set/Get
        /// report method opens a stream on it per call.
        /// </summary>
        private HidDevice hDeviceCmd;
        /// <summary>
        /// Notification interface, chosen only by OpenDevice; ReadHidData opens its own stream on
        /// it.
        /// </summary>
        private HidDevice hDeviceNTF;
        /// <summary>
        /// Set by CloseDevice and read once per pass of ReadHidData's loop; OpenDevice clears it
        /// before starting the thread.
        /// </summary>
        private bool ReadDataFromDevice_exitFlag;
        /// <summary>
        /// Set by ReadHidData when it leaves; CloseDevice polls it to know when the reader has
        /// finished.
        /// </summary>
        private bool ReadDataFromDevice_TerminatedFlag;
        /// <summary>
        /// Used only by OpenDevice to test that the notification interface opens; it is closed
        /// straight away.
        /// </summary>
        private HidStream hidstreamNTF;
        //runtime to ui
        [MethodImpl(MethodImplOptions.NoInlining)] public void appendLog(string log)
        {
            if(scbLogFn!=null) scbLogFn(log);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public void appendNTF(string ntfData)
        {
            // Called from ReadHidData on the reader thread; while NtfHandler is null, the report
            // text is dropped.
            if (NtfHandler != null) NtfHandler(ntfData);
        }
        public ErrorCode errorCode;
        /// <summary>
        /// Every request and reply buffer gets 65 bytes, which matches the feature report length
        /// that the open methods require of the command interface. Each exchange waits 30 ms
        /// between send and read, and AckRetry uses its own 30 ms value. Callers can change these
        /// public fields before sending commands.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public XVIHIDLib()
        {
            LibVer = "1.2";
            nCmdLength = 65;
            nDelaymsBetweenSetGet = 30;
            nDelaymsBetweenSetGetMin = 30;
            xvihidmonitor = new XVIHIDMonitor();
            errorCode = ErrorCode.None;
        }
        /// <summary>
        /// Releases nothing; only CloseDevice stops the reader thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] ~XVIHIDLib()
        {
        }

        //錯誤代碼轉換
        [MethodImpl(MethodImplOptions.NoInlining)] public string GetErrorCodeDesc(int errorCode)
        {
            // Casts the int to ErrorCode and returns the member's name. For example, 1001 gives
            // "DeviceNotFound", while a value with no member, such as 5, comes back as the digits
            // "5".
            return ((ErrorCode)errorCode).ToString();
        }


        /// <summary>
        /// Body of the thread that OpenDevice starts. It opens a stream on hDeviceNTF and keeps one
        /// asynchronous read pending, passing each completed report to appendNTF. It stops when
        /// ReadDataFromDevice_exitFlag is set or a read throws, then closes the stream and sets
        /// ReadDataFromDevice_TerminatedFlag so CloseDevice can stop waiting. If the stream does
        /// not open, it sets the flag at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void ReadHidData()
        {
            HidStream ntfStream;
            if (hDeviceNTF.TryOpen(out ntfStream))
            {
                // Holds the single outstanding read; null means the next pass must start one.
                IAsyncResult ar = null;

                if (hDeviceNTF.GetMaxInputReportLength() < 0)
                {
                    return;
                }

                // Sized to the interface's maximum input report length. For the interface
                // OpenDevice selects this is 9, so each completed read yields at most 9 bytes.
                byte[] readBuffer = new byte[hDeviceNTF.GetMaxInputReportLength()];
                // No read times out by itself; the one-second WaitOne below bounds each wait
                // instead.
                ntfStream.ReadTimeout = System.Threading.Timeout.Infinite;

                while (true)
                {
                    // Handle asynchronously.
                    try
                    {
                        // Checked once per pass, so an exit request is noticed within about one
                        // WaitOne period after CloseDevice sets the flag.
                        if (ReadDataFromDevice_exitFlag)
                        {
                            break;
                        }
                        if (ar == null)
                        {
                            // A new read starts only when none is pending, so at most one read
                            // targets readBuffer at a time.
                            ar = ntfStream.BeginRead(readBuffer, 0, readBuffer.Length, null, null);
                        }
                        if (ar != null)
                        {
                            if (ar.IsCompleted)
                            {
                                // EndRead returns the byte count of the finished read; clearing ar
                                // lets the next pass start another.
                                int bytesRead = ntfStream.EndRead(ar);
                                ar = null;

                                if (bytesRead > 0)
                                {
                                    // Formats only the bytes actually read, as uppercase two-digit
                                    // hex joined by spaces. For example, 0x04, 0x01 and 0xFF give
                                    // "04 01 FF".
                                    string strData = string.Join(" ", readBuffer.Take(bytesRead).Select(b => b.ToString("X2")));
                                    appendNTF(strData);
                                }
                            }
                            else
                            {
                                // Waits up to one second, then loops back so the exit flag is
                                // rechecked even when no report arrives.
                                ar.AsyncWaitHandle.WaitOne(1000);
                            }
                        }
                    }catch(Exception ex)
                    {
                        // Any exception from the read ends the loop; its message goes to the
                        // console, not to scbLogFn.
                        Console.WriteLine(ex.Message);
                        break;
                    }
                }
                // Closing the stream also ends a read still pending.
                ntfStream.Close();
            }
            // Reached both when the stream opened and when it did not, which releases
            // CloseDevice's wait loop.
            ReadDataFromDevice_TerminatedFlag = true;
        }

        /// <summary>
        /// Selects only the command interface. It returns true when some interface listed under
        /// parentUSB has a 65-byte feature report length. It leaves hDeviceNTF null and starts no
        /// reader thread, so no notifications are delivered after this call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool OpenDevice2(string parentUSB)
        {
            // Clearing both handles first means a failed search leaves no interface from an
            // earlier open selected.
            hDeviceCmd = null;
            hDeviceNTF = null;
            bool bFindDevice = false;
            // Looked up by parentUSB to get the device paths that belong to one physical device.
            Dictionary<string, List<string>> deviceMap = xvihidmonitor.GetLocalDeviceList();

            List<string> devicePaths = new List<string>();

            if (parentUSB != "")
            {
                // TryGetValue sets devicePaths to null when the key is missing, replacing the
                // empty list, which is why the null check follows.
                deviceMap.TryGetValue(parentUSB, out devicePaths);
                if (devicePaths == null)
                {
                    return false;
                }
                List<HidDevice> hiddevicelist = new List<HidDevice>();
                // Walks every HID interface on the machine and keeps those whose path appears
                // under parentUSB.
                foreach (HidDevice device in DeviceList.Local.GetHidDevices().ToArray())
                {
                    // Per-device try: an exception from one interface, such as reading its report
                    // lengths, is swallowed and the scan moves on to the next.
                    try
                    {
                        if (devicePaths.Contains(device.DevicePath))
                        {
                            hiddevicelist.Add(device);
                            // If several listed interfaces have a 65-byte feature report, the last
                            // one enumerated becomes hDeviceCmd.
                            if (device.GetMaxFeatureReportLength() == 65)
                            {
                                Console.WriteLine("命令分支已找到");
                                hDeviceCmd = device;
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
                if (hDeviceCmd != null)
                {
                    bFindDevice = true;
                }
            }
            else
            {
                // An empty parentUSB is the only case that sets errorCode; a missing key or no
                // matching interface returns false and leaves errorCode as it was.
                errorCode = ErrorCode.DeviceNotFound;
            }

            return bFindDevice;
        }
        //開啟設備
        [MethodImpl(MethodImplOptions.NoInlining)] public bool OpenDevice(string parentUSB)
        {
            hDeviceCmd = null;
            hDeviceNTF = null;
            bool bFindDevice = false;
            Dictionary<string, List<string>> deviceMap = xvihidmonitor.GetLocalDeviceList();

            List<string> defaultlist = new List<string>();

            if (parentUSB != "")
            {
                // Looks up the device paths grouped under parentUSB; each enumerated interface is
                // tested against them below.
                deviceMap.TryGetValue(parentUSB, out defaultlist);
                List<HidDevice> hiddevicelist = new List<HidDevice>();
                foreach (HidDevice device in DeviceList.Local.GetHidDevices().ToArray())
                {
                    try
                    {
                        if (defaultlist.Contains(device.DevicePath))
                        {
                            hiddevicelist.Add(device);
                            // When several listed interfaces pass a test, the last one enumerated
                            // wins, as in OpenDevice2.
                            if (device.GetMaxFeatureReportLength() == 65)
                            {
                                Console.WriteLine("命令分支已找到");
                                hDeviceCmd = device;
                            }
                            else if (device.GetMaxInputReportLength() == 9 && device.GetMaxOutputReportLength() == 0)
                            {
                                var reportDescriptor = device.GetReportDescriptor();
                                // Skips the interface when the first report of its first device
                                // item has an ID other than 0x04. When the descriptor lists no
                                // items or no reports, the check does not apply and the interface
                                // is accepted.
                                if (reportDescriptor.DeviceItems.Count > 0 && reportDescriptor.DeviceItems[0].Reports.Count > 0 && reportDescriptor.DeviceItems[0].Reports[0].ReportID != (0x04)) continue;
                                Console.WriteLine("NTF分支已找到");
                                hDeviceNTF = device;
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
                // Both interfaces are required; with only one found, the method returns false and
                // starts no thread.
                if (hDeviceCmd != null && hDeviceNTF != null)
                {

                    // The thread opens its own stream in ReadHidData; this opened stream only acts
                    // as a check that the interface can be opened, and is closed at once. The
                    // flags are reset before the thread starts, so a CloseDevice that comes first
                    // still stops it.
                    if (hDeviceNTF.TryOpen(out hidstreamNTF))
                    {
                        hidstreamNTF.Close();
                        ReadDataFromDevice_exitFlag = false;
                        ReadDataFromDevice_TerminatedFlag = false;
                        // The thread keeps the default IsBackground of false and no reference to
                        // it is kept, so only the exit flag stops it, and while it runs it keeps
                        // the process alive.
                        Thread thread = new Thread(this.ReadHidData);
                        thread.Start();
                    }

                    // Reached even when the test open above fails: the call then reports success
                    // with no reader thread running.
                    bFindDevice = true;
                }

            }
            else
            {
                // Same rule as OpenDevice2: only an empty parentUSB sets DeviceNotFound.
                errorCode = ErrorCode.DeviceNotFound;
            }

            return bFindDevice;
        }

        /// <summary>
        /// Asks the reader thread to stop, then polls its terminated flag every 200 ms, up to ten
        /// times, so the wait lasts at most about two seconds. Both handles are cleared whether or
        /// not the thread finished. A reader idling on a pending read notices the flag within about
        /// one second, roughly five polls. If no reader has run since construction, the flag is
        /// still false and the full two seconds pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void CloseDevice()
        {
            ReadDataFromDevice_exitFlag = true;
            for (int i = 0; i < 10; i++)
            {
                if (ReadDataFromDevice_TerminatedFlag == false)
                {
                    Thread.Sleep(200);
                }
                else

                    break;
            }
            // After this, SetReport and GetReport return at once because hDeviceCmd is null.
            hDeviceNTF = null;
            hDeviceCmd = null;
            Console.WriteLine("Closed Device");
        }


        /// <summary>
        /// Sends all of cmdBuf as one feature report on a freshly opened command stream, then
        /// closes the stream. Unlike SetReport, it leaves byte 3 as the caller set it. A stream
        /// that fails to open sends nothing, and exceptions are swallowed, so callers learn of a
        /// failure only from a later reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetReportWithDeviceID(Byte[] cmdBuf, int length)
        {
            if (hDeviceCmd == null)
            {
                return;
            }
            HidStream hidStreamCmd = null;
            try
            {
                // Opening per call means no stream has to be kept or shared between exchanges.
                if (hDeviceCmd.TryOpen(out hidStreamCmd))
                {
                    hidStreamCmd.SetFeature(cmdBuf);
                }
            }
            catch (Exception)
            {
                if (hidStreamCmd != null)
                {
                    hidStreamCmd.Flush();
                    hidStreamCmd.Close();
                }
            }
            if (hidStreamCmd != null)
            {
                hidStreamCmd.Flush();
                hidStreamCmd.Close();
            }
        }
        /// <summary>
        /// Reads a feature report into cmdBuf, leaving byte 3 as the caller set it. It returns
        /// false when no command interface is selected, the stream cannot be opened or the read
        /// throws, and true otherwise. On a false result, cmdBuf keeps whatever it held before.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool GetReportWithDeviceID(ref byte[] cmdBuf, int length)
        {
            if (hDeviceCmd == null)
            {
                return false;
            }
            HidStream hidStreamCmd = null;
            try
            {
                if (hDeviceCmd.TryOpen(out hidStreamCmd))
                {
                    // GetFeature fills the caller's array in place, so the ref is not what carries
                    // the data back.
                    hidStreamCmd.GetFeature(cmdBuf);
                }
                else
                {
                    return false;
                }

            }
            catch (Exception)
            {
                if (hidStreamCmd != null)
                {
                    hidStreamCmd.Flush();
                    hidStreamCmd.Close();
                }
                return false;
            }
            if (hidStreamCmd != null)
            {
                hidStreamCmd.Flush();
                hidStreamCmd.Close();
            }
            return true;
        }
        //Report misc function
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetReport(Byte[] cmdBuf, int length)
        {
            if (hDeviceCmd == null)
            {
                return;
            }
            HidStream hidStreamCmd = null;
            try
            {
                if (hDeviceCmd.TryOpen(out hidStreamCmd))
                {
                    // Written only after the stream opens, so a failed open leaves the caller's
                    // byte 3 unchanged.
                    cmdBuf[3] = 0x02;
                    hidStreamCmd.SetFeature(cmdBuf);
                }
            }
            catch (Exception)
            {

                if (hidStreamCmd != null)
                {
                    hidStreamCmd.Flush();
                    hidStreamCmd.Close();
                }
            }
            if (hidStreamCmd != null)
            {
                hidStreamCmd.Flush();
                hidStreamCmd.Close();
            }
        }
        /// <summary>
        /// Sets byte 3 of the reply buffer to 0x02 and reads a feature report into it. No status is
        /// returned, so callers judge success by reply byte 1, which keeps its earlier value when
        /// nothing was read: zero for a fresh or cleared buffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void GetReport(ref byte[] cmdBuf, int length)
        {
            if (hDeviceCmd == null)
            {
                return;
            }
            HidStream hidStreamCmd = null;
            try
            {
                if (hDeviceCmd.TryOpen(out hidStreamCmd))
                {
                    cmdBuf[3] = 0x02;
                    hidStreamCmd.GetFeature(cmdBuf);
                }
            }
            catch (Exception)
            {
                if (hidStreamCmd != null)
                {
                    hidStreamCmd.Flush();
                    hidStreamCmd.Close();
                }
            }
            if (hidStreamCmd != null)
            {
                hidStreamCmd.Flush();
                hidStreamCmd.Close();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public string GetFWVer()
        {
            string strTemp;
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];
            buf[4] = 0x10;
            buf[6] = 0x81;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            EchoRetry(buf, lod_buf);
            strTemp = string.Format("{0:D2}.{1:D2}.{2:D2}.{3:D2}", lod_buf[7], lod_buf[8], lod_buf[9], lod_buf[10]);
            return strTemp;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public string GetBLFWVer()
        {
            string strTemp;
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];
            buf[4] = 0x06;
            buf[5] = 0xB0;
            buf[6] = 0x80;
            SetReportWithDeviceID(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, 200);
            GetReportWithDeviceID(ref lod_buf, nCmdLength);
            strTemp = string.Format("{0:X2}.{1:X2}.{2:X2}.{3:X2}", lod_buf[9], lod_buf[10], lod_buf[11], lod_buf[12]);
            return strTemp;
        }
        /// <summary>
        /// Like GetFWVer, but byte 3 is sent as 0 through the device-ID variants. It retries
        /// through DongleRetry, which checks only reply byte 1 and does not compare the echoed byte
        /// 6.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public string GetDongleFWVer()
        {
            string strTemp;
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];
            buf[3] = 0x00;
            buf[4] = 0x03;
            buf[6] = 0x81;
            SetReportWithDeviceID(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReportWithDeviceID(ref lod_buf, nCmdLength);
            DongleRetry(buf, lod_buf);
            strTemp = string.Format("{0:D2}.{1:D2}.{2:D2}.{3:D2}", lod_buf[7], lod_buf[8], lod_buf[9], lod_buf[10]);
            return strTemp;
        }
        /// <summary>
        /// No retry: chargetStatus and batPer are copied from bytes 7 and 8 of the first reply, so
        /// both come back 0 when nothing was read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void GetBattery(ref byte chargetStatus, ref byte batPer)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];
            buf[4] = 0x02;
            buf[6] = 0x83;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            chargetStatus = lod_buf[7];
            batPer = lod_buf[8];
        }

        /// <summary>
        /// Builds a read request with the profile in byte 7, the button in byte 8, the function in
        /// byte 10, an extra-byte count in byte 11 and the extra bytes from byte 12 on. Byte 4 is
        /// then overwritten with 5 plus that count; for example, 3 extra bytes give 0x08. dataPSize
        /// may be at most 53 (bytes 12 to 64), and dataP must hold that many bytes, or the copy
        /// throws. The whole reply is returned without a retry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public byte[] GetButton(byte profileID, byte buttonID, byte functionID, byte[] dataP, byte dataPSize)
        {
            byte ioMode = 0x00;
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[3] = 0x02;
            buf[4] = ioMode;
            buf[5] = 0x03;
            buf[6] = 0x80;
            buf[7] = profileID;
            buf[8] = buttonID;
            buf[9] = 0x00;
            buf[10] = functionID;
            buf[11] = dataPSize;
            for (int i = 0; i < dataPSize; i++)
            {
                buf[12 + i] = dataP[i];
            }
            buf[4] = (byte)(0x05 + dataPSize);
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);

            return lod_buf;
        }
        /// <summary>
        /// Same layout as GetButton, but with 0x00 rather than 0x80 in byte 6. The reply is read to
        /// finish the exchange and then discarded, so the caller gets no status.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetButton(byte profileID, byte buttonID, byte functionID, byte[] dataP, byte dataPSize)
        {
            byte ioMode = 0x00;
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = ioMode;
            buf[5] = 0x03;
            buf[6] = 0x00;
            buf[7] = profileID;
            buf[8] = buttonID;
            buf[9] = 0x00;
            buf[10] = functionID;
            buf[11] = dataPSize;
            for (int i = 0; i < dataPSize; i++)
            {
                buf[12 + i] = dataP[i];
            }
            buf[4] = (byte)(0x05 + dataPSize);
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);


        }
        /// <summary>
        /// SpinUntil with a predicate that never turns true simply waits out the timeout, spinning
        /// and yielding. Every delay in this class works this way; for example, MySleep(100)
        /// returns after about 100 ms.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void MySleep(int ms)//ex:100ms
        {
            System.Threading.SpinWait.SpinUntil(() => false, ms);
        }
        /// <summary>
        /// Makes two exchanges. The first requests the data of stage stageNum (0x81 in byte 6), and
        /// its reply is copied aside because lod_buf is reused. The second requests the active
        /// stage (0x82, the same request as GetActiveDPI) and stores reply byte 8 in activeStage.
        /// The copy of the first reply is returned whole.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public byte[] GetDPIStageInfo(byte profileID, byte stageNum, ref byte activeStage)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];
            byte[] lod_buf2 = new byte[nCmdLength];


            buf[4] = 0x0A;
            buf[5] = 0x01;
            buf[6] = 0x81;
            buf[7] = profileID;
            buf[8] = stageNum;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            EchoRetry(buf, lod_buf);
            // Taken before the clear below, which would otherwise wipe the first reply.
            Array.Copy(lod_buf, 0, lod_buf2, 0, nCmdLength);

            // Both buffers are cleared so that bytes of the first request, such as stageNum in
            // byte 8, do not carry over into the second request or its reply check.
            Array.Clear(buf, 0, nCmdLength);
            Array.Clear(lod_buf, 0, nCmdLength);
            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x82;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            EchoRetry(buf, lod_buf);
            activeStage = lod_buf[8];

            return lod_buf2;
        }
        /// <summary>
        /// Returns reply byte 8 without a retry, so 0 comes back when nothing was read. Its request
        /// differs from GetDebounceTime's only in byte 5, which is 1 here and 0 there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public byte GetLOD(byte profileID)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x88;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);

            return lod_buf[8];
        }
        /// <summary>
        /// The reply is read to finish the exchange but not checked, and the method returns true in
        /// every case. lod is only read, never changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool SetLOD(byte profileID, ref byte lod)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x08;
            buf[7] = profileID;
            buf[8] = lod;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);

            return true;
        }
        /// <summary>
        /// Byte 5 stays 0 here, which separates this request from GetLOD's. debounceTime is reply
        /// byte 8 after EchoRetry, or the last reply's byte 8 if every retry fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void GetDebounceTime(byte profileID, ref byte debounceTime)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[6] = 0x88;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            EchoRetry(buf, lod_buf);
            debounceTime = lod_buf[8];
        }
        /// <summary>
        /// Matches SetLOD except that byte 5 stays 0; the reply is read but not checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetDebounceTime(byte profileID, byte debounceTime)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[6] = 0x08;
            buf[7] = profileID;
            buf[8] = debounceTime;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
        }
        /// <summary>
        /// Joins reply bytes 8 and 9 big-endian; for example, 0x01 and 0x2C give 0x012C, which is
        /// 300. It retries through AckRetry, which accepts any byte 1 of 0xA1 or above and does not
        /// compare the echoed command.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public UInt16 GetSleepTime(byte profileID)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x03;
            buf[6] = 0x87;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            AckRetry(buf, lod_buf);
            return (UInt16)((lod_buf[8] << 8) + lod_buf[9]);
        }
        /// <summary>
        /// BitConverter returns the bytes in machine order; on a little-endian host, index 1 is the
        /// high byte. buf[8] therefore gets the high byte, matching how GetSleepTime reads it, so
        /// 300 is sent as 0x01 then 0x2C. The method returns true without checking the reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool SetSleepTime(byte profileID, ref UInt16 sleepTime)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[7] = profileID;
            byte[] lodTimes = System.BitConverter.GetBytes(sleepTime);
            buf[8] = lodTimes[1];
            buf[9] = lodTimes[0];
            buf[4] = 0x03;
            buf[6] = 0x07;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);

            return true;
        }
        /// <summary>
        /// The profile ID is reply byte 7 after EchoRetry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public byte GetProfileID()
        {
             byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x01;
            buf[6] = 0x85;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            EchoRetry(buf, lod_buf);
            byte profileID = lod_buf[7];
            return profileID;
        }
        /// <summary>
        /// Writes reply byte 7 back into profileID, so afterwards it holds what the device
        /// returned, or 0 when nothing was read. The result is true only when reply byte 1 is 0xA1,
        /// and there is no retry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool SetProfileID(ref byte profileID)
        {
             byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x01;
            buf[6] = 0x05;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            profileID = lod_buf[7];
            if (lod_buf[1] == 0xA1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Request 0x94 pairs with SetAngleTune's 0x14; the reply is taken after AckRetry, and byte
        /// 8 carries the value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public byte GetAngleTune(byte profileID)//-30-~30
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x94;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            AckRetry(buf, lod_buf);
            byte angle = lod_buf[8];
            if (angle > 30)
                angle = (byte)(angle - 256);
            return angle;
        }
        /// <summary>
        /// Sends the angle in byte 8 under command 0x14 and reads the reply without checking it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetAngleTune(byte profileID, byte angle)//-30~30
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x14;
            buf[7] = profileID;
            if (angle <= 0)
            {
                angle = (byte)(0xFF - Math.Abs((short)angle) + 1);
            }
            buf[8] = angle;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
        }
        /// <summary>
        /// Each setting in this group has a set command in byte 6 and a get command equal to it
        /// plus 0x80, such as 0x04 and 0x84 here. The set methods read the reply without checking
        /// it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetAngleSnap(byte profileID, byte enable)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x04;
            buf[7] = profileID;
            buf[8] = enable;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
        }
        /// <summary>
        /// No retry; enable is reply byte 8 of the first read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void GetAngleSnap(byte profileID, ref byte enable)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x84;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            enable = lod_buf[8];
        }
        /// <summary>
        /// Set command 0x0A; its get counterpart is 0x8A.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetRippleControl(byte profileID, byte enable)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x0A;
            buf[7] = profileID;
            buf[8] = enable;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
        }
        /// <summary>
        /// No retry; enable is reply byte 8 of the first read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void GetRippleControl(byte profileID, ref byte enable)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x8A;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            enable = lod_buf[8];
        }
        /// <summary>
        /// Set command 0x09; its get counterpart is 0x89.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetMotionSync(byte profileID, byte enable)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x09;
            buf[7] = profileID;
            buf[8] = enable;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
        }
        /// <summary>
        /// No retry; enable is reply byte 8 of the first read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void GetMotionSync(byte profileID, ref byte enable)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x89;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            enable = lod_buf[8];
        }
        /// <summary>
        /// Set command 0x0D with byte 5 set to 1. ResetProfile also sends 0x0D, but with byte 5
        /// left at 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetDPIXYStatus(byte profileID, byte enable)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x0D;
            buf[7] = profileID;
            buf[8] = enable;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
        }
        /// <summary>
        /// No retry; enable is reply byte 8 of the first read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void GetDPIXYStatus(byte profileID, ref byte enable)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x8D;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            enable = lod_buf[8];
        }
        /// <summary>
        /// Same request as the second exchange in GetDPIStageInfo; activeStage is reply byte 8
        /// after EchoRetry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void GetActiveDPI(byte profileID, ref byte activeStage)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x82;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            EchoRetry(buf, lod_buf);
            activeStage = lod_buf[8];
        }
        /// <summary>
        /// Unlike most set methods here, this one retries through EchoRetry, so a missed reply
        /// causes the request to be resent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetActiveDPI(byte profileID, byte activeStage)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x02;
            buf[7] = profileID;
            buf[8] = activeStage;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            EchoRetry(buf, lod_buf);
        }
        /// <summary>
        /// The first two bytes of dataP go to bytes 7 and 8, and the rest are copied from byte 9
        /// on. dataP therefore needs between 2 and 58 bytes (9 + 56 = 65), or the copy throws. Byte
        /// 4 is set to 0x0A first and then replaced, so 0x1A is what gets sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetDPIStageInfo(byte[] dataP, int dataPSize)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x0A;
            buf[5] = 0x01;
            buf[6] = 0x01;
            buf[7] = dataP[0];
            buf[8] = dataP[1];
            Array.Copy(dataP, 2, buf, 9, dataP.Length - 2);
            buf[4] = 0x1A;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            EchoRetry(buf, lod_buf);
        }
        /// <summary>
        /// Byte 4 is 0x03 rather than the 0x02 used by the other single-value settings; the
        /// exchange retries through EchoRetry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetSensorWorkState(byte profileID, byte sensorWorkState)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x03;
            buf[5] = 0x01;
            buf[6] = 0x18;
            buf[7] = profileID;
            buf[8] = sensorWorkState;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            EchoRetry(buf, lod_buf);
        }
        /// <summary>
        /// Reads two values in one reply: byte 8 into sensorWorkState and byte 9 into mode2_4G.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void GetSensorWorkState(byte profileID, ref byte sensorWorkState, ref byte mode2_4G)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x03;
            buf[5] = 0x01;
            buf[6] = 0x98;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            EchoRetry(buf, lod_buf);
            sensorWorkState = lod_buf[8];
            mode2_4G = lod_buf[9];
        }
        /// <summary>
        /// Byte 6 stays 0 for this command; its get counterpart is 0x80.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetPollingInfo(byte profileID, byte pollingRate)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x00;
            buf[7] = profileID;
            buf[8] = pollingRate;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
        }
        /// <summary>
        /// pollingRate is reply byte 8 after EchoRetry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void GetPollingInfo(byte profileID, ref byte pollingRate)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[5] = 0x01;
            buf[6] = 0x80;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            EchoRetry(buf, lod_buf);
            pollingRate = lod_buf[8];
        }

        /// <summary>
        /// Puts the macro ID big-endian in bytes 7 and 8 and the total size big-endian in bytes 9
        /// to 12. For example, ID 0x0102 and size 1000 give 01 02 00 00 03 E8. The result is true
        /// only when reply byte 1 is 0xA1 after EchoRetry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool AllocateMacroDataSize(UInt16 macroID, UInt32 macroAllDataSize)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[3] = 0x02;
            buf[4] = 0x06;
            buf[5] = 0x04;
            buf[6] = 0x01;
            var macroId = BitConverter.GetBytes(macroID);
            // Index 1 of BitConverter's output is the high byte on a little-endian host, so the ID
            // goes out high byte first.
            buf[7] = macroId[1];
            buf[8] = macroId[0];
            // Reversing BitConverter's bytes puts them in big-endian order on a little-endian
            // host; 1000 becomes 00 00 03 E8.
            byte[] macroAllLength = BitConverter.GetBytes(macroAllDataSize).Reverse().ToArray();
            for (int i = 0; i < macroAllLength.Length; i++)
            {
                buf[9 + i] = macroAllLength[i];
            }
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            EchoRetry(buf, lod_buf);
            if (lod_buf[1] == 0xA1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Writes one chunk of macro data: ID in bytes 7 and 8 and offset in bytes 9 to 12, both
        /// big-endian, the chunk length in byte 13 and the data from byte 14. Byte 4 becomes 7 plus
        /// size; for example, 32 bytes give 0x27. All of macroDataOffset is copied, not just size
        /// bytes, so the array may hold at most 51 bytes. The result is true only when the final
        /// reply has 0xA1 in byte 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool SetMacroData(UInt16 macroID, UInt32 macroDataOffsetAddress, byte size, byte[] macroDataOffset)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[3] = 0x02;
            buf[4] = 0x00;
            buf[5] = 0x04;
            buf[6] = 0x03;
            var macroId = BitConverter.GetBytes(macroID);
            buf[7] = macroId[1];
            buf[8] = macroId[0];
            byte[] macroOffset = BitConverter.GetBytes(macroDataOffsetAddress).Reverse().ToArray();
            for (int i = 0; i < macroOffset.Length; i++)
            {
                buf[9 + i] = macroOffset[i];
            }
            buf[13] = size;
            for (int i = 0; i < macroDataOffset.Length; i++)
            {
                buf[14 + i] = macroDataOffset[i];
            }
            buf[4] = (byte)(0x07 + size);
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            // Up to ten rounds with 200 ms waits. A status above 0xA1 leads to an immediate
            // resend. A status below it is first polled up to ten more times, then the request is
            // resent once. Such a round costs about 2.4 s, so ten of them can block for about 24
            // s.
            if (lod_buf[1] != 0xA1)
            {
                for (int i = 0; i < 10; i++)
                {
                    if (lod_buf[1] > 0xA1)
                    {
                        System.Threading.SpinWait.SpinUntil(() => false, 200);
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        SetReport(buf, nCmdLength);
                        System.Threading.SpinWait.SpinUntil(() => false, 200);
                        GetReport(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1)
                        {
                            break;
                        }
                    }
                    else if (lod_buf[1] < 0xA1)
                    {
                        for (int j = 0; j < 10; j++)
                        {
                            System.Threading.SpinWait.SpinUntil(() => false, 200);
                            Array.Clear(lod_buf, 0, lod_buf.Length);
                            GetReport(ref lod_buf, nCmdLength);
                            if (lod_buf[1] == 0xA1)
                            {
                                break;
                            }
                        }
                        if (lod_buf[1] == 0xA1)
                        {
                            break;
                        }
                        System.Threading.SpinWait.SpinUntil(() => false, 200);
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        SetReport(buf, nCmdLength);
                        System.Threading.SpinWait.SpinUntil(() => false, 200);
                        GetReport(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1)
                        {
                            break;
                        }
                    }
                }

            }
            if (lod_buf[1] == 0xA1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Copies the four reply bytes after the ID (bytes 9 to 12) into arrayPayload at positions
        /// 2 to 5, leaving positions 0 and 1 untouched. arrayPayload needs at least six elements.
        /// There is no retry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void GetMacroDataSize(UInt16 macroID, ref byte[] arrayPayload)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[3] = 0x02;
            buf[4] = 0x06;
            buf[5] = 0x04;
            buf[6] = 0x81;
            var macroId = BitConverter.GetBytes(macroID);
            buf[7] = macroId[1];
            buf[8] = macroId[0];
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            Array.Copy(lod_buf, 9, arrayPayload, 2, 4);
        }
        /// <summary>
        /// data carries both the request and the answer. data[0..1] are the ID bytes as sent,
        /// data[2..5] the offset, and data[6] the chunk length; reply bytes from 14 on are copied
        /// into data from index 7. data must have between 7 and 58 elements for that copy to fit.
        /// Byte 4 becomes the length plus 7.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void GetMacroData(UInt16 macroID, byte[] data, UInt32 dataSize)
        {
            byte[] buf = new byte[nCmdLength];
            byte[] lod_buf = new byte[nCmdLength];

            buf[3] = 0x02;
            buf[4] = 0x00;
            buf[5] = 0x04;
            buf[6] = 0x83;
            buf[7] = data[0];
            buf[8] = data[1];
            for (int i = 0; i < 4; i++)
            {
                buf[9 + i] = data[2 + i];
            }
            buf[13] = data[6];
            buf[4] = (byte)(data[6] + 7);
            SetReport(buf, nCmdLength);
            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
            GetReport(ref lod_buf, nCmdLength);
            // A reply counts only when its status is 0xA1 and it echoes the requested offset in
            // bytes 9 to 12, so a reply carrying a different offset is rejected even with 0xA1
            // status.
            if (lod_buf[1] != 0xA1 || lod_buf[9] != data[2] || lod_buf[10] != data[3] || lod_buf[11] != data[4] || lod_buf[12] != data[5])
            {
                // Up to 20 rounds. A status above 0xA1 leads to a resend. A status below it is
                // first polled, then the request is resent. A reply with 0xA1 but a different
                // offset also leads to a resend.
                for (int i = 0; i < 20; i++)
                {
                    if (lod_buf[1] > 0xA1)
                    {
                        System.Threading.SpinWait.SpinUntil(() => false, 200);
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        SetReport(buf, nCmdLength);
                        System.Threading.SpinWait.SpinUntil(() => false, 200);
                        GetReport(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1 && lod_buf[9] == data[2] && lod_buf[10] == data[3] && lod_buf[11] == data[4] && lod_buf[12] == data[5])
                        {
                            break;
                        }
                    }
                    else if (lod_buf[1] < 0xA1)
                    {
                        for (int j = 0; j < 10; j++)
                        {
                            System.Threading.SpinWait.SpinUntil(() => false, 200);
                            Array.Clear(lod_buf, 0, lod_buf.Length);
                            GetReport(ref lod_buf, nCmdLength);
                            if (lod_buf[1] == 0xA1 && lod_buf[9] == data[2] && lod_buf[10] == data[3] && lod_buf[11] == data[4] && lod_buf[12] == data[5])
                            {
                                break;
                            }
                        }
                        if (lod_buf[1] == 0xA1 && lod_buf[9] == data[2] && lod_buf[10] == data[3] && lod_buf[11] == data[4] && lod_buf[12] == data[5])
                        {
                            break;
                        }
                        System.Threading.SpinWait.SpinUntil(() => false, 200);
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        SetReport(buf, nCmdLength);
                        System.Threading.SpinWait.SpinUntil(() => false, 200);
                        GetReport(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1 && lod_buf[9] == data[2] && lod_buf[10] == data[3] && lod_buf[11] == data[4] && lod_buf[12] == data[5])
                        {
                            break;
                        }
                    }
                    else if (lod_buf[1] == 0xA1)
                    {
                        if (lod_buf[9] != data[2] || lod_buf[10] != data[3] || lod_buf[11] != data[4] || lod_buf[12] != data[5])
                        {
                            System.Threading.SpinWait.SpinUntil(() => false, 200);
                            Array.Clear(lod_buf, 0, lod_buf.Length);
                            SetReport(buf, nCmdLength);
                            System.Threading.SpinWait.SpinUntil(() => false, 200);
                            GetReport(ref lod_buf, nCmdLength);
                            if (lod_buf[1] == 0xA1 && lod_buf[9] == data[2] && lod_buf[10] == data[3] && lod_buf[11] == data[4] && lod_buf[12] == data[5])
                            {
                                break;
                            }
                        }
                    }
                }


            }

            // Copied whether or not any round succeeded, so after a failure data holds whatever
            // the last reply had.
            Array.Copy(lod_buf, 14, data, 7, data.Length - 7);
        }
        /// <summary>
        /// Sends 0x02 in byte 4 and 0xC0, 0x01 in bytes 7 and 8, leaving byte 6 at 0. It reads no
        /// reply and returns true in every case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool Default()
        {
            byte[] buf = new byte[nCmdLength];

            buf[4] = 0x02;
            buf[7] = 0xC0;
            buf[8] = 0x01;
            SetReport(buf, nCmdLength);

            return true;
        }
        /// <summary>
        /// Sends command 0x0D with byte 5 at 0 and the profile in byte 7. It reads no reply and
        /// returns true in every case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool ResetProfile(byte profileID)
        {
            byte[] buf = new byte[nCmdLength];

            buf[4] = 0x01;
            buf[6] = 0x0D;
            buf[7] = profileID;
            SetReport(buf, nCmdLength);

            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public string GetReleaseNote()
        {
            string releaseNoteString = "";


            return releaseNoteString;
        }
        /// <summary>
        /// Returns LibVer, which is "1.2" unless a caller has changed the public field.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public string GetDLLVer()
        {
            return LibVer;
        }
        /// <summary>
        /// Retries until reply byte 1 is 0xA1 or above, for up to ten rounds, using the
        /// nDelaymsBetweenSetGetMin waits. Each round rereads once and, if the status is still
        /// below 0xA1, resends and rereads. A status above 0xA1 ends it at once with no resend,
        /// unlike EchoRetry. With 30 ms waits, a round costs about 90 ms, so about 0.9 s at most.
        /// GetReport fills the caller's lod_buf in place, so the caller sees the final reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private void AckRetry(byte[] buf, byte[] lod_buf)
        {
            if (lod_buf[1] != 0xA1)
            {
                for (int i = 0; i < 10; i++)
                {
                    if (lod_buf[1] >= 0xA1)
                    {
                        break;
                    }
                    if (lod_buf[1] < 0xA1)
                    {
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGetMin);
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        GetReport(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1)
                        {
                            break;
                        }
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGetMin);
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        SetReport(buf, nCmdLength);
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGetMin);
                        GetReport(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1)
                        {
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rereads only and never resends buf: up to ten reads nDelaymsBetweenSetGet apart,
        /// stopping at any status of 0xA1 or above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private void PollForAck(byte[] buf, byte[] lod_buf)
        {
            if (lod_buf[1] != 0xA1)
            {
                for (int i = 0; i < 10; i++)
                {
                    if (lod_buf[1] >= 0xA1)
                    {
                        break;
                    }
                    if (lod_buf[1] < 0xA1)
                    {
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        GetReport(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1)
                        {
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same shape as EchoRetry, but it checks only reply byte 1 and waits delayMs rather than
        /// nDelaymsBetweenSetGet before a resend triggered by a status above 0xA1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private void DelayedRetry(byte[] buf, byte[] lod_buf, int delayMs)
        {
            if (lod_buf[1] != 0xA1)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (lod_buf[1] > 0xA1)
                    {
                        System.Threading.SpinWait.SpinUntil(() => false, delayMs);
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        SetReport(buf, nCmdLength);
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                        GetReport(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1)
                        {
                            break;
                        }
                    }
                    else if (lod_buf[1] < 0xA1)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                            Array.Clear(lod_buf, 0, lod_buf.Length);
                            GetReport(ref lod_buf, nCmdLength);
                            if (lod_buf[1] == 0xA1)
                            {
                                break;
                            }
                        }
                        if (lod_buf[1] == 0xA1)
                        {
                            break;
                        }
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        SetReport(buf, nCmdLength);
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                        GetReport(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1)
                        {
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs up to five rounds until the reply has 0xA1 in byte 1 and repeats request byte 6. A
        /// status above 0xA1 triggers an immediate resend; one below it first rereads up to three
        /// times, then resends. With 30 ms delays, a failing round costs at most 150 ms, so the
        /// worst case is about 750 ms. GetReport fills the caller's own lod_buf, so the caller
        /// reads the final reply from its buffer afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private void EchoRetry(byte[] buf, byte[] lod_buf)
        {
            if (lod_buf[1] != 0xA1)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (lod_buf[1] > 0xA1)
                    {
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                        // Clearing before each read means leftover bytes from an earlier reply
                        // cannot pass the check when a read returns nothing.
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        SetReport(buf, nCmdLength);
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                        GetReport(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1 && lod_buf[6] == buf[6])
                        {
                            break;
                        }
                    }
                    else if (lod_buf[1] < 0xA1)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                            Array.Clear(lod_buf, 0, lod_buf.Length);
                            GetReport(ref lod_buf, nCmdLength);
                            if (lod_buf[1] == 0xA1 && lod_buf[6] == buf[6])
                            {
                                break;
                            }
                        }
                        if (lod_buf[1] == 0xA1 && lod_buf[6] == buf[6])
                        {
                            break;
                        }
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        SetReport(buf, nCmdLength);
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                        GetReport(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1 && lod_buf[6] == buf[6])
                        {
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same shape as EchoRetry, but it uses the device-ID variants, so byte 3 is never forced
        /// to 0x02. It accepts any reply with 0xA1 in byte 1 without checking the echoed byte 6.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private void DongleRetry(byte[] buf, byte[] lod_buf)
        {
            if (lod_buf[1] != 0xA1)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (lod_buf[1] > 0xA1)
                    {
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        SetReportWithDeviceID(buf, nCmdLength);
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                        GetReportWithDeviceID(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1)
                        {
                            break;
                        }
                    }
                    else if (lod_buf[1] < 0xA1)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                            Array.Clear(lod_buf, 0, lod_buf.Length);
                            GetReportWithDeviceID(ref lod_buf, nCmdLength);
                            if (lod_buf[1] == 0xA1)
                            {
                                break;
                            }
                        }
                        if (lod_buf[1] == 0xA1)
                        {
                            break;
                        }
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                        Array.Clear(lod_buf, 0, lod_buf.Length);
                        SetReportWithDeviceID(buf, nCmdLength);
                        System.Threading.SpinWait.SpinUntil(() => false, nDelaymsBetweenSetGet);
                        GetReportWithDeviceID(ref lod_buf, nCmdLength);
                        if (lod_buf[1] == 0xA1)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
