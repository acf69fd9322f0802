using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Diagnostics;

using System.Runtime.InteropServices;

namespace syslog_server
{
    /// <summary>
    /// This is the entry point and single-instance guard: a named mutex decides whether this
    /// process runs or hands focus to the copy already running.
    /// </summary>
    public class App : System.Windows.Application
    {
        /// <summary>
        /// Upgrade copies the previous version's user settings. Clearing the flag and saving makes
        /// this happen once per new version.
        /// </summary>
        public App()
        {
            //Program verzioszam frissites utan a Settings.IsUpgradeRequired property-je true lesz
            if (syslog_server.Properties.Settings.Default.IsUpgradeRequired)
            {
                syslog_server.Properties.Settings.Default.Upgrade();
                syslog_server.Properties.Settings.Default.IsUpgradeRequired = false;
                syslog_server.Properties.Settings.Default.Save();
            }
        }

        // 注意：这是真正的程序入口点
        [STAThread]
        public static void Main()
        {
            // The App is built before the mutex check, so a second instance also performs the
            // settings upgrade before it exits.
            var app = new App();

            bool createdNew;
            // createdNew is false when another process already holds a mutex of this name. This
            // process then shows the warning and ends without running.
            Mutex mutex = new Mutex(true, "TLSSysLogServer", out createdNew);

            if (!createdNew)
            {
                //Shows a MessageBox if an existing application instance was found
                MessageBox.Show(string.Format("Only one application instance is allowed.{0}" +
                                                "Please close the current instance before opening a new one.", Environment.NewLine),
                                                "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

                //Searches for an existing instance
                Process existingProcess = app.ExistingProcess();
                // This is null when no other process with the same name and exe file name is
                // found, for example when the first one has just exited.
                if (existingProcess != null)
                {
                    //Shows it
                    ShowWindow(existingProcess.MainWindowHandle, ShowWindowCommands.Normal);
                    // Normal (1) restores a minimized window before this call brings it forward.
                    SetForegroundWindow(existingProcess.MainWindowHandle);
                }
            }
            else
            {
                app.Initialize();
                app.Run();

                // Keeps the mutex reachable until Run returns. Otherwise the collector could free
                // it while the window is open, and a later start would get createdNew true.
                GC.KeepAlive(mutex);
            }
        }

        //Gets the existing process
        public Process ExistingProcess()
        {
            // Returns the first other process whose process name and main module file name both
            // match this one. The Id check skips the current process.
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            /*Loop through the running processes in with the same name */
            foreach (Process process in processes)
            {
                /*Ignore the current process*/
                if (process.Id != current.Id)
                {
                    //Make sure that the process is running from the exe file.
                    if (Path.GetFileName(process.MainModule.FileName) == Path.GetFileName(current.MainModule.FileName))
                    {
                        //Return the other process instance.
                        return process;
                    }
                }
            }
            //No other instance was found, return null.
            return null;
        }

        // WindowState types we wanna use import the ShowWindow follow from Win32
        enum ShowWindowCommands
        {
            /// <summary>
            /// Hides the window and activates another window.
            /// </summary>
            Hide = 0,
            /// <summary>
            /// Activates and displays a window. If the window is minimized or 
            /// maximized, the system restores it to its original size and position.
            /// An application should specify this flag when displaying the window 
            /// for the first time.
            /// </summary>
            Normal = 1,
            /// <summary>
            /// Activates the window and displays it as a minimized window.
            /// </summary>
            ShowMinimized = 2,
            /// <summary>
            /// Maximizes the specified window.
            /// </summary>
            Maximize = 3,
            /// <summary>
            /// Activates the window and displays it as a maximized window.
            /// </summary>     
            ShowMaximized = 3,
            /// <summary>
            /// Displays a window in its most recent size and position. This value 
            /// is similar to <see cref="ShowWindowCommands.Normal"/>, except 
            /// the window is not actived.
            /// </summary>
            ShowNoActivate = 4,

            /// <summary>
            /// Activates the window and displays it in its current size and position. 
            /// </summary>
            Show = 5,

            /// <summary>
            /// Minimizes the specified window and activates the next top-level 
            /// window in the Z order.
            /// </summary>
            Minimize = 6,

            /// <summary>
            /// Displays the window as a minimized window. This value is similar to
            /// <see cref="ShowWindowCommands.ShowMinimized"/>, except the 
            /// window is not activated.
            /// </summary>
            ShowMinNoActive = 7,

            /// <summary>
            /// Displays the window in its current size and position. This value is 
            /// similar to <see cref="ShowWindowCommands.Show"/>, except the 
            /// window is not activated.
            /// </summary>
            ShowNA = 8,
            /// <summary>
            /// Activates and displays the window. If the window is minimized or 
            /// maximized, the system restores it to its original size and position. 
            /// An application should specify this flag when restoring a minimized window.
            /// </summary>
            Restore = 9,
            /// <summary>
            /// Sets the show state based on the SW_* value specified in the 
            /// STARTUPINFO structure passed to the CreateProcess function by the 
            /// program that started the application.
            /// </summary>
            ShowDefault = 10,
            /// <summary>
            ///  <b>Windows 2000/XP:</b> Minimizes a window, even if the thread 
            /// that owns the window is not responding. This flag should only be 
            /// used when minimizing windows from a different thread.
            /// </summary>
            ForceMinimize = 11
        }

        // WindowState types we wanna use import the ShowWindow and SetForegroundWindow follow from Win32
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        //设置了应用程序启动地址
        public void Initialize()
        {
            // StartupUri is set here because this App has no XAML. Only the instance that owns the
            // mutex reaches this point.
            this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
            //程序出现未经处理的异常时自动调用
            this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
        }

        /// <summary>
        /// Joins the exception and each inner one, one per line, and null gives null.
        /// Exception.ToString already lists inner exceptions, so their text appears again in the
        /// later entries.
        /// </summary>
        public static string ExceptionToString(System.Exception e)
        {
            if (e == null)
                return null;

            StringBuilder sb = new StringBuilder();
            for (; e != null; e = e.InnerException)
            {
                sb.Append(e).Append(Environment.NewLine);
            }
            // Drops only the trailing newline. At least one entry was appended, so the length
            // never goes negative. Two exceptions A and B give "A", newline, "B".
            sb.Remove(sb.Length - Environment.NewLine.Length, Environment.NewLine.Length);
            return sb.ToString();
        }

        //程序未经处理时的处理方式
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Process unhandled exception

            // Prevent default unhandled exception processing
            //告诉系统已经完成处理
            e.Handled = true;

            //出红色应用程序错误框
            MessageBox.Show("Unhandled exception has occurred!" + Environment.NewLine
                + Environment.NewLine
                + "Press Crlt+C to copy the following debug information to the clipboard." + Environment.NewLine
                + Environment.NewLine
                + ExceptionToString(e.Exception)
                , "Application Error", MessageBoxButton.OK, MessageBoxImage.Error);

            // Setting Handled to true stops the default crash, so the app shuts itself down once
            // the user closes the message.
            Application.Current.Shutdown();
        }
    }
}
