/*
 * Moves run data from the folder named in the registry DataRoot path value into a sibling Database
 * folder, and tracks each step with read-only check boxes. The constructor reads the registry and
 * judges from existing files and folders how far an earlier run got. The start button then zips
 * the source, copies it recursively into the new folder while logging through Console, moves the
 * source under Backup, and finally writes the new path back to the registry. The static fields
 * sourcePath, TargetRootPath and TargetPath carry paths from the instance handlers to the static
 * helpers, so they must be set before those helpers run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ADS_Migration_tool
{
    public partial class Form1 : Form
    {
        
        /// <summary>
        /// Old data folder, set from the registry in the constructor or from the folder dialog, and
        /// read by the static copy and move helpers.
        /// </summary>
        static string sourcePath;
        /// <summary>
        /// Backup archive path, always placed in TargetRootPath, the parent of sourcePath.
        /// </summary>
        string zipfilePath;

        /// <summary>
        /// Parent directory of sourcePath; the Database folder, the Backup folder, the zip and the
        /// migration log all live here.
        /// </summary>
        static string TargetRootPath;
        /// <summary>
        /// New data folder, TargetRootPath plus Database; it stays null until the migration handler
        /// sets it, so StartMigration, MoveOldDatabase and UpdateADSPath depend on that handler
        /// running first.
        /// </summary>
        static string TargetPath;
        /// <summary>
        /// Recursion depth shared by CopyAll and ProcessDirectory; each call raises it on entry and
        /// lowers it on exit, so the first call runs at 1.
        /// </summary>
        static int DirLevel;

        Boolean HasAdminRights;
        /// <summary>
        /// Asks whether the current Windows identity holds the built-in Administrators role; any
        /// exception gives false, so a failed query counts as not admin.
        /// </summary>
        public bool IsUserAdministrator()
        {
            //bool value to hold our return value
            bool isAdmin;

            WindowsIdentity user = null;
            try
            {
                //get the currently logged in user
                user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                isAdmin = false;
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            finally
            {
                // The identity is disposed on every path, including after a failed role check.
                if (user != null)
                    user.Dispose();
            }
            return isAdmin;
        }

        /// <summary>
        /// Rebuilds the progress display from what is on disk, so reopening the tool after a
        /// partial or complete run shows the steps already done.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            // Replaces the title set in InitializeComponent.
            this.Text = "Ixvelia migration tool V1.03";

            try
            {
                HasAdminRights = IsUserAdministrator();
                if (HasAdminRights == false)
                {
                    MessageBox.Show("You need to run the program with Admin rights");
                    this.Close();
                }
                // Null when the key or value is absent, which selects the new-installation branch
                // below.
                sourcePath = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\CV Dyn\DataRoot", "path", null);
                if (sourcePath != null)
                {
                    // The trailing backslash is only for display; sourcePath keeps none, so
                    // GetDirectoryName below gives its parent, for example C:\Run\Data gives
                    // C:\Run.
                    Source_Path.Text = sourcePath+@"\";

                    if (Directory.Exists(sourcePath))
                    {
                        this.cbOldDbpathFound.Checked = true;
                    }

                    TargetRootPath = Path.GetDirectoryName(sourcePath);
                    // This zip name carries no date, unlike the one built after a folder is
                    // picked, so on restart only this fixed name is detected.
                    Zip_Path.Text = zipfilePath = TargetRootPath + @"\backup data.zip";
                    if (File.Exists(zipfilePath))
                    {
                        this.cbCreateBackup.Checked = true;
                        this.cbZipfilefound.Checked = true;
                    }
                    else
                        btnCreateBackup.Visible = true;
                    btnFindFolder.BackColor = Color.Lime;


                    // The log is created when a migration starts and removed when its copy or move
                    // fails, so its presence marks a run as finished or cut off.
                    if (File.Exists(TargetRootPath + @"\database migration.log"))
                    {
                        cb_DatabaseMigrated.Checked = true;
                    }

                    // A source path containing Database, or an existing log, is treated as already
                    // migrated: later steps are shown as done and the start button is disabled.
                    // Contains is case-sensitive and matches anywhere in the path.
                    if (sourcePath.Contains("Database") || cb_DatabaseMigrated.Checked)
                    {
                        if (cbZipfilefound.Checked)
                            btnCreateBackup.Enabled = false;

                        if (File.Exists(TargetRootPath + @"\database migration.log"))
                        {
                            cb_DatabaseMigrated.Checked = true;
                        }
                        btnStartMigration.Enabled = false;
                        // Source and target show the same folder because the registry already
                        // points at the new one.
                        target_Path.Text = Source_Path.Text;
                        if (Directory.Exists(sourcePath))
                        {
                            cb_createDatabase.Checked = true;
                            cb_DatabaseExist.Checked = true;
                        }
                        
                        // Checked without reading the registry; reaching this branch is taken as
                        // proof that the path was updated.
                        cb_UpdatedAdsPath.Checked = true;
                        if (Directory.Exists(TargetRootPath + @"\Backup"))
                        {
                            cbMoveDataFinished.Checked = true;
                        }
                        if (Directory.Exists(TargetRootPath + @"\Database"))
                        {
                            cbNewDbPathReady.Checked = true;
                        }
                    }
                    else
                    {
                        // No earlier run, so the backup is left to the start button, which calls
                        // the backup handler itself.
                        btnCreateBackup.Visible = false;
                    }

                }
                else
                {
                    btnStartMigration.Enabled = false;
                    txtBusy.Visible = true;
                    txtBusy.Text = "No migration needed";
                    Source_Path.Text = "It seems that this is a new installation. You can close this application and start ADS";
                    Source_Path.BackColor = Color.Orange;
                    this.ActiveControl = btnStartMigration;
                }
            }
            catch (Exception e)
            {
                // A failure while inspecting the disk is only shown; the form still opens.
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Picks the old data folder by hand and derives the root and zip paths from it the same
        /// way the constructor does.
        /// </summary>
        private void btnFindFolder_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                sourcePath = Source_Path.Text = folderBrowserDialog1.SelectedPath;
                TargetRootPath = Path.GetDirectoryName(Source_Path.Text);
                // Today's date is added in the current culture's short date format, its slashes
                // turned into dashes so that the date stays part of the file name.
                Zip_Path.Text = zipfilePath = TargetRootPath + @"\backup data" + DateTime.Today.ToShortDateString().Replace('/', '-') + ".zip";
                btnFindFolder.BackColor = Color.Lime;
            }
        }

        /// <summary>
        /// Zips the whole source folder to zipfilePath unless a file already exists there; an
        /// existing file is left untouched and counted as the backup. A zip that fails is removed.
        /// </summary>
        private void btnCreateBackup_Click(object sender, EventArgs e)
        {
            try
            {
                //source_path = old data structure   target_path = new data structure
                Cursor.Current = Cursors.WaitCursor;
                
               
                btnCreateBackup.Text = "Busy with backup...";
                btnCreateBackup.BackColor = Color.Orange;
                // Refresh repaints at once, because the zip runs on the UI thread and no paint
                // messages are handled until it returns.
                btnCreateBackup.Refresh();
                txtBusy.Text = "Busy with backup...";
                txtBusy.BackColor = Color.Orange;
                txtBusy.Refresh();

                if (!File.Exists(zipfilePath))
                {
                    // The archive holds the folder's contents without the folder itself as a root
                    // entry; CreateFromDirectory fails if the destination exists, hence the check
                    // above.
                    ZipFile.CreateFromDirectory(sourcePath, zipfilePath);
                    Zip_Path.Text = zipfilePath;
                    btnCreateBackup.Text = "Backup ready";
                    btnCreateBackup.BackColor = Color.Lime;
                    this.cbCreateBackup.Checked = true;
                    this.cbZipfilefound.Checked = true;
                    txtBusy.Text = "Backup ready";
                    txtBusy.BackColor = Color.Lime;
                    txtBusy.Refresh();
                }
                else
                {
                    btnCreateBackup.Text = "Backup already exist";
                    btnCreateBackup.BackColor = Color.Lime;
                    this.cbZipfilefound.Checked = true;
                }
                Cursor.Current = Cursors.Default;
            }
            catch (Exception bp_ex)
            {
                Cursor.Current = Cursors.Default;
                // CreateFromDirectory makes the file before it reads the folder, so a failed zip
                // would later pass for a backup.
                if (File.Exists(zipfilePath)) File.Delete(zipfilePath);
                btnCreateBackup.Text = "Backup failed";
                btnCreateBackup.BackColor = Color.Red;
                txtBusy.Text = "Backup failed";
                MessageBox.Show(bp_ex.Message);
            }
        }

        #region migration execution
        /// <summary>
        /// Runs the migration in a fixed order: backup, Database folder, logged copy, move old data
        /// to Backup, registry update. The log file is the guard that stops a second run.
        /// </summary>
        private void btnStartMigration_Click(object sender, EventArgs e)
        {
            StreamWriter log = null;

            try
            {
                if (MessageBox.Show("Are you sure you want to migrate your datastructure\nto be used in ADS V8 and higher?", "Migration tool", MessageBoxButtons.YesNo) == DialogResult.No) return;

                //source_path = old data structure   target_path = new data structure
                txtBusy.Visible = true;
                // Called directly so the backup always comes before the copy; an existing zip is
                // reused.
                btnCreateBackup_Click(sender, e);
                // Without a backup nothing is copied or moved.
                if (!File.Exists(zipfilePath)) return;

                Cursor.Current = Cursors.WaitCursor;

                //Create database folder
                TargetPath = TargetRootPath + @"\Database";
                // TargetPath is first assigned just above, so every later step relies on this
                // point being reached.
                target_Path.Text = TargetPath;
                if (!Directory.Exists(TargetPath))
                {
                    Directory.CreateDirectory(TargetPath);
                    cb_createDatabase.Checked = true;
                }

                if (Directory.Exists(TargetPath))
                {

                    cb_DatabaseExist.Checked = true;
                    if (File.Exists(TargetRootPath + @"\database migration.log"))
                    {
                        cb_DatabaseMigrated.Checked = true;
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show("Data has already been migrated to new structure.");
                    }
                    else
                    {

                        FileStream fs;
                        // FileMode.Create would truncate an existing file, but this branch runs
                        // only when none exists.
                        fs = new FileStream(TargetRootPath + @"\database migration.log", FileMode.Create);
                        log = new StreamWriter(fs) { AutoFlush = true };
                        // Redirecting Console sends every Console.WriteLine in CopyAll to the log;
                        // AutoFlush writes each line immediately.
                        Console.SetOut(log);

                        txtBusy.Text = "Migrating data...";
                        txtBusy.BackColor = Color.Orange;
                        txtBusy.Refresh();
                        btnStartMigration.BackColor = Color.Orange;
                        StartMigration();
                        btnStartMigration.BackColor = Color.Lime;
                        cb_DatabaseMigrated.Checked = true;
                        log.Close();
                        fs.Close();

                        cb_UpdatedAdsPath.Checked = true;
                        cbNewDbPathReady.Checked = true;

                        txtBusy.Text = "Move data to backup...";
                        txtBusy.Refresh();

                        // Runs only after StartMigration returns, so the old folder stays in place
                        // if the copy throws.
                        MoveOldDatabase();
                        cbMoveDataFinished.Checked = true;
                        txtBusy.Text = "Migration ready!";
                        txtBusy.BackColor = Color.Lime;
                        btnStartMigration.Enabled = false;

                        Cursor.Current = Cursors.Default;

                        MessageBox.Show("Migration finished");

                        // The registry changes last, so an exception in any earlier step leaves
                        // the application pointing at the old path.
                        UpdateADSPath();
                        // Console output is discarded from here on.
                        Console.SetOut(TextWriter.Null);
                    }
                }
                Cursor.Current = Cursors.Default;
            }
            catch (Exception bp_ex)
            {
                Cursor.Current = Cursors.Default;
                // A copy or move that failed takes its log away again, so the migration can be
                // run once more; Console no longer writes to it.
                if (log != null)
                {
                    Console.SetOut(TextWriter.Null);
                    log.Close();
                    File.Delete(TargetRootPath + @"\database migration.log");
                }
                MessageBox.Show(bp_ex.ToString());
            }
        }

        /// <summary>
        /// Copies sourcePath into TargetPath, but only when the target folder exists; otherwise it
        /// does nothing.
        /// </summary>
        public static void StartMigration()
        {
            DirectoryInfo source = new DirectoryInfo(sourcePath);
            DirectoryInfo target = new DirectoryInfo(TargetPath);

            if (Directory.Exists(TargetPath))
            {
                CopyAll(source, target);
            }
        }

        /// <summary>
        /// Copies the files of source into target, then recurses into each subfolder. It returns at
        /// once when both paths match ignoring case, so a folder is never copied onto itself.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if (source.FullName.ToLower() == target.FullName.ToLower())
            {
                return;
            }

            // Raised before any work, so the first call runs at level 1 and its subfolders at 2.
            DirLevel++;

            // Log when the target directory does not exist.
            if (Directory.Exists(target.FullName) == false)
            {
                Console.WriteLine(@"Create dir {0}\{1}", target.FullName);
            }
            // Copy each file into it's new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                Console.WriteLine(@"Copying {0}\{1}", target.FullName, fi.Name);
                // Overwrite is true, so rerunning replaces files that were already copied.
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {

                // CreateSubdirectory returns the existing folder when it is already there.
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);

                Console.WriteLine("DirLevel: {0}: {1}", DirLevel, diSourceSubDir.Name);
                // At depth 2 each subfolder goes one level deeper, under a folder of its own name:
                // with sourcePath\A\B, the files of B land in TargetPath\A\B\B, and TargetPath\A\B
                // holds only that inner folder.
                if (DirLevel ==2)
                {
                    nextTargetSubDir = target.CreateSubdirectory(nextTargetSubDir.Name + "\\" + diSourceSubDir.Name);
                }

                CopyAll(diSourceSubDir, nextTargetSubDir);
            }

            // Lowered on the way out, so sibling folders are handled at the same level.
            DirLevel--;
        }

        /// <summary>
        /// Writes TargetPath into the same registry value the constructor reads, so on the next
        /// start the path contains Database and the migrated branch is taken.
        /// </summary>
        private void UpdateADSPath()
        {
            try
            {
                if (TargetPath.Length > 0)
                    Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\CV Dyn\DataRoot", "path", TargetPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Moves the whole old folder to TargetRootPath\Backup\Data, and CreateSubdirectory makes
        /// Backup if needed. If Backup\Data already exists nothing is moved. MoveTo needs the same
        /// volume, which holds because Backup is a sibling of the source.
        /// </summary>
        public static void MoveOldDatabase()
        {
            DirectoryInfo source = new DirectoryInfo(sourcePath);
            DirectoryInfo targetroot = new DirectoryInfo(TargetRootPath);
            DirectoryInfo target = targetroot.CreateSubdirectory("Backup");

            if (!Directory.Exists(target.FullName + "\\" + "Data"))
            {
                source.MoveTo(target.FullName+"\\" + "Data");
            }
        }

        /// <summary>
        /// Writes every subfolder below targetDirectory to Console, depth first, each prefixed with
        /// its level from DirLevel; an exception is shown in a message box.
        /// </summary>
        public static void ProcessDirectory(string targetDirectory)
        {
            Form1 f1 = new Form1();
            try
            {

                DirLevel++;

                foreach (string subdirectory in Directory.GetDirectories(targetDirectory, "*", SearchOption.TopDirectoryOnly))
                {
                    string EntityName = subdirectory;
                    Console.WriteLine(DirLevel.ToString()+":" +EntityName);

                    ProcessDirectory(subdirectory);
                }
                DirLevel--;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        #endregion


    }
}
