/*
 * Tests rules that can be checked without showing a window: how an updater's file name is parsed,
 * the language flags in Language.ini, when the update loop stops, how FirmwareUpdate processes are
 * found and killed, where the crash log is written, and how the assembly loader resolves names.
 * Several tests build temporary folders or processes and remove them again in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Costura;
using ErrorLogging;
using IniParser;
using ThreadTool;
using Xunit;

namespace CombineFirmwareUpdate.Tests
{
    [Collection("App")]
    public class RuleTests
    {
        [Fact]
        public void UpdaterNameGivesVidPidVersionDeviceAndMcuCount()
        {
            string vid = "", pid = "", fw = "", device = "";
            int mcuCount = 0;
            // The number after the PID, 2, is taken as the MCU count; the trailing "A" is not.
            App.Idle.GetVIDPIDByUpdateName("Contoso Mouse 00.01.05.00 Ate 1234 5678 2 A.exe", ref vid, ref pid, ref fw, ref device, ref mcuCount);
            Assert.Equal(new object[] { "1234", "5678", "00.01.05.00", "Mouse", 2 }, new object[] { vid, pid, fw, device, mcuCount });

            // With no number after the PID, an MCU count of 1 is expected.
            App.Idle.GetVIDPIDByUpdateName("Contoso 8K Receiver 00.01.02.00 Ate 1234 5679 A.exe", ref vid, ref pid, ref fw, ref device, ref mcuCount);
            Assert.Equal(new object[] { "1234", "5679", "00.01.02.00", "Receiver", 1 }, new object[] { vid, pid, fw, device, mcuCount });
        }

        [Fact]
        public void LanguageFlagsEnableCnEnJpKrInThatOrderAndAMissingListEnablesAll()
        {
            App.Fresh();
            // App.Fresh has just cleared the singleton and restored the shipped ini, so this call
            // loads the file again from disk.
            Lang.IniLanguageData.getInstance();

            // The four flags map to CN, EN, JP and KR in that order.
            Lang.IniLanguageData.myIniData["App"]["Language"] = "0,1,0,1";
            Assert.Equal(new[] { false, true, false, true }, new[] { "CN", "EN", "JP", "KR" }.Select(Lang.IniLanguageData.IsExistLanguageSection));

            Lang.IniLanguageData.myIniData["App"]["Language"] = "";
            Assert.True(Lang.IniLanguageData.IsExistLanguageSection("KR"));
            // An empty list not only enables every language but is also written back to the file
            // as "1,1,1,1".
            Assert.Equal("1,1,1,1", new FileIniDataParser().ReadFile(App.IniPath, Encoding.UTF8)["App"]["Language"]);
        }

        [Fact]
        public void UpdateLoopStopsOnceBit2IsSetAndIsVerifiedPast50()
        {
            FormNewUI form = App.Idle;
            // App.Idle is shared across tests, so the fields that CheckLastPer reads are reset
            // first.
            form.nLastPer = 0;
            form.bVerify = false;

            // Value 2 has bit 2 set, which stops the loop whatever the percent is.
            Assert.True(form.CheckLastPer(2, 10));
            // At exactly 50 the verify flag stays false; only 51 sets it.
            Assert.False(form.CheckLastPer(1, 50));
            Assert.False(form.bVerify);
            Assert.False(form.CheckLastPer(0, 51));
            Assert.True(form.bVerify);
        }

        [Fact]
        public void FirmwareUpdateProcessCountsOnlyByExactNameFromA7ZipSfxFolderAndCanBeKilled()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var started = new List<Process>();
            // Copies /bin/sleep under the chosen name into root/folder and runs it for 60 seconds,
            // so the process has a real executable path to match on.
            Func<string, string, Process> run = (folder, name) =>
            {
                string program = Path.Combine(root, folder, name);
                Directory.CreateDirectory(Path.GetDirectoryName(program));
                File.Copy("/bin/sleep", program);
                Process process = Process.Start(program, "60");
                started.Add(process);
                return process;
            };
            try
            {
                // Neither process should count: the first has the right name in a folder not
                // starting with 7ZipSfx, the second the wrong name in such a folder.
                run("plain", "FirmwareUpdate");
                run("7ZipSfx.other", "FirmwareUpdater");
                System.Threading.Thread.Sleep(200);
                Assert.False(ThreadUtils.ThreadExitis("FirmwareUpdate", false));

                Process updater = run("7ZipSfx.test", "FirmwareUpdate");
                System.Threading.Thread.Sleep(200);
                Assert.True(ThreadUtils.ThreadExitis("FirmwareUpdate", false));

                // With the kill flag set, the call returns false, the matching process exits
                // within 5 seconds, and the one in the plain folder keeps running.
                Assert.False(ThreadUtils.ThreadExitis("FirmwareUpdate", true));
                Assert.True(updater.WaitForExit(5000));
                Assert.False(started[0].HasExited);
            }
            finally
            {
                // Any process still running is killed before the folder can be deleted.
                foreach (Process process in started.Where(p => !p.HasExited))
                    process.Kill();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void CrashLogIsWrittenIntoTheDataErrorFolder()
        {
            string previous = Environment.CurrentDirectory;
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                // The log's relative path resolves against the current directory, so it is moved
                // to the temporary folder and put back in finally.
                Environment.CurrentDirectory = folder;
                // The backslash-separated relative path still ends up as the Data/Error folder
                // under the current directory, as the expected path below shows.
                var log = new GridLogFile(".\\Data\\Error\\", "20240101-093015-1234-Error.txt");
                log.Write("Application_ThreadExceptionboom\r\n");
                // The grid's blank new-entry row is dumped as empty cells.
                var grid = new DataGridView();
                grid.Columns.Add("a", "A");
                grid.Columns.Add("b", "B");
                grid.Rows.Add("1", "2");
                log.WriteDataGridView(grid);
                log.Close();

                // The expected text follows the message with one line per row, starting with the
                // header: "B", then "2", then the empty line of the blank row, each cell followed
                // by a tab and a newline. Column A's header and value do not appear.
                Assert.Equal("Application_ThreadExceptionboom\r\nB\t\n2\t\n\t\n", File.ReadAllText(Path.Combine(folder, "Data", "Error", "20240101-093015-1234-Error.txt")));
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LoaderAnswersItsNamesFromTheResourcesAndRemembersUnknownOnes()
        {
            // A domain whose folder holds the program and the tests, but none of the dependencies.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // The program and the test assembly must be present for DoCallBack to load FreshDomain
            // in the new domain.
            foreach (string file in new[] { "CombineFirmwareUpdate.exe", "CombineFirmwareUpdate.Tests.dll", "xunit.core.dll", "xunit.abstractions.dll" })
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + file, Path.Combine(folder, file));
            AppDomain domain = AppDomain.CreateDomain("loader", null, new AppDomainSetup { ApplicationBase = folder });
            try
            {
                // The results come back as domain data because the checks run inside the other
                // domain.
                domain.DoCallBack(FreshDomain.Resolve);
                Assert.Equal("SunnyUI", domain.GetData("name"));
                // An empty Location shows the assembly was loaded from bytes, not from a file.
                Assert.Equal("", domain.GetData("location"));
                Assert.Equal(true, domain.GetData("unknown answered null"));
                Assert.Equal(true, domain.GetData("unknown remembered"));
            }
            finally
            {
                // The domain is unloaded before the folder is deleted, since it may still hold the
                // copied files.
                AppDomain.Unload(domain);
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>Runs in the loader test's own application domain.</summary>
    internal static class FreshDomain
    {
        public static void Resolve()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            // Calls the resolve handler directly with a null sender, as the runtime's event would.
            Assembly held = AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs("SunnyUI, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
            domain.SetData("name", held.GetName().Name);
            domain.SetData("location", held.Location);
            domain.SetData("unknown answered null", AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs("NoSuchAssembly")) == null);
            // The cache is private, so it is read by reflection to check that the unknown name was
            // stored.
            var nullCache = (Dictionary<string, bool>)typeof(AssemblyLoader).GetField("nullCache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            domain.SetData("unknown remembered", nullCache.ContainsKey("NoSuchAssembly"));
        }
    }
}
