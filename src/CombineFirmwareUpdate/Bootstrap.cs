/*
 * Starts the Windows Forms app and allows only one copy of it to run. Exception handlers are
 * registered first. A named mutex keyed on the product name then decides what happens: the process
 * that creates it reloads settings and runs FormNewUI, and any later process only shows a message.
 * Both exception handlers write the exception to a new text file under .\Data\Error\ and show its
 * stack trace in a message box.
 */
using System;
using System.Windows.Forms;
using Configuration;
using ErrorLogging;
using System.Threading;

namespace CombineFirmwareUpdate
{
	internal static class Bootstrap
	{
		[STAThread]
		private static void Main()
		{
			// Registration comes before anything else, so exceptions thrown while reloading
			// settings or building the form are also logged.
			Bootstrap.RegisterExceptionHandlers();
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			bool createdNew;
			// createdNew is true only for the process that created the mutex. The using block
			// keeps the mutex owned until Application.Run returns, so a second launch during that
			// time takes the else branch.
			using (new Mutex(true, Application.ProductName, out createdNew))
			{
				if (createdNew)
				{
					SettingsHolder.Settings.Reload();
					Application.Run(new FormNewUI());
				}
				else
				{
					MessageBox.Show("Instance already running", "");
				}
			}
		}

		private static void RegisterExceptionHandlers()
		{
			// CatchException sends UI-thread exceptions to ThreadException instead of ending the
			// process. Windows Forms requires this call before any control is created.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			Application.ThreadException += new ThreadExceptionEventHandler(Bootstrap.Application_ThreadException);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Bootstrap.CurrentDomain_UnhandledException);
		}

		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Exception exception = e.Exception;
			GridLogFile errorLog = null;
			// The file name uses the time down to ten-thousandths of a second plus the suffix
			// "-Error.txt".
			string time = DateTime.Now.ToLocalTime().ToString("yyyyMMdd-HHmmss-ffff");
			errorLog = new GridLogFile(".\\Data\\Error\\", string.Format("{0}-{1}.txt", time, "Error"));
			errorLog.Write("Application_ThreadException" + exception.Message + "\r\n");
			MessageBox.Show(exception.StackTrace);
			if (errorLog != null)
			{
				errorLog.Close();
				errorLog = null;
			}
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception exception = e.ExceptionObject as Exception;
			GridLogFile errorLog = null;
			string time = DateTime.Now.ToLocalTime().ToString("yyyyMMdd-HHmmss-ffff");
			errorLog = new GridLogFile(".\\Data\\Error\\", string.Format("{0}-{1}.txt", time, "Error"));
			errorLog.Write("CurrentDomain_UnhandledException" + exception.Message + "\r\n");
			// This handler also logs the stack trace; the UI-thread handler only logs the message.
			errorLog.Write("CurrentDomain_UnhandledException StackTrace" + exception.StackTrace + "\r\n");
			MessageBox.Show(exception.StackTrace);
			if (errorLog != null)
			{
				errorLog.Close();
				errorLog = null;
			}
		}
	}
}
