/*
 * Asks the server through GARVETEC whether a newer version exists; if so, it prompts the user to
 * run GARVETEC.exe from the executable's folder and then exits. In background mode a WinForms
 * timer ticks every 200 ms. The first tick starts the server query on a background thread, which
 * only sets IrJauninajumi. Later ticks poll that flag and show the prompt. Polling stops after
 * about 300 ticks, roughly one minute.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

namespace DgnValidatorAgent
{
    class CheckForUpdates
    {
        /// <summary>
        /// Written by HasUpdates on the worker thread and read by timer ticks. A tick clears it
        /// before prompting, so each detection prompts once.
        /// </summary>
        private bool IrJauninajumi = false;

        private int onLoadEventsCount;

        /// <summary>
        /// Ticks arrive through the message loop of the thread that started the timer, so
        /// GoForUpdates shows its dialog on that thread and not on the worker.
        /// </summary>
        private System.Windows.Forms.Timer onLoad = new System.Windows.Forms.Timer();
        private string AppName;
        private string AppShortName;
        private string AppExeName;

        public CheckForUpdates(string AppName, string AppShortName, string AppExeName)
        {
            this.AppName = AppName;
            this.AppShortName = AppShortName;
            this.AppExeName = AppExeName;

            this.onLoad.Tick += new EventHandler(this.onLoad_Tick);
            this.onLoad.Interval = 200;
        }

        /// <summary>
        /// Builds a new GARVETEC on every read, using the current version and machine ID.
        /// </summary>
        public GARVETEC garvetec { get { return new GARVETEC(AppShortName, Info.versija, Info.GetID()); } }

        /// <summary>
        /// With Background false, the query runs synchronously on the caller's thread and a message
        /// box reports when there is nothing new. With true, the method only starts the timer and
        /// returns at once.
        /// </summary>
        public void Check(bool Background)
        {
            if (!Background) // Runājam sākumā aktīvā veidā
            {
                HasUpdates();

                if (IrJauninajumi)
                {
                    GoForUpdates();
                }
                else
                {
                    System.Windows.MessageBox.Show("Jauninājumu nav!");
                }
            }
            else // Runājam fona režīmā
            {
                onLoadEventsCount = 0;
                onLoad.Start();
            }
        }

        private void onLoad_Tick(object sender, EventArgs e)
        {
            // The count is 0 only on the first tick after Check, so each Check starts one query
            // thread. IsBackground keeps that thread from holding the process open.
            if (onLoadEventsCount == 0) (new Thread(new ThreadStart(HasUpdates)) { IsBackground = true }).Start();
            // Once the count passes 300 the timer stops, so a reply that arrives later never leads
            // to a prompt.
            if (onLoadEventsCount > 300) onLoad.Enabled = false;
            if (IrJauninajumi) { IrJauninajumi = false; GoForUpdates(); }
            onLoadEventsCount++;
        }

        private void GoForUpdates()
        {
            // If GARVETEC.exe is not beside the executable, nothing happens and the detection is
            // dropped.
            if (File.Exists(Info.ExeFilePath + "\\GARVETEC.exe"))
            {
                if (System.Windows.MessageBox.Show(
                                    "Ir nepieciešams veikt "
                                    + "'" + AppName + "'" + " programmas atjauninājumu, lai turpinātu - spiediet [Yes]",
                                    "'" + AppName + "'" + " programmatūras atjaunināšana",
                                    System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Process proc = new Process();
                    proc.StartInfo.FileName = Info.ExeFilePath + "\\GARVETEC.exe";
                    // The arguments are the short app name, version, machine ID and the quoted
                    // executable name.
                    proc.StartInfo.Arguments = String.Format("{0} {1} {2} \"{3}\"", AppShortName, Info.versija, Info.GetID(), AppExeName);
                    proc.Start();

                    System.Windows.Application.Current.Shutdown();
                    // Environment.Exit ends the process at once instead of waiting for the
                    // dispatcher to wind down after Shutdown.
                    System.Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Any row in the server's update table counts as an update. Any exception, such as a
        /// network failure, is reported as no update.
        /// </summary>
        private bool CheckVersion(string App, string Versija, string HostID)
        {
            try
            {
                GARVETEC _garvetec = new GARVETEC(App, Versija, HostID);

                if (_garvetec.GetUpdates().Rows.Count > 0) return true;
                else return false;
            }
            catch { return false; }
        }

        private void HasUpdates()
        {
            IrJauninajumi = this.CheckVersion(AppShortName, Info.versija, Info.GetID());
        }
    }
}
