/*
 * Runs xUnit tests one at a time against the real ZenriDor form over a machine-wide folder. Start
 * rebuilds that folder before each form is created. Reflection reaches protected handlers of
 * TreeView, Control, Timer and Form to stand in for real input, and it reaches the static
 * checkLogTimer to fire ticks on demand. Answer deals with modal dialogs, and Find locates the
 * controls inside them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenriDor.Tests
{
    //
    //Each test starts the form on a fresh log folder and drives it through its controls, as a user does
    //
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// Reaches protected instance methods and private instance fields through reflection.
        /// </summary>
        private const BindingFlags nonPublic = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// The form and every test share this one folder, which is why parallel test execution is
        /// turned off.
        /// </summary>
        private static readonly string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "sysalio");
        /// <summary>
        /// Base names of the interface logs. An enabled log exists as name.log and a disabled one
        /// as name.txt.
        /// </summary>
        private static readonly string[] ifLogs = { "SC2_1394", "SC2_Cl_mtx", "SC2_Cl_nat", "SC2_Cl_me4", "SC2_Cl_ser", "sc2_GigE", "SC2_Gige2", "SC2_usb", "SC2_usb3", "SC2_clhs", "sc2_genicam" };
        private static readonly string[] otherLogs = { "SC2_Cam", "SYSALIO_Conv", "SYSALIO_CDlg", "SC2_Dlg", "SYSALIO_Recorder", "sc2_imaq_adaptor" };
        private ZenriDor form;

        /// <summary>
        /// Looked up by control name on each access, so it always refers to the current test's
        /// form.
        /// </summary>
        private StateTreeView Tree
        {
            get { return (StateTreeView)form.Controls["logging_tv"]; }
        }

        private static string LogFile(string name)
        {
            return Path.Combine(logDir, name);
        }

        /// <summary>
        /// Deletes the whole folder and recreates it with an empty logbackup subfolder. It then
        /// writes each given name, which may include a subfolder, with a LOGGING line and a flush
        /// line before the form is built.
        /// </summary>
        private void Start(params string[] existingFiles)
        {
            if (Directory.Exists(logDir))
            {
                Directory.Delete(logDir, true);
            }
            Directory.CreateDirectory(Path.Combine(logDir, "logbackup"));
            foreach (string name in existingFiles)
            {
                File.WriteAllText(LogFile(name), "LOGGING = 0x0000FFFF\r\nflush=1\r\n");
            }
            form = new ZenriDor();
            form.Show();
            // Handles the messages queued by Show, so the form's start-up work is done before any
            // assertion.
            Application.DoEvents();
        }

        public void Dispose()
        {
            // The timer is static, so it outlives each form instance and is disposed here along
            // with the form.
            CheckLogTimer().Dispose();
            form.Dispose();
        }

        private static Timer CheckLogTimer()
        {
            // Static field, so GetValue takes null as its target.
            return (Timer)typeof(ZenriDor).GetField("checkLogTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static string[] IniLevels()
        {
            // Single throws unless each .ini file has exactly one LOGGING line. The expected
            // values have no spaces around '=' although Start seeds the line with spaces, so a
            // match shows that the form rewrote it.
            return Directory.GetFiles(logDir, "*.ini").Select(file => File.ReadAllLines(file).Single(line => line.StartsWith("LOGGING"))).ToArray();
        }

        //Answers the modal dialog that the action opens, from a timer that ticks in the dialog's loop
        private static void Answer(Action<Form> answer, Action action)
        {
            // A WinForms timer ticks on the UI thread and keeps ticking inside the modal dialog's
            // loop while action blocks. Stopping it before answering keeps the dialog from being
            // answered twice.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Takes the first open form whose Modal flag is set; while none is open, the
                    // tick simply waits for the next one.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(openForm => openForm.Modal);
                    if (dialog != null)
                    {
                        timer.Stop();
                        answer(dialog);
                    }
                };
                timer.Start();
                action();
            }
        }

        private static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            // Checks direct children of type T first, then searches each child's subtree in order,
            // and returns null when nothing matches.
            return parent.Controls.OfType<T>().FirstOrDefault(match) ?? parent.Controls.Cast<Control>().Select(child => Find(child, match)).FirstOrDefault(found => found != null);
        }

        private void SaveSupportFile(string buttonName, string zipFile)
        {
            Answer(dialog =>
            {
                // The file name box is found by its proposed default name and overwritten with the
                // test's path before Save is clicked.
                Find<ComboBox>(dialog, comboBox => comboBox.Text == "SYSALIOSupport.zip").Text = zipFile;
                Find<Button>(dialog, button => button.Text == "Save").PerformClick();
            }, ((Button)form.Controls[buttonName]).PerformClick);
        }

        private void ClickClear(DialogResult answer)
        {
            Answer(dialog => dialog.DialogResult = answer, ((Button)form.Controls["btn_clear"]).PerformClick);
        }

        [Fact]
        public void StartWritesIniAndTxtFilesAndTicksPartsWithLogs()
        {
            // Seeds one interface log and one .ini file whose flush line must survive start-up.
            Start("SC2_usb.log", "sc2_cl_param.ini");

            // Nine .ini files exist after start-up, the seeded one included, and each has the same
            // LOGGING value.
            Assert.Equal(9, IniLevels().Length);
            Assert.All(IniLevels(), level => Assert.Equal("LOGGING=0x0000FC03", level));
            Assert.Contains("flush=1", File.ReadAllLines(LogFile("sc2_cl_param.ini")));
            // Every known log without a .log file gets a .txt file, while SC2_usb, which has a
            // .log file, gets none.
            Assert.All(ifLogs.Concat(otherLogs).Where(name => name != "SC2_usb"), name => Assert.True(File.Exists(LogFile(name + ".txt")), name));
            Assert.False(File.Exists(LogFile("SC2_usb.txt")));
            Assert.True(Tree.Nodes["IF"].Nodes["USB"].Checked);
            Assert.False(Tree.Nodes["IF"].Nodes["USB3"].Checked);
            Assert.False(Tree.Nodes["SDK"].Checked);
            // 2 is the mixed state: USB is ticked but not every IF child is.
            Assert.Equal(2, Tree.Nodes["IF"].StateImageIndex);
            Assert.True(Tree.Nodes["IF"].IsExpanded);
            Assert.Equal("Standard", ((ComboBox)form.Controls["logLevel_cbx"]).SelectedItem);
        }

        [Fact]
        public void ClickOnBoxEnablesAndDisablesBothGigELogs()
        {
            Start();
            TreeNode gige = Tree.Nodes["IF"].Nodes["GIGE"];
            MethodInfo onNodeMouseClick = typeof(TreeView).GetMethod("OnNodeMouseClick", nonPublic);
            // A point 10 pixels right of one indent before the node's bounds, and 5 pixels down,
            // lands on the state image. Because the method is virtual, invoking TreeView's
            // MethodInfo runs StateTreeView's override.
            Action clickBox = () => onNodeMouseClick.Invoke(Tree, new object[] { new TreeNodeMouseClickEventArgs(gige, MouseButtons.Left, 1, gige.Bounds.Left - Tree.Indent + 10, gige.Bounds.Top + 5) });

            clickBox();
            Assert.True(gige.Checked);
            // A single GIGE node switches two files together, and each file exists either as .log
            // or as .txt, never both.
            Assert.True(File.Exists(LogFile("sc2_GigE.log")) && File.Exists(LogFile("SC2_Gige2.log")));
            Assert.False(File.Exists(LogFile("sc2_GigE.txt")) || File.Exists(LogFile("SC2_Gige2.txt")));

            clickBox();
            Assert.False(gige.Checked);
            Assert.False(File.Exists(LogFile("sc2_GigE.log")) || File.Exists(LogFile("SC2_Gige2.log")));
            Assert.True(File.Exists(LogFile("sc2_GigE.txt")) && File.Exists(LogFile("SC2_Gige2.txt")));
        }

        [Fact]
        public void InterfaceParentTicksAllChildrenAndFollowsTheirState()
        {
            Start();
            TreeNode parent = Tree.Nodes["IF"];
            Tree.SelectedNode = parent;
            // Space on the selected IF node goes through StateTreeView.OnKeyDown, which ticks IF
            // and pushes the tick to all children.
            typeof(Control).GetMethod("OnKeyDown", nonPublic).Invoke(Tree, new object[] { new KeyEventArgs(Keys.Space) });

            Assert.All(ifLogs, name => Assert.True(File.Exists(LogFile(name + ".log")), name));
            Assert.All(parent.Nodes.Cast<TreeNode>(), child => Assert.True(child.Checked));
            Assert.Equal(1, parent.StateImageIndex);

            // Unticking one child makes the parent mixed (2) and removes only that child's .log
            // file.
            parent.Nodes["FW"].Checked = false;
            Assert.Equal(2, parent.StateImageIndex);
            Assert.False(File.Exists(LogFile("SC2_1394.log")));
            Assert.All(ifLogs.Skip(1), name => Assert.True(File.Exists(LogFile(name + ".log")), name));

            foreach (TreeNode child in parent.Nodes)
            {
                child.Checked = false;
            }
            // With every child unticked, the parent follows to unchecked (0).
            Assert.Equal(0, parent.StateImageIndex);
            Assert.False(parent.Checked);
        }

        [Fact]
        public void TimerTicksLogsMadeOutsideAndUnticksVanishedOnes()
        {
            Start();
            TreeNode firewire = Tree.Nodes["IF"].Nodes["FW"];
            // OnTick is invoked directly, so each check runs exactly once at a known point instead
            // of after the interval.
            MethodInfo onTick = typeof(Timer).GetMethod("OnTick", nonPublic);

            // A log created outside the form ticks the FW node on the next tick, and deleting that
            // log unticks it again.
            File.WriteAllText(LogFile("SC2_1394.log"), string.Empty);
            onTick.Invoke(CheckLogTimer(), new object[] { EventArgs.Empty });
            Assert.True(firewire.Checked);

            File.Delete(LogFile("SC2_1394.log"));
            onTick.Invoke(CheckLogTimer(), new object[] { EventArgs.Empty });
            Assert.False(firewire.Checked);
        }

        [Fact]
        public void LogLevelIsWrittenIntoEveryIniFile()
        {
            Start();
            ((ComboBox)form.Controls["logLevel_cbx"]).SelectedItem = "Full";

            // Changing the combo box selection rewrites the LOGGING line of all nine .ini files.
            Assert.Equal(9, IniLevels().Length);
            Assert.All(IniLevels(), level => Assert.Equal("LOGGING=0x0000FFFF", level));
        }

        [Fact]
        public void ClearBacksUpOnYesAndLeavesAllOnCancel()
        {
            // extra.log has no node in the tree, and logbackup/old.log is already in the backup
            // folder.
            Start("sc2_GigE.log", "SC2_Gige2.log", "extra.log", @"logbackup/old.log");

            // Cancel changes nothing: the old backup stays and extra.log keeps its content.
            ClickClear(DialogResult.Cancel);
            Assert.True(File.Exists(LogFile("logbackup/old.log")));
            Assert.NotEqual(0, new FileInfo(LogFile("extra.log")).Length);

            ClickClear(DialogResult.Yes);
            // After Yes, the backup holds exactly the three current logs, so old.log is gone.
            // Ordinal sorting puts uppercase S before lowercase e and s.
            Assert.Equal(new[] { "SC2_Gige2.log", "extra.log", "sc2_GigE.log" }, Directory.GetFiles(LogFile("logbackup")).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            Assert.NotEqual(0, new FileInfo(LogFile("logbackup/SC2_Gige2.log")).Length);
            // The known logs stay in place but are emptied, while extra.log is moved into the
            // backup rather than emptied.
            Assert.Equal(0, new FileInfo(LogFile("SC2_Gige2.log")).Length + new FileInfo(LogFile("sc2_GigE.log")).Length);
            Assert.False(File.Exists(LogFile("extra.log")));
        }

        [Fact]
        public void SupportFileZipsLogsIniFilesBackupAndSystemInfo()
        {
            Start("SC2_usb.log", @"logbackup/old.log");
            string zipFile = Path.Combine(Path.GetTempPath(), "SupportFileTest.zip");
            // Deleted first so the assertions read only this run's archive.
            File.Delete(zipFile);

            SaveSupportFile("btn_supportFile", zipFile);

            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                // Expected entries are every .ini file, the seeded log, the backup log under its
                // logbackup/ path, and two generated text files.
                string[] expected = Directory.GetFiles(logDir, "*.ini").Select(Path.GetFileName)
                    .Concat(new[] { "SC2_usb.log", "logbackup/old.log", "SYSALIO_Reg.txt", "NetworkAdapters.txt" }).ToArray();
                Assert.Equal(expected.OrderBy(name => name), archive.Entries.Select(entry => entry.FullName).OrderBy(name => name));
                using (StreamReader reader = new StreamReader(archive.GetEntry("NetworkAdapters.txt").Open()))
                {
                    // Uses the first adapter with a non-empty hardware address and expects it as
                    // dash-joined hex bytes, so the bytes 0A 1B give [0x0A-1B].
                    byte[] address = NetworkInterface.GetAllNetworkInterfaces().Select(adapter => adapter.GetPhysicalAddress().GetAddressBytes()).First(bytes => bytes.Length > 0);
                    Assert.Contains("Physical address: [0x" + string.Join("-", address.Select(part => part.ToString("X2"))) + "]", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void SupportMailHandsZipToMailProgram()
        {
            string record = Path.Combine(Path.GetTempPath(), "SupportMailTest.txt");
            string zipFile = Path.Combine(Path.GetTempPath(), "SupportMailTest.zip");
            File.Delete(record);
            File.Delete(zipFile);
            // Set before the form starts. The test then expects the file at this path to hold the
            // mail's recipient, subject and attachment lines, with the attachment's full path
            // followed by its bare name in parentheses.
            Environment.SetEnvironmentVariable("MAPI_STUB_OUT", record);
            Start();

            SaveSupportFile("btn_supportMail", zipFile);

            string mail = File.ReadAllText(record);
            Assert.Contains("To: support@camera-vendor.example", mail);
            Assert.Contains("Subject: SYSALIO, we've got a problem", mail);
            Assert.Contains("Attachment: " + zipFile + " (SupportMailTest.zip)", mail);
            Assert.True(File.Exists(zipFile));
        }

        [Fact]
        public void HelpButtonShowsNameVersionAndCopyright()
        {
            Start();
            // The test expects the form to set Cancel on this argument.
            CancelEventArgs help = new CancelEventArgs();
            string text = null;

            Answer(dialog =>
            {
                // Reads the dialog's private msgbox_text field and then closes the dialog with OK.
                text = (string)dialog.GetType().GetField("msgbox_text", nonPublic).GetValue(dialog);
                dialog.DialogResult = DialogResult.OK;
            }, () => typeof(Form).GetMethod("OnHelpButtonClicked", nonPublic).Invoke(form, new object[] { help }));

            // The text must start with the name, a newline, Version and the assembly version, a
            // newline, and © with the current year; anything may follow.
            Assert.StartsWith("sysalio.logging\nVersion " + typeof(ZenriDor).Assembly.GetName().Version + "\n© " + DateTime.Now.Year, text);
            Assert.True(help.Cancel);
        }

        [Fact]
        public void ExceptionIsWrittenToErrorFile()
        {
            Start();
            // The error file sits in the working directory and is deleted first, so only this
            // click's entry can match.
            File.Delete("SYSALIO_Logging_Error.txt");

            ((Button)form.Controls["btn_explore"]).PerformClick();

            // Clicking explore in this setup is expected to record an error whose Caller names the
            // button's click handler.
            Assert.Contains("Caller : OnBtn_explore_Click", File.ReadAllText("SYSALIO_Logging_Error.txt"));
        }
    }
}
