/*
 * Checks the form's firmware-version reads and FeatureReportSender.SendCommand against
 * FakeHidDevice replies: which reply bytes make up a version, which request bytes are sent, which
 * modes and reply shapes count as success, and the checksum and repeat counts. App.Idle provides a
 * form that is never shown, so its plain methods can be called directly.
 */
using System.Linq;
using HidDeviceControl;
using Xunit;

namespace CombineFirmwareUpdate.Tests
{
    [Collection("App")]
    public class FirmwareReadTests
    {
        [Fact]
        public void VersionInquiryAskedOfTheDeviceIdGivesTheAcknowledgedVersion()
        {
            var device = new FakeHidDevice(65, request => FakeHidDevice.Reply(65, 1, 0xA1, 7, 0, 8, 1, 9, 5, 10, 12));

            Assert.Equal("00.01.05.12", App.Idle.GetFWVersion(device, 2));
            byte[] sent = device.Requests.Single();
            // The device ID 2 must appear at request byte 3, followed by 0x03 at byte 4 and 0x81
            // at byte 6.
            Assert.Equal(new byte[] { 2, 0x03, 0x81 }, new[] { sent[3], sent[4], sent[6] });

            // This reply has no 0xA1 at byte 1, and the test expects an empty version string even
            // though bytes 7 and 8 are set.
            var silent = new FakeHidDevice(65, request => FakeHidDevice.Reply(65, 7, 1, 8, 1));
            Assert.Equal("", App.Idle.GetFWVersion(silent, 0));
        }

        [Fact]
        public void TwoMcusGiveTheFirstVersionThatDiffersFromTheTarget()
        {
            // Device 0 answers version 00.01.05.00, device 1 answers 00.01.04.00.
            var device = new FakeHidDevice(65, request => FakeHidDevice.Reply(65, 1, 0xA1, 8, 1, 9, request[3] == 0 ? 5 : 4));

            Assert.Equal("00.01.04.00", App.Idle.GetDeviceIDFWVersion(device, "00.01.05.00", 2));
            Assert.Equal("00.01.05.00", App.Idle.GetDeviceIDFWVersion(device, "00.01.04.00", 2));
        }

        [Fact]
        public void SendCommandRefusesUnknownModesWithoutOpeningTheDevice()
        {
            var device = new FakeHidDevice(65, request => FakeHidDevice.Reply(65, 1, 0xA1));

            Assert.False(new FeatureReportSender().SendCommand(device, new byte[65], new byte[65], "GetFeature", 1, 0));
            // Opens staying at 0 shows the mode is rejected before the device is opened.
            Assert.Equal(0, device.Opens);
        }

        [Fact]
        public void SetThenGetFeatureSucceedsOnAnAckOrOnA91ByteReplyWithTwo()
        {
            var sender = new FeatureReportSender();
            var ack = new FakeHidDevice(65, request => FakeHidDevice.Reply(65, 1, 0xA1));
            var two = new FakeHidDevice(91, request => FakeHidDevice.Reply(91, 1, 2));

            Assert.True(sender.SendCommand(ack, new byte[65], new byte[65], "SetFeature", 1, 0));
            Assert.True(sender.SendCommand(two, new byte[91], new byte[91], "SetFeature", 1, 0));
            // The same device fails when handed 65-byte buffers, so in this test the 2 reply
            // passes only together with a 91-byte exchange.
            Assert.False(sender.SendCommand(two, new byte[65], new byte[65], "SetFeature", 1, 0));
        }

        [Fact]
        public void ChecksumPutsTheXorOfBytes0To88IntoByte89()
        {
            var device = new FakeHidDevice(91, sent => FakeHidDevice.Reply(91, 1, 0xA1));
            // Bytes 0, 4 and 88 are set, and byte 89 starts as 0xFF so an overwrite is visible;
            // byte 90 is 0x40 and lies outside the range.
            byte[] request = FakeHidDevice.Reply(91, 0, 0x05, 4, 0x03, 88, 0x30, 89, 0xFF, 90, 0x40);

            new FeatureReportSender().SendCommand(device, request, new byte[91], "SetFeature", 1, 0, 3, true);

            // 0x05 ^ 0x03 ^ 0x30 = 0x36; neither the old 0xFF nor byte 90 goes into the result.
            Assert.Equal(0x05 ^ 0x03 ^ 0x30, device.Requests.Single()[89]);
        }

        [Fact]
        public void WriteFileWritesTheRequestRepeatCountTimesAndCopiesItIntoTheResponse()
        {
            var device = new FakeHidDevice(65, sent => new byte[65]);
            byte[] request = FakeHidDevice.Reply(65, 3, 1, 6, 0x81);
            var response = new byte[65];

            // The repeat count of 3 must give exactly three writes, each equal to the request.
            Assert.True(new FeatureReportSender().SendCommand(device, request, response, "WriteFile", 3, 0));

            Assert.Equal(3, device.Writes.Count);
            Assert.All(device.Writes, written => Assert.Equal(request, written));
            Assert.Equal(request, response);
        }
    }
}
