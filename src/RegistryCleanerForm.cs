/*
 * Deletes or reports a fixed list of registry keys on a background worker, then restarts the
 * machine. The Clean button starts the worker. CleanerDoWork walks the list, appending each key
 * marked for deletion to a .reg backup file before removing it, and only reporting the other keys.
 * The worker's progress and completion events update the bar and label on the UI thread. Status
 * text goes through InformUser, which marshals calls from the worker thread. The backup name is
 * fixed per form, so every deletion in a run appends to one file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using Microsoft.Win32;
using EltaLio.Properties;

namespace EltaLio
{
    public partial class RegistryCleanerForm: Form
    {
        /// <summary>
        /// Null unless logging was requested; InformUser checks for null before logging.
        /// </summary>
        readonly ILog logger;
        private readonly string backupFileName;

        public RegistryCleanerForm(bool logData)
        {
            InitializeComponent();
            Text += " - " + Assembly.GetExecutingAssembly().GetName().Version;
            if (logData)
            {
                logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
                XmlConfigurator.Configure();
                logger.Info("Starting the Eltalio.");
            }
            // The yyyyMMddHHmmss stamp is taken once, at construction. The relative name puts the
            // file in the current working directory, and the file is created only when the first
            // deletion happens.
            backupFileName = string.Format("EltaLio{0}.reg", DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

        void BtnStartClick(object sender, EventArgs e)
        {
            // A click while the worker still runs is ignored, as RunWorkerAsync would throw.
            if (this.backgroundCleaner.IsBusy) return;
            InformUser("Starting the cleaning process...");
            progressBar1.Value = 0;
            // Must be set before RunWorkerAsync, because ReportProgress throws when progress
            // reporting is off.
            this.backgroundCleaner.WorkerReportsProgress = true;
            this.backgroundCleaner.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. An exception from any entry stops the loop and reaches
        /// CleanerWorkDone as e.Error, so later entries are left untouched.
        /// </summary>
        void CleanerDoWork(object sender, DoWorkEventArgs e)
        {
            var entries = new List<RegistryEntryInfo>();
            InitializeRegistryEntryInfoList(entries);
            int totalEntries = entries.Count;
            int processedEntries = 0;
            foreach (var entry in entries)
            {
                InformUser("Searching for " + entry.ToString());
                if (entry.Delete)
                {
                    DeleteRegistrySubKey(entry);
                }
                else
                {
                    FindRegistrySubKey(entry);
                }
                // Gives the percent done after each entry, rounded by Convert.ToInt32. With the 23
                // listed entries the first report is 1 × 100/23 ≈ 4.35, which becomes 4, and the
                // last is 23 × 4.3478… = 100.
                backgroundCleaner.ReportProgress(Convert.ToInt32(((++processedEntries) * (100.00 / totalEntries))));
            }
        }

        void CleanerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread once the worker ends, whether it succeeded, failed or was
        /// cancelled.
        /// </summary>
        void CleanerWorkDone(object sender, RunWorkerCompletedEventArgs e)
        {
            this.progressBar1.Value = 100;
            if (e.Cancelled)
            {
                InformUser("Registry cleanup cancelled");
            }
            else if(e.Error != null)
            {
                InformUser("Error cleaning the registry");
            }
            else
            {
                InformUser("Registry cleanup completed");
            }
            // The restart follows every outcome, errors included, and begins as soon as this box
            // is dismissed; "/r /t 0" asks shutdown to reboot with no delay.
            MessageBox.Show("Your machine will reboot now. Please make sure that you have closed other applications.",
                            "Reboot required", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            Process.Start("shutdown", "/r /t 0");
        }

        /// <summary>
        /// Writes the .reg header only while the backup file does not yet exist, so later deletions
        /// append beneath the same header.
        /// </summary>
        void DeleteRegistrySubKey(RegistryEntryInfo entry)
        {
            if (!File.Exists(backupFileName))
            {
                using (var backupFile = new StreamWriter(backupFileName))
                {
                    backupFile.WriteLine("Windows Registry Editor Version 5.00");
                    backupFile.WriteLine();
                }
            }
            // For a wildcard entry, each matching relative path is backed up and deleted on its
            // own; otherwise the single fixed path is.
            if (entry.Search)
            {
                var keys = RegistryHelper.SearchRegistryForKey(entry.Key, entry.SubKey);
                foreach (var key in keys)
                {
                    DeleteRegistrySubKeyImpl(entry.Key, key);
                }
            }
            else
            {
                DeleteRegistrySubKeyImpl(entry.Key, entry.SubKey);
            }
        }

        /// <summary>
        /// The key and all its subkeys are written to the backup before DeleteSubKeyTree removes
        /// them. Passing false skips a missing key instead of throwing. The writer is reopened in
        /// append mode for each key and flushed when disposed.
        /// </summary>
        void DeleteRegistrySubKeyImpl(RegistryKey key, string subKey)
        {

            using (StreamWriter backupFile = new StreamWriter(backupFileName, true))
            {
                RegistryHelper.BackupKeyToDelete(backupFile, key, subKey, backupFileName);
                key.DeleteSubKeyTree(subKey, false);
                InformUser("Deleted " + key.Name + "\\" + subKey);
            }
        }

        /// <summary>
        /// Only reports keys that exist; nothing is changed or backed up.
        /// </summary>
        void FindRegistrySubKey(RegistryEntryInfo entry)
        {
            if (entry.Search)
            {
                var results = RegistryHelper.SearchRegistryForKey(entry.Key, entry.SubKey);
                foreach(var result in results)
                {
                    InformUser("Found " + entry.Key.Name + "\\" + result);
                }
            }
            else
            {
                // OpenSubKey returns null for a missing key, so only existing keys are reported,
                // and the opened key is disposed at once.
                using (var subKey = entry.Key.OpenSubKey(entry.SubKey))
                {
                    if (subKey != null) InformUser("Found " + entry.ToString());
                }
            }
        }

        /// <summary>
        /// Called from both the worker and UI threads. The update runs through Invoke on the
        /// label's thread, so a worker caller waits until both the label and the log are updated.
        /// </summary>
        void InformUser(string message)
        {
            this.lblInfo.InvokeIfRequired(() =>
                                          {
                                              this.lblInfo.Text = message;
                                              if (this.logger != null) logger.Info(message);
                                          });
        }

        /// <summary>
        /// The order here sets the processing and progress order. HKU paths starting with "*" are
        /// tried under every direct child of HKEY_USERS. Entries with true are deleted; entries
        /// with false are only reported.
        /// </summary>
        void InitializeRegistryEntryInfoList(List<RegistryEntryInfo> entries)
        {
            entries.Add(new RegistryEntryInfo("HKCR", @"CLSID\{137E7300-CDC5-4AA0-AA0B-FE7DE69FFB81}", true));
            entries.Add(new RegistryEntryInfo("HKCR", @"Interface\{EC0E6191-DB51-11D3-8F3E-00C04F3651B8}", false));
            entries.Add(new RegistryEntryInfo("HKCR", @"telnenixrtd", true));
            entries.Add(new RegistryEntryInfo("HKCR", @"telnenixrtd.1", true));
            entries.Add(new RegistryEntryInfo("HKCR", @"Wow6432Node\CLSID\{137E7300-CDC5-4AA0-AA0B-FE7DE69FFB81}", true));
            entries.Add(new RegistryEntryInfo("HKCR", @"Wow6432Node\Interface\{EC0E6191-DB51-11D3-8F3E-00C04F3651B8}", false));            
            entries.Add(new RegistryEntryInfo("HKCU", @"Software\Classes\CLSID\{137E7300-CDC5-4AA0-AA0B-FE7DE69FFB81}", true));
            entries.Add(new RegistryEntryInfo("HKCU", @"Software\Classes\Interface\{EC0E6191-DB51-11D3-8F3E-00C04F3651B8}", false));            
            entries.Add(new RegistryEntryInfo("HKCU", @"Software\Classes\neovestrtd", true));
            entries.Add(new RegistryEntryInfo("HKCU", @"Software\Classes\neovestrtd.1", true));
            entries.Add(new RegistryEntryInfo("HKCU", @"Software\Classes\Wow6432Node\CLSID\{137E7300-CDC5-4AA0-AA0B-FE7DE69FFB81}", true));
            entries.Add(new RegistryEntryInfo("HKLM", @"SOFTWARE\Classes\Wow6432Node\Interface\{EC0E6191-DB51-11D3-8F3E-00C04F3651B8}", false));
            entries.Add(new RegistryEntryInfo("HKLM", @"SOFTWARE\Wow6432Node\Classes\Interface\{EC0E6191-DB51-11D3-8F3E-00C04F3651B8}", false));
            entries.Add(new RegistryEntryInfo("HKU", @"*\Software\Classes\CLSID\{137E7300-CDC5-4AA0-AA0B-FE7DE69FFB81}", true));
            entries.Add(new RegistryEntryInfo("HKU", @"*\Software\Classes\Interface\{EC0E6191-DB51-11D3-8F3E-00C04F3651B8}", false));            
            entries.Add(new RegistryEntryInfo("HKU", @"*\Software\Classes\neovestrtd", true));
            entries.Add(new RegistryEntryInfo("HKU", @"*\Software\Classes\neovestrtd.1", true));
            entries.Add(new RegistryEntryInfo("HKU", @"*\Software\Classes\Wow6432Node\CLSID\{137E7300-CDC5-4AA0-AA0B-FE7DE69FFB81}", true));
            entries.Add(new RegistryEntryInfo("HKU", @"*\CLSID\{137E7300-CDC5-4AA0-AA0B-FE7DE69FFB81}", true));
            entries.Add(new RegistryEntryInfo("HKU", @"*\Interface\{EC0E6191-DB51-11D3-8F3E-00C04F3651B8}", false));
            entries.Add(new RegistryEntryInfo("HKU", @"*\neovestrtd", true));
            entries.Add(new RegistryEntryInfo("HKU", @"*\neovestrtd.1", true));
            entries.Add(new RegistryEntryInfo("HKU", @"*\Wow6432Node\CLSID\{137E7300-CDC5-4AA0-AA0B-FE7DE69FFB81}", true));            
        }
    }
}
