/*
 * Sends HID reports to a device opened through HidSharp and turns reply bytes into readable device
 * information. Callers either pass a ready request to SendCommand, or call Configure first and
 * then ApplyMappingAndSend, which builds the report from a position/value mapping string held in
 * the instance. Both paths use the transfer mode to choose between feature reports
 * (SetFeatureReport) and output writes (WriteReport). They share the mutable settings fields,
 * which each call overwrites. ReadDeviceInfo decodes a reply buffer by fixed byte offsets, and
 * RaiseLog passes sent and received buffers to an optional Logger.
 */
using System;
using System.Text;
using System.Threading;
using HidSharp;

namespace HidDeviceControl
{
    class FeatureReportSender
    {
        #region data ==================================
        /// <summary>
        /// Buffer built by ApplyMappingAndSend; Configure allocates it with ReportLength bytes, so
        /// it is null until Configure runs.
        /// </summary>
        public Byte[] ReportBuffer;
        public Int32 ReportLength;
        public bool UseChecksum;
        /// <summary>
        /// Number of send attempts; with 0, no report is sent.
        /// </summary>
        public Int32 RepeatCount;
        /// <summary>
        /// Milliseconds that SetFeatureReport waits between setting a feature and reading the
        /// reply.
        /// </summary>
        public Int32 TimeoutMs;
        /// <summary>
        /// Either SetFeature or WriteFile; with any other value the send methods return false
        /// without sending anything.
        /// </summary>
        private string transferMode;
        /// <summary>
        /// Mapping text in the form positions;values, read by ApplyMappingAndSend.
        /// </summary>
        private string byteMapping;
        public LogHandler Logger;
        #endregion
        #region constructor and method ====================================
        /// <summary>
        /// Does nothing when no Logger is set.
        /// </summary>
        public void RaiseLog(byte[] buffer , string log)
        {
            if (Logger != null)
                Logger(buffer, log);
        }

        private int counter;
        private int startTick;
        public FeatureReportSender()
        {
            UseChecksum = false;
            RepeatCount = 0;
            TimeoutMs = 0;
            counter = 0;
            startTick = Environment.TickCount;
        }
        /// <summary>
        /// Must run before ApplyMappingAndSend, which needs the buffer, mode and mapping stored
        /// here; mapping must not be null, because it is trimmed.
        /// </summary>
        public void Configure(Int32 length, bool useChecksum, string mode, string mapping,Int32 repeatCount, Int32 timeoutMs)
        {
            
            ReportLength = length;
            UseChecksum = useChecksum;
            transferMode = mode;
            RepeatCount = repeatCount;
            ReportBuffer = new byte[ReportLength];
            TimeoutMs = timeoutMs;
            this.byteMapping = mapping.Trim();
           
        }

        public bool SendCommand(HidDevice device, Byte[] request, Byte[] response, string mode, Int32 repeatCount, Int32 timeoutMs, Int32 reportType = 3, bool useChecksum = false)
        {


            // Each call replaces the stored settings, so later ApplyMappingAndSend calls use this
            // mode and repeat count; ReportBuffer itself is left unchanged.
            ReportLength = request.Length;
            UseChecksum = useChecksum;
            transferMode = mode;
            RepeatCount = repeatCount;
            TimeoutMs = timeoutMs;

            bool result = false;
            switch (transferMode)
            {
                case "SetFeature":
                    result = SetFeatureReport(device, request, response,reportType);
                    break;
                case "WriteFile":
                    result = WriteReport(device, request, response);
                    break;
            }

            return result;
        }

        public bool ApplyMappingAndSend(HidDevice device, Byte[] response, Int32 reportType)
        {
            bool result = false;



            if (device == null)
            {
                return false;
            }
            // Example: mapping 0,2;05,FF splits into positions 0 and 2 (decimal) and values 05 and
            // FF (hex). This sets ReportBuffer[0]=0x05 and ReportBuffer[2]=0xFF, and every other
            // byte is zero.
            string[] parts = byteMapping.Split(';');
            string[] positions = parts[0].Split(',');
            string[] values = parts[1].Split(',');
            Int32 index = 0;
            Int32 value = 0;
            // Clearing first means that bytes not named in the mapping are sent as zero rather
            // than keeping values from an earlier call.
            Array.Clear(ReportBuffer, 0, ReportBuffer.Length);
            for (int i = 0; i < positions.Length; i++)
            {
                index = Convert.ToInt32(positions[i].Trim(), 10);
                value = Convert.ToInt32(values[i].Trim(), 16);
                ReportBuffer[index] = (byte)value;
            }
            switch (transferMode)
            {
                case "SetFeature":
                    result = SetFeatureReport(device, ReportBuffer, response, reportType);
                    break;
                case "WriteFile":
                    result = WriteReport(device, ReportBuffer, response);
                    break;
            }


            return result;
        }


        #region Device Report ==============================
        /// <summary>
        ///   <para>Write Requst Report[same as HID .Write()] </para>
        /// </summary>
        /// <param name="device">device Object </param>
        /// <param name="request">data to send</param>
        /// <param name="response">receives a copy of the sent data</param>
        /// <returns>The result code.</returns>
        public bool WriteReport(HidDevice device, Byte[] request, Byte[] response)
        {
            HidStream stream = null;
            try
            {
                // The same request is written RepeatCount times and then copied into response,
                // which must be at least as long as request.
                if (device.TryOpen(out stream))
                {
                    for (int i = 0; i < RepeatCount; i++)
                        stream.Write(request);
                    for (int j = 0; j < request.Length; j++)
                        response[j] = request[j];
                }
                stream.Flush();
                stream.Close();
            }
            catch (Exception)
            {
                if (stream != null)
                    stream.Close();
                return false;
            }
            return true;
        }
        /// <summary>
        ///   <para>Get/Set Feature Report[same as HID .SetFeature()/.GetFeature()] </para>
        /// </summary>
        /// <param name="device">device Object </param>
        /// <param name="request">data to send</param>
        /// <param name="response">data to receive</param>
        /// <param name="reportType">1:SetFeature /2:GetFeature /3:SetFeature then GetFeature</param>
        /// <returns>The result code.</returns>
        public bool SetFeatureReport(HidDevice device, Byte[] request, Byte[] response, Int32 reportType)
        {
            bool result = false;
            HidStream stream = null;
            try
            {
                if (device.TryOpen(out stream))
                {
                    // The checksum byte at index 89 is the XOR of bytes 0 to 88, so request needs
                    // at least 90 bytes and is changed in place. For example, if only bytes 0 and
                    // 1 are set, to 0x01 and 0x02, byte 89 becomes 0x03.
                    if (UseChecksum)
                    {
                        request[89] = 0x0;
                        for (int i = 0; i < 89; i++) request[89] ^= request[i];
                    }
                    int attempt = 0;
                    // The trailing break ends the loop after the first pass, so each call sends at
                    // most once whenever RepeatCount is above 0; a RepeatCount of 0 skips sending
                    // and returns false.
                    while (attempt < RepeatCount)
                    {
                        // Types 1 and 2 leave result false; only the type 3 branch can set it to
                        // true.
                        if (reportType == 1)
                        { RaiseLog(request, "sf"); stream.SetFeature(request); }
                        if (reportType == 2) { stream.GetFeature(response); RaiseLog(response, "RD"); }
                        if (reportType == 3)
                        {
                            stream.SetFeature(request);
                            // SpinUntil with a condition that is never true simply waits TimeoutMs
                            // milliseconds before the reply is read.
                            SpinWait.SpinUntil(() => false, TimeoutMs);
                            stream.GetFeature(response);
                            // A 91-byte reply with 2 in byte 1, or any reply with 0xA1 in byte 1,
                            // counts as success.
                            if (response.Length == 91 && response[1] == 2) { result = true; break; }
                            if (response[1] == 0xa1) { result = true; break; }
                        }
                        break;
                    }

                }
                if (stream != null)
                {
                    stream.Flush();
                    stream.Close();
                }

            }
            catch (Exception)
            {
                if (stream != null)
                    stream.Close();
                return false;
            }
            return result;
        }

        #endregion
        /// <summary>
        /// Unrecognised infoType values return an empty string. Offsets index directly into report,
        /// so it must be long enough for the chosen case.
        /// </summary>
        public string ReadDeviceInfo(Byte[] report, string infoType)
        {
            string result = string.Empty;
            byte[] serialBytes = new byte[15];
            int dpi = 0;

            Array.Clear(serialBytes, 0, serialBytes.Length);
            switch (infoType)
            {
                // FW and BLFW show four bytes as hex, so 01 0A 00 03 gives 01.0A.00.03; StickFW
                // and XBoxFW use decimal, so the same bytes give 01.10.00.03.
                case "FW": result = string.Format("{0:X2}.{1:X2}.{2:X2}.{3:X2}", report[7], report[8], report[9], report[10]); break;
                case "BLFW": result = string.Format("{0:X2}.{1:X2}.{2:X2}.{3:X2}", report[9], report[10], report[11], report[12]); break;
                case "StickFW": result = string.Format("{0:D2}.{1:D2}.{2:D2}.{3:D2}", report[0], report[1], report[2], report[3]); break;
                case "XBoxFW": result = string.Format("{0:D2}.{1:D2}.{2:D2}.{3:D2}", report[1], report[2], report[3], report[4]); break;
                // The serial is 15 ASCII bytes starting at offset 9, while XBoxReadSN starts at
                // offset 1; zero bytes stay in the string as NUL characters.
                case "ReadSN": for (int i = 0; i < serialBytes.Length; i++) { serialBytes[i] = report[i + 9]; }
                    result = System.Text.Encoding.ASCII.GetString(serialBytes);
                    break;
                case "WriteSN": for (int i = 0; i < serialBytes.Length; i++) { serialBytes[i] = report[i + 9]; }
                    result = System.Text.Encoding.ASCII.GetString(serialBytes);
                    break;


                case "GetEditionID": result = string.Format("{0:X2}", report[10]); break;
                case "SetEditionID": result = string.Format("{0:X2}", report[10]); break;
                case "GetLayout": result = string.Format("{0:X2}", report[9]); break;
                case "SetLayout": result = string.Format("{0:X2}", report[9]); break;
                // DPI is big-endian across bytes 10 and 11: 0x03 and 0x20 give 0x0320, which is
                // 800.
                case "SetDPI": dpi = (report[10] << 8) + report[11]; result = dpi.ToString(); break;
                case "GetDPI": dpi = (report[10] << 8) + report[11]; result = dpi.ToString(); break;

                case "XBoxReadSN":
                    for (int i = 0; i < serialBytes.Length; i++) { serialBytes[i] = report[i + 1]; }
                    result = System.Text.Encoding.ASCII.GetString(serialBytes);
                    break;
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Receives the buffer and a short tag: sf for a feature sent and RD for a feature read.
        /// </summary>
        public delegate void LogHandler(Byte[] buffer, string log);
    }
}
