/*
 * Receives syslog datagrams over UDP and shows them in a filterable WPF list, with a tray icon and
 * optional logging to a file. The constructor builds the message collection and tray icon, then
 * LoadSettings restores options and opens a Logger; Window_Loaded starts the socket. Each datagram
 * is handled in OnReceiveData on a socket callback thread, where a leading "<n>" priority is split
 * into severity (n mod 8) and facility (n / 8). The entry is then passed through the dispatcher to
 * AddMessage, which trims the collection, scrolls, shows a balloon, writes the log and refreshes
 * the status bar. A null serverSocket means the server is stopped, and closing the window either
 * hides it to the tray or stops the server, disposes the icon and saves settings.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Collections;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Reflection;
using System.ComponentModel;
using Microsoft.Win32;

namespace syslog_server
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Standard syslog UDP port; binding fails with AddressAlreadyInUse when another process
        /// holds it, which StartUDPServer reports.
        /// </summary>
        private const int SysLogPort = 514;
        /// <summary>
        /// Upper bound on MessageList; AddMessage drops the oldest entry once the count goes past
        /// it.
        /// </summary>
        private const int MaxMessagesListLength = 10000;
        private const string AutostartKeyName = "SysLogServer";

        /// <summary>
        /// Filter text last applied by btnFilter_Click; FilterOutMessage reads this rather than the
        /// live text box, so typing alone does not change the view.
        /// </summary>
        private string FilterString;
        /// <summary>
        /// Filter box background taken right after InitializeComponent, so btnFilter_Click can
        /// restore it when the filter is cleared.
        /// </summary>
        private Brush DefaultFilterTextBrush;
        private System.Windows.Forms.NotifyIcon NotifyIcon;
        /// <summary>
        /// Set only by the tray Exit item and the File menu Exit just before Close, so
        /// Window_Closing shuts down instead of hiding to the tray.
        /// </summary>
        private Boolean ApplicationClosing;
        /// <summary>
        /// Keeps the "minimised" balloon to one showing per run.
        /// </summary>
        private Boolean NotifyIconBalloonTipShown;
        /// <summary>
        /// Follows the balloon's shown and closed events; AddMessage reads it before showing a
        /// message alert.
        /// </summary>
        private Boolean NotifyIconBalloonOpen;
        /// <summary>
        /// Null whenever file logging is off; each use checks for null first.
        /// </summary>
        private Logger Log;

        // Options:
        private Boolean Autoscroll = true;
        /// <summary>
        /// Read from settings in LoadSettings; SaveSettings does not write it back, so only the
        /// options dialog changes the stored value.
        /// </summary>
        private Boolean AlertOnNewMessage = true;
        private Boolean MinimizeToTray = true;
        private string ExeAssemblyLocation;
        /// <summary>
        /// The Display flags are copied from the checkboxes and persisted by SaveSettings;
        /// FilterOutMessage reads the checkboxes themselves.
        /// </summary>
        private Boolean DisplayEmergency = true;
        private Boolean DisplayAlert = true;
        private Boolean DisplayCritical = true;
        private Boolean DisplayError = true;
        private Boolean DisplayWarning = true;
        private Boolean DisplayNotice = true;
        private Boolean DisplayInfo = true;
        private Boolean DisplayDebug = true;

        /// <summary>
        /// Source of the bound list; it is changed only on the UI thread, since received messages
        /// reach it through the dispatcher.
        /// </summary>
        public ObservableCollection<MessageEntry> MessageList { get; private set; }
        /// <summary>
        /// Null means the server is stopped; UpdateStatus, btnStartStop_Click, Window_Closing and
        /// the receive callback all test this.
        /// </summary>
        public Socket serverSocket;
        /// <summary>
        /// Wildcard endpoint handed to each BeginReceiveFrom; the real sender is read back by
        /// EndReceiveFrom into a separate variable.
        /// </summary>
        public IPEndPoint ipeSender;
        /// <summary>
        /// One 1024-byte buffer shared by every receive; OnReceiveData converts it to a string
        /// before posting the next receive, so a new datagram cannot overwrite text still being
        /// read.
        /// </summary>
        private byte[] byteData = new byte[1024];

        public MainWindow()
        {
            ExeAssemblyLocation = Assembly.GetExecutingAssembly().Location;
            MessageList = new ObservableCollection<MessageEntry>();
            FilterString = "";

            // Must run before txtFilter, grpLogMessages and the other named controls are touched.
            InitializeComponent();

            DefaultFilterTextBrush = txtFilter.Background;
            grpLogMessages.Header = String.Format("Log messages (max {0} lines)", MaxMessagesListLength);

            // Create notification icon object
            using (System.IO.Stream iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/icon.ico")).Stream)
            {
                // The icon stream is needed only while the Icon is built and is disposed when the
                // using block ends.
                NotifyIcon = new System.Windows.Forms.NotifyIcon();
                NotifyIcon.BalloonTipText = "The application has been minimised.\nRight click on the tray icon for menu.";
                NotifyIcon.BalloonTipTitle = "SysLog Server";
                NotifyIcon.Text = "SysLog Server";
                NotifyIcon.Icon = new System.Drawing.Icon(iconStream);
                // Double-clicking the icon and clicking a balloon both restore the window through
                // NotifyIcon_Show.
                NotifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(NotifyIcon_DblClick);
                NotifyIcon.BalloonTipClicked += new EventHandler(NotifyIcon_BalloonTipClicked);
                NotifyIcon.BalloonTipShown += new EventHandler(NotifyIcon_BalloonTipShown);
                NotifyIcon.BalloonTipClosed += new EventHandler(NotifyIcon_BalloonTipClosed);// Create a context menu
                System.Windows.Forms.ContextMenu NotifyContext = new System.Windows.Forms.ContextMenu();
                // Show restores the window; Exit sets ApplicationClosing first so that closing
                // really ends the application.
                NotifyContext.MenuItems.Add("Show", new EventHandler(NotifyIcon_Show)).DefaultItem = true;
                NotifyContext.MenuItems.Add("Exit", new EventHandler(NotifyIcon_Close));
                NotifyIcon.ContextMenu = NotifyContext;
            }

            // Called with null arguments to disable the copy button at start, since nothing is
            // selected yet; the handler ignores its arguments.
            lstMessages_SelectionChanged(null, null);
            // Runs after InitializeComponent because it sets checkboxes and window bounds.
            LoadSettings();
        }

        /// <summary>
        /// Also called after the options dialog returns true, so any open Logger is closed before a
        /// new one is made or logging is dropped, leaving at most one log file open.
        /// </summary>
        private void LoadSettings() 
        {
            AlertOnNewMessage = Properties.Settings.Default.AlertWhenMinimized;
            MinimizeToTray = Properties.Settings.Default.MinimizeToTray;
            // The chained assignment sets the field and the checkbox from the same stored value.
            chkAutoscroll.IsChecked = Autoscroll = Properties.Settings.Default.Autoscroll;

            chkEmergency.IsChecked = DisplayEmergency = Properties.Settings.Default.DisplayEmergency;
            chkAlert.IsChecked = DisplayAlert = Properties.Settings.Default.DisplayAlert;
            chkCritical.IsChecked = DisplayCritical = Properties.Settings.Default.DisplayCritical;
            chkError.IsChecked = DisplayError = Properties.Settings.Default.DisplayError;
            chkWarning.IsChecked = DisplayWarning = Properties.Settings.Default.DisplayWarning;
            chkNotice.IsChecked = DisplayNotice = Properties.Settings.Default.DisplayNotice;
            chkInfo.IsChecked = DisplayInfo = Properties.Settings.Default.DisplayInfo;
            chkDebug.IsChecked = DisplayDebug = Properties.Settings.Default.DisplayDebug;

            // Restores the bounds that SaveSettings stored from the rendered size and position.
            Width = Properties.Settings.Default.FormWidth;
            Height = Properties.Settings.Default.FormHeight;
            Left = Properties.Settings.Default.FormLeft;
            Top = Properties.Settings.Default.FormTop;

            if (Properties.Settings.Default.LogEnable)
            {
                if (Log != null) Log.CloseLogFile();
                Log = new Logger(Properties.Settings.Default.LogFolder, Properties.Settings.Default.LogPrefix, Properties.Settings.Default.LogExtension);
                // The Logger is opened with the current time at load and after each options
                // change.
                Log.OpenLogFile(DateTime.Now);

            }
            else
            {
                if (Log != null) Log.CloseLogFile();
                Log = null;
            }
        }

        /// <summary>
        /// Called on close and before the options dialog opens, so the dialog and the next start
        /// see the current window state and checkboxes.
        /// </summary>
        private void SaveSettings() 
        {
            Properties.Settings.Default.Autoscroll = Autoscroll;
            Properties.Settings.Default.DisplayEmergency = DisplayEmergency;
            Properties.Settings.Default.DisplayAlert = DisplayAlert;
            Properties.Settings.Default.DisplayCritical = DisplayCritical;
            Properties.Settings.Default.DisplayError = DisplayError;
            Properties.Settings.Default.DisplayWarning = DisplayWarning;
            Properties.Settings.Default.DisplayNotice = DisplayNotice;
            Properties.Settings.Default.DisplayInfo = DisplayInfo;
            Properties.Settings.Default.DisplayDebug = DisplayDebug;
            // ActualWidth and ActualHeight are the rendered size, which LoadSettings puts back
            // into Width and Height.
            Properties.Settings.Default.FormWidth = ActualWidth;
            Properties.Settings.Default.FormHeight = ActualHeight;
            Properties.Settings.Default.FormLeft = Left;
            Properties.Settings.Default.FormTop = Top;
            Properties.Settings.Default.Save();
        }
        
        #region "Event handlers"

        private void NotifyIcon_BalloonTipClosed(object sender, System.EventArgs e) { NotifyIconBalloonOpen = false; }
        private void NotifyIcon_BalloonTipShown(object sender, System.EventArgs e) { NotifyIconBalloonOpen = true; }
        private void NotifyIcon_DblClick(object sender, System.Windows.Forms.MouseEventArgs args) { NotifyIcon_Show(sender, args); }

        private void NotifyIcon_BalloonTipClicked(object sender, System.EventArgs args)
        {
            // Clears the open flag directly so AddMessage may show the next alert, then restores
            // the window.
            NotifyIcon_BalloonTipClosed(sender, args);
            NotifyIcon_Show(sender, args);
        }

        private void NotifyIcon_Show(object sender, System.EventArgs args)
        {
            // Making the window visible raises Window_IsVisibleChanged, which hides the tray icon.
            Visibility = System.Windows.Visibility.Visible;
        }

        private void NotifyIcon_Close(object sender, System.EventArgs args)
        {
            ApplicationClosing = true;
            Close();
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The tray icon is visible exactly while the window is not.
            if (NotifyIcon != null) NotifyIcon.Visible = !this.IsVisible;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing with the window button while MinimizeToTray is on only hides the window; the
            // Exit paths set ApplicationClosing to skip this branch.
            if (!ApplicationClosing && NotifyIcon != null && MinimizeToTray)
            {
                // The user has closed the main form, but it is being kept in tray.
                Visibility = System.Windows.Visibility.Hidden;

                if (!NotifyIconBalloonTipShown)
                {
                    // Show BalloonTip to indicate the app has been minimised to tray.
                    NotifyIcon.ShowBalloonTip(2500);
                    NotifyIconBalloonTipShown = true;
                }
                // Cancelling the close keeps the window object, the socket and the receive loop
                // alive while hidden.
                e.Cancel = true;
            }
            else
            {
                // Stop the UDP Server
                if (serverSocket != null)
                {
                    // Once serverSocket is null, OnReceiveData no longer posts another receive, so
                    // the receive loop ends.
                    StopUDPServer();
                    UpdateStatus();
                }

                if (NotifyIcon != null)
                {
                    // Disposing removes the icon from the tray; nulling it makes later NotifyIcon
                    // checks skip.
                    NotifyIcon.Dispose();
                    NotifyIcon = null;
                }

                // The log file is closed before settings are saved, as the last steps of shutdown.
                if (Log != null) Log.CloseLogFile();
                SaveSettings();


            }
        }

        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            // The user has selected Exit from the File menu
            ApplicationClosing = true;
            Close();
        }

        #region "Message types checkbox click event handler"
        
        /// <summary>
        /// Shared handler for the eight severity checkboxes; Refresh reruns FilterOutMessage over
        /// every entry, then the view scrolls to its first visible item.
        /// </summary>
        private void checkboxClick(object sender, RoutedEventArgs e)
        {
            // Change the filter of log messages and refresh the display.
            DisplayEmergency = (chkEmergency.IsChecked == true);
            DisplayAlert = (chkAlert.IsChecked == true);
            DisplayCritical = (chkCritical.IsChecked == true);
            DisplayError = (chkError.IsChecked == true);
            DisplayWarning = (chkWarning.IsChecked == true);
            DisplayNotice = (chkNotice.IsChecked == true);
            DisplayInfo = (chkInfo.IsChecked == true);
            DisplayDebug = (chkDebug.IsChecked == true);
            CollectionViewSource.GetDefaultView(lstMessages.ItemsSource).Refresh();
            // Items holds only the filtered entries, so the guard skips scrolling when the filter
            // hides everything.
            if (lstMessages.Items.Count > 0) lstMessages.ScrollIntoView(lstMessages.Items[0]);
        }

        #endregion

        /// <summary>
        /// Filter callback for the list's collection view. An entry passes the text test if
        /// FilterString is empty or appears, ignoring case, in its IP, severity name, facility name
        /// or message. For example, "err" keeps an Error entry whose text lacks the word. Entries
        /// that pass are then kept or hidden by their severity checkbox.
        /// </summary>
        private void FilterOutMessage(object sender, FilterEventArgs e)
        {
            MessageEntry entry = e.Item as MessageEntry;
            if (entry != null)
            {
                if (!String.IsNullOrEmpty(FilterString))
                {
                    if (entry.IP.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) < 0 &&
                        entry.Type.ToString().IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) < 0 &&
                        entry.Facility.ToString().IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) < 0 &&
                        entry.Message.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        e.Accepted = false;
                        return;
                    }
                }

                // A Type with no case here, such as Unknown, keeps the Accepted value the event
                // arrived with.
                switch (entry.Type)
                {
                    case MessageEntryType.Emergency: e.Accepted = (chkEmergency.IsChecked == true); break;
                    case MessageEntryType.Alert: e.Accepted = (chkAlert.IsChecked == true); break;
                    case MessageEntryType.Critical: e.Accepted = (chkCritical.IsChecked == true); break;
                    case MessageEntryType.Error: e.Accepted = (chkError.IsChecked == true); break;
                    case MessageEntryType.Warning: e.Accepted = (chkWarning.IsChecked == true); break;
                    case MessageEntryType.Notice: e.Accepted = (chkNotice.IsChecked == true); break;
                    case MessageEntryType.Info: e.Accepted = (chkInfo.IsChecked == true); break;
                    case MessageEntryType.Debug: e.Accepted = (chkDebug.IsChecked == true); break;
                }
            }
            else
            {
                // Items that are not a MessageEntry are always hidden.
                e.Accepted = false;
            }
        }

        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Adjust the "Message" column width of the log table on the main form.
            // This is only to be consistent with a bug in Microsoft .NET Framework,
            // which keeps the last column in a fixed width.

            GridView MessagesGridView = lstMessages.View as GridView;
            if (MessagesGridView != null)
            {
                double totalFixedWidth = 0; // account for all columns except the last one
                // Example: fixed columns of 150, 120 and 80 in a list 700 wide leave the last
                // column 700 - 350 - 30 = 320.
                for (int i = 0; i < MessagesGridView.Columns.Count - 1; i++)
                {
                    totalFixedWidth += MessagesGridView.Columns[i].ActualWidth;
                }
                // The last column gets the remaining width; 30 pixels are left for the vertical
                // scrollbar and borders. With a very narrow list it stays at 0, since a negative
                // width is refused.
                MessagesGridView.Columns[MessagesGridView.Columns.Count - 1].Width = Math.Max(0, lstMessages.ActualWidth - totalFixedWidth - 30);
            }
        }

        private void txtFilter_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            { // trigger Filter button click event if the user has pressed the Enter key
                // Enter raises the button's Click, so the keyboard and the mouse both go through
                // btnFilter_Click.
                btnFilter.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, btnFilter));
            }
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            // Reapplies the filtering conditions in the list of messages. Meant to be called when the filter string is changed by the user.
            FilterString = txtFilter.Text;
            CollectionViewSource.GetDefaultView(lstMessages.ItemsSource).Refresh();
            if (lstMessages.Items.Count > 0) lstMessages.ScrollIntoView(lstMessages.Items[0]);
            // A LightCyan background marks an active filter.
            if (!String.IsNullOrEmpty(FilterString)) txtFilter.Background = Brushes.LightCyan;
            else txtFilter.Background = DefaultFilterTextBrush;
        }

        #endregion

        #region "Server functions"

        /// <summary>
        /// Sets up the UDP server socket and binds it with the local UDP port.
        /// </summary>
        private void StartUDPServer()
        {
            try
            {
                // IPv4 UDP socket; the server does not listen on IPv6.
                serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // IPAddress.Any accepts datagrams arriving on every local interface.
                serverSocket.Bind(new IPEndPoint(IPAddress.Any, SysLogPort));

                ipeSender = new IPEndPoint(IPAddress.Any, 0);
                EndPoint epSender = ipeSender;
                // Starts the receive loop; each completion in OnReceiveData posts the next
                // receive.
                serverSocket.BeginReceiveFrom(this.byteData, 0, this.byteData.Length, SocketFlags.None, ref epSender, new AsyncCallback(this.OnReceiveData), epSender);

                UpdateStatus();
            }
            catch (SocketException se)
            {
                if (se.SocketErrorCode == SocketError.AddressAlreadyInUse) // Another server is already running on the same port
                {
                    MessageBox.Show(String.Format("There is already another server running on UDP port {0}! Please verify that the port is available and restart the SysLog application.", SysLogPort));
                }
                else
                {
                    MessageBox.Show("Cannot create UDP socket [#" + se.ErrorCode.ToString() + "]: " + se.Message);
                }
                // A null serverSocket is how the rest of the window knows the server is stopped;
                // a socket created before the failure is closed first.
                if (serverSocket != null) StopUDPServer();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot create UDP socket [" + ex.GetType().ToString() + "]" + ex.Message);
                if (serverSocket != null) StopUDPServer();
            }
        }

        /// <summary>
        /// Terminates the UDP server socket.
        /// </summary>
        private void StopUDPServer()
        {
            // Requires a non-null serverSocket, which every caller checks first.
            serverSocket.Close();
            serverSocket = null;
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Start the UDP server
            StartUDPServer();
            // After a failed start serverSocket is null, so the status shows stopped and the
            // button reads Start.
            UpdateStatus();
        }

        /// <summary>
        /// Actions to perform when a UDP packet has been received.
        /// </summary>
        private void OnReceiveData(IAsyncResult iar)
        {
            // Runs on a thread-pool thread, so the window is touched only through the dispatcher
            // call below.
            try
            {
                // Get the data
                EndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                // Fills remoteEP with the real sender; only the first ReceivedByteCount bytes of
                // byteData belong to this datagram.
                int ReceivedByteCount = serverSocket.EndReceiveFrom(iar, ref remoteEP);
                
                // Check if we have received anything.
                if (ReceivedByteCount > 0)
                {
                    // Both values stay Unknown when there is no header or its value is not defined
                    // in the enums.
                    MessageEntryType messageType = MessageEntryType.Unknown;
                    MessageEntryFacility messageFacility = MessageEntryFacility.Unknown;

                    // Convert the first message byte array into a string.
                    string stringData = Encoding.ASCII.GetString(byteData, 0, ReceivedByteCount).Trim();
                    // The pattern keeps text after the PRI only when a "<digits>" header leads the
                    // datagram; otherwise the whole trimmed text stays the message and severity
                    // and facility stay Unknown. Singleline lets . cross newlines and \z anchors at
                    // the true end, so multi-line payloads are captured whole.
                    Match m = (new Regex(@"^<([0-9]+)>(.*)\z", RegexOptions.Singleline | RegexOptions.IgnoreCase)).Match(stringData);
                    if (m.Success)
                    {
                        int headerCode;
                        // Digits too large for Int32 fail here, so the header stays in the text
                        // and both values stay Unknown.
                        if (Int32.TryParse(m.Groups[1].Value, out headerCode))
                        {
                            // Example: "<34>" gives severity 34 % 8 = 2 and facility 34 / 8 = 4,
                            // each kept only if its enum defines that value.
                            if (Enum.IsDefined(typeof(MessageEntryType), headerCode%8))
                                messageType = (MessageEntryType)Enum.ToObject(typeof(MessageEntryType), headerCode%8);
                            if (Enum.IsDefined(typeof(MessageEntryFacility), headerCode / 8))
                                messageFacility = (MessageEntryFacility)Enum.ToObject(typeof(MessageEntryFacility), headerCode / 8);
                            // Only the text after ">" is kept; it is not trimmed again, so a
                            // leading space remains.
                            stringData = m.Groups[2].Value;
                        }
                    }
                    // Defer the UI operation to the dispatcher thread on the main form.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        // Dispatcher.Invoke waits for AddMessage, so the next receive is posted
                        // only after this message is added; the time stamp is taken when it runs
                        // on the UI thread.
                        AddMessage(new MessageEntry(messageType, messageFacility, DateTime.Now, remoteEP.ToString(), stringData));
                    }));
                }

                // Continue to accept new data
                EndPoint ep = ipeSender;
                // Reuses the wildcard endpoint; the sender of the next datagram is read in the
                // next callback.
                serverSocket.BeginReceiveFrom(this.byteData, 0, this.byteData.Length, SocketFlags.None, ref ep, new AsyncCallback(this.OnReceiveData), ep);
            }
            catch (SocketException)
            {
                // A datagram longer than the buffer, or a reset from a peer, fails this receive
                // alone: the server goes on receiving unless it has been stopped.
                EndPoint ep = ipeSender;
                if (serverSocket != null) serverSocket.BeginReceiveFrom(this.byteData, 0, this.byteData.Length, SocketFlags.None, ref ep, new AsyncCallback(this.OnReceiveData), ep);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the UI thread only, either from the dispatcher call or indirectly through the
        /// UI.
        /// </summary>
        private void AddMessage(MessageEntry NewMessage)
        {
            // Append a new message to the display table on the main form.
 
            // Add the new line to the message collection (the list is automatically updated thanks to the binding)
            MessageList.Add(NewMessage);
            // Each call adds exactly one entry, so one removal of the oldest keeps the count at
            // the limit.
            if (MessageList.Count > MaxMessagesListLength) MessageList.RemoveAt(0);

            // Scroll the list to the end if autoscroll option is enabled
            if (chkAutoscroll.IsChecked == true)
            {
                // The ScrollViewer inside the list's template is searched for again on every
                // message.
                ScrollViewer ListScroll = GetDescendantByType(lstMessages, typeof(ScrollViewer)) as ScrollViewer;
                if (ListScroll != null)
                {
                    ListScroll.ScrollToEnd();
                }
            }

            // A new balloon is only shown when none is open, so a burst of messages does not
            // replace the visible alert with each arrival, and only for a message with text, since
            // a balloon refuses empty text.
            if (NotifyIcon != null && !NotifyIconBalloonOpen && AlertOnNewMessage && !String.IsNullOrEmpty(NewMessage.Message))
            {
                // The balloon carries the message as text and the sender and severity as title,
                // shown for 1500 ms.
                NotifyIcon.BalloonTipText = NewMessage.Message;
                NotifyIcon.BalloonTipTitle = String.Format("{0}, {1}", NewMessage.IP, NewMessage.Type);
                NotifyIcon.ShowBalloonTip(1500);
            }

            if (Log != null)
            {
                Log.LogMessage(String.Format("[{0}, {1}] {2}", NewMessage.IP, NewMessage.Type, NewMessage.Message), NewMessage.Time);
            }
            
            // The status counts walk the whole collection, up to 10000 entries, on each new
            // message.
            UpdateStatus();
        }

        /// <summary>
        /// Depth-first search returning the first element whose type equals the given type exactly
        /// (subclasses do not match), or null. ApplyTemplate builds template children of controls
        /// that have not rendered yet.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            // Gets a child object of the "element" visual object.
            if (element.GetType() == type) return element;
            Visual foundElement = null;
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }
            return foundElement;
        }

        #region "Button event handlers"

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the list shown; anything already written to the log file stays.
            if (MessageBox.Show("Clear the message list?", "Clear log messages", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes) 
                MessageList.Clear();
        }

        /// <summary>
        /// The status bar is updated only when it holds exactly two items; the Start/Stop button
        /// text is set either way.
        /// </summary>
        private void UpdateStatus()
        {
            // Show the application status and update the system tray tooltip.

            if (statusBar.Items.Count == 2)
            {
                // Update the status bar.
                StatusBarItem statusBarServerStatus = statusBar.Items[0] as StatusBarItem;
                if (statusBarServerStatus != null) statusBarServerStatus.Content = String.Format("Server status: {0}", serverSocket != null ? String.Format("running on UDP port {0}", SysLogPort) : "stopped");

                StatusBarItem statusBarMessages = statusBar.Items[1] as StatusBarItem;
                if (statusBarMessages != null)
                {
                    Hashtable MessageTypeCount = new Hashtable();
                    ArrayList DisplayMessages = new ArrayList();
                    
                    // Count messages by each type
                    foreach (MessageEntry entry in MessageList)
                    {
                        string s = entry.Type.ToString();
                        // Counts are keyed by the first three letters of the severity name, so
                        // "Error" becomes "Err"; Hashtable order is unspecified, so the order in
                        // the text may vary.
                        s = s.Substring(0, s.Length >= 3 ? 3 : s.Length);

                        // A missing key reads as null from a Hashtable, so the first entry of a
                        // kind starts its count at 1.
                        if (MessageTypeCount[s] == null) MessageTypeCount[s] = 1;
                        else MessageTypeCount[s] = (int)MessageTypeCount[s] + 1;
                    }

                    foreach (DictionaryEntry DE in MessageTypeCount)
                    {
                        DisplayMessages.Add(String.Format("{0}({1})", DE.Key.ToString(), DE.Value.ToString()));
                    }

                    if (DisplayMessages.Count > 0)
                    {
                        statusBarMessages.Content = "Messages: " + String.Join(", ", (string[])DisplayMessages.ToArray(typeof(string)));
                        if (NotifyIcon != null)
                        {
                            string ToolTipString = String.Format("SysLog Server{1}{1}Message count: {0}", String.Join(", ", (string[])DisplayMessages.ToArray(typeof(string))), Environment.NewLine);
                            // Cut to 60 characters to stay within the length NotifyIcon accepts
                            // for its tooltip text.
                            NotifyIcon.Text = ToolTipString.Substring(0, ToolTipString.Length > 60 ? 60 : ToolTipString.Length);
                        }
                    }
                    else
                    {
                        // With no messages the status text is emptied and the tooltip goes back to
                        // the plain title.
                        statusBarMessages.Content = "";
                        if (NotifyIcon != null) NotifyIcon.Text = "SysLog Server";
                    }

                }
            }
            
            //  Change the start/stop button text depending on the socket status
            btnStartStop.Content = (serverSocket == null ? "Start" : "Stop");
        }
        
        /// <summary>
        /// Copies the selected messages to the clipboard. The method mimics the clipboard format used by Open Office / Excel.
        /// </summary>
        private void btnCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            if (lstMessages.SelectedItems.Count > 0)
            {
                StringBuilder sbCopy = new StringBuilder();
                // Tab-separated columns with a header row, so spreadsheets split the pasted text
                // into cells.
                sbCopy.Append("Date\tSource\tSeverity\tFacility\tMessage\n");
                foreach (MessageEntry entry in lstMessages.SelectedItems)
                {
                    // Time is written with milliseconds, and each selected entry becomes one row.
                    sbCopy.Append(String.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}\t{4}\n", entry.Time, entry.IP, entry.Type, entry.Facility, entry.Message));
                }
                Clipboard.SetText(sbCopy.ToString());
            }
        }

        private void btnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            txtFilter.Text = "";
            // Reuses the filter handler so FilterString and the box background are reset too.
            btnFilter.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, btnFilter));
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            Version oVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // Only major, minor and build are shown; the revision number is left out.
            string AppVersion = String.Format("{0}.{1}.{2}", oVersion.Major, oVersion.Minor, oVersion.Build);
            MessageBox.Show(String.Format("SysLog Server v{0}{1}{1}Copyright (C) 2012 Contoso Ltd{1}Author: Alex Sample", AppVersion, Environment.NewLine), "About");
        }

        #endregion

        private void btnStartStop_Click(object sender, RoutedEventArgs e)
        {
            // The null state of serverSocket picks the action, so one button both starts and
            // stops.
            if (serverSocket != null) StopUDPServer(); else StartUDPServer();
            UpdateStatus();
        }

        private void lstMessages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copying is possible only while at least one row is selected.
            btnCopyToClipboard.IsEnabled = lstMessages.SelectedItems.Count > 0;
        }

        private void MenuOptions_Click(object sender, RoutedEventArgs e)
        {
            // Save settings from the main form
            SaveSettings();

            ApplicationOptions ApplOptionsWindow = new ApplicationOptions();
            // Settings are reloaded only when the dialog returns true, which may open, reopen or
            // close the log file.
            if (ApplOptionsWindow.ShowDialog() == true)
            {
                LoadSettings();
            }
        }

        private void chkAutoscroll_Click(object sender, RoutedEventArgs e)
        {
            // Saved by SaveSettings; AddMessage itself reads the checkbox.
            Autoscroll = (chkAutoscroll.IsChecked == true);
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            lstMessages.SelectAll();
        }

        #endregion
    }
}
