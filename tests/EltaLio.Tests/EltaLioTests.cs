/*
 * These tests drive the registry cleaner against Mono's file-backed registry and check three
 * things afterwards: the registry itself, the .reg backup file and the log. The cleaner's private
 * worker method is called through reflection on the test thread, so each clean finishes before its
 * assertions run. The static constructor points the registry at a folder under the test output.
 * Each instance gets a fresh working folder for the backup, and Dispose deletes every subkey of
 * HKCR and HKU. Parallel runs are disabled because the registry roots, the current directory and
 * the log file are shared by the whole process.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EltaLio.Tests
{
    public class EltaLioTests : IDisposable
    {
        /// <summary>
        /// The cleaner is expected to delete this CLSID key, both under HKCR and under each user's
        /// Software\Classes.
        /// </summary>
        const string Clsid = @"CLSID\{137E7300-CDC5-4AA0-AA0B-FE7DE69FFB81}";
        /// <summary>
        /// The cleaner is expected to leave this key in place, so the first test can show that only
        /// marked keys are removed.
        /// </summary>
        const string Interface = @"Interface\{EC0E6191-DB51-11D3-8F3E-00C04F3651B8}";
        /// <summary>
        /// All tests share this log file, so the logging test compares only the text added during
        /// its own runs.
        /// </summary>
        static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EltaLio.log");

        /// <summary>
        /// This constructor runs once, before the first test instance is created.
        /// </summary>
        static EltaLioTests()
        {
            // Mono's file-backed registry for HKCR, HKLM and HKU is kept here, never in /etc/mono/registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
        }

        public EltaLioTests()
        {
            // The backup file is written to the current folder: a new one for each test.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "run");
            // Starting empty means RunCleaner's GetFiles(...)[0] can only pick up the backup
            // written by the current test.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            // Both roots are cleared completely, so keys created by one test never reach the next.
            foreach (var name in Registry.ClassesRoot.GetSubKeyNames()) Registry.ClassesRoot.DeleteSubKeyTree(name);
            foreach (var name in Registry.Users.GetSubKeyNames()) Registry.Users.DeleteSubKeyTree(name);
        }

        /// <summary>
        /// CleanerDoWork is called directly with the form's own worker instead of RunWorkerAsync,
        /// so the clean completes before this method returns.
        /// </summary>
        static string RunCleaner(bool logging)
        {
            using (var form = new RegistryCleanerForm(logging))
            {
                var worker = (BackgroundWorker)typeof(RegistryCleanerForm)
                    .GetField("backgroundCleaner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                // BackgroundWorker.ReportProgress throws when WorkerReportsProgress is false, so
                // it is switched on before the work starts.
                worker.WorkerReportsProgress = true;
                typeof(RegistryCleanerForm).GetMethod("CleanerDoWork", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { worker, new DoWorkEventArgs(null) });
                var bar = (ProgressBar)typeof(RegistryCleanerForm)
                    .GetField("progressBar1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.Equal(100, bar.Value);
            }
            // This throws IndexOutOfRangeException if the clean wrote no EltaLio*.reg file into
            // the current folder.
            return File.ReadAllText(Directory.GetFiles(".", "EltaLio*.reg")[0]);
        }

        static string ReadShared(string path)
        {
            // A missing log reads as "", so a first run counts all logged text as new.
            if (!File.Exists(path)) return "";
            // FileShare.ReadWrite lets the file be read even if another handle still has it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        static string Backup(RegistryKey baseKey, string subKey)
        {
            var stream = new MemoryStream();
            using (var writer = new StreamWriter(stream))
                RegistryHelper.BackupKeyToDelete(writer, baseKey, subKey, "unused.reg");
            // Disposing the writer flushes the data into the MemoryStream, and ToArray still works
            // after the stream is closed; the BOM is stripped and CRLF becomes LF so the expected
            // strings can use \n.
            return Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF').Replace("\r\n", "\n");
        }

        [Fact]
        public void CleanBacksUpAndDeletesMarkedKeysAndKeepsFoundOnes()
        {
            Registry.ClassesRoot.CreateSubKey(Clsid).SetValue("", "Telnenix RTD");
            Registry.ClassesRoot.CreateSubKey(Interface).SetValue("", "kept");
            Registry.Users.CreateSubKey(@"S-1-5-21-1\Software\Classes\" + Clsid).SetValue("One", "1");
            Registry.Users.CreateSubKey(@"S-1-5-21-2\Software\Classes\" + Clsid).SetValue("Two", "2");

            string backup = RunCleaner(false);

            Assert.Null(Registry.ClassesRoot.OpenSubKey(Clsid));
            Assert.Null(Registry.Users.OpenSubKey(@"S-1-5-21-1\Software\Classes\" + Clsid));
            Assert.Null(Registry.Users.OpenSubKey(@"S-1-5-21-2\Software\Classes\" + Clsid));
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey(Interface));
            Assert.StartsWith("Windows Registry Editor Version 5.00", backup);
            // The key's default value is written as @= on the line right after its header.
            Assert.Contains("[HKEY_CLASSES_ROOT\\" + Clsid + "]" + Environment.NewLine + "@=\"Telnenix RTD\"", backup);
            Assert.Contains("\"One\"=\"1\"", backup);
            Assert.Contains("\"Two\"=\"2\"", backup);
        }

        [Fact]
        public void LoggingWritesEveryStatusMessageOnlyWithLog()
        {
            string before = ReadShared(LogFile);
            RunCleaner(false);
            // With logging off, the log must be exactly as it was before the run.
            Assert.Equal(before, ReadShared(LogFile));

            RunCleaner(true);
            // The log is only ever appended to, so the text after the earlier length comes from
            // the logged run alone.
            string log = ReadShared(LogFile).Substring(before.Length);
            Assert.Contains("Starting the Eltalio.", log);
            Assert.Contains(@"Searching for HKEY_CLASSES_ROOT\" + Clsid, log);
            Assert.Contains(@"Deleted HKEY_CLASSES_ROOT\" + Clsid, log);
            Assert.Contains(@"Searching for HKEY_USERS\*\Wow6432Node\CLSID", log);
        }

        [Fact]
        public void BackupEscapesValuesAndWritesChildrenAfterTheirParent()
        {
            var key = Registry.ClassesRoot.CreateSubKey("Parent");
            key.SetValue("", @"C:\a ""b""");
            key.SetValue("Name", "value");
            key.CreateSubKey("Child").SetValue("Inner", "x");

            // The backslash becomes \\ and each quote becomes \"; every key's block ends with a
            // blank line, and a child is written after its parent; ignoreCase allows "Child" to
            // appear as "child".
            Assert.Equal("[HKEY_CLASSES_ROOT\\Parent]\n@=\"C:\\\\a \\\"b\\\"\"\n\"Name\"=\"value\"\n\n" +
                         "[HKEY_CLASSES_ROOT\\Parent\\child]\n\"Inner\"=\"x\"\n\n",
                         Backup(Registry.ClassesRoot, "Parent"), ignoreCase: true);
            // A missing key still produces its header line, but no values and no closing blank
            // line.
            Assert.Equal("[HKEY_CLASSES_ROOT\\Missing]\n", Backup(Registry.ClassesRoot, "Missing"));

            // Empty strings are kept; other kinds keep their type: regedit's dword and hex forms, strings in UTF-16 with their nulls.
            key = Registry.ClassesRoot.CreateSubKey("Kinds");
            key.SetValue("D", 10, RegistryValueKind.DWord);
            key.SetValue("Q", 4294967306L, RegistryValueKind.QWord);
            key.SetValue("B", new byte[] { 1, 0xab }, RegistryValueKind.Binary);
            key.SetValue("M", new[] { "a", "b" }, RegistryValueKind.MultiString);
            key.SetValue("E", "%TEMP%", RegistryValueKind.ExpandString);
            key.SetValue("S", "");
            string kinds = Backup(Registry.ClassesRoot, "Kinds");
            Assert.Contains("\"D\"=dword:0000000a\n", kinds);
            // 4294967306 is 0x1_0000000A, which written as eight little-endian bytes is
            // 0a,00,00,00,01,00,00,00.
            Assert.Contains("\"Q\"=hex(b):0a,00,00,00,01,00,00,00\n", kinds);
            Assert.Contains("\"B\"=hex:01,ab\n", kinds);
            // Each string is written in UTF-16 with a null terminator, and a final extra null ends
            // the list.
            Assert.Contains("\"M\"=hex(7):61,00,00,00,62,00,00,00,00,00\n", kinds);
            Assert.Contains("\"E\"=hex(2):25,00,54,00,45,00,4d,00,50,00,25,00,00,00\n", kinds);
            Assert.Contains("\"S\"=\"\"\n", kinds);
        }

        [Fact]
        public void SearchFindsThePathUnderEveryKeyAtTheStar()
        {
            Registry.Users.CreateSubKey(@"A\Software\X");
            Registry.Users.CreateSubKey(@"B\Software");
            Registry.Users.CreateSubKey(@"Outer\C\Software\X");

            // The star stands for exactly one key level: B has no X, and Outer\C is two levels
            // down, so only A matches; paths are lowercased because only their text matters here.
            Assert.Equal(new[] { @"a\software\x" }, RegistryHelper.SearchRegistryForKey(Registry.Users, @"*\Software\X").ConvertAll(s => s.ToLower()));
            Assert.Equal(new[] { @"outer\c\software\x" }, RegistryHelper.SearchRegistryForKey(Registry.Users, @"Outer\*\Software\X").ConvertAll(s => s.ToLower()));
            // A fixed prefix that does not exist gives an empty result instead of an exception.
            Assert.Empty(RegistryHelper.SearchRegistryForKey(Registry.Users, @"Missing\*\Software\X"));
        }

        [Fact]
        public void AnUnknownHiveIsRefused()
        {
            // HKCC is not an accepted hive name, so the constructor throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new RegistryEntryInfo("HKCC", "Software", true));
        }
    }
}
