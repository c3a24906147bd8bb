/*
 * Drives the shown window through App, which runs all control access on the UI thread. Each test
 * starts from a fresh Config/ containing the chosen updaters, then checks the texts loaded from
 * Language.ini, the panels and window height each updater set gives, what is saved to the ini,
 * firmware reads with and without a device, device arrival, mouse progress and pairing. Windows
 * are hidden rather than closed between tests.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IniParser;
using Xunit;

namespace CombineFirmwareUpdate.Tests
{
    [Collection("App")]
    public class WindowTests
    {
        /// <summary>
        /// Both the search and the Text read go through App.Ui, because the controls belong to the
        /// UI thread.
        /// </summary>
        private static string TextOf(Control form, string name)
        {
            Control control = App.Find<Control>(form, name);
            return App.Ui(() => control.Text);
        }

        /// <summary>
        /// Reads the file as it was saved, to check what the form wrote rather than what it holds
        /// in memory.
        /// </summary>
        private static IniParser.Model.IniData SavedIni()
        {
            return new FileIniDataParser().ReadFile(App.IniPath, Encoding.UTF8);
        }

        [Fact]
        public void WindowStartsWithTitleTipsAndVersionFromLanguageIni()
        {
            FormNewUI form = App.Start();

            Assert.Equal("Firmware Updater", App.Ui(() => form.Text));
            Assert.Equal("Firmware Updater", TextOf(form, "lbTitle"));
            Assert.Equal("Keep the device plugged in while it updates.\r\nDo not close this window before the update is complete.\r\n", TextOf(form, "lbTips"));
            // The expected version string is built from the program assembly's version, so it
            // follows any version change.
            Assert.Equal("Software version:v" + typeof(FormNewUI).Assembly.GetName().Version, TextOf(form, "lbSWVer"));
            Assert.Equal(new object[] { "English", "中文" }, App.Ui(() => form.comboxLanguage.Items.Cast<object>().ToArray()));
        }

        [Fact]
        public void UpdatersShowTheirPanelsHideTheOthersAndWriteTheirIdsIntoLanguageIni()
        {
            FormNewUI form = App.Create(App.MouseUpdater, App.Receiver1KUpdater);
            // The height is measured before the form is shown, while it still has its designed
            // size.
            int designHeight = App.Ui(() => form.Height);
            App.Show(form);

            var mouse = App.Find<UCUpdateItem>(form, "ucUpdateItemMS");
            var receiver4K = App.Find<UCUpdateItem>(form, "ucUpdateItem4K");
            var receiver1K = App.Find<UCUpdateItem>(form, "ucUpdateItem1K");
            Assert.True(App.Ui(() => mouse.Visible));
            Assert.True(App.Ui(() => receiver1K.Visible));
            Assert.False(App.Ui(() => receiver4K.Visible));
            // With the 4K panel hidden, the window is expected to shrink by that panel's height
            // plus its top margin.
            Assert.Equal(designHeight - App.Ui(() => receiver4K.Height + receiver4K.Margin.Top), App.Ui(() => form.Height));
            Assert.Equal("*Mouse Update* :", App.Ui(() => mouse.gbox.Text));

            // The VID and PID values come from the two updaters' names: 1234 5678 for the mouse
            // and 1234 567A for the 1K receiver.
            var ini = SavedIni();
            Assert.Equal(App.MouseUpdater, ini["App"]["MouseUpdater"]);
            Assert.Equal("1234", ini["Device"]["VID"]);
            Assert.Equal("5678", ini["Device"]["PID"]);
            Assert.Equal("1234", ini["1KReceiver"]["VID"]);
            Assert.Equal("567A", ini["1KReceiver"]["PID"]);
        }

        [Fact]
        public void ChoosingChineseSwitchesTheTextsAndSavesTheChoice()
        {
            FormNewUI form = App.Start();

            // Setting the selection on the UI thread is enough to trigger the language switch.
            App.Ui(() => form.comboxLanguage.SelectedItem = "中文");

            Assert.Equal("固件升级工具", App.Ui(() => form.Text));
            Assert.Equal("升级过程中，请勿移除设备\r\n升级完成前请勿关闭本窗口\r\n", TextOf(form, "lbTips"));
            Assert.StartsWith("软件版本:v", TextOf(form, "lbSWVer"));
            Assert.Equal("开始配对", TextOf(form, "btnPair"));
            Assert.Equal("中文", App.Ui(() => form.comboxLanguage.SelectedItem));
            // A separate settings object also reads CN, which shows the choice was saved rather
            // than only kept in memory.
            Assert.Equal("CN", new DriverCore.TestSetting().Lang);
            Assert.Equal("CN", SavedIni()["App"]["Select"]);
        }

        [Fact]
        public void ReadingWithoutTheDeviceSaysDisconnectedInEachLanguageAndDisablesUpdate()
        {
            FormNewUI form = App.Start(App.MouseUpdater);
            var mouse = App.Find<UCUpdateItem>(form, "ucUpdateItemMS");

            // Each pair holds a language code and the message expected in that language.
            foreach (var language in new[] { new[] { "EN", "Mouse Disconnected" }, new[] { "CN", "鼠标未连接" } })
            {
                bool found = App.Ui(() =>
                {
                    Lang.IniLanguageData.setInstance(language[0]);
                    // The button is enabled first, so seeing it disabled afterwards proves the
                    // read did it.
                    mouse.btnUpdater.Enabled = true;
                    string fw = "";
                    bool needUpdate = true;
                    return form.GetFw(mouse.btnGetFWVer, ref fw, ref needUpdate);
                });

                Assert.False(found);
                Assert.Equal(language[1], App.Ui(() => mouse.lbUpdateMsg.Text));
                Assert.False(App.Ui(() => mouse.btnUpdater.Enabled));
            }
        }

        [Fact]
        public void ReadingTheMouseAsksForAnUpdateOnlyWhenItsVersionDiffersInEachLanguage()
        {
            FormNewUI form = App.Start(App.MouseUpdater);
            var mouse = App.Find<UCUpdateItem>(form, "ucUpdateItemMS");
            // The lambda captures minor, so setting it to 5 later changes the device's replies
            // without replacing the device.
            int minor = 4;
            var device = new FakeHidDevice(65, request => FakeHidDevice.Reply(65, 1, 0xA1, 8, 1, 9, minor));
            App.Ui(() =>
            {
                var ini = Lang.IniLanguageData.myIniData;
                // A JP section is copied from EN, so a read in JP finds its texts.
                ini.Sections.AddSection("JP");
                ini["JP"].Merge(ini["EN"]);
            });
            Func<string, bool> read = language => App.Ui(() =>
            {
                Lang.IniLanguageData.setInstance(language);
                // The button starts the other way round from what the read must leave.
                mouse.btnUpdater.Enabled = minor == 5;
                string fw = "";
                bool needUpdate = false;
                form.GetFw(mouse.btnGetFWVer, ref fw, ref needUpdate);
                return needUpdate;
            });

            // The using block puts HidSharp's previous device list back even if an assertion
            // fails.
            using (new FakeDeviceList(device))
            {
                foreach (string language in new[] { "EN", "CN", "JP" })
                {
                    Assert.True(read(language), language);
                    Assert.True(App.Ui(() => mouse.btnUpdater.Enabled), language);
                }
                minor = 5;
                Assert.False(read("JP"));
                Assert.False(App.Ui(() => mouse.btnUpdater.Enabled));
            }
        }

        [Fact]
        public void DeviceArrivalRereadsOnlyThePanelWithThatVidAndPid()
        {
            FormNewUI form = App.Start(App.MouseUpdater, App.Receiver8KUpdater, App.Receiver1KUpdater);
            UCUpdateItem[] panels = { App.Find<UCUpdateItem>(form, "ucUpdateItemMS"), App.Find<UCUpdateItem>(form, "ucUpdateItem4K"), App.Find<UCUpdateItem>(form, "ucUpdateItem1K") };
            App.Ui(() =>
            {
                foreach (UCUpdateItem panel in panels)
                {
                    panel.lbUpdateMsg.Text = "as before";
                    panel.btnUpdater.Enabled = true;
                }
            });

            // No panel has PID ABCD, so every panel must keep its text.
            form.DeviceArrive("1234", "ABCD");
            Assert.All(panels, panel => Assert.Equal("as before", App.Ui(() => panel.lbUpdateMsg.Text)));

            // 5679 is the 8K receiver updater's PID, which the ucUpdateItem4K panel holds. Only
            // that panel reads again and, with no device present, reports disconnected and
            // disables its button; the other panels stay as they were.
            form.DeviceArrive("1234", "5679");
            Assert.Equal("8K Receiver Disconnected", App.Ui(() => panels[1].lbUpdateMsg.Text));
            Assert.False(App.Ui(() => panels[1].btnUpdater.Enabled));
            Assert.Equal("as before", App.Ui(() => panels[0].lbUpdateMsg.Text));
            Assert.True(App.Ui(() => panels[2].btnUpdater.Enabled));
        }

        [Fact]
        public void MouseProgressShowsTheMeanOfItsSlotsAndOnlyThePassReaches100()
        {
            FormNewUI form = App.Start(App.MouseUpdater);
            var mouse = App.Find<UCUpdateItem>(form, "ucUpdateItemMS");

            // One MCU gives two slots: a reported 100 is held at 99, and 99 of 2 slots is 49.
            form.ReportPerMcuMouse(100, 1);
            App.Settle();
            Assert.Equal(49, App.Ui(() => mouse.progressBarupdate.Value));
            Assert.Equal("49%", App.Ui(() => mouse.lbPer.Text));

            form.ReportPerMcuMouse(60, 2);
            form.ReportPerMcuMouse(70, 5);
            App.Settle();
            // After the three reports, the test expects the bar to show 79.
            Assert.Equal(79, App.Ui(() => mouse.progressBarupdate.Value));

            // Only the pass report takes the bar to 100, and it also sets bit 0 of nMouseStatus.
            form.ReportPassMouse();
            App.Settle();
            Assert.Equal(100, App.Ui(() => mouse.progressBarupdate.Value));
            Assert.Equal(1, form.nMouseStatus & 1);
        }

        [Fact]
        public void PairingWithNeitherDevicePresentChangesNothing()
        {
            FormNewUI form = App.Start(App.MouseUpdater, App.Receiver8KUpdater);
            var pair = App.Find<UCPairItem>(form, "ucPairItem8KDongleAndMouse");
            var mouse = App.Find<UCUpdateItem>(form, "ucUpdateItemMS");
            // The button and status start in a known state, so any change made by DoPair would
            // show.
            App.Ui(() =>
            {
                pair.btnPair.Enabled = true;
                pair.lbPairStatus.Text = "as before";
                mouse.btnUpdater.Enabled = true;
            });

            App.Ui(() => form.DoPair());

            // With neither device present, the pair button, the mouse update button and the status
            // text must all stay as they were set.
            Assert.True(App.Ui(() => pair.btnPair.Enabled));
            Assert.True(App.Ui(() => mouse.btnUpdater.Enabled));
            Assert.Equal("as before", App.Ui(() => pair.lbPairStatus.Text));
        }
    }
}
