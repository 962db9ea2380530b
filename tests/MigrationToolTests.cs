/*
 * Drives the migration tool's form from start to end on a fresh temporary tree. Each test points
 * the registry's data-folder value somewhere, opens Form1, reads its private controls by
 * reflection and calls its click handlers directly, answering every message box they open. The
 * constructor builds the source tree with one file at each depth 0, 1 and 2. Dispose closes every
 * opened form, restores the registry value read when the instance was made, and deletes the tree.
 * Open writes the registry before it builds the form, so a test that changes the folder or its
 * files opens a new form to see the change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ADS_Migration_tool;
using Microsoft.Win32;
using Xunit;

//The tests share the registry and the stand-in USB bus, so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    //The migration tool's jobs, through Form1 as Program opens it, on a data folder in a temporary folder.
    public class MigrationToolTests : IDisposable
    {
        /// <summary>
        /// The full key name in the form Registry.GetValue and SetValue take, hive included;
        /// SetDataFolder's delete branch opens the same subkey under Registry.CurrentUser, so the
        /// two must change together.
        /// </summary>
        const string DataRoot = @"HKEY_CURRENT_USER\SOFTWARE\CV Dyn\DataRoot";
        /// <summary>
        /// Read once per test instance, before any test writes, so Dispose can put back what the
        /// machine had; it is null when the value is absent, and Dispose then deletes the value
        /// again.
        /// </summary>
        readonly object SavedPath = Registry.GetValue(DataRoot, "path", null);
        /// <summary>
        /// A random name per test instance keeps tests apart; the zip, the log and the Backup and
        /// Database folders the tool makes all land here beside Data, and Dispose removes the whole
        /// tree.
        /// </summary>
        readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string Source;
        /// <summary>
        /// Holds every form Open makes, including those a test replaces by reopening, so that
        /// Dispose can release them all.
        /// </summary>
        readonly List<Form1> Forms = new List<Form1>();

        public MigrationToolTests()
        {
            Source = Path.Combine(Root, "Data");
            // Creating A\B also creates Data and A; the file at depth 2 is what the migration test
            // uses to see the deeper copy.
            Directory.CreateDirectory(Path.Combine(Source, "A", "B"));
            File.WriteAllText(Path.Combine(Source, "run.txt"), "run");
            File.WriteAllText(Path.Combine(Source, "A", "a.txt"), "a");
            File.WriteAllText(Path.Combine(Source, "A", "B", "b.txt"), "b");
        }

        public void Dispose()
        {
            Forms.ForEach(form => form.Dispose());
            SetDataFolder(SavedPath);
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Both sit in Root, the parent of Data, as the asserted Zip_Path text shows.
        /// </summary>
        string ZipPath { get { return Path.Combine(Root, "backup data.zip"); } }
        string LogPath { get { return Path.Combine(Root, "database migration.log"); } }

        //Names the data folder in the registry as the data-acquisition program does; null removes it.
        static void SetDataFolder(object dataFolder)
        {
            // Registry.SetValue creates the key if needed; the other branch uses CreateSubKey so
            // the key exists, and DeleteValue with false does not throw when the value is already
            // gone.
            if (dataFolder != null)
                Registry.SetValue(DataRoot, "path", dataFolder);
            else
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CV Dyn\DataRoot"))
                    key.DeleteValue("path", false);
        }

        //Opens the tool on a data folder, or on none, and shows it as Application.Run would.
        Form1 Open(string dataFolder)
        {
            SetDataFolder(dataFolder);
            Form1 form = null;
            // Building and showing the form run inside Answering, so a message box opened while
            // the form loads is closed rather than blocking the test.
            Answering(DialogResult.OK, () => { form = new Form1(); form.Show(); });
            Forms.Add(form);
            return form;
        }

        static T Get<T>(Form1 form, string field)
        {
            // A misspelt or renamed field makes GetField return null and this line throw
            // NullReferenceException; a wrong T throws InvalidCastException.
            return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static bool Checked(Form1 form, string checkBox)
        {
            return Get<CheckBox>(form, checkBox).Checked;
        }

        //Clicks a button of the form through its handler, answering every message box it opens;
        //returns the messages.
        static List<string> Click(Form1 form, string handler, DialogResult answer)
        {
            MethodInfo click = typeof(Form1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            // The form itself is passed as sender, with empty EventArgs; an exception from the
            // handler arrives wrapped in TargetInvocationException.
            return Answering(answer, () => click.Invoke(form, new object[] { form, EventArgs.Empty }));
        }

        //Under Mono a message box is a form of its own: a timer on this thread answers each one
        //while action runs.
        static List<string> Answering(DialogResult answer, Action action)
        {
            List<string> messages = new List<string>();
            // Remembers each box already seen, so a box still open on the next tick is neither
            // recorded twice nor answered again.
            HashSet<Form> answered = new HashSet<Form>();
            // A Windows Forms timer ticks through this thread's message loop, so it fires only
            // while action pumps messages, as a modal box does; every 50 ms it looks for new
            // boxes.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList takes a snapshot before any box closes, since closing one changes
                    // Application.OpenForms; answered.Add in the filter both checks and records
                    // each box.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && answered.Add(f)).ToList())
                    {
                        messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        // Setting DialogResult on a modal form closes it and ends its wait with
                        // this answer.
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
                // Runs synchronously; the timer is disposed right after, so a box opened later
                // goes unanswered.
                action();
            }
            return messages;
        }

        [Fact]
        public void OpeningWithNoDataFolderSaysNoMigrationIsNeeded()
        {
            Form1 form = Open(null);

            Assert.Equal("No migration needed", Get<Label>(form, "txtBusy").Text);
            Assert.Contains("new installation", Get<TextBox>(form, "Source_Path").Text);
            Assert.False(Get<Button>(form, "btnStartMigration").Enabled);
        }

        [Fact]
        public void OpeningOnAFolderNotYetMigratedOffersTheMigration()
        {
            Form1 form = Open(Source);

            // The tool shows the folder with a trailing backslash and puts the zip in the data
            // folder's parent.
            Assert.Equal(Source + @"\", Get<TextBox>(form, "Source_Path").Text);
            Assert.Equal(Root + @"\backup data.zip", Get<TextBox>(form, "Zip_Path").Text);
            Assert.True(Checked(form, "cbOldDbpathFound"));
            Assert.False(Checked(form, "cbZipfilefound"));
            Assert.True(Get<Button>(form, "btnStartMigration").Enabled);
            Assert.False(Get<Button>(form, "btnCreateBackup").Visible);

            File.WriteAllText(ZipPath, "an earlier backup");
            // Reopened because the first form was opened before the zip existed; a zip already
            // present counts as a backup made.
            form = Open(Source);
            Assert.True(Checked(form, "cbZipfilefound"));
            Assert.True(Checked(form, "cbCreateBackup"));
        }

        [Fact]
        public void CreateBackupZipsTheDataFolder()
        {
            Form1 form = Open(Source);

            Click(form, "btnCreateBackup_Click", DialogResult.OK);

            // Entries are relative to Data and leave out Data itself; separators are made forward
            // slashes because the archive may hold backslashes, and ordinal order puts upper-case
            // B before lower-case a.
            using (ZipArchive zip = ZipFile.OpenRead(ZipPath))
                Assert.Equal(new[] { "A/B/b.txt", "A/a.txt", "run.txt" }, zip.Entries.Select(entry => entry.FullName.Replace('\\', '/')).OrderBy(name => name, StringComparer.Ordinal));
            Assert.True(Checked(form, "cbCreateBackup"));
            Assert.True(Checked(form, "cbZipfilefound"));
        }

        [Fact]
        public void CreateBackupLeavesAnExistingZipAsItIs()
        {
            // Any content counts: the file need not be a valid archive for the tool to leave it
            // alone.
            File.WriteAllText(ZipPath, "an earlier backup");
            Form1 form = Open(Source);

            Click(form, "btnCreateBackup_Click", DialogResult.OK);

            Assert.Equal("an earlier backup", File.ReadAllText(ZipPath));
            Assert.Equal("Backup already exist", Get<Button>(form, "btnCreateBackup").Text);
        }

        [Fact]
        public void StartMigrationMovesTheDataIntoDatabaseAndReopensMigrated()
        {
            Form1 form = Open(Source);

            // Yes answers the confirmation and every later box, and messages keeps their texts in
            // the order shown.
            List<string> messages = Click(form, "btnStartMigration_Click", DialogResult.Yes);

            Assert.Equal("Migration finished", messages.Last());
            Assert.True(File.Exists(ZipPath));
            // The new folder is made beside Data in Root.
            string database = Path.Combine(Root, "Database");
            Assert.Equal("run", File.ReadAllText(Path.Combine(database, "run.txt")));
            Assert.Equal("a", File.ReadAllText(Path.Combine(database, "A", "a.txt")));
            //At depth 2 each folder goes one level deeper, under a folder of its own name.
            Assert.Equal("b", File.ReadAllText(Path.Combine(database, "A", "B", "B", "b.txt")));
            Assert.Contains("Copying", File.ReadAllText(LogPath));
            // The data is moved, not only copied: Data is gone and reappears whole under
            // Root\Backup.
            Assert.False(Directory.Exists(Source));
            Assert.Equal("b", File.ReadAllText(Path.Combine(Root, "Backup", "Data", "A", "B", "b.txt")));
            // The registry now names the new folder, without a trailing backslash.
            Assert.Equal(Root + @"\Database", Registry.GetValue(DataRoot, "path", null));

            form = Open(Root + @"\Database");
            Assert.False(Get<Button>(form, "btnStartMigration").Enabled);
            Assert.Equal(Get<TextBox>(form, "Source_Path").Text, Get<TextBox>(form, "target_Path").Text);
            foreach (string step in new[] { "cbZipfilefound", "cb_createDatabase", "cb_DatabaseExist", "cb_DatabaseMigrated", "cbMoveDataFinished", "cbNewDbPathReady", "cb_UpdatedAdsPath" })
                Assert.True(Checked(form, step), step);
            Assert.False(Get<Button>(form, "btnCreateBackup").Visible);

            File.Delete(ZipPath);
            // With the zip gone the backup button shows again on a migrated folder, so its
            // visibility follows whether the zip exists.
            Assert.True(Get<Button>(Open(Root + @"\Database"), "btnCreateBackup").Visible);
        }

        [Fact]
        public void StartMigrationGoesNoFurtherWhenTheBackupFails()
        {
            //The data folder named in the registry is gone, as when its drive is not there.
            Directory.Delete(Source, true);
            Form1 form = Open(Source);

            Click(form, "btnStartMigration_Click", DialogResult.Yes);

            Assert.Equal("Backup failed", Get<Button>(form, "btnCreateBackup").Text);
            // Root is empty: no zip, log, Database or Backup was made, so the failed backup
            // stopped every later step.
            Assert.Empty(Directory.GetFileSystemEntries(Root));
        }

        [Fact]
        public void AMigrationThatFailsToMoveTheOldDataCanBeRunAgain()
        {
            //A file named Backup stands where the old data is to go.
            File.WriteAllText(Path.Combine(Root, "Backup"), "");
            Form1 form = Open(Source);

            Click(form, "btnStartMigration_Click", DialogResult.Yes);

            // No log is left behind, and as the last test shows a log would block a new run; the
            // reopened form's enabled button confirms the folder can be migrated again.
            Assert.False(File.Exists(LogPath));
            Assert.True(Directory.Exists(Source));
            Assert.Equal(Source, Registry.GetValue(DataRoot, "path", null));
            Assert.True(Get<Button>(Open(Source), "btnStartMigration").Enabled);
        }

        [Fact]
        public void StartMigrationAnsweredNoLeavesEverythingAsItWas()
        {
            Form1 form = Open(Source);

            Click(form, "btnStartMigration_Click", DialogResult.No);

            // Root holds only Data: answering No comes before any zip, log or folder is made.
            Assert.Equal(new[] { Source }, Directory.GetFileSystemEntries(Root));
            Assert.Equal(Source, Registry.GetValue(DataRoot, "path", null));
        }

        [Fact]
        public void AnExistingMigrationLogStopsASecondMigration()
        {
            File.WriteAllText(LogPath, "");
            // A log present when the form opens disables the start button.
            Assert.False(Get<Button>(Open(Source), "btnStartMigration").Enabled);

            File.Delete(LogPath);
            Form1 form = Open(Source);
            // Written after opening, so the button is enabled and the handler itself must find the
            // log and stop.
            File.WriteAllText(LogPath, "");
            List<string> messages = Click(form, "btnStartMigration_Click", DialogResult.Yes);

            Assert.Contains("Data has already been migrated to new structure.", messages);
            // GetFileSystemEntries would throw if Database did not exist, so the folder is made
            // and then left empty: the log check comes before any copying.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Root, "Database")));
            Assert.True(Directory.Exists(Source));
            Assert.Equal(Source, Registry.GetValue(DataRoot, "path", null));
        }
    }
}
