/*
 * Runs rundll32 with a chosen DLL, the entry point glgps_main, an XML config and a job name, and
 * stops that run again, all from one Windows Forms window. Paths are read back through registry at
 * startup and written again when picked in a dialog, and the job list is filled from the jobs
 * found in the XML file. Start checks every path, then runs the launcher on a background thread
 * that blocks until rundll32 exits, while a one-second timer appends the thread's state to
 * textBoxIdle. Kill and Force Kill end rundll32 processes whose command line names
 * bcmgnssconfig.xml and send a UDP quit to the loopback address; Kill also ends the recorded
 * process id. The path and job fields, bStart and lprocessID are shared between the UI handlers
 * and these threads.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ProcessHacker.Native;
using ProcessHacker.Native.Objects;
using ProcessHacker.Native.Security;
using ShellLib;

namespace GlgpsRunDll
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Handle of the last launched process, taken right after Start on the worker thread;
        /// nothing else in this class reads it.
        /// </summary>
        private IntPtr processHandle;
        /// <summary>
        /// Process id of the last launched rundll32, written by RunDll on the worker thread and
        /// read by RunDllKillProcess on the kill thread; 0 until a launch gets past Start.
        /// </summary>
        int lprocessID;
        string strRunDllPath;
        string strBcmGnssDllPath;
        string strXMLPath;
        string strJobName;
        Thread threadRunDllExecute;
        Thread threadRunDllKill;
        /// <summary>
        /// Set while a run is in progress so that StartRunDllProcess ignores further starts;
        /// cleared by the kill handlers and by NotRunning.
        /// </summary>
        bool bStart;
        /// <summary>
        /// Ticks on a thread-pool thread, so TimerCallback has to marshal to the UI thread before
        /// touching controls.
        /// </summary>
        System.Threading.Timer timer;
        Registry registry;
        XMLGpsConfig gpsConfig;
        Process process;

        public Form1()
        {
            processHandle = IntPtr.Zero;
            lprocessID = 0;
            strRunDllPath = "";
            strXMLPath = "";
            strJobName = "";
            strBcmGnssDllPath = "";
            bStart = false;

            InitializeComponent();
            comboBoxJobs.DropDownStyle = ComboBoxStyle.DropDown;

            string path = "";

            if (Is64Bit())
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
            }
            else
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.System);
            }

            path += @"\Drivers\UMDF\";

            // Each stored path is copied into its box only when non-empty, so a first launch
            // leaves the boxes blank and Start refuses to run until all three are chosen.
            registry = new Registry();
            strRunDllPath = registry.GetRunDllPath();

            if (!String.IsNullOrEmpty(strRunDllPath))
            {
                textBoxRunDLL.Text = strRunDllPath;
            }

            strBcmGnssDllPath = registry.GetBcmGnssDllPath();

            if (!String.IsNullOrEmpty(strBcmGnssDllPath))
            {
                textBoxBcmGnssDLL.Text = strBcmGnssDllPath;
            }

            strXMLPath = registry.GetXmlPath();

            if (!String.IsNullOrEmpty(strXMLPath))
            {
                textBoxXML.Text = strXMLPath;
                // The job list is read only when an XML path was stored; otherwise the combo keeps
                // the designer's single "Periodic" entry.
                PopulateComboBox();
            }

            // Kill stays disabled until StartRunDllProcess enables it.
            buttonKill.Enabled = false;
        }

        /// <summary>
        /// Resets the run state to what it was before Start; must run on the UI thread because it
        /// touches controls.
        /// </summary>
        private void UpdateExecutionComplete()
        {
            bStart = false;
            buttonStartStop.Enabled = true;
            buttonKill.Enabled = false;
        }

        private delegate void UpdateNotRunning();

        private delegate void UpdateRunning();

        /// <summary>
        /// Called from the worker thread when the launch fails; BeginInvoke queues the reset on the
        /// UI thread without making the worker wait for it.
        /// </summary>
        public void NotRunning()
        {
            if (this.InvokeRequired)
            {
                UpdateNotRunning d = new UpdateNotRunning(UpdateExecutionComplete);
                this.BeginInvoke(d);
            }
            else
            {
                UpdateExecutionComplete();
            }
        }

        /// <summary>
        /// True when this process is 64-bit (pointer size 8) or when it is a 32-bit process on
        /// 64-bit Windows, where PROCESSOR_ARCHITEW6432 is set.
        /// </summary>
        public bool Is64Bit() 
        { 
            if( IntPtr.Size == 8 ||   
                !String.IsNullOrEmpty( Environment.GetEnvironmentVariable( "PROCESSOR_ARCHITEW6432")))   
                return true; 
            else 
                return false; 
        }

        /// <summary>
        /// Gathers a text report on one process and returns true only when its command line
        /// contains bcmgnssconfig.xml, in which case it shows the report in textBoxInfo and, with
        /// bKill set, terminates that process. Each section catches its own failure and adds a note
        /// instead, so a process that can't be opened just returns false. Writes a control
        /// directly, so it must be called on the UI thread.
        /// </summary>
        public bool GetProcessDetailsText(int pid, bool bKill)
        {
            bool bFirstChildPidFound = false;
            StringBuilder text = new StringBuilder();

            text.AppendLine("Process PID " + pid.ToString() + ":");
            text.AppendLine();

            try
            {
                // The first handle asks only for limited query rights, enough for image name,
                // version and start time; reading the command line needs VmRead as well, hence the
                // second handle below.
                using (ProcessHandle phandle = new ProcessHandle(pid, ProcessAccess.QueryLimitedInformation))
                {
                    string fileName = phandle.GetImageFileName();

                    text.AppendLine("Native file name: " + fileName);
                    // Turns the native image path into a DOS path, which FileVersionInfo needs to
                    // find the file.
                    fileName = FileUtils.GetFileName(fileName);
                    text.AppendLine("DOS file name: " + fileName);

                    try
                    {
                        FileVersionInfo ver = FileVersionInfo.GetVersionInfo(fileName);

                        text.AppendLine("Description: " + ver.FileDescription);
                        text.AppendLine("Company: " + ver.CompanyName);
                        text.AppendLine("Version: " + ver.FileVersion);
                    }
                    catch (Exception ex1)
                    {
                        text.AppendLine("Version info section failed! " + ex1.Message);
                    }

                    text.AppendLine("Started: " + phandle.GetCreateTime().ToString());

                    phandle.GetMemoryStatistics();
                }
            }
            catch (Exception ex2)
            {
                text.AppendLine("Basic info section failed! " + ex2.Message);
            }

            try
            {
                using (ProcessHandle phandle = new ProcessHandle(pid, ProcessAccess.QueryLimitedInformation | ProcessAccess.VmRead))
                {
                    string cmdLine = phandle.GetCommandLine();
                    string currentDir = phandle.GetPebString(PebOffset.CurrentDirectoryPath);

                    text.AppendLine("Command line: " + cmdLine);
                    text.AppendLine("Current directory: " + currentDir);

                    // Lowercasing makes the match case-insensitive, e.g. a command line naming
                    // C:\Cfg\BcmGnssConfig.XML matches.
                    if (cmdLine.ToLower().IndexOf("bcmgnssconfig.xml") >= 0)
                    {
                        bFirstChildPidFound = true;

                        // Only the report built so far is shown, so the PEB failure note never
                        // reaches the box, and with several matches the last one overwrites the
                        // earlier ones.
                        textBoxInfo.Text = text.ToString();

                        if (bKill)
                        {
                            // Access value 1 is PROCESS_TERMINATE, the only right TerminateProcess
                            // needs; a 0 handle means the process could not be opened and is
                            // skipped.
                            int hProcess = OpenProcess(1, 0, pid);

                            if (hProcess != 0)
                            {
                                TerminateProcess(hProcess, 0);
                                CloseHandle(hProcess);
                            }

                        }
                    }
                }
            }
            catch (Exception ex3)
            {
                text.AppendLine("PEB info section failed! " + ex3.Message);
            }

            return bFirstChildPidFound;
        }

        /// <summary>
        /// Walks all processes whose name contains rundll32 and passes each to
        /// GetProcessDetailsText, clearing textBoxInfo first. Returns false as soon as an exception
        /// escapes for one process, leaving later ones unchecked, and true otherwise.
        /// </summary>
        private bool EnumerateRunDllProcess(bool bKill)
        {
            Process[] processes = Process.GetProcesses();

            textBoxInfo.Clear();
            
            foreach (Process p in processes)
            {
                if (p.ProcessName.ToLower().IndexOf("rundll32") >= 0)
                {
                    try
                    {
                        int pid = p.Id;
                        GetProcessDetailsText(pid, bKill);
                    }
                    catch (Exception ex1)
                    {
                        return false;
                    }
                }

            }

            return true;
        }

        public void KillAllRunDllProcess()
        {
            Process[] processes = Process.GetProcesses();
            
            foreach (Process p in processes)
            {
                if (p.ProcessName.ToLower().IndexOf("rundll32") >= 0)
                {
                }
            }
        }

        /// <summary>
        /// Terminates the process recorded in lprocessID; returns false when no handle can be
        /// opened, for example when that process has already ended.
        /// </summary>
        public bool RunDllKillProcess()
        {
            int hProcess = OpenProcess(1, 0, lprocessID);

            if (hProcess == 0)
            {
                return false;
            }
                
            TerminateProcess(hProcess, 0);
            CloseHandle(hProcess);
            return true;
        }

        /// <summary>
        /// Runs on threadRunDllExecute and blocks in WaitForExit until rundll32 ends, so the
        /// thread's IsAlive mirrors whether the run is still going. On any exception, including a
        /// failed Start, the UI is reset through NotRunning.
        /// </summary>
        public bool RunDll(string strRunDllPath, string strBcmGnssDllPath, string strXMLPath, string strJobName)
        {
            try
            {
                process = new Process();
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.CreateNoWindow = true;

                process.StartInfo.FileName = strRunDllPath;
                // With example values this gives: "C:\x y\a.dll" glgps_main "C:\x y\cfg.xml" "Periodic",
                // with the entry point between the DLL and the config path; the quotes keep a path
                // with spaces one argument.
                process.StartInfo.Arguments = String.Format(" \"{0}\" glgps_main \"{1}\" \"{2}\"", strBcmGnssDllPath, strXMLPath, strJobName);

                process.EnableRaisingEvents = true;

                // EnableRaisingEvents is set, but no Exited handler is attached here; the run's
                // end is seen by the timer through the thread state.
                process.Start();

                // get the process id of the process to kill
                processHandle = process.Handle;
                // Recorded before waiting so that the kill thread can find the process while this
                // thread is still blocked.
                lprocessID = process.Id;

                process.WaitForExit();
                process.Dispose();
            }
            catch (Exception ex)
            {
                // A runner that can't be started leaves the buttons as they were before Start.
                NotRunning();
            }

            return false;
        }

        /// <summary>
        /// Thread entry point; it reads the path and job fields at the moment the thread starts
        /// running.
        /// </summary>
        private void StartRunDll()
        {
            RunDll(strRunDllPath, strBcmGnssDllPath, strXMLPath, strJobName);
        }

        private void KillRunDll()
        {
            RunDllKillProcess();
        }

        /// <summary>
        /// Reloads the job list from the file named in textBoxXML; the old items are cleared only
        /// when ReadConfigFile succeeds, so an unreadable file leaves the previous list in place.
        /// Each item is a job's jobId.
        /// </summary>
        private void PopulateComboBox()
        {
            strXMLPath = textBoxXML.Text;

            gpsConfig = new XMLGpsConfig();

            if (gpsConfig.ReadConfigFile(strXMLPath))
            {
                comboBoxJobs.Items.Clear();

                foreach (Job j in gpsConfig.ListJobs)
                {
                    comboBoxJobs.Items.Add(j.jobId);
                }
            }
        }

        private void buttonBrowseXML_Click(object sender, EventArgs e)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

            // The initial folder is System32\Drivers\UMDF under the Windows folder.
            path += @"\System32\Drivers\UMDF\";

            OpenFileDialog FileDialog = new OpenFileDialog();

            FileDialog.Title = "Select Gps Config XML";
            FileDialog.CheckFileExists = true;
            FileDialog.Filter = "GPS Config (*.xml)|*.xml";
            FileDialog.Multiselect = false;
            FileDialog.InitialDirectory = path;

            if (FileDialog.ShowDialog(this) == DialogResult.OK)
            {
                textBoxXML.Text = FileDialog.FileName;
                strXMLPath = textBoxXML.Text;
                PopulateComboBox();
                // Saved only after a file was picked, so a path typed into the box is used for
                // this session but not remembered.
                registry.WriteXmlPath(textBoxXML.Text);
            }
        }

        private void buttonBrowseRunDLL_Click(object sender, EventArgs e)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

            path += @"\System32\";

            OpenFileDialog FileDialog = new OpenFileDialog();

            FileDialog.Title = "Select RunDll.exe";
            FileDialog.CheckFileExists = true;
            // The filter lists only executables whose names start with rundll.
            FileDialog.Filter = "rundll Exe (*.exe)|rundll*.exe";
            FileDialog.InitialDirectory = path;
            FileDialog.Multiselect = false;

            if (FileDialog.ShowDialog(this) == DialogResult.OK)
            {
                textBoxRunDLL.Text = FileDialog.FileName;
                // strRunDllPath is already updated by textBoxRunDLL_TextChanged when the text is
                // set above.
                registry.WriteRegistry("RunDllPath", textBoxRunDLL.Text);
            }
        }

        /// <summary>
        /// Appends one status line per tick: "Running" while the launcher thread is alive, "not
        /// Running" once it has ended, and nothing before the first start. Invoke blocks this pool
        /// thread until the UI thread has handled the line.
        /// </summary>
        private void TimerCallback(Object obj) 
        {
            MethodInvoker methodInvokerDelegateRunning = null;
            MethodInvoker methodInvokerDelegateNotRunning = null;

            if (threadRunDllExecute != null)
            {
                if (threadRunDllExecute.IsAlive)
                {
                    if (methodInvokerDelegateRunning == null)
                    {
                        methodInvokerDelegateRunning = delegate
                        {
                            UpdateRunDllRunning();
                        };
                    }

                    this.Invoke(methodInvokerDelegateRunning);
                }
                else
                {
                    if (methodInvokerDelegateNotRunning == null)
                    {
                        methodInvokerDelegateNotRunning = delegate
                        {
                            UpdateRunDllNotRunning();
                        };
                    }

                    this.Invoke(methodInvokerDelegateNotRunning);
                }
            }
        }

        public  void UpdateRunDllRunning()
        {
            textBoxIdle.AppendText("RunDll is Running\n");
        }
        
        public void UpdateRunDllNotRunning()
        {
            textBoxIdle.AppendText("RunDll is not Running\n");
        }

        private void buttonStartStop_Click(object sender, EventArgs e)
        {
            MethodInvoker methodInvokerDelegate = null;
            // A job picked from the list or typed into the box is kept by the combo's handlers; the
            // box is read here only while no job is set.
            if (String.IsNullOrEmpty(strJobName))
            {
                strJobName = comboBoxJobs.Text;
            }

            // Start silently does nothing when any path is empty or names a missing file, or no
            // job name is set; the combo text is still copied into strJobName before this check.
            if (String.IsNullOrEmpty(strRunDllPath) || String.IsNullOrEmpty(strXMLPath) || String.IsNullOrEmpty(strJobName)
                || String.IsNullOrEmpty(strBcmGnssDllPath) || !File.Exists(strRunDllPath) || !File.Exists(strXMLPath)
                || !File.Exists(strBcmGnssDllPath))
            {
                return;
            }
            else
            {
                // A Click handler runs on the UI thread, so InvokeRequired is normally false and
                // StartRunDllProcess is called directly.
                if (this.InvokeRequired)
                {
                    if (methodInvokerDelegate == null)
                    {
                        methodInvokerDelegate = delegate
                        {
                            StartRunDllProcess();
                        };
                    }

                    this.Invoke(methodInvokerDelegate);
                }
                else
                {
                    StartRunDllProcess();
                }
            }
        }

        public void StartRunDllProcess()
        {
            // bStart stays true until a kill button, or a runner that fails to start, resets it,
            // so a second start cannot launch another runner meanwhile.
            if (!bStart)
            {
                bStart = true;

                // Disable start button
                buttonStartStop.Enabled = false;
                buttonKill.Enabled = true;
   
                // The title shows the command being run, without the quotes added in RunDll.
                this.Text = String.Format("{0} {1} glgps_main {2} {3}", strRunDllPath, 
                    strBcmGnssDllPath,
                    strXMLPath,
                    strJobName);

                // State 5 is ignored by the callback; the first tick is immediate, then every 1000
                // ms. The timer of an earlier start is stopped, so that one line is added a second.
                if (timer != null) timer.Dispose();
                timer = new System.Threading.Timer(TimerCallback, 5, 0, 1000);

                // Create a new thread to run RunDll.
                threadRunDllExecute = new Thread(new ThreadStart(StartRunDll));
                // A background thread, so that closing the window ends the program while the
                // runner still runs.
                threadRunDllExecute.IsBackground = true;

                // start the thread
                if (threadRunDllExecute != null)
                {
                    threadRunDllExecute.Start();
                }
            }
        }

        private void textBoxRunDLL_TextChanged(object sender, EventArgs e)
        {
            // Keeps strRunDllPath in step with every edit, including text set by code.
            strRunDllPath = textBoxRunDLL.Text;
        }

        private void textBoxXML_TextChanged(object sender, EventArgs e)
        {
            // Only updates the field; the job list is reloaded by browsing or by the reload
            // button.
            strXMLPath = textBoxXML.Text;
        }

        // update the job
        private void comboBoxJobs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Yields null when the selected item is not a string, in which case Start falls back
            // to the combo text.
            strJobName = comboBoxJobs.SelectedItem as string;
        }

        private void comboBoxJobs_TextChanged(object sender, EventArgs e)
        {
            // Also covers a job name typed by hand rather than chosen from the list.
            strJobName = comboBoxJobs.Text;
        }

        private void buttonKill_Click(object sender, EventArgs e)
        {
            MethodInvoker methodInvokerDelegate = null;

            if (this.InvokeRequired)
            {
                if (methodInvokerDelegate == null)
                {
                    methodInvokerDelegate = delegate
                    {
                        KillRunDllProcess();
                    };
                }

                this.Invoke(methodInvokerDelegate);
            }
            else
            {
                KillRunDllProcess();
            }
        }

        /// <summary>
        /// UDP gives no reply, so a missing listener on the loopback port goes unnoticed; send
        /// errors are swallowed and the client is closed either way.
        /// </summary>
        public void SendQuit()
        {
            // Sends a quit command over local UDP
            UdpClient udpClient = new UdpClient("127.0.0.1", 18724);
            Byte[] sendBytes = Encoding.ASCII.GetBytes("$pglirm,quit");

            try
            {
                udpClient.Send(sendBytes, sendBytes.Length);
            }
            catch (Exception ex)
            {
            }
            udpClient.Close();
        }

        /// <summary>
        /// Stops a run in three steps: ends matching rundll32 processes by command line, sends the
        /// UDP quit, then terminates the recorded process id. Join holds the UI thread until the
        /// kill thread has finished, so the buttons are reset only after the termination call has
        /// returned.
        /// </summary>
        public void KillRunDllProcess()
        {
            // Using Process Hacker and enumerate all child process
            // to find arguments passed in.
            EnumerateRunDllProcess(true);
            SendQuit();

            // Kill the started process on a separate thread.
            threadRunDllKill = new Thread(new ThreadStart(KillRunDll));

            // start the thread
            if (threadRunDllKill != null)
            {
                threadRunDllKill.Start();
                // Once the launched process ends, RunDll's WaitForExit returns and its thread
                // stops, which the timer then reports as not running.
                threadRunDllKill.Join();

                // we done with this, now re-enable the button
                bStart = false;
                buttonStartStop.Enabled = true;
                buttonKill.Enabled = false;
            }
        }

        /// <summary>
        /// Like KillRunDllProcess but without ending the recorded process id; the state is reset
        /// even if nothing matched.
        /// </summary>
        private void buttonForceKill_Click(object sender, EventArgs e)
        {
            EnumerateRunDllProcess(true);
            SendQuit();

            // we done with this, now re-enable the button
            bStart = false;
            buttonStartStop.Enabled = true;
            buttonKill.Enabled = false;
        }

        private void buttonBrowseBcmGnssDLL_Click(object sender, EventArgs e)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

            path += @"\System32\Drivers\UMDF\";

            OpenFileDialog FileDialog = new OpenFileDialog();

            FileDialog.Title = "Select BcmGnss DLL";
            FileDialog.CheckFileExists = true;
            FileDialog.Filter = "BcmGnss DLL (*.dll)|*.dll";
            FileDialog.Multiselect = false;
            FileDialog.InitialDirectory = path;

            if (FileDialog.ShowDialog(this) == DialogResult.OK)
            {
                textBoxBcmGnssDLL.Text = FileDialog.FileName;
                // textBoxBcmGnssDLL has no TextChanged handler, so a path typed into it is not
                // copied into strBcmGnssDllPath; only this handler and the constructor set that
                // field.
                strBcmGnssDllPath = textBoxBcmGnssDLL.Text;
                registry.WriteBcmGnssDllPath(textBoxBcmGnssDLL.Text);
            }        
        }

        private void buttonOpenXML_Click(object sender, EventArgs e)
        {
            // Hands strXMLPath to ShellLib's ShellExecute with the edit verb, so the shell opens
            // the XML config for editing.
            ShellExecute execute = new ShellExecute();

            execute.Verb = "edit";
            execute.Path = strXMLPath;
            execute.Execute();
        }

        /// <summary>
        /// Rereads the file named in textBoxXML, for example after the config has been edited
        /// through the open button.
        /// </summary>
        private void buttonReload_Click(object sender, EventArgs e)
        {
            PopulateComboBox();
        }
    }

    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread, for instance for the
        /// OpenFileDialog used by the browse buttons.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must be called before the first window is created, so it stays ahead of
            // Application.Run.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
