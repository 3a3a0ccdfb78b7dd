/*
 * Tests that drive the real Form1 the way a user does, then check its text boxes, its job list,
 * the stored registry values and the runner processes found in /proc. The constructor saves the
 * two registry values and creates a temporary folder holding a config and an empty DLL. Dispose
 * kills every process whose command line names that folder, puts the saved values back and deletes
 * the folder. Runners and Arguments read /proc/PID/cmdline, so each test finds the processes it
 * started by its own folder name. WaitFor pumps messages because the form's clicks, timers and
 * dialogs only move while the message loop runs. Parallel runs are turned off because all tests
 * share one registry key, the process-wide PATH and one UDP port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GlgpsRunDll.Tests
{
    /// <summary>
    /// Drives Form1 as a user does, with the paths stored under the program's registry key and the
    /// stand-in runner rundll32.exe built beside the tests. Each test restores the stored values and
    /// ends the runners it started.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// The two registry values the tests overwrite; stored keeps each one's earlier value in
        /// the same order, or null where none existed.
        /// </summary>
        static readonly string[] Names = { "XMLPATH", "BCMGNSSDLLPATH" };
        const string Key = "SOFTWARE\\Minetia\\GlgpsRunDll";
        readonly object[] stored;
        readonly string dir;
        readonly string config;
        readonly string dll;
        /// <summary>
        /// The runner is taken from the test output folder, so Start and ForceKill run a known
        /// program rather than the system's own.
        /// </summary>
        readonly string runner = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rundll32.exe");

        public Form1Tests()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key))
            {
                // GetValue returns null for a missing value, and Dispose reads that null as
                // "delete the value" instead of "write it back".
                stored = Names.Select(n => key.GetValue(n)).ToArray();
            }
            // A space in the folder, as in "Program Files", must not split a path into two arguments.
            dir = Path.Combine(Path.GetTempPath(), "glgps " + Guid.NewGuid().ToString("N"));
            // The random name keeps Runners(dir) from matching processes left by other tests or
            // other runs.
            Directory.CreateDirectory(dir);
            config = Path.Combine(dir, "BcmGnssConfig.xml");
            dll = Path.Combine(dir, "BcmGnss.dll");
            // The order matters: Start picks index 0, so "Periodic" is the job passed to the
            // runner.
            WriteConfig(config, "Periodic", "Factory");
            // The DLL only has to exist; StartDoesNothingWhileAFileIsMissing deletes it to check
            // that Start then refuses.
            File.WriteAllText(dll, "");
        }

        public void Dispose()
        {
            // Runners are killed before the folder is deleted, so no started process outlives the
            // test.
            foreach (int pid in Runners(dir))
            {
                Process.GetProcessById(pid).Kill();
            }
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key))
            {
                for (int i = 0; i < Names.Length; i++)
                {
                    // Passing false makes DeleteValue quiet when the value is already absent.
                    if (stored[i] == null) key.DeleteValue(Names[i], false);
                    else key.SetValue(Names[i], stored[i]);
                }
            }
            Directory.Delete(dir, true);
        }

        static void WriteConfig(string path, params string[] jobs)
        {
            // The hal and gll siblings check that only job elements become list entries. For ("A",
            // "B") this writes two job elements with ids A and B.
            File.WriteAllText(path, "<glgps xmlns=\"http://www.glpals.com/\"><hal/><gll/>"
                + string.Concat(jobs.Select(j => "<job id=\"" + j + "\"><task/></job>")) + "</glgps>");
        }

        /// <summary>
        /// The form as the program opens it, with this test's config and DLL stored.
        /// </summary>
        Form1 OpenForm()
        {
            // The paths are written before the form is created, because the form reads them while
            // it starts up.
            var registry = new Registry();
            registry.WriteXmlPath(config);
            registry.WriteBcmGnssDllPath(dll);
            var form = new Form1();
            // A button clicks only while it can be seen.
            form.Show();
            return form;
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // Searching with true includes nested containers; indexing [0] throws when no control
            // has that name, which fails the test.
            return (T)form.Controls.Find(name, true)[0];
        }

        static string[] Jobs(Form form)
        {
            return Find<ComboBox>(form, "comboBoxJobs").Items.Cast<string>().ToArray();
        }

        /// <summary>
        /// Pumps the form's messages, as Application.Run would, until the condition holds or 10 s pass.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            // Each pass waits about 20 ms, so the 10000 ms limit allows roughly 500 checks. The
            // final call to condition() is the value the caller asserts.
            while (!condition() && clock.ElapsedMilliseconds < 10000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>
        /// The ids of the live processes whose command line names the folder.
        /// </summary>
        static int[] Runners(string folder)
        {
            // Only the all-digit entries under /proc are processes. A process can exit between the
            // listing and the read, and that IOException counts as "no match".
            return Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(n => n.All(char.IsDigit))
                .Where(n => { try { return File.ReadAllText("/proc/" + n + "/cmdline").Contains(folder); } catch (IOException) { return false; } })
                .Select(int.Parse).ToArray();
        }

        static string[] Arguments(int pid)
        {
            // Each argument ends with a NUL, so trimming the last one stops Split from adding an
            // empty final entry: "a\0b\0" gives ["a","b"].
            return File.ReadAllText("/proc/" + pid + "/cmdline").TrimEnd('\0').Split('\0');
        }

        /// <summary>
        /// Shows the form, sets the runner as typed into its box, and clicks Start.
        /// </summary>
        Form1 Start(Action<Form1> before = null)
        {
            Form1 form = OpenForm();
            Find<TextBox>(form, "textBoxRunDLL").Text = runner;
            Find<ComboBox>(form, "comboBoxJobs").SelectedIndex = 0;
            // before runs after the defaults are set and just before the click, so it can override
            // a field or delete a file.
            if (before != null) before(form);
            Find<Button>(form, "buttonStartStop").PerformClick();
            return form;
        }

        /// <summary>
        /// Clicks a "..." button and answers its file dialog as a user does: types the path, presses Open.
        /// </summary>
        static void Browse(Form form, string button, string path)
        {
            // The timer has to be started before the click, because PerformClick blocks inside the
            // modal dialog. The tick then runs within that dialog's own message loop.
            var answer = new System.Windows.Forms.Timer { Interval = 200 };
            answer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null) return;
                // Stopping the timer on the first modal form found means the dialog is answered
                // only once.
                answer.Stop();
                dialog.ActiveControl.Text = path;
                ((IButtonControl)dialog.AcceptButton).PerformClick();
            };
            answer.Start();
            Find<Button>(form, button).PerformClick();
        }

        [Fact]
        public void StartUpReadsTheStoredPathsAndListsTheConfigsJobs()
        {
            Form1 form = OpenForm();

            Assert.Equal(config, Find<TextBox>(form, "textBoxXML").Text);
            Assert.Equal(dll, Find<TextBox>(form, "textBoxBcmGnssDLL").Text);
            Assert.Equal(new[] { "Periodic", "Factory" }, Jobs(form));

            File.Delete(dll);
            // A second form is opened after the DLL is deleted, and it should fall back to a path
            // ending in drivers\UMDF\BcmGnss.dll.
            Assert.EndsWith("\\drivers\\UMDF\\BcmGnss.dll", Find<TextBox>(OpenForm(), "textBoxBcmGnssDLL").Text);
        }

        [Fact]
        public void ReloadListsAChangedFilesJobsAndKeepsThemForAFileThatCantBeRead()
        {
            Form1 form = OpenForm();
            Button reload = Find<Button>(form, "buttonReload");

            WriteConfig(config, "Tracking");
            reload.PerformClick();
            Assert.Equal(new[] { "Tracking" }, Jobs(form));

            // "<glgps" is not well-formed XML, so the reload cannot read it, and the test expects
            // the previously listed job to stay.
            File.WriteAllText(config, "<glgps");
            reload.PerformClick();
            Assert.Equal(new[] { "Tracking" }, Jobs(form));
        }

        [Fact]
        public void OpenHandsTheConfigToTheShell()
        {
            string opened = Path.Combine(dir, "opened");
            string xdgOpen = Path.Combine(dir, "xdg-open");
            // ShellExecute.Execute starts "xdg-open" by name. With dir placed first on PATH, this
            // script receives the path and writes it to opened.
            File.WriteAllText(xdgOpen, "#!/bin/sh\necho \"$@\" > '" + opened + "'\n");
            Process.Start("chmod", "+x \"" + xdgOpen + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                Form1 form = OpenForm();
                Find<Button>(form, "buttonOpenXML").PerformClick();

                // The file can exist before echo has written to it, so the test waits until its
                // content is non-empty as well.
                Assert.True(WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0));
                // Trim drops the newline that echo appends.
                Assert.Equal(config, File.ReadAllText(opened).Trim());
            }
            finally
            {
                // PATH belongs to the whole process, so it is restored even when an assertion
                // fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void BrowsingForTheConfigListsItsJobsAndStoresThePath()
        {
            Form1 form = OpenForm();
            string other = Path.Combine(dir, "other.xml");
            WriteConfig(other, "Tracking");

            Browse(form, "buttonBrowseXML", other);

            Assert.Equal(new[] { "Tracking" }, Jobs(form));
            // A fresh Registry reads the stored value back, which shows the browse saved it and
            // did not only change the text box.
            Assert.Equal(other, new Registry().GetXmlPath());
        }

        [Fact]
        public void BrowsingForTheDriverDllStoresThePath()
        {
            Form1 form = OpenForm();
            string other = Path.Combine(dir, "other.dll");
            File.WriteAllText(other, "");

            Browse(form, "buttonBrowseBcmGnssDLL", other);

            Assert.Equal(other, Find<TextBox>(form, "textBoxBcmGnssDLL").Text);
            Assert.Equal(other, new Registry().GetBcmGnssDllPath());
        }

        [Fact]
        public void StartRunsTheJobAndReportsItRunning()
        {
            Form1 form = Start();

            Assert.True(WaitFor(() => Runners(dir).Length == 1));
            // Each path is expected as a single argument even though dir contains a space.
            string[] command = { runner, dll, "glgps_main", config, "Periodic" };
            Assert.Equal(command, Arguments(Runners(dir)[0]));
            Assert.Equal(string.Join(" ", command), form.Text);
            Assert.False(Find<Button>(form, "buttonStartStop").Enabled);
            Assert.True(Find<Button>(form, "buttonKill").Enabled);
            Assert.True(WaitFor(() => Find<TextBox>(form, "textBoxIdle").Text.Contains("RunDll is Running")));
        }

        [Fact]
        public void StartDoesNothingWhileAFileIsMissing()
        {
            Form1 form = Start(f => File.Delete(dll));

            // The pause gives any runner time to appear in /proc, so an empty list means none was
            // started.
            Thread.Sleep(500);
            Assert.Empty(Runners(dir));
            Assert.Equal("GlgpsRunDll", form.Text);
            Assert.True(Find<Button>(form, "buttonStartStop").Enabled);
            Assert.False(Find<Button>(form, "buttonKill").Enabled);
        }

        [Fact]
        public void KillEndsTheRunnerSendsQuitAndResetsTheButtons()
        {
            // Binding the port before Start queues the datagram sent on Kill, and Receive blocks
            // until it arrives.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 18724)))
            {
                Form1 form = Start();
                Assert.True(WaitFor(() => Runners(dir).Length == 1));

                Find<Button>(form, "buttonKill").PerformClick();

                Assert.True(WaitFor(() => Runners(dir).Length == 0));
                Assert.Contains("Command line: " + runner + " " + dll, Find<TextBox>(form, "textBoxInfo").Text);
                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal("$pglirm,quit", Encoding.ASCII.GetString(listener.Receive(ref from)));
                Assert.True(Find<Button>(form, "buttonStartStop").Enabled);
                Assert.False(Find<Button>(form, "buttonKill").Enabled);
                Assert.True(WaitFor(() => Find<TextBox>(form, "textBoxIdle").Text.EndsWith("RunDll is not Running\n")));
            }
        }

        [Fact]
        public void ForceKillEndsOnlyRunnersOfBcmGnssConfigXml()
        {
            string other = Path.Combine(dir, "other.xml");
            File.Copy(config, other);
            // These two runners are started directly, not through the form, and differ only in
            // their config file name. Only the one using BcmGnssConfig.xml should end.
            Process.Start(runner, "\"" + dll + "\" glgps_main \"" + config + "\" Periodic");
            Process.Start(runner, "\"" + dll + "\" glgps_main \"" + other + "\" Periodic");
            Assert.True(WaitFor(() => Runners(dir).Length == 2));
            Form1 form = OpenForm();

            Find<Button>(form, "buttonForceKill").PerformClick();

            Assert.True(WaitFor(() => Runners(dir).Length == 1));
            Assert.Contains(other, Arguments(Runners(dir)[0]));
        }

        [Fact]
        public void KillEndsTheRunnerItStartedWhateverItsConfigIsNamed()
        {
            string other = Path.Combine(dir, "other.xml");
            File.Copy(config, other);
            // The config box is changed before the click, so Kill must find the runner without
            // relying on the default config name.
            Form1 form = Start(f => Find<TextBox>(f, "textBoxXML").Text = other);
            Assert.True(WaitFor(() => Runners(dir).Length == 1));

            Find<Button>(form, "buttonKill").PerformClick();

            Assert.True(WaitFor(() => Runners(dir).Length == 0));
        }

        [Fact]
        public void StartRunsAJobNameTypedOverThePickedOne()
        {
            // Text is set after SelectedIndex, so the typed name replaces the picked item.
            Start(f => Find<ComboBox>(f, "comboBoxJobs").Text = "Typed");

            Assert.True(WaitFor(() => Runners(dir).Length == 1));
            Assert.Equal(new[] { "glgps_main", config, "Typed" }, Arguments(Runners(dir)[0]).Skip(2));
        }

        [Fact]
        public void ASecondStartStillReportsOnceASecond()
        {
            Form1 form = Start();
            Assert.True(WaitFor(() => Runners(dir).Length == 1));
            Find<Button>(form, "buttonKill").PerformClick();
            Assert.True(WaitFor(() => Runners(dir).Length == 0));
            Find<Button>(form, "buttonStartStop").PerformClick();
            Assert.True(WaitFor(() => Runners(dir).Length == 1));
            TextBox status = Find<TextBox>(form, "textBoxIdle");
            var clock = Stopwatch.StartNew();
            // After a 1.5 s settling time, the clear starts a window of about 4 s. Reporting once
            // a second gives about 4 lines, and the 3 to 5 range absorbs timing jitter. Two
            // reporters left running after the restart would give about 8.
            WaitFor(() => clock.ElapsedMilliseconds > 1500);
            status.Clear();

            WaitFor(() => clock.ElapsedMilliseconds > 5500);

            Assert.InRange(status.Lines.Count(l => l.Length > 0), 3, 5);
        }

        [Fact]
        public void ClosingTheWindowWhileTheJobRunsStopsTheStatusAndLeavesNoThreadHoldingTheProgram()
        {
            Form1 form = Start();
            Assert.True(WaitFor(() => Runners(dir).Length == 1));

            form.Close();

            // A status tick on the closed window would end the program, and a foreground thread
            // waiting for the runner would keep it alive; the test host hides both, so the form's
            // own timer and thread are read.
            BindingFlags own = BindingFlags.NonPublic | BindingFlags.Instance;
            // Reflection reads the private fields by name. If a field is renamed, GetField returns
            // null and the test fails with a NullReferenceException.
            var timer = (System.Threading.Timer)typeof(Form1).GetField("timer", own).GetValue(form);
            // Change on a disposed System.Threading.Timer throws ObjectDisposedException, which
            // shows that closing the form disposed the timer.
            Assert.Throws<ObjectDisposedException>(() => timer.Change(0, 1000));
            Assert.True(((Thread)typeof(Form1).GetField("threadRunDllExecute", own).GetValue(form)).IsBackground);
        }
    }
}
