/*
 * Switches logging for each component on or off by which file exists in a shared data folder: an
 * empty <base>.log means on, and a <base>.txt holding instructions means off. The constructor
 * prepares the folder, the ini files and the placeholder files, sets the first check marks, then
 * starts a five-second timer that keeps the tree's check marks in step with the files on disk.
 * Toggling a tree node creates or deletes the matching files, and the level combo box writes one
 * LOGGING= value into every ini file. Two buttons pack logs, ini files, the backup folder and
 * gathered system information into a zip, and one of them also opens a mail with the zip attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;



namespace ZenriDor
{
    /// <summary>
    /// All paths are absolute strings built once in the constructor and only read afterwards; apart
    /// from the check marks and one flag, the files on disk are the only state, and they persist
    /// between runs.
    /// </summary>
    public class ZenriDor : Form
    {
        //Log paths, this values must not be changed
        private readonly string  logFilePath            ;
        /// <summary>
        /// Set the first time one of the two conflicting processes is seen, so the timer shows its
        /// warning box at most once; nothing resets it.
        /// </summary>
        private          bool    cw_falcon_msgbox       ;
        /// <summary>
        /// The four level strings are written verbatim after LOGGING= in the ini files; the combo
        /// box text picks one, and any other text falls back to the Standard string.
        /// </summary>
        private readonly string  logLevelError          ;
        private readonly string  logLevelStandard       ;
        private readonly string  logLevelHigh           ;
        private readonly string  logLevelFull           ;
        /// <summary>
        /// Multi-line instruction text written into each SDK placeholder .txt file when neither its
        /// .txt nor its .log exists at start.
        /// </summary>
        private readonly string  sdkTxtText             ;
        /// <summary>
        /// Shorter instruction text for interface placeholders; the check handler also writes it
        /// into the .txt of every base it unchecks, whatever node that base belongs to.
        /// </summary>
        private readonly string  txtText                ;
        /// <summary>
        /// Base paths without extension; several entries can share one tree node, four for CL and
        /// two for GIGE, and the suffix of each entry decides its node.
        /// </summary>
        private readonly string[]ifLogPathList          ; 
        /// <summary>
        /// All four SDK base paths belong to the single SDK root node, which switches them
        /// together.
        /// </summary>
        private readonly string[]sdkLogPathList         ; 
        private readonly string  adaptorLogPath         ; 
        private readonly string  recorderLogPath        ;
        /// <summary>
        /// Seven ini files against eleven interface log bases: the two lists are not paired by
        /// index, and each ini file is handled on its own.
        /// </summary>
        private readonly string[]ifIniFileList          ;
        private readonly string  adaptorIniFile         ;
        private readonly string  recorderIniFile        ;

        /// <summary>
        /// Static, so it belongs to the type rather than to the form; it is created and started
        /// once at the end of the constructor.
        /// </summary>
        private static  System.Windows.Forms.Timer checkLogTimer;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btn_clear;
        private System.Windows.Forms.Button btn_supportFile;
        private System.Windows.Forms.Button btn_explore;
        private System.Windows.Forms.Button btn_supportMail;
        private System.Windows.Forms.ComboBox logLevel_cbx;
        private System.Windows.Forms.Label logLevel_lbl;
        private System.Windows.Forms.Label logging_lbl;
        private StateTreeView logging_tv;

        /// <summary>
        /// InitializeComponent must run first, because the later steps fill logging_tv and set
        /// logLevel_cbx, and the level handler must already be wired when Standard is selected.
        /// </summary>
        public ZenriDor()
        {
            InitializeComponent();
            // The trailing backslash matters: every other path is built by plain string
            // concatenation, so logFilePath + "SC2_usb" yields a file directly inside the folder
            // without a separator of its own.
            logFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"sysalio\");
            if (!Directory.Exists(logFilePath))
            {
                Directory.CreateDirectory(logFilePath);

            }
            // Probes by creating and deleting a temporary file; throwIfFails is false, so a
            // failure returns false instead of throwing.
            if (!IsDirectoryWritable(logFilePath, false))
            {
                MessageBox.Show("No write access to log file folder", "Access Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Application.Exit();
            }
            // Backup dir in logFilePath
            string backupDir = Path.Combine(logFilePath, @"logbackup\");
            // The backup folder has to exist because both support-file handlers list it with
            // Directory.GetFiles, which throws on a missing folder.
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);

            }

            //Logfiles
            logging_tv.Nodes.Add("SDK", "sysalio.sdk logging");
            // The keys given here, not the display texts, are what every handler looks nodes up
            // by, so a changed key must be changed in the timer, the check handler and the clear
            // handler too.
            logging_tv.Nodes.Add("RECORDER", "sysalio.recorder logging");
            logging_tv.Nodes.Add("MATLAB", "sysalio.matlab adaptor logging");
            logging_tv.Nodes.Add("IF", "sysalio.interface logging");
            // Child keys under IF; the timer, the constructor and the clear handler map interface
            // log files to these children by the suffix of the base path.
            logging_tv.Nodes["IF"].Nodes.Add("FW", "FireWire");
            logging_tv.Nodes["IF"].Nodes.Add("CL", "Camera Link");
            logging_tv.Nodes["IF"].Nodes.Add("CLHS", "Camera Link HS");
            logging_tv.Nodes["IF"].Nodes.Add("USB", "USB");
            logging_tv.Nodes["IF"].Nodes.Add("USB3", "USB3");
            logging_tv.Nodes["IF"].Nodes.Add("GIGE", "GigE");
            logging_tv.Nodes["IF"].Nodes.Add("GenICam", "GenICam");

            // Base paths carry no extension; .log or .txt is appended at each use, and .ini files
            // get their own full names.
            adaptorLogPath = logFilePath + @"sc2_imaq_adaptor";
            adaptorIniFile = logFilePath + @"sc2_imaq_adaptor_param.ini"; 
            
            recorderLogPath= logFilePath + @"SYSALIO_Recorder";
            recorderIniFile= logFilePath + @"SYSALIO_Recorder_param.ini";
            
            sdkLogPathList = new string[] { logFilePath + @"SC2_Cam"
                                          , logFilePath + @"SYSALIO_Conv"
                                          , logFilePath + @"SYSALIO_CDlg"
                                          , logFilePath + @"SC2_Dlg" };

            ifLogPathList = new string[] {logFilePath +  @"SC2_1394",
                                              logFilePath + @"SC2_Cl_mtx",
                                              logFilePath + @"SC2_Cl_nat",
                                              logFilePath + @"SC2_Cl_me4",
                                              logFilePath + @"SC2_Cl_ser",
                                              logFilePath + @"sc2_GigE",
                                              logFilePath + @"SC2_Gige2",
                                              logFilePath + @"SC2_usb",
                                              logFilePath + @"SC2_usb3",
                                              logFilePath + @"SC2_clhs",
                                              logFilePath + @"sc2_genicam"};

            ifIniFileList = new string[] {logFilePath +  @"sc2_fw_param.ini",
                                              logFilePath + @"sc2_cl_param.ini",
                                              logFilePath + @"SC2_gige_param.ini",
                                              logFilePath + @"sc2_usb3_param.ini",
                                              logFilePath + @"SC2_usb_param.ini",
                                              logFilePath + @"sc2_clhs_param.ini",
                                              logFilePath + @"sc2_genicam_param.ini" };

            logLevelError       = @"0x0000FC01";
            logLevelStandard    = @"0x0000FC03";
            logLevelHigh        = @"0x0000FC0B";
            logLevelFull        = @"0x0000FFFF";
            txtText = @"Logging info: Rename this file to {0}.log in order to enable logging.\r\n";
            txtText += @"              Logging consumes time and should not be enabled permanently.";

            sdkTxtText  = @"Logging info: Rename this file to {0}.log, in order to enable logging.\r\n";
            sdkTxtText += @"              Logging consumes time and should not be enabled permanently.\r\n"; 
            sdkTxtText += @"              {0}.log will be overwritten at startup of a session.\r\n";
            sdkTxtText += @"              If you like to have more than one session logged, rename this file\r\n";
            sdkTxtText += @"              to {0}_a.log. If both exist {0}_a.log will be used.\r\n";
            sdkTxtText += @"              Create a file {0}.ini with the following parameters:\r\n";
            sdkTxtText += @"              flush=1     (default=0, avoids a logfile close/open during write operation\r\n";
            sdkTxtText += @"                          This will be faster than flush=0, but the most recent data is\r\n";
            sdkTxtText += @"                          still in the cache of the system and thus the file is not current.\r\n";
            sdkTxtText += @"              usethread=1 (default=0, uses a thread to write the logging data\r\n";
            sdkTxtText += @"                          This avoids blocking of the thread calling the write operation.\r\n";
            sdkTxtText += @"                          This will be faster than usethread=0, but the most recent data is\r\n";
            sdkTxtText += @"                          still buffered in logging buffers and thus the file is not current.";
            
            // Everything that touches files sits in one try: the first failing step skips all
            // later ones, including the initial check marks, only the exception record is written,
            // and the timer below still starts.
            try
            {

                // Content for a fresh ini file: a [Logging] section header, then LOGGING= followed
                // by the Standard string and a blank line.
                string iniText = "[Logging]\r\n" +
                @"LOGGING=" + logLevelStandard + "\r\n\r\n";


                //Ini Files
                foreach (string currentIniFile in ifIniFileList)
                {
                    // Missing ini files are created with full access; existing ones keep their
                    // other lines and only have their LOGGING= line set, so every start resets the
                    // level to Standard.
                    if (!File.Exists(currentIniFile))
                    {
                        createFileFullAccess(currentIniFile, iniText);
                    }
                    else
                    {
                        AdaptLogLevel(currentIniFile, logLevelStandard);
                    }
                }

                if (!File.Exists(recorderIniFile))
                {
                    createFileFullAccess(recorderIniFile, iniText);
                }
                else
                {
                    AdaptLogLevel(recorderIniFile, logLevelStandard);
                }
                if (!File.Exists(adaptorIniFile))
                {
                    createFileFullAccess(adaptorIniFile, iniText);
                }
                else
                {
                    AdaptLogLevel(adaptorIniFile, logLevelStandard);
                }
                // Setting the selection raises SelectedIndexChanged, already wired in
                // InitializeComponent, so OnLogLevel_cbx_SelectedIndexChanged runs right now and
                // writes the Standard level to all ini files a second time.
                logLevel_cbx.SelectedItem = @"Standard";

                //Txt Files

                foreach (string currentIfLogPathList in ifLogPathList)
                {
                    // A placeholder .txt is written only when neither form exists, so a .log left
                    // from an earlier run keeps that logging switched on across restarts.
                    if (!File.Exists(currentIfLogPathList + ".txt") && !File.Exists(currentIfLogPathList + ".log"))
                    {
                        createFileFullAccess(currentIfLogPathList + ".txt", txtText);
                    }
                }

                foreach (string currentSdkLogPathList in sdkLogPathList)
                {
                    if (!File.Exists(currentSdkLogPathList + ".txt") && !File.Exists(currentSdkLogPathList + ".log"))
                    {
                        createFileFullAccess(currentSdkLogPathList + ".txt", sdkTxtText);
                    }
                }


                // Recorder and adaptor placeholders follow the same rule but receive the ini text
                // as their content.
                if (!File.Exists(recorderLogPath + ".txt") && !File.Exists(recorderLogPath + ".log"))
                {
                    createFileFullAccess(recorderLogPath + ".txt", iniText);

                }
                if (!File.Exists(adaptorLogPath + ".txt") && !File.Exists(adaptorLogPath + ".log"))
                {
                    createFileFullAccess(adaptorLogPath + ".txt", iniText);
                }

                //Activate checkboxes for existing logfiles
                if (File.Exists(adaptorLogPath + ".log"))
                {
                    // At start the check marks are only ever set to true; nodes begin unchecked,
                    // so a missing .log simply leaves its node clear.
                    logging_tv.Nodes["MATLAB"].Checked = true;
                }
                if (File.Exists(recorderLogPath + ".log"))
                {
                    logging_tv.Nodes["RECORDER"].Checked = true;
                }
                // One existing .log among the four SDK bases is enough to check the SDK node, and
                // break ends the search there.
                foreach (string currentSdkLogPathList in sdkLogPathList)
                {
                    if (File.Exists(currentSdkLogPathList + ".log"))
                    {
                        logging_tv.Nodes["SDK"].Checked = true;
                        break;
                    }
                }
                foreach (string currentIfLogPathList in ifLogPathList)
                {
                    if (File.Exists(currentIfLogPathList + ".log"))
                    {
                        // Matching uses EndsWith, which is case-sensitive, so each suffix must be
                        // spelled exactly as in ifLogPathList; SC2_usb3 does not end with SC2_usb,
                        // so the USB and USB3 branches never claim each other's file.
                        if (currentIfLogPathList.EndsWith("SC2_1394"))
                        {
                            logging_tv.Nodes["IF"].Nodes["FW"].Checked = true;
                        }
                        else if (currentIfLogPathList.EndsWith("SC2_Cl_mtx") || currentIfLogPathList.EndsWith("SC2_Cl_nat") || currentIfLogPathList.EndsWith("SC2_Cl_me4") || currentIfLogPathList.EndsWith("SC2_Cl_ser"))
                        {
                            logging_tv.Nodes["IF"].Nodes["CL"].Checked = true;
                        }
                        else if(currentIfLogPathList.EndsWith("SC2_clhs"))
                        {
                            logging_tv.Nodes["IF"].Nodes["CLHS"].Checked = true;
                        }
                        else if(currentIfLogPathList.EndsWith("sc2_GigE") || currentIfLogPathList.EndsWith("SC2_Gige2"))
                        {
                            logging_tv.Nodes["IF"].Nodes["GIGE"].Checked = true;

                        }
                        else if (currentIfLogPathList.EndsWith("SC2_usb"))
                        {
                            logging_tv.Nodes["IF"].Nodes["USB"].Checked = true;
                        }
                        else if (currentIfLogPathList.EndsWith("SC2_usb3"))
                        {
                            logging_tv.Nodes["IF"].Nodes["USB3"].Checked = true;
                        }
                        else if (currentIfLogPathList.EndsWith("sc2_genicam"))
                        {
                            logging_tv.Nodes["IF"].Nodes["GenICam"].Checked = true;
                        }

                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure is appended to the error text file, and the form still opens with
                // whatever state was reached.
                writeExceptionToFile(ex);
            }

            //Timer that checks the log files every 5 seconds
            checkLogTimer = new System.Windows.Forms.Timer();
            // A Windows Forms timer raises Tick on the UI thread, so OnTimedEvent may set check
            // marks on the tree directly.
            checkLogTimer.Tick += new EventHandler(OnTimedEvent);
            checkLogTimer.Interval = 5000; //ms
            checkLogTimer.Enabled = true;
        }

        /// <summary>
        /// Polls the disk on every tick and sets each node's check mark to match the files in both
        /// directions, so .log files created or deleted by other programs show up within about five
        /// seconds; it also shuts the tool down when one of two named processes is running.
        /// </summary>
        private void OnTimedEvent(Object source, EventArgs e)
        {
            try
            {
                //Activate checkboxes for existing logfiles
                if (File.Exists(adaptorLogPath + ".log"))
                {
                    logging_tv.Nodes["MATLAB"].Checked = true;
                }
                else
                {
                    logging_tv.Nodes["MATLAB"].Checked = false;
                }
                if (File.Exists(recorderLogPath + ".log"))
                {
                    logging_tv.Nodes["RECORDER"].Checked = true;
                }
                else
                {
                    logging_tv.Nodes["RECORDER"].Checked = false;

                }
                // The flag is gathered over all four SDK bases first, so the SDK node is written
                // once, true if any of its .log files exists.
                bool sdk_node_checked = false;
                foreach (string currentSdkLogPathList in sdkLogPathList)
                {
                    if (File.Exists(currentSdkLogPathList + ".log"))
                    {
                        sdk_node_checked = true;
                        break;
                    }
                }
                logging_tv.Nodes["SDK"].Checked = sdk_node_checked;
                   
                foreach (string currentIfLogPathList in ifLogPathList)
                {
                    //set to false an enable only if file exist
                    bool fileExist = false;
                    // fileExist starts false for each base path and is written to its mapped node
                    // for every entry, not only for existing files, so a deleted .log clears its
                    // mark on the next tick.
                    if (File.Exists(currentIfLogPathList + ".log"))
                    {
                        fileExist = true;
                    }

                    if (currentIfLogPathList.EndsWith("SC2_1394"))
                    {
                        logging_tv.Nodes["IF"].Nodes["FW"].Checked = fileExist;
                    }
                    else if (currentIfLogPathList.EndsWith("SC2_Cl_mtx") || currentIfLogPathList.EndsWith("SC2_Cl_nat") || currentIfLogPathList.EndsWith("SC2_Cl_me4") || currentIfLogPathList.EndsWith("SC2_Cl_ser"))
                    {
                        logging_tv.Nodes["IF"].Nodes["CL"].Checked = fileExist;
                    }
                    else if (currentIfLogPathList.EndsWith("SC2_clhs"))
                    {
                        logging_tv.Nodes["IF"].Nodes["CLHS"].Checked = fileExist;
                    }
                    else if (currentIfLogPathList.EndsWith("sc2_GigE") || currentIfLogPathList.EndsWith("SC2_Gige2"))
                    {
                        logging_tv.Nodes["IF"].Nodes["GIGE"].Checked = fileExist;

                    }
                    else if (currentIfLogPathList.EndsWith("SC2_usb"))
                    {
                        logging_tv.Nodes["IF"].Nodes["USB"].Checked = fileExist;
                    }
                    else if (currentIfLogPathList.EndsWith("SC2_usb3"))
                    {
                        logging_tv.Nodes["IF"].Nodes["USB3"].Checked = fileExist;
                    }
                    else if (currentIfLogPathList.EndsWith("sc2_genicam"))
                    {
                        logging_tv.Nodes["IF"].Nodes["GenICam"].Checked = fileExist;
                    }
                }
                //Cannot use camware or falcon, because this reqiures the advanced camera log!!!
                Process[] pCamwareName = Process.GetProcessesByName("sysalio.camware");
                // GetProcessesByName takes names without the .exe extension and returns an empty
                // array when no such process runs.
                Process[] pFalconEXtraName = Process.GetProcessesByName("eXtra");
                // The flag is set before the modal box appears; the timer keeps ticking while the
                // box is open, and the flag stops those ticks from opening further boxes.
                if (pCamwareName.Length != 0 && !cw_falcon_msgbox)
                {
                    cw_falcon_msgbox = true;
                    MessageBox.Show("sysalio.logging cannot be used in parallel with sysalio.camware\nPlease use sysalio.camware built in logging", "sysalio.logging", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    Application.Exit();
                }
                else if (pFalconEXtraName.Length != 0 && !cw_falcon_msgbox)
                {
                    cw_falcon_msgbox = true;
                    MessageBox.Show("sysalio.logging cannot be used in parallel with Falcon eXtra\nPlease use Falcon eXtra built in logging", "sysalio.logging", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    Application.Exit();
                }
            }  
            catch(Exception ex)
            {
                // Failures on a tick are only recorded; the timer stays enabled and the next tick
                // tries again.
                writeExceptionToFile(ex);
            }
        }

        /// <summary>
        /// Wired to AfterSelect but empty, so selecting a node has no effect beyond the highlight.
        /// </summary>
        private void OnLogging_tv_AfterSelectChanged(object sender, TreeViewEventArgs e)
        {
        }

        //
        //OnAfterCheck will be called by click of the checkbox ond by the tree view for each CHILD node only!!!!!
        //
        private void OnLogging_tv_AfterCheckCheckedChanged(object sender, TreeViewEventArgs e)
        {

            // Turns the toggled node into a list of base paths and then creates or removes the
            // matching files; the SDK and IF root nodes take their whole lists, each interface
            // child only its own files.
            TreeNode _node = e.Node;

            // Stays empty for a node that matches no branch below, and then neither loop does
            // anything.
            List<string> stringItems = new List<string>();

            // Nodes are compared by reference with the lookups by key, so the keys set up in the
            // constructor decide which branch runs.
            if (_node == logging_tv.Nodes["SDK"])
            {
                foreach (string currentItem in sdkLogPathList)
                {
                        stringItems.Add(currentItem);
                }

            }
            else if (_node == logging_tv.Nodes["RECORDER"])
            {
                stringItems.Add(recorderLogPath);
            }
            else if (_node == logging_tv.Nodes["MATLAB"])
            {
                stringItems.Add(adaptorLogPath);
            }
            else if (_node == logging_tv.Nodes["IF"])
            {
                foreach (string currentItem in ifLogPathList)
                {
                    stringItems.Add(currentItem);
                }
            }
            else if (_node == logging_tv.Nodes["IF"].Nodes["FW"])
            {
                stringItems.Add(logFilePath + @"SC2_1394");
            }
            else if (_node == logging_tv.Nodes["IF"].Nodes["CL"])
            {
                stringItems.Add(logFilePath + @"SC2_Cl_mtx");
                stringItems.Add(logFilePath + @"SC2_Cl_nat");
                stringItems.Add(logFilePath + @"SC2_Cl_me4");
                stringItems.Add(logFilePath + @"SC2_Cl_ser");
            }
            else if (_node == logging_tv.Nodes["IF"].Nodes["CLHS"])
            {
                stringItems.Add(logFilePath + @"SC2_clhs");
            }
            else if (_node == logging_tv.Nodes["IF"].Nodes["GIGE"])
            {
                stringItems.Add(logFilePath + @"sc2_GigE");
                stringItems.Add(logFilePath + @"SC2_Gige2");
            }
            else if (_node == logging_tv.Nodes["IF"].Nodes["USB"])
            {
                stringItems.Add(logFilePath + @"SC2_usb");
            }
            else if (_node == logging_tv.Nodes["IF"].Nodes["USB3"])
            {
                stringItems.Add(logFilePath + @"SC2_usb3");
            }
            else if (_node == logging_tv.Nodes["IF"].Nodes["GenICam"])
            {
                stringItems.Add(logFilePath + @"sc2_genicam");
            }



            try
            {
                // Checked: for each base without a .log, the .txt is deleted first and an empty
                // .log created, which turns that logging on; bases that already have a .log are
                // left untouched, so their content survives.
                if (_node.Checked)
                {
                    foreach (string currentItem in stringItems)
                    {
                        if (!File.Exists(currentItem + ".log"))
                        {
                            if (File.Exists(currentItem + ".txt"))
                            {
                                File.Delete(currentItem + ".txt");
                            }
                            createFileFullAccess(currentItem + ".log", string.Empty);
                        }
                    }
                }
                else
                {
                    // Unchecked: the .log is deleted with its content, and the interface
                    // instruction text is written to the .txt of every base in the list, whichever
                    // node it belongs to.
                    foreach (string currentItem in stringItems)
                    {
                        if (File.Exists(currentItem + ".log"))
                        {
                            File.Delete(currentItem + ".log");
                        }
                        createFileFullAccess(currentItem + ".txt", txtText);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure, such as a .log held open by another process, the mark is reset to
                // whether any of the node's .log files still exists. Example: unchecking CL when
                // SC2_Cl_nat.log is locked removes SC2_Cl_mtx.log, throws on the second file,
                // finds SC2_Cl_nat.log still present, and CL stays checked.
                bool atLeastOneExist = false;
                foreach (string currentItem in stringItems)
                {
                    if (File.Exists(currentItem + ".log"))
                    {
                        atLeastOneExist = true;
                        break;
                    }
                }
                _node.Checked = atLeastOneExist;

                writeExceptionToFile(ex);
            }
        }


        /// <summary>
        /// Deletes every top-level .log after optionally copying them to logbackup, then recreates
        /// empty .log files for every node that is still checked, so active logging continues with
        /// fresh files.
        /// </summary>
        private void OnBtn_clear_Click(object sender, EventArgs e)
        {

            try
            { 
                // Yes backs up and then clears, No clears without a backup, and Cancel returns
                // before anything changes.
                DialogResult dlg = MessageBox.Show("You are about to delete all log files\nDo you want them to be saved as backup?", "Clear Log Files", MessageBoxButtons.YesNoCancel);
                if (dlg == DialogResult.Cancel)
                {
                    return;
                }
                // The backup folder is emptied for both Yes and No, so after Yes it holds only
                // this round's copies and after No it is left empty.
                if(Directory.Exists(Path.Combine(logFilePath, @"logbackup")))
                {
                    var filesToDelete = new DirectoryInfo(Path.Combine(logFilePath, @"logbackup")).GetFiles();
                    foreach (var file in filesToDelete)
                    {
                        file.Delete();
                    }
                }

                // Only file names are kept; Directory.GetFiles has already produced the full
                // array, so enumerating this projection twice, for copying and then deleting,
                // yields the same names.
                var filesToBackup = Directory.GetFiles(logFilePath, @"*.log", SearchOption.TopDirectoryOnly).Select(f => Path.GetFileName(f));
                if (dlg == DialogResult.Yes)
                {

                    if (!Directory.Exists(Path.Combine(logFilePath, @"logbackup")))
                    {
                        Directory.CreateDirectory(Path.Combine(logFilePath, @"logbackup"));
                    }
 
                    foreach (string fileName in filesToBackup)
                    {
                        // File.Copy without overwrite throws on a name already present in
                        // logbackup; emptying the folder above keeps the names free.
                        File.Copy(Path.Combine(logFilePath,fileName), Path.Combine(logFilePath,"logbackup",fileName));
                    }
                }
                foreach (string fileName in filesToBackup)
                {
                    // Deleting a .log held open by another process throws IOException, which is
                    // caught below and reported as files in use; files deleted before that point
                    // stay deleted.
                    File.Delete(Path.Combine(logFilePath,fileName));
                }


                //Restore checkbox for existing logfiles
                if (File.Exists(adaptorLogPath + ".log"))
                {
                    // All .log files were just deleted, so these checks find a file only if
                    // something recreated it meanwhile; marks set before the click are never
                    // cleared here and drive the recreation below.
                    logging_tv.Nodes["MATLAB"].Checked = true;
                }
                if (File.Exists(recorderLogPath + ".log"))
                {
                    logging_tv.Nodes["RECORDER"].Checked = true;
                }
                foreach (string currentSdkLogPathList in sdkLogPathList)
                {
                    if (File.Exists(currentSdkLogPathList + ".log"))
                    {
                        logging_tv.Nodes["SDK"].Checked = true;
                        break;
                    }
                }
                foreach (string currentIfLogPathList in ifLogPathList)
                {
                    if (File.Exists(currentIfLogPathList + ".log"))
                    {
                        if (currentIfLogPathList.EndsWith("SC2_1394"))
                        {
                            logging_tv.Nodes["IF"].Nodes["FW"].Checked = true;
                        }
                        else if (currentIfLogPathList.EndsWith("SC2_Cl_mtx") || currentIfLogPathList.EndsWith("SC2_Cl_nat") || currentIfLogPathList.EndsWith("SC2_Cl_me4") || currentIfLogPathList.EndsWith("SC2_Cl_ser"))
                        {
                            logging_tv.Nodes["IF"].Nodes["CL"].Checked = true;
                        }
                        else if(currentIfLogPathList.EndsWith("SC2_clhs"))
                        {
                            logging_tv.Nodes["IF"].Nodes["CLHS"].Checked = true;
                        }
                        else if(currentIfLogPathList.EndsWith("sc2_GigE") || currentIfLogPathList.EndsWith("SC2_Gige2"))
                        {
                            logging_tv.Nodes["IF"].Nodes["GIGE"].Checked = true;

                        }
                        else if (currentIfLogPathList.EndsWith("SC2_usb"))
                        {
                            logging_tv.Nodes["IF"].Nodes["USB"].Checked = true;
                        }
                        else if (currentIfLogPathList.EndsWith("SC2_usb3"))
                        {
                            logging_tv.Nodes["IF"].Nodes["USB3"].Checked = true;
                        }
                        else if (currentIfLogPathList.EndsWith("sc2_genicam"))
                        {
                            logging_tv.Nodes["IF"].Nodes["GenICam"].Checked = true;
                        }

                    }
                }
                // For every still-checked node an empty .log is written for each of its base
                // paths, so its logging stays on, now with empty files.
                if (logging_tv.Nodes["SDK"].Checked)
                {
                    foreach (string currentSdkLogPathList in sdkLogPathList)
                    {
                        createFileFullAccess(currentSdkLogPathList + ".log", string.Empty);
                    }
                }
                if (logging_tv.Nodes["RECORDER"].Checked)
                {
                    createFileFullAccess(recorderLogPath + ".log", string.Empty);
                }
                if (logging_tv.Nodes["MATLAB"].Checked)
                {
                    createFileFullAccess(adaptorLogPath + ".log", string.Empty);
                }
                if (logging_tv.Nodes["IF"].Nodes["FW"].Checked)
                {
                    createFileFullAccess(logFilePath + @"SC2_1394.log", string.Empty);
                }
                if (logging_tv.Nodes["IF"].Nodes["CL"].Checked)
                {
                    createFileFullAccess(logFilePath + @"SC2_Cl_mtx.log", string.Empty);
                    createFileFullAccess(logFilePath + @"SC2_Cl_nat.log", string.Empty);
                    createFileFullAccess(logFilePath + @"SC2_Cl_me4.log", string.Empty);
                    createFileFullAccess(logFilePath + @"SC2_Cl_ser.log", string.Empty);
                }
                if(logging_tv.Nodes["IF"].Nodes["CLHS"].Checked)
                {
                    createFileFullAccess(logFilePath + @"SC2_clhs.log", string.Empty);
                }
                if(logging_tv.Nodes["IF"].Nodes["GIGE"].Checked)
                {
                    createFileFullAccess(logFilePath + @"sc2_GigE.log", string.Empty);
                    createFileFullAccess(logFilePath + @"SC2_Gige2.log", string.Empty);
                }
                if (logging_tv.Nodes["IF"].Nodes["USB"].Checked)
                {
                    createFileFullAccess(logFilePath + @"SC2_usb.log", string.Empty);
                }
                if (logging_tv.Nodes["IF"].Nodes["USB3"].Checked)
                {
                    createFileFullAccess(logFilePath + @"SC2_usb3.log", string.Empty);
                }
                if(logging_tv.Nodes["IF"].Nodes["GenICam"].Checked)
                {
                    createFileFullAccess(logFilePath + @"sc2_genicam.log", string.Empty);
                }
            }
            catch(System.IO.IOException)
            {
                MessageBox.Show("Log-Files cannot be cleared, they are currently used by another process", "Files still in use", MessageBoxButtons.OK, MessageBoxIcon.Hand);

            }
            catch (Exception ex)
            {
                writeExceptionToFile(ex);
            }
        }


        private void OnBtn_explore_Click(object sender, EventArgs e)
        {
            try
            {
                // Process.Start with a folder path hands it to the shell, which opens the log
                // folder in a file window.
                System.Diagnostics.Process.Start(logFilePath);
            }
            catch(Exception ex)
            {
                writeExceptionToFile(ex);
            }
        }
        /// <summary>
        /// Maps the combo text to a level string, falling back to Standard for any other text, and
        /// writes it into every interface, recorder and adaptor ini file, creating missing ones
        /// with a full [Logging] section.
        /// </summary>
        private void OnLogLevel_cbx_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string newLogLevel = logLevelStandard;
                // SelectedItem holds one of the four strings added in InitializeComponent; the box
                // is DropDownList style, so no typed text can appear.
                if (logLevel_cbx.SelectedItem.ToString() == "Error")
                {
                    newLogLevel = logLevelError;
                }
                else if (logLevel_cbx.SelectedItem.ToString() == "High")
                {
                    newLogLevel = logLevelHigh;

                }
                else if (logLevel_cbx.SelectedItem.ToString() == "Full")
                {
                    newLogLevel = logLevelFull;
                }

                string iniText = "[Logging]\r\n" +
                @"LOGGING=" + newLogLevel + "\r\n\r\n";

                foreach (string currentIniFile in ifIniFileList)
                {
                    if (!File.Exists(currentIniFile))
                    {
                        createFileFullAccess(currentIniFile, iniText);
                    }
                    else
                    {
                        AdaptLogLevel(currentIniFile, newLogLevel);
                    }
                }
                if (!File.Exists(recorderIniFile))
                {
                    createFileFullAccess(recorderIniFile, iniText);
                }
                else
                {
                    AdaptLogLevel(recorderIniFile, newLogLevel);
                }
                if (!File.Exists(adaptorIniFile))
                {
                    createFileFullAccess(adaptorIniFile, iniText);
                }
                else
                {
                    AdaptLogLevel(adaptorIniFile, newLogLevel);
                }
            }
            catch(Exception ex)
            {
                writeExceptionToFile(ex);
            }

        }
        /// <summary>
        /// Writes a user-chosen zip with all top-level .log and .ini files, the backup .log files
        /// under a logbackup folder inside the archive, and three system-information files when
        /// they exist.
        /// </summary>
        private void OnBtn_supportFile_Click(object sender, EventArgs e)
        {
            //Save Support file
            try
            { 
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "zip files (*.zip)|*.zip",
                    FileName = "SYSALIOSupport.zip",
                    InitialDirectory = logFilePath,
                    Title = "Save Support File (Send this file to support@camera-vendor.example)"
                };

                // Cancelling or closing the dialog leaves everything unchanged.
                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                if (saveFileDialog.FileName.Length > 0)
                {
                    string zipFileName = saveFileDialog.FileName;
                    // ZipFile.Open in Create mode refuses an existing file, so a file the user
                    // agreed to replace is deleted first.
                    if (File.Exists(zipFileName))
                    {
                        File.Delete(zipFileName);
                    }
                    // The notice window is shown modeless so the code keeps running, and it is
                    // closed once the archive is complete.
                    SaveMbx tempMbx = new SaveMbx();
                    tempMbx.Show();
                    // SaveSysInfo runs on a worker thread while this loop pumps messages with
                    // DoEvents, keeping the form and the notice responsive; the loop spins until
                    // the thread ends, which can take up to an hour while it waits for the system
                    // information tool.
                    Thread sysInfoThread = new Thread(new ThreadStart(() => SaveSysInfo()));
                    sysInfoThread.Start();
                    while (sysInfoThread.IsAlive)
                    {
                        Application.DoEvents(); 
                    }
                    // The lists are taken only after SaveSysInfo has finished, so the registry,
                    // adapter and conflicts files written just now are the ones zipped.
                    string[] logFiles = Directory.GetFiles(logFilePath, @"*.log", SearchOption.TopDirectoryOnly);
                    string[] iniFiles = Directory.GetFiles(logFilePath, @"*.ini", SearchOption.TopDirectoryOnly);
                    string[] logBackupFiles = Directory.GetFiles(Path.Combine(logFilePath,@"logbackup"), @"*.log");

                    // Disposing the archive at the end of the using block finishes writing the
                    // zip; the notice closes only after that.
                    using (ZipArchive archive = ZipFile.Open(zipFileName, ZipArchiveMode.Create))
                    {
                        foreach (string fileName in logFiles)
                        {
                            archive.CreateEntryFromFile(fileName, System.IO.Path.GetFileName(fileName));
                        }
                        foreach (string fileName in iniFiles)
                        {
                            archive.CreateEntryFromFile(fileName, System.IO.Path.GetFileName(fileName));
                        }
                        foreach (string fileName in logBackupFiles)
                        {

                            // Backup entries are named logbackup\ plus the file name, so they land
                            // in a subfolder of the archive and do not clash with live logs of the
                            // same name.
                            archive.CreateEntryFromFile(fileName, System.IO.Path.Combine("logbackup",System.IO.Path.GetFileName(fileName)));
                        }
                        // These three files come from SaveSysInfo; each is optional because its
                        // producer may fail, and conflicts.nfo is skipped entirely when the tool
                        // is not found.
                        if (File.Exists(System.IO.Path.Combine(logFilePath, @"conflicts.nfo")))
                        {
                            archive.CreateEntryFromFile(System.IO.Path.Combine(logFilePath, @"conflicts.nfo"), @"conflicts.nfo");
                        }
                        if (File.Exists(System.IO.Path.Combine(logFilePath, @"SYSALIO_Reg.txt")))
                        {
                            archive.CreateEntryFromFile(System.IO.Path.Combine(logFilePath, @"SYSALIO_Reg.txt"), @"SYSALIO_Reg.txt");
                        }
                        if (File.Exists(System.IO.Path.Combine(logFilePath, @"NetworkAdapters.txt")))
                        {
                            archive.CreateEntryFromFile(System.IO.Path.Combine(logFilePath, @"NetworkAdapters.txt"), @"NetworkAdapters.txt");
                        }
                    }
                    tempMbx.Close();
                }
            }
            catch(Exception ex)
            {
                writeExceptionToFile(ex);
            }

        }
        /// <summary>
        /// Builds the same zip as OnBtn_supportFile_Click, then opens a mail with it attached and a
        /// fill-in form as body; nothing happens if the save dialog is cancelled.
        /// </summary>
        private void OnBtn_supportMail_Click(object sender, EventArgs e)
        {
            //Save Support file
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "zip files (*.zip)|*.zip",
                    FileName = "SYSALIOSupport.zip",
                    InitialDirectory = logFilePath,
                    Title = "Save Support File (Send this file to support@camera-vendor.example)"
                };

                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                if (saveFileDialog.FileName.Length > 0)
                {
                    string zipFileName = saveFileDialog.FileName;
                    if (File.Exists(zipFileName))
                    {
                        File.Delete(zipFileName);
                    }
                    SaveMbx tempMbx = new SaveMbx();
                    tempMbx.Show();
                    Thread sysInfoThread = new Thread(new ThreadStart(() => SaveSysInfo()));
                    sysInfoThread.Start();
                    while (sysInfoThread.IsAlive)
                    {
                        Application.DoEvents();
                    }
                    string[] logFiles = Directory.GetFiles(logFilePath, @"*.log", SearchOption.TopDirectoryOnly);
                    string[] iniFiles = Directory.GetFiles(logFilePath, @"*.ini", SearchOption.TopDirectoryOnly);
                    string[] logBackupFiles = Directory.GetFiles(Path.Combine(logFilePath, @"logbackup"), @"*.log");

                    using (ZipArchive archive = ZipFile.Open(zipFileName, ZipArchiveMode.Create))
                    {
                        foreach (string fileName in logFiles)
                        {
                            archive.CreateEntryFromFile(fileName, System.IO.Path.GetFileName(fileName));
                        }
                        foreach (string fileName in iniFiles)
                        {
                            archive.CreateEntryFromFile(fileName, System.IO.Path.GetFileName(fileName));
                        }
                        foreach (string fileName in logBackupFiles)
                        {

                            archive.CreateEntryFromFile(fileName, System.IO.Path.Combine("logbackup", System.IO.Path.GetFileName(fileName)));
                        }
                        if (File.Exists(System.IO.Path.Combine(logFilePath, @"conflicts.nfo")))
                        {
                            archive.CreateEntryFromFile(System.IO.Path.Combine(logFilePath, @"conflicts.nfo"), @"conflicts.nfo");
                        }
                        if (File.Exists(System.IO.Path.Combine(logFilePath, @"SYSALIO_Reg.txt")))
                        {
                            archive.CreateEntryFromFile(System.IO.Path.Combine(logFilePath, @"SYSALIO_Reg.txt"), @"SYSALIO_Reg.txt");
                        }
                        if (File.Exists(System.IO.Path.Combine(logFilePath, @"NetworkAdapters.txt")))
                        {
                            archive.CreateEntryFromFile(System.IO.Path.Combine(logFilePath, @"NetworkAdapters.txt"), @"NetworkAdapters.txt");
                        }
                    }
                    tempMbx.Close();
                    // The body is a template for the user to complete, with CR LF line ends
                    // throughout.
                    string mailText = "Dear SYSALIO support,\r\n\r\n";
                    mailText += "We've got a problem. Here is the description:\r\n\r\n";
                    mailText += "IT HELPS US TO GIVE YOU SUPPORT ASAP WHEN YOU FILL IN THE PROBLEM DESCRITPTION AND THE FOLLOWING FIELDS (JUST SENDING AN EMPTY MAIL NEEDS FURTHER MAILING DUE TO MISSING INFORMATION)\r\n\r\n";
                    mailText += "**********PLEASE fill in the following fields*****\r\n";
                    mailText += "First name: \r\n";
                    mailText += "Last name : \r\n";
                    mailText += "Company/Institution: \r\n";
                    mailText += "Telephone : \r\n";
                    mailText += "Operating system : <W7, Vista, etc.; 32bit, 64bit?>\r\n";
                    mailText += "Camera type : <sysalio.dimax, sysalio.edge, sysalio.panda, etc.>\r\n";
                    mailText += "Serial number : <See sticker on your camera>\r\n";
                    mailText += "Interface : <USB, CLHS, USB3, GigE, GenICam, etc.\r\n\r\n";
                    mailText += "**********PLEASE describe the error here**********\r\n\r\n";
                    mailText += "Regards,\r\n\r\n";
                    mailText += "***Application generated email. ***";
                    // MAPI is given the recipient, the zip as attachment, then subject and body;
                    // the zip is already on disk at this point, so it remains even if the mail
                    // step fails.
                    MAPI mapi = new MAPI();
                    mapi.AddRecipientTo("support@camera-vendor.example");
                    mapi.AddAttachment(zipFileName);
                    mapi.SendMailPopup("SYSALIO, we've got a problem", mailText);
                }
            }
            catch(Exception ex)
            {
                writeExceptionToFile(ex);
            }
        }

        /// <summary>
        /// Runs the three collectors in order; each catches its own exceptions, so one failing does
        /// not stop the next. It runs on a worker thread, so none of them may touch the controls.
        /// </summary>
        private void SaveSysInfo()
        {
            SaveRegistryKeys();
            EnumNetworkInterfaces();
            CreateSysInfo();
        }

        /// <summary>
        /// Builds one text in a .reg-like layout from several registry subtrees and rewrites the
        /// registry extract file in logFilePath with it.
        /// </summary>
        private void SaveRegistryKeys()
        { 
            try
            {
                string regFileString = "SYSALIO Registry Extract (This file is not compatible to the Registry!!)\r\n\r\n";
                // Each call appends a bracketed key header, the key's values and then all subkeys
                // recursively; a key that cannot be opened contributes only its header line.
                ExportKey(ref regFileString, Registry.CurrentUser, @"Software\SYSALIO");
                ExportKey(ref regFileString, Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Enum");
                ExportKey(ref regFileString, Registry.LocalMachine, @"SOFTWARE\Cameralink");
                ExportKey(ref regFileString, Registry.LocalMachine, @"SOFTWARE\Silicon Software GmbH\Runtime");//old
                ExportKey(ref regFileString, Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment");
                ExportKey(ref regFileString, Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Class\{4d36e972-e325-11ce-bfc1-08002be10318}");
                //new
                ExportKey(ref regFileString, Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment");
                string regExportFile = System.IO.Path.Combine(logFilePath, @"SYSALIO_Reg.txt");
                if (File.Exists(regExportFile))
                {
                    File.Delete(regExportFile);

                }
                createFileFullAccess(regExportFile, regFileString);
            }
            catch(Exception ex)
            {
                writeExceptionToFile(ex);
            }
        }
        /// <summary>
        /// Lists description, name, each IPv4 unicast address and the hardware address of every
        /// network interface, then rewrites NetworkAdapters.txt with that text.
        /// </summary>
        private void EnumNetworkInterfaces()
        {
            try
            { 
                string networkAdapters = "Network adapter info:\r\n\r\n";
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface adapter in adapters)
                {
                    networkAdapters += string.Format("Description     : {0}\r\n", adapter.Description);
                    networkAdapters += string.Format("Adapter name    : {0}\r\n", adapter.Name);
                    foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses.ToArray())
                    {
                        // Only InterNetwork, that is IPv4, addresses are written; IPv6 entries are
                        // skipped.
                        if (ip.Address.ToString().Length > 0 && ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            networkAdapters += string.Format("IP-Address      : {0}\r\n", ip.Address.ToString());
                        }
                    }
                    // An interface without a hardware address gives an empty string here and gets
                    // no address line.
                    if (adapter.GetPhysicalAddress().ToString().Length > 0)
                    {
                        byte[] bytes = adapter.GetPhysicalAddress().GetAddressBytes();
                        networkAdapters += "Physical address: [0x";
                        // i counts down from Length to 1 while bytes[Length - i] walks forward, so
                        // bytes come out in order and the last one closes the bracket; six bytes
                        // 00 1A 2B 3C 4D 5E give [0x00-1A-2B-3C-4D-5E].
                        for (int i = bytes.Length; i > 0; i--)
                        {
                            if (i == 1)
                            {
                                networkAdapters += string.Format("{0:X2}]\r\n", bytes[bytes.Length - i]);

                            }
                            else
                            {
                                networkAdapters += string.Format("{0:X2}-", bytes[bytes.Length - i]);
                            }
                        }
                    }
                    networkAdapters += "\r\n";
                }
                string networkFile = System.IO.Path.Combine(logFilePath, @"NetworkAdapters.txt");
                if (File.Exists(networkFile))
                {
                    File.Delete(networkFile);

                }
                createFileFullAccess(networkFile, networkAdapters);
            }
            catch(Exception ex)
            {
                writeExceptionToFile(ex);
            }
        }
        /// <summary>
        /// Finds the system information tool through two registry values and runs it to export
        /// summary, problem devices, resources and display data to conflicts.nfo, waiting for it to
        /// finish.
        /// </summary>
        private void CreateSysInfo()
        {
            try
            {
                // GetValue returns the supplied default "0" when the value is absent, which is the
                // signal to try the second location.
                string msinfoPath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Shared Tools\MSInfo", "Path", "0").ToString();
                if (msinfoPath == "0")
                {
                    msinfoPath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Shared Tools Location", "MSInfo", "0").ToString();
                    // The second value may name a folder; the executable name is appended only
                    // when the string does not already contain it.
                    if (msinfoPath != "0" && !(msinfoPath.Contains("MSInfo32.exe")))
                    {
                        msinfoPath = Path.Combine(msinfoPath, "MSInfo32.exe");
                    }
                }
                // Without the executable nothing is produced, and the support zip then simply
                // lacks conflicts.nfo.
                if (!File.Exists(msinfoPath))
                {
                    return;
                }
                var conflictsFile = Path.Combine(logFilePath, @"conflicts.nfo");
                // The previous export is removed first, so a run that writes nothing leaves no
                // earlier file to be zipped.
                if (File.Exists(conflictsFile))
                {
                    File.Delete(conflictsFile);
                }
                string processArguments = " /nfo ";
                processArguments += conflictsFile;
                processArguments += " /categories ";
                processArguments += "+SystemSummary+ComponentsProblemDevices+ResourcesConflicts";
                processArguments += "+ResourcesDMA+ResourcesForcedHardware+ResourcesIO+ResourcesIRQS+ResourcesMemory";
                processArguments += "+ComponentsDisplay";
                Process sysConf = System.Diagnostics.Process.Start(msinfoPath, processArguments);
                // Waits at most 1000*60*60 = 3,600,000 ms, one hour; the worker thread, and with
                // it the support button's DoEvents loop, blocks for that long at most.
                sysConf.WaitForExit(1000*60*60);
            }
            catch(Exception ex)
            {
                writeExceptionToFile(ex);
            }
        }

        /// <summary>
        /// Appends one key and, recursively, its whole subtree to mainFileString, which is passed
        /// by ref so every level adds to the same text.
        /// </summary>
        private void ExportKey(ref string mainFileString, RegistryKey baseKey, string key)
        {
            // The header, such as [HKEY_CURRENT_USER\Software\...], is written before the key is
            // opened, so even a missing key shows its name.
            mainFileString += @"[" + baseKey.ToString() + "\\" + key + @"]" + "\r\n";
            try
            {
                // OpenSubKey returns null for a missing key; GetValueNames then throws, and the
                // catch block ends this key with only its header written.
                RegistryKey currentKey = baseKey.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree);
                string[] valueNames = currentKey.GetValueNames();
                foreach (string curValueName in valueNames)
                {
                    mainFileString += "\"" + curValueName + "\"=";
                    // The value kind chooses the output format; kinds not listed below, such as
                    // QWord, get a placeholder line.
                    RegistryValueKind curValType = currentKey.GetValueKind(curValueName);
                    switch (curValType)
                    {
                        case RegistryValueKind.Binary:
                            mainFileString += "hex:";
                            byte[] binaryValue = (byte[])currentKey.GetValue(curValueName);
                            // + 1 = =, 4+quotes
                            long lineLength = 1 + curValueName.Length + 2 + 4;
                            // Binary values wrap like a .reg file: lineLength starts at the name
                            // length plus 7 for quotes, = and hex:, each byte adds 3, and once it
                            // exceeds 73 the byte is followed by a comma, backslash, line break
                            // and two spaces. For a 4-character name it starts at 11, so byte
                            // index 21, the 22nd byte, ends the first line.
                            for (int i = 0; i < binaryValue.Length; i++)
                            {
                                // The last byte gets no comma and ends the line, so a one-byte
                                // value is just that byte. A zero-length value runs no iteration,
                                // so nothing, not even a line break, follows hex:.
                                if (i == binaryValue.Length - 1)
                                {
                                    mainFileString += string.Format("{0:X2}\r\n", binaryValue[i]);
                                    lineLength = 0;
                                }
                                else
                                {
                                    if (lineLength > 73)
                                    {
                                        mainFileString += string.Format("{0:X2},\\\r\n  ", binaryValue[i]);
                                        lineLength = 2;
                                    }
                                    else
                                    {
                                        mainFileString += string.Format("{0:X2},", binaryValue[i]);
                                        lineLength += 3;
                                    }
                                }
                            }
                            break;
                        case RegistryValueKind.DWord:
                            // Formats the DWORD as eight upper-case hex digits, so 255 becomes
                            // dword:000000FF.
                            mainFileString += string.Format("dword:{0:X8}\r\n", currentKey.GetValue(curValueName));
                            break;
                        case RegistryValueKind.String:
                        case RegistryValueKind.ExpandString:
                            // String values are written bare without quotes; GetValue by default
                            // returns an expandable string with its environment variables already
                            // expanded.
                            mainFileString += currentKey.GetValue(curValueName).ToString() + "\r\n";
                            break;
                        case RegistryValueKind.MultiString:
                            var multiStrVal = (string[])currentKey.GetValue(curValueName);
                            // The parts of a multi-string are concatenated with no separator
                            // between them.
                            foreach (string currentMultiStrValue in multiStrVal)
                            {
                                mainFileString += currentMultiStrValue;
                            }
                            mainFileString += "\r\n";
                            break;
                        default:
                            mainFileString += "Regtype unknown (could not create output)\r\n";
                            break;
                    }
                }
                mainFileString += "\r\n";
                // Subkeys come after all values of this key, so the output walks the tree depth
                // first.
                string[] subKeys = currentKey.GetSubKeyNames();
                foreach (string curSubKeyName in subKeys)
                {
                    // Path.Combine joins the registry path parts; on Windows it inserts a
                    // backslash, which is also the registry separator.
                    string curKey = System.IO.Path.Combine(key, curSubKeyName);
                    ExportKey(ref mainFileString, baseKey, curKey);
                }
                currentKey.Close();

            }
            catch (Exception)
            {
                //Hat einen Fehlercode, wenn der Schlüssel nicht existiert
            }
        }
        /// <summary>
        /// Rewrites the whole file with every LOGGING= line set to newLevel, appending one if none
        /// exists; the file must exist, since ReadAllLines throws otherwise, which is why every
        /// caller checks File.Exists first.
        /// </summary>
        private void AdaptLogLevel(string filePath, string newLevel)
        {
            string[] textLines = System.IO.File.ReadAllLines(filePath);
            bool alreadyExist = false;
            for (int i = 0; i < textLines.Length; i++)
            {
                // Spaces are stripped only for the test, so LOGGING = 0x... also matches, while
                // the rewritten line has none; the test is case-sensitive, so a lower-case
                // logging= line is not recognised.
                string text = textLines[i].Replace(" ", string.Empty);
                if (text.StartsWith("LOGGING="))
                {
                    textLines[i] = "LOGGING=" + newLevel;
                    alreadyExist = true;
                }
            }
            if (!alreadyExist)
            {
                // The appended line goes after the last line of the file, not necessarily inside
                // the [Logging] section.
                Array.Resize(ref textLines, textLines.Length + 1);
                textLines[textLines.Length - 1] = "LOGGING=" + newLevel;
            }
            System.IO.File.WriteAllLines(filePath, textLines);
        }
        private void ZenriDor_Load(object sender, EventArgs e)
        {
            // Expands the interface node so its children are visible from the start.
            logging_tv.ExpandAll();
        }
        private void ZenriDor_HelpClicked(object sender, CancelEventArgs e)
        {
             // Shows a box built from the assembly version and the current year in place of the
             // help-cursor mode the help button would otherwise start.
             System.Reflection.Assembly assembly = this.GetType().Assembly;
            MessageBox.Show(
                "sysalio.logging" + "\n" +
                "Version " + assembly.GetName().Version.ToString() + "\n" +
                "© " + DateTime.Now.Year.ToString() + " Evvovia SYSALIO GmbH\n" +
                "All Rights Reserved" + "\n\n"+
                "By using this software you agree to our license terms" + "\n" +
                "Please reade license.txt for the details", "Info",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            
            //don't show default text
            e.Cancel = true;
        }
        /// <summary>
        /// Creating a file with a random name is the probe; FileOptions.DeleteOnClose removes it
        /// when the empty using block disposes the stream, so no file remains. With throwIfFails
        /// the original exception is rethrown instead of returning false.
        /// </summary>
        private bool IsDirectoryWritable(string dirPath, bool throwIfFails = false)
        {
            try
            {
                using (FileStream fs = System.IO.File.Create(
                    Path.Combine(dirPath, Path.GetRandomFileName()),
                    1, FileOptions.DeleteOnClose))
                { }
                return true;
            }
            catch
            {
                if (throwIfFails)
                    throw;
                return false;
            }
        }

        /// <summary>
        /// Create a file in a write accessable folder orwrites text to the file, when it already exist.
        /// If system has no write access, an Exception will be thrown
        /// </summary>
        /// <param name="fullPath">Path for the file to be created.</param>
        /// <param name="content">Text written to the file.</param>
        private void createFileFullAccess(string fullPath, string content)
        {
            // WriteAllText creates or truncates, so existing content is always replaced; the
            // permission step follows and can still throw after the content has been written.
            System.IO.File.WriteAllText(fullPath, content);
            var fileInfo = new FileInfo(fullPath);
            // Get a FileSecurity object that represents the 
            // current security settings.
            FileSecurity fSecurity;
            try
            {
                // Where file ACLs are unavailable this throws PlatformNotSupportedException, and
                // the file then keeps the permissions it was created with.
                fSecurity = fileInfo.GetAccessControl();
            }
            catch (PlatformNotSupportedException)
            {
                return; // no file ACLs on this platform (Mono)
            }
            // Passing true, false turns off inheritance without copying inherited rules, so after
            // the loop below removes the explicit ones, only the rule added next remains.
            fSecurity.SetAccessRuleProtection(true, false);
            // Clear existing rules
            foreach (FileSystemAccessRule rule in fSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount)))
            {
                // GetAccessRules(true, true, ...) returns both explicit and inherited rules;
                // removing each from the security object leaves it empty before the
                // everyone-full-control rule is added.
                fSecurity.RemoveAccessRule(rule);
            }
            // Add full access for all users
            fSecurity.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                FileSystemRights.FullControl,
                AccessControlType.Allow));


            // Set the new access settings.
            System.IO.File.SetAccessControl(fullPath, fSecurity);
        }
        /// <summary>
        /// Appends a record with the time, the calling member and line, then type, message and
        /// stack trace of the exception and of each inner exception in turn. The CallerLineNumber
        /// and CallerMemberName attributes fill the two optional parameters at the call site, so
        /// callers pass only the exception. The relative file name resolves against the current
        /// working directory, not logFilePath.
        /// </summary>
        private void writeExceptionToFile(Exception ex, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null)
        {
            using (var file = new StreamWriter(@"SYSALIO_Logging_Error.txt", true))
            {
                file.WriteLine(@"-----------------------------------------------------------------------------");
                file.WriteLine(@"Date : " + DateTime.Now.ToString());

                file.WriteLine(@"Caller : " + caller);
                file.WriteLine(@"Line : " + lineNumber);
                file.WriteLine();

                while (ex != null)
                {
                    file.WriteLine(ex.GetType().FullName);
                    file.WriteLine(@"Message : " + ex.Message);
                    file.WriteLine(@"StackTrace : " + ex.StackTrace);

                    ex = ex.InnerException;
                }
            }
        }

        /// <summary>
        /// Disposes the designer container; the controls added to Controls are disposed by the base
        /// Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the controls and wires every event handler; the constructor relies on
        /// logging_tv and logLevel_cbx existing and on SelectedIndexChanged being wired before it
        /// selects Standard.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZenriDor));
            this.btn_clear = new System.Windows.Forms.Button();
            this.btn_supportFile = new System.Windows.Forms.Button();
            this.btn_explore = new System.Windows.Forms.Button();
            this.btn_supportMail = new System.Windows.Forms.Button();
            this.logLevel_cbx = new System.Windows.Forms.ComboBox();
            this.logLevel_lbl = new System.Windows.Forms.Label();
            this.logging_lbl = new System.Windows.Forms.Label();
            this.logging_tv = new StateTreeView();
            this.SuspendLayout();
            // 
            // btn_clear
            // 
            this.btn_clear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_clear.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_clear.Location = new System.Drawing.Point(247, 12);
            this.btn_clear.Name = "btn_clear";
            this.btn_clear.Size = new System.Drawing.Size(132, 35);
            this.btn_clear.TabIndex = 0;
            this.btn_clear.Text = "Clear Log Files";
            this.btn_clear.UseVisualStyleBackColor = true;
            this.btn_clear.Click += new System.EventHandler(this.OnBtn_clear_Click);
            // 
            // btn_supportFile
            // 
            this.btn_supportFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_supportFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_supportFile.Location = new System.Drawing.Point(12, 325);
            this.btn_supportFile.Name = "btn_supportFile";
            this.btn_supportFile.Size = new System.Drawing.Size(367, 27);
            this.btn_supportFile.TabIndex = 0;
            this.btn_supportFile.Text = "Create Support File";
            this.btn_supportFile.UseVisualStyleBackColor = true;
            this.btn_supportFile.Click += new System.EventHandler(this.OnBtn_supportFile_Click);
            // 
            // btn_explore
            // 
            this.btn_explore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_explore.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_explore.Location = new System.Drawing.Point(247, 54);
            this.btn_explore.Name = "btn_explore";
            this.btn_explore.Size = new System.Drawing.Size(132, 35);
            this.btn_explore.TabIndex = 0;
            this.btn_explore.Text = "Explore Log Files";
            this.btn_explore.UseVisualStyleBackColor = true;
            this.btn_explore.Click += new System.EventHandler(this.OnBtn_explore_Click);
            // 
            // btn_supportMail
            // 
            this.btn_supportMail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_supportMail.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_supportMail.Location = new System.Drawing.Point(12, 360);
            this.btn_supportMail.Name = "btn_supportMail";
            this.btn_supportMail.Size = new System.Drawing.Size(367, 27);
            this.btn_supportMail.TabIndex = 0;
            this.btn_supportMail.Text = "Support Mail (+Support File)";
            this.btn_supportMail.UseVisualStyleBackColor = true;
            this.btn_supportMail.Click += new System.EventHandler(this.OnBtn_supportMail_Click);
            // 
            // logLevel_cbx
            // 
            this.logLevel_cbx.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.logLevel_cbx.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.logLevel_cbx.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.logLevel_cbx.FormattingEnabled = true;
            this.logLevel_cbx.Items.AddRange(new object[] {
            "Error",
            "Standard",
            "High",
            "Full"});
            this.logLevel_cbx.Location = new System.Drawing.Point(247, 127);
            this.logLevel_cbx.Name = "logLevel_cbx";
            this.logLevel_cbx.Size = new System.Drawing.Size(132, 26);
            this.logLevel_cbx.TabIndex = 1;
            this.logLevel_cbx.SelectedIndexChanged += new System.EventHandler(this.OnLogLevel_cbx_SelectedIndexChanged);
            // 
            // logLevel_lbl
            // 
            this.logLevel_lbl.AutoSize = true;
            this.logLevel_lbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.logLevel_lbl.Location = new System.Drawing.Point(244, 106);
            this.logLevel_lbl.Name = "logLevel_lbl";
            this.logLevel_lbl.Size = new System.Drawing.Size(71, 18);
            this.logLevel_lbl.TabIndex = 2;
            this.logLevel_lbl.Text = "Log Level";
            // 
            // logging_lbl
            // 
            this.logging_lbl.AutoSize = true;
            this.logging_lbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.logging_lbl.Location = new System.Drawing.Point(0, 12);
            this.logging_lbl.Name = "logging_lbl";
            this.logging_lbl.Size = new System.Drawing.Size(113, 18);
            this.logging_lbl.TabIndex = 2;
            this.logging_lbl.Text = "Enable Logging:";
            // 
            // logging_tv
            // 
            this.logging_tv.BackColor = System.Drawing.SystemColors.Menu;
            this.logging_tv.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.logging_tv.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.logging_tv.Indent = 25;
            this.logging_tv.ItemHeight = 25;
            this.logging_tv.Location = new System.Drawing.Point(3, 38);
            this.logging_tv.Margin = new System.Windows.Forms.Padding(2);
            this.logging_tv.Name = "logging_tv";
            this.logging_tv.Size = new System.Drawing.Size(228, 274);
            this.logging_tv.TabIndex = 3;
            this.logging_tv.TriStateStyleProperty = StateTreeView.TriStateStyles.Standard;
            this.logging_tv.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.OnLogging_tv_AfterCheckCheckedChanged);
            this.logging_tv.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnLogging_tv_AfterSelectChanged);
            // 
            // ZenriDor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 400);
            this.Controls.Add(this.logging_tv);
            this.Controls.Add(this.logLevel_lbl);
            this.Controls.Add(this.logLevel_cbx);
            this.Controls.Add(this.btn_supportMail);
            this.Controls.Add(this.btn_supportFile);
            this.Controls.Add(this.btn_explore);
            this.Controls.Add(this.btn_clear);
            this.Controls.Add(this.logging_lbl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ZenriDor";
            this.Text = "sysalio.logging";
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.ZenriDor_HelpClicked);
            this.Load += new System.EventHandler(this.ZenriDor_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
