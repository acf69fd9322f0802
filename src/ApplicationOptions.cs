/*
 * Options dialog that copies persisted user settings into its checkboxes and text boxes when its
 * panel loads, and writes the edited values back to Properties.Settings.Default when Save is
 * clicked. The autostart choice is not kept in Settings: it is read and changed through Util
 * helpers, keyed by AutostartKeyName and the executable's path. Logging controls stay enabled only
 * while logging is checked, and the new-message alert only while minimize-to-tray is checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace syslog_server
{
    public partial class ApplicationOptions : Window
    {
        /// <summary>
        /// Every Util autostart call uses this name, so changing it means entries written under the
        /// old name are no longer found or removed.
        /// </summary>
        const string AutostartKeyName = "SysLogServer"; //registrybe menti kulcs,allando

        private string ExeAssemblyLocation; //syslog_server.exe lokacioja

        public ApplicationOptions()
        {
            // Captured once so the check on load and the write on save use the same path.
            ExeAssemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            InitializeComponent();
        }

        private void StackPanel_Loaded(object sender, RoutedEventArgs e)//ablak loaded esemenye
        {
            //beallitja az aktualis kapcsolokat az utolso utani allapotukra a Settings-bol
            chkAutostartWithWindows.IsChecked = Util.IsAutoStartEnabled(AutostartKeyName, ExeAssemblyLocation);
            chkAlertOnNewMessage.IsChecked = Properties.Settings.Default.AlertWhenMinimized;
            chkMinimizeToTray.IsChecked = Properties.Settings.Default.MinimizeToTray;
            chkLogEnable.IsChecked = Properties.Settings.Default.LogEnable;
            txtLogFolder.Text = Properties.Settings.Default.LogFolder;
            txtLogPrefix.Text = Properties.Settings.Default.LogPrefix;
            txtLogExtension.Text = Properties.Settings.Default.LogExtension;
            // The handlers are called directly with null arguments, which they never read, so
            // enabled states match the values just loaded.
            chkLogEnable_Changed(null, null);
            chkMinimizeToTray_Click(null, null);
        }

        private void chkLogEnable_Changed(object sender, RoutedEventArgs e)//loggolassal osszefuggo ablakelemeket beallitja Enabled-ra inaktivra, ha a loggolas ki van kapcsolva
        {
            // IsChecked is a nullable bool, so comparing with true treats an indeterminate state
            // as unchecked.
            lblLogFolder.IsEnabled = chkLogEnable.IsChecked == true;
            txtLogFolder.IsEnabled = chkLogEnable.IsChecked == true;

            lblLogPrefix.IsEnabled = chkLogEnable.IsChecked == true;
            txtLogPrefix.IsEnabled = chkLogEnable.IsChecked == true;

            lblLogExtension.IsEnabled = chkLogEnable.IsChecked == true;
            txtLogExtension.IsEnabled = chkLogEnable.IsChecked == true;

            btnLogFolderSelect.IsEnabled = chkLogEnable.IsChecked == true;
        }

        private void chkMinimizeToTray_Click(object sender, RoutedEventArgs e)
        {
            chkAlertOnNewMessage.IsEnabled = chkMinimizeToTray.IsChecked == true;
        }

        private void btnLogFolderSelect_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.RootFolder = Environment.SpecialFolder.MyComputer;
            DialogResult result = fbd.ShowDialog();
            // On cancel the folder text stays as it was.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                txtLogFolder.Text = fbd.SelectedPath;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e) //ablak bezarasakor menti el a valtoztatott beallitasok ertekeit
        {
            if (chkAutostartWithWindows.IsChecked == true)
            {
                Util.SetAutoStart(AutostartKeyName, ExeAssemblyLocation);
            }
            else
            {
                // The entry is removed only when it is currently enabled for this path; unchecking
                // with no entry does nothing.
                if (Util.IsAutoStartEnabled(AutostartKeyName, ExeAssemblyLocation))
                {
                    Util.UnSetAutoStart(AutostartKeyName);
                }
            }
            Properties.Settings.Default.AlertWhenMinimized = chkAlertOnNewMessage.IsChecked == true;
            Properties.Settings.Default.MinimizeToTray = chkMinimizeToTray.IsChecked == true;

            Properties.Settings.Default.LogEnable = chkLogEnable.IsChecked == true;
            Properties.Settings.Default.LogFolder = txtLogFolder.Text;
            Properties.Settings.Default.LogPrefix = txtLogPrefix.Text;
            Properties.Settings.Default.LogExtension = txtLogExtension.Text;

            // The assignments above are only written to storage by this call.
            Properties.Settings.Default.Save();

            // When shown with ShowDialog, this closes the window and returns true to the caller.
            this.DialogResult = true;
        }
    }
}
