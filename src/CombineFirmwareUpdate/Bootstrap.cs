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
			Bootstrap.RegisterExceptionHandlers();
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			bool flag;
			// The mutex is named by the product name, so only the first copy gets initial
			// ownership and runs the form; it is held until Run returns and the using block
			// disposes it.
			using (new Mutex(true, Application.ProductName, out flag))
			{
				if (flag)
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
			// CatchException routes UI-thread exceptions to ThreadException instead of ending the
			// process; other threads still reach UnhandledException.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			Application.ThreadException += new ThreadExceptionEventHandler(Bootstrap.Application_ThreadException);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Bootstrap.CurrentDomain_UnhandledException);
		}

		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Exception exception = e.Exception;
			GridLogFile cLogTest = null;
			// Every error gets its own file named to ten-thousandths of a second, e.g.
			// 20240101-093015-1234-Error.txt under .\Data\Error\.
			string format = DateTime.Now.ToLocalTime().ToString("yyyyMMdd-HHmmss-ffff");
			cLogTest = new GridLogFile(".\\Data\\Error\\", string.Format("{0}-{1}.txt", format, "Error"));
			cLogTest.Write("Application_ThreadException" + exception.Message + "\r\n");
			MessageBox.Show(exception.StackTrace);
			if (cLogTest != null)
			{
				cLogTest.Close();
				cLogTest = null;
			}
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject may not be an Exception, in which case the cast gives null and the
			// next lines throw.
			Exception cLogTest = e.ExceptionObject as Exception;
			GridLogFile cLogTest2 = null;
			string format = DateTime.Now.ToLocalTime().ToString("yyyyMMdd-HHmmss-ffff");
			cLogTest2 = new GridLogFile(".\\Data\\Error\\", string.Format("{0}-{1}.txt", format, "Error"));
			cLogTest2.Write("CurrentDomain_UnhandledException" + cLogTest.Message + "\r\n");
			cLogTest2.Write("CurrentDomain_UnhandledException StackTrace" + cLogTest.StackTrace + "\r\n");
			MessageBox.Show(cLogTest.StackTrace);
			if (cLogTest2 != null)
			{
				cLogTest2.Close();
				cLogTest2 = null;
			}
		}
	}
}
