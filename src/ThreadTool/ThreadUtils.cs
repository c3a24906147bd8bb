/*
 * Static helpers for inspecting and controlling other processes and for running shell commands.
 * Process lookups scan the full process list, match names or window titles without regard to case,
 * and take the first hit. Commands run through cmd /c in a given working directory. CmdCallSilient
 * reads the output line by line and hands each line to an optional static callback, which can stop
 * the reading early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Logging;

namespace ThreadTool
{
    public class ThreadUtils
    {
        /// <summary>
        /// Receiver for command output lines; while it is null, LogCmdOutput does nothing.
        /// </summary>
        private static ThreadUtils.CmdCallbackFn cmdOutputCallback;

        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public static void LogCmdOutput(string log, ref bool bCloseCmd)
        {
            if(ThreadUtils.cmdOutputCallback != null)
                ThreadUtils.cmdOutputCallback(log, ref bCloseCmd);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public static string GetAppVer()
        {
            // Returns the four-part assembly version, such as 1.2.0.0.
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public static bool ThreadCheck(string keyWord, ref string threadName)
        {
            bool bExistProcess = false;
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();

            foreach (System.Diagnostics.Process process in processes)
            {
                Console.WriteLine(process.ProcessName.ToLower());
                if (process.ProcessName.ToLower().Contains(keyWord.ToLower()))
                {
                    bExistProcess = true;
                    threadName = process.MainWindowTitle;
                    break;
                }
            }
            return bExistProcess;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public static bool ThreadExitis(string threadName, bool kill, bool bLogTxt = false)
        {
            string path = "";
            bool bExitis = false;

            LogFile logger = null;
            if (bLogTxt)
            {
                DateTime timeNow = DateTime.Now;
                timeNow = timeNow.ToLocalTime();
                string filename = timeNow.ToString("yyyyMMdd-HHmmss-fff");
                // With bLogTxt set, every scanned process name is logged to a file named by the
                // current time plus -Debug.txt in a Log subfolder.
                logger = new LogFile(".\\Log\\", string.Format("{0}-{1}.txt", filename, "Debug"));
            }

            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process process in processes)
            {
                try
                {
                    // On every call, any process with exactly this name is killed, whatever the
                    // arguments.
                    if(process.ProcessName.ToLowerInvariant() == "usbtreeview")
                    {
                        Console.WriteLine(process.ProcessName.ToLower());
                        process.Kill();
                    }
                    if(bLogTxt)
                        logger.WriteRaw(process.ProcessName.ToLower() + "\r\n");
                    if (process.ProcessName.ToLower().Contains(threadName.ToLower()))
                    {
                        // MainModule can throw for processes the caller may not inspect; the empty
                        // catch skips such a process and continues the scan.
                        if (process.MainModule != null && process.MainModule.FileName != null)
                            path = System.IO.Path.GetDirectoryName(process.MainModule.FileName);
                        else
                        {
                            path = "";
                        }
                        if (process.ProcessName.ToLowerInvariant() == threadName.ToLowerInvariant() && path.Contains("7ZipSfx."))
                        {
                            if (bLogTxt)
                                logger.WriteRaw("Match!!!\r\n");
                            if (kill)//如已经在运行，则杀死
                            {
                                bExitis = false;
                                process.Kill();
                            }
                            else
                            {
                                bExitis = true;
                            }
                            // Stops at the first match, so at most one process matching threadName
                            // is handled per call.
                            break;
                        }
                    }
                }
                catch (Exception) 
                {
                    
                }                
            }
            if(logger != null)
            {
                logger.Close();
                logger = null;
            }
            return bExitis;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public static List<string> CmdCallSilient(string command, string strWorkingDir)
        {
            List<string> strCheckList = new List<string>();
            List<string> strOutList = new List<string>();
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "cmd.exe";
            startInfo.WorkingDirectory = strWorkingDir;
            startInfo.Arguments = "/c "+ command;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = false; 
            process.StartInfo = startInfo;
            startInfo.Verb = "RunAs";
            try
            {
                process.Start();

                string line = "";
                StreamReader stream = process.StandardOutput;
                while (!stream.EndOfStream)
                {
                    // An OutOfMemoryException on one very long line ends the reading instead of
                    // failing the call.
                    try
                    {
                        line = stream.ReadLine();
                    }
                    catch(OutOfMemoryException)
                    {
                        break;
                    }
                    strOutList.Add(line);

                    Console.WriteLine(line);
                    bool bCloseCmd = false;
                    ThreadUtils.LogCmdOutput(line, ref bCloseCmd);
                    if(bCloseCmd)
                    {
                        break;
                    }
                }

                foreach (string str in strOutList)
                {
                    if (str.Contains("已禁用") || str.Contains("已启用") || str.Contains("Disabled") || str.Contains("Enabled"))
                    {
                        strCheckList.Add(str);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Close frees this object's resources but does not end cmd, so a command still
                // running after an early stop keeps running.
                if (process != null)
                    process.Close();
            }           
            return strOutList;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public static List<string> CmdCall(string command, string strWorkingDir)
        {
            List<string> strCheckList = new List<string>();
            List<string> strOutList = new List<string>();
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "cmd.exe";
            startInfo.WorkingDirectory = strWorkingDir;
            startInfo.Arguments = "/c " + command;
            startInfo.UseShellExecute = false;           
            startInfo.CreateNoWindow = false;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            process.StartInfo = startInfo;
            startInfo.Verb = "RunAs";
            try
            {
                process.Start();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (process != null)
                    process.Close();
            }
            return strOutList;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public static Process GetProcess(string threadName)
        {
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();

            foreach (System.Diagnostics.Process process in processes)
            {
                Console.WriteLine(process.MainWindowTitle.ToLower());
                if (process.MainWindowTitle.ToLower().Contains(threadName.ToLower()))
                {
                    return process;
                }
            }
            return null;
        }

        /// <summary>
        /// Signature for cmdOutputCallback: one output line in, and a flag the handler sets to true
        /// to stop reading.
        /// </summary>
        public delegate void CmdCallbackFn(string output, ref bool bCloseCmd);
    }     
}
