/*
 * Runs the WinForms program inside the test process on one shared UI thread and lets tests act on
 * it as a user would. The static constructor starts that thread once. Start resets the program
 * folder and the simulated devices and shows a new MainForm. Every control access then goes
 * through Do, which runs on the UI thread, or through Post when the action opens a modal dialog.
 * Dispose closes all forms and fails the test if the UI thread raised an exception. Parallel test
 * runs are turned off for the assembly because the tests share that thread, the devices and the
 * program folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using HidLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HIDConfigurator.Tests
{
    /// <summary>
    /// Starts MainForm as Program.Main does, on one UI thread with its message loop, against freshly loaded simulated
    /// devices, and drives it as a user does: through its controls, found by name.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        protected static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;
        private static Control ui;
        private static Exception uiError;
        protected MainForm form;

        static ProgramTest()
        {
            // The event holds the caller until the control's handle exists, since Invoke and
            // BeginInvoke need a handle created on the UI thread. Application.Run without a form
            // keeps the message loop going for the life of this background thread. Exceptions
            // reported through ThreadException are kept for later assertions.
            ManualResetEvent ready = new ManualResetEvent(false);
            Control control = null;
            Thread thread = new Thread(() =>
            {
                Application.ThreadException += (s, e) => uiError = e.Exception;
                control = new Control();
                control.CreateControl();
                IntPtr handle = control.Handle;
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            ui = control;
        }

        /// <summary>The folder the program reads DeviceData/ and unlock.txt from: under the test runner, the test host's.</summary>
        protected static string ProgramFolder { get { return MainForm.getExePath(); } }

        protected void Start(string unlock = null)
        {
            Directory.CreateDirectory(ProgramFolder + "DeviceData");
            // When the program folder is the test folder, the definition is already in place and
            // the copy is skipped.
            if (Path.GetFullPath(ProgramFolder) != Path.GetFullPath(Here))
                File.Copy(Path.Combine(Here, "DeviceData", "ButtonPanel.xml"), Path.Combine(ProgramFolder, "DeviceData", "ButtonPanel.xml"), true);
            // Any unlock file left by an earlier test is removed first, so only the argument
            // decides whether one exists.
            File.Delete(ProgramFolder + "unlock.txt");
            if (unlock != null)
                File.WriteAllText(ProgramFolder + "unlock.txt", unlock);
            SimulatedDevices.Load(Path.Combine(Here, "SimulatedDevices.txt"));
            form = Do(() =>
            {
                MainForm f = new MainForm();
                f.Show();
                return f;
            });
        }

        public void Dispose()
        {
            Do(() =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    f.Close();
                return 0;
            });
            File.Delete(ProgramFolder + "unlock.txt");
            Assert.Null(uiError);
        }

        protected static T Do<T>(Func<T> function)
        {
            // Invoke blocks until the function has run on the UI thread and hands back its result,
            // while Post returns at once.
            return (T)ui.Invoke(function);
        }

        protected static void Post(Action action)
        {
            ui.BeginInvoke(action);
        }

        protected static void WaitFor(Func<bool> condition, int timeoutMs = 20000)
        {
            // The condition is evaluated on the UI thread every 50 ms. A recorded UI exception or
            // the timeout ends the wait as a failed test.
            Stopwatch watch = Stopwatch.StartNew();
            while (!Do(condition))
            {
                Assert.Null(uiError);
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
                Thread.Sleep(50);
            }
        }

        protected T Find<T>(string name, Form owner = null) where T : Control
        {
            // Searches the owner's controls recursively and throws if no control has that name.
            return (T)(owner ?? form).Controls.Find(name, true).First();
        }

        /// <summary>Brings the tabs that hold a control to the front, as a user does before using it.</summary>
        protected static T Front<T>(T control) where T : Control
        {
            for (Control c = control; c.Parent != null; c = c.Parent)
                if (c is TabPage)
                    ((TabControl)c.Parent).SelectedTab = (TabPage)c;
            return control;
        }

        protected void Click(string button, Form owner = null)
        {
            Do(() => { Front(Find<Button>(button, owner)).PerformClick(); return 0; });
        }

        /// <summary>Clicks a button that opens a dialog, and returns the dialog once it is up.</summary>
        protected T ClickForDialog<T>(string button) where T : Form
        {
            // Posted rather than invoked, because the click shows the dialog modally and an Invoke
            // would not return until the dialog closed.
            Post(() => Front(Find<Button>(button)).PerformClick());
            WaitFor(() => Application.OpenForms.OfType<T>().Any());
            return Do(() => Application.OpenForms.OfType<T>().First());
        }

        protected string[] Devices
        {
            get { return Do(() => Find<ListBox>("listBoxDevices").Items.Cast<object>().Select(i => i.ToString()).ToArray()); }
        }

        protected string Status
        {
            get { return Do(() => Find<StatusStrip>("statusStrip1").Items[0].Text); }
        }

        protected void Select(string serial)
        {
            Do(() =>
            {
                ListBox list = Find<ListBox>("listBoxDevices");
                // FindIndex gives -1 when no item ends with the serial, and setting -1 clears the
                // selection.
                return list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(i => i.ToString().EndsWith(" - " + serial));
            });
        }

        /// <summary>The rows of a config table: each field's label and the control beside it.</summary>
        protected Dictionary<string, Control> Rows(Form owner = null)
        {
            return Do(() =>
            {
                TableLayoutPanel table = Find<TableLayoutPanel>("tableLayoutPanelConfig", owner);
                // Labels in column 0 become the keys, and the control in column 1 of the same row
                // becomes the value. Two labels with the same text would make ToDictionary throw.
                return table.Controls.OfType<Label>().Where(l => table.GetPositionFromControl(l).Column == 0)
                    .ToDictionary(l => l.Text, l => table.GetControlFromPosition(1, table.GetPositionFromControl(l).Row));
            });
        }

        protected T Row<T>(string field, Form owner = null) where T : Control
        {
            return (T)Rows(owner)[field];
        }
    }
}
