using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CombineFirmwareUpdate.Tests
{
    /// <summary>
    /// Starts the program's window the way Bootstrap does, on one thread with a message loop, and
    /// puts Config/ back as it was shipped when the tests end. Windows are never closed: closing
    /// one ends the process.
    /// </summary>
    internal static class App
    {
        public const string MouseUpdater = "Contoso Mouse 00.01.05.00 Ate 1234 5678 1.exe";
        public const string Receiver8KUpdater = "Contoso 8K Receiver 00.01.02.00 Ate 1234 5679 1.exe";
        public const string Receiver1KUpdater = "Contoso 1K Receiver 00.01.01.00 Ate 1234 567A 1.exe";

        public static readonly string ConfigDir = AppDomain.CurrentDomain.BaseDirectory + "Config" + Path.DirectorySeparatorChar;
        public static readonly string IniPath = ConfigDir + "Language.ini";

        private static readonly string shippedIni = AppDomain.CurrentDomain.BaseDirectory + "Shipped" + Path.DirectorySeparatorChar + "Language.ini";
        private static readonly Control uiThread = StartUiThread();
        private static FormNewUI idle;
        private static FormNewUI shown;

        /// <summary>A window that was built but never shown, for the form's plain methods.</summary>
        public static FormNewUI Idle
        {
            get { return idle ?? (idle = Ui(() => new FormNewUI())); }
        }

        private static Control StartUiThread()
        {
            var ready = new ManualResetEvent(false);
            Control control = null;
            var thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return control;
        }

        public static void Ui(Action action)
        {
            uiThread.Invoke(action);
        }

        public static T Ui<T>(Func<T> func)
        {
            return (T)uiThread.Invoke(func);
        }

        /// <summary>Lets the form's timer and queued callbacks run.</summary>
        public static void Settle()
        {
            Thread.Sleep(300);
            Ui(() => { });
        }

        /// <summary>
        /// A fresh start on the shipped Language.ini with these updaters in Config/, English chosen
        /// before, and the settings reloaded.
        /// </summary>
        public static void Fresh(params string[] updaters)
        {
            Restore();
            foreach (string updater in updaters)
                File.WriteAllText(ConfigDir + updater, "");
            typeof(Lang.IniLanguageData).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            SettingsHolder.Settings.Reload();
            SettingsHolder.Settings.Lang = "EN";
        }

        /// <summary>A fresh start's window, built but not yet shown.</summary>
        public static FormNewUI Create(params string[] updaters)
        {
            Fresh(updaters);
            return Ui(() =>
            {
                if (shown != null)
                    shown.Hide();
                return new FormNewUI();
            });
        }

        public static FormNewUI Start(params string[] updaters)
        {
            return Show(Create(updaters));
        }

        public static FormNewUI Show(FormNewUI form)
        {
            Ui(() => form.Show());
            shown = form;
            Settle();
            return form;
        }

        public static T Find<T>(Control form, string name) where T : Control
        {
            return Ui(() => (T)form.Controls.Find(name, true)[0]);
        }

        public static void Restore()
        {
            foreach (string file in Directory.GetFiles(ConfigDir, "*.exe"))
                File.Delete(file);
            File.Copy(shippedIni, IniPath, true);
        }
    }

    /// <summary>Puts Config/ back when the tests end.</summary>
    public sealed class AppFixture : IDisposable
    {
        public void Dispose()
        {
            App.Restore();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
