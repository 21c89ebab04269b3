/*
 * Drives a window for finding connected HID devices, editing their configuration values and
 * flashing new firmware. The device list is rebuilt from a DeviceManager whenever Windows reports
 * a device change; picking an entry makes updateView show either the configuration and firmware
 * tabs (normal mode) or the firmware tab alone (update-agent mode). The configuration tab is built
 * from the device type's field list, with one row and one editor control per field that the device
 * answers. Every button handler re-reads the selected list entry and opens its own short-lived
 * Configurator or UpdateAgent session. Firmware flashing runs on a BackgroundWorker that reports
 * back to the UI thread through progress events and marshalled log calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using VALTEVO;
using VALTEVO.Configurator;
using VALTEVO.UpdateAgent;
using System.Reflection;
using System.IO;
using HIDConfigurator.ConfigFieldControls;

namespace HIDConfigurator
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Windows message number sent when devices are attached or removed; WndProc reacts to it
        /// by refreshing the list.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x219;

        /// <summary>
        /// Folder next to the executable from which the manager loads device type definitions; if
        /// getExePath returns null, string concatenation leaves just the relative name
        /// "DeviceData".
        /// </summary>
        private string deviceDataPath;
        /// <summary>
        /// Set by refreshList while it clears and refills the list box, so that
        /// SelectedIndexChanged does not call updateView part-way through the rebuild.
        /// </summary>
        private bool disableListChangedEvent;
        /// <summary>
        /// One entry per row currently shown on the configuration tab, in row order; read, write,
        /// identify and load-defaults all walk this list, so it must be rebuilt together with the
        /// table.
        /// </summary>
        private List<ConfigField> configFields;
        private DeviceManager manager;

        private BackgroundWorker workerFirmwareUpgrade;
        /// <summary>
        /// Maps a value type to the editor control type that accepts it, filled by reflection in
        /// the constructor and looked up when building configuration rows.
        /// </summary>
        private Dictionary<Type, Type> knownControls;

        /// <summary>
        /// Lets log and logFirmwareUpdate post themselves back onto the UI thread through
        /// BeginInvoke.
        /// </summary>
        private delegate void StringDelegate(string str);

        /// <summary>
        /// Unlock text read from unlock.txt at load time; when set, updateConfigPage sends it
        /// automatically to any device not already in manufacturer mode.
        /// </summary>
        private string savedUnlockString;

        /// <summary>
        /// Guards refreshList against re-entry; volatile because WndProc and handlers can both
        /// schedule a refresh.
        /// </summary>
        private volatile bool refreshInProgress;
        /// <summary>
        /// Guards the list's SelectedIndexChanged handler against being re-entered while updateView
        /// is still running.
        /// </summary>
        private bool listChangedEventInProgress;

        public MainForm()
        {
            InitializeComponent();

            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            Text = Text + " v" + ver.Major + "." + ver.Minor + "." + ver.Build;

            deviceDataPath = getExePath() + "DeviceData";
            configFields = new List<ConfigField>();

            savedUnlockString = null;
            // The device tab control stays hidden until a list entry is selected; updateView adds
            // or removes it.
            this.Controls.Remove(tabControlDevice);

            if (!Directory.Exists(deviceDataPath))
                Directory.CreateDirectory(deviceDataPath);

            manager = new DeviceManager();
            // Loads the device type definitions that KnownDeviceTypes later uses to look up fields
            // by product id.
            manager.ReadConfigs(deviceDataPath);

            //find all ITypeConsumer controls
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            knownControls = new Dictionary<Type, Type>();
            // Every non-interface type implementing ITypeConsumer is created through its
            // parameterless constructor and asked which value types it edits; each accepted type
            // is mapped to that control type. Dictionary.Add throws if two consumers claim the
            // same type, which would abort the constructor.
            foreach (Type t in types)
                if (t.GetInterface("ITypeConsumer") != null && !t.IsInterface)
                {
                    ITypeConsumer consumer = (ITypeConsumer)Activator.CreateInstance(t);

                    foreach (var a in consumer.GetAcceptedTypes())
                        knownControls.Add(a, t);
                }

            // Only progress reporting is enabled; the worker cannot be cancelled, so tab switching
            // and the related buttons are locked while it runs.
            workerFirmwareUpgrade = new BackgroundWorker();
            workerFirmwareUpgrade.WorkerReportsProgress = true;
            workerFirmwareUpgrade.DoWork += workerFirmwareUpgrade_DoWork;
            workerFirmwareUpgrade.ProgressChanged += workerFirmwareUpgrade_ProgressChanged;
            workerFirmwareUpgrade.RunWorkerCompleted += workerFirmwareUpgrade_RunWorkerCompleted;

            // Selecting is cancelled while the worker is busy, so the firmware tab stays in front
            // during an update.
            tabControlDevice.Selecting += tabControlDevice_Selecting;

            this.Load += MainForm_Load;

        }

        protected override void WndProc(ref Message m)
        {
            // The device list is updated at once, but the UI refresh is queued with BeginInvoke so
            // it runs after this message has been handled rather than inside WndProc.
            if (m.Msg == WM_DEVICECHANGE)
            {
                manager.UpdateDeviceList();
                this.BeginInvoke(new MethodInvoker(refreshList));
            }

            base.WndProc(ref m);
        }

        void MainForm_Load(object sender, EventArgs e)
        {
            // The unlock file is read verbatim with ReadAllText, so any trailing newline in it
            // becomes part of the text sent as the password.
            string unlockFilePath = getExePath() + "unlock.txt";
            if (File.Exists(unlockFilePath))
                savedUnlockString = File.ReadAllText(unlockFilePath);

            manager.UpdateDeviceList();
            refreshList();
        }

        /// <summary>
        /// Rebuilds the executable's folder with a trailing separator by splitting the path on both
        /// slash kinds and dropping the last segment; e.g. "C:\Tools\App\Cfg.exe" gives
        /// "C:\Tools\App\". Returns null if anything throws.
        /// </summary>
        public static string getExePath()
        {
            try
            {
                string[] str = Application.ExecutablePath.Split('\\', '/');
                StringBuilder path = new StringBuilder();

                for (int i = 0; i < str.Length - 1; i++)
                    path.Append(str[i] + Path.DirectorySeparatorChar);

                return path.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the device list from the manager and tries to keep the previous selection: the
        /// selected serial and tab index are remembered first, then the entry with the same serial
        /// is reselected after refilling. List order follows the manager's dictionary enumeration.
        /// </summary>
        private void refreshList()
        {
            // Returns at once if a refresh is already running, so overlapping WndProc and button
            // triggers produce one rebuild.
            if (refreshInProgress) return;
            refreshInProgress = true;

            string selectedDeviceSerial = null;
            int selectedTabIndex = 0;

            if (listBoxDevices.SelectedIndex != -1)
            {
                ListItem item = (ListItem)listBoxDevices.Items[listBoxDevices.SelectedIndex];
                CALRENORDevice calrenorDevice = item.CALRENORDevice;

                selectedDeviceSerial = calrenorDevice.Serial;
                selectedTabIndex = tabControlDevice.SelectedIndex;
            }

            // Clearing and refilling the list would otherwise fire SelectedIndexChanged and
            // rebuild the view for an intermediate selection.
            disableListChangedEvent = true;
            listBoxDevices.Items.Clear();

            // Updated again here because refreshList is also called on its own from load, the
            // refresh button and the error path of updateView.
            manager.UpdateDeviceList();
            Dictionary<string, CALRENORDevice> devices = manager.Devices;

            foreach(KeyValuePair<string, CALRENORDevice> pair in devices)
                listBoxDevices.Items.Add(new ListItem(pair.Value));

            if (selectedDeviceSerial != null)
            {
                int? selected = null;

                for(int i = 0; i < listBoxDevices.Items.Count; i++)
                {
                    ListItem item = (ListItem)listBoxDevices.Items[i];
                    CALRENORDevice calrenorDevice = item.CALRENORDevice;

                    if (calrenorDevice.Serial == selectedDeviceSerial)
                    {
                        selected = i;
                        break;
                    }
                }

                // If the remembered device is gone, nothing is selected; because events are still
                // suppressed, the tab control is not hidden here, and callers that need a fresh
                // view call updateView themselves.
                if (selected != null)
                {
                    listBoxDevices.SelectedIndex = (int)selected;
                    tabControlDevice.SelectedIndex = selectedTabIndex;
                }
            }

            disableListChangedEvent = false;
            refreshInProgress = false;
        }

        /// <summary>
        /// Shows a message in the status bar; when called from the firmware worker thread it
        /// re-posts itself to the UI thread.
        /// </summary>
        private void log(string msg)
        {
            if (InvokeRequired)
                BeginInvoke(new StringDelegate(log), msg);
            else
                toolStripStatusLabel1.Text = msg;
        }

        /// <summary>
        /// Appends a line to the firmware log, inserting a CRLF only between entries so the box
        /// never starts with an empty line; marshals to the UI thread like log.
        /// </summary>
        private void logFirmwareUpdate(string msg)
        {
            if (InvokeRequired)
                BeginInvoke(new StringDelegate(logFirmwareUpdate), msg);
            else
            {
                if (textBoxFirmwareUpdateLog.Text.Length > 0)
                    textBoxFirmwareUpdateLog.AppendText("\r\n");
                textBoxFirmwareUpdateLog.AppendText(msg);
            }
        }

        /// <summary>
        /// Rebuilds the configuration table for the selected device: it tries the saved unlock
        /// text, decides which fields may be shown, probes each field by reading it, creates a
        /// label and an editor per answered field, and finally fills the editors with a silent
        /// read.
        /// </summary>
        private void updateConfigPage()
        {
            ListItem item = (ListItem)listBoxDevices.Items[listBoxDevices.SelectedIndex];
            CALRENORDevice calrenorDevice = item.CALRENORDevice;

            // No null check on the session here; any exception raised in this method is caught by
            // updateView, which hides the tabs and refreshes the list.
            Configurator c = Configurator.Open(calrenorDevice.HidDevice);
            bool inManufacturerMode = c.IsInManufacturerMode();

            if(savedUnlockString != null && !inManufacturerMode)
                c.SendPassword(savedUnlockString);

            // Queried again because the saved password may just have switched the device into
            // manufacturer mode.
            inManufacturerMode = c.IsInManufacturerMode();

            configFields.Clear();
            tableLayoutPanelConfig.Controls.Clear();

            // The Unlock button is only offered while manufacturer-protected fields are still
            // hidden.
            buttonUnlock.Visible = !inManufacturerMode;

            // Devices with no loaded definition get a single explanatory label and no editable
            // fields; configFields stays empty, so Read and Write do nothing for them.
            if (!manager.KnownDeviceTypes.ContainsKey(calrenorDevice.HidDevice.Attributes.ProductId))
            {
                Label label = new Label();
                label.AutoSize = true;
                label.Text = "Unknown product id 0x" + calrenorDevice.HidDevice.Attributes.ProductHexId + ".";
                tableLayoutPanelConfig.Controls.Add(label);
                c.Close();
                return;
            }

            ConfigInfo info = manager.KnownDeviceTypes[calrenorDevice.HidDevice.Attributes.ProductId];
            int i = 0;
            foreach (ConfigurationField field in info.Fields)
            {
                // Manufacturer-protected fields are listed only after the device reports
                // manufacturer mode.
                if (!field.manufacturerProtected || inManufacturerMode)
                {

                    try
                    {
                        // Trial read: a field the device rejects is left out entirely, and the row
                        // counter i is not advanced, so rows stay contiguous.
                        c.ReadConfigValue(field.Id);
                    }
                    catch
                    {
                        continue;
                    }

                    Label label = new Label();
                    label.AutoSize = true;
                    label.Margin = new Padding(3, 6, 3, 3);
                    label.Text = field.Name;

                    tableLayoutPanelConfig.Controls.Add(label, 0, i);

                    Type t = Type.GetType(field.Type);

                    IConfigFieldControl newControl = null;

                    // Editor choice: a field with a list of allowed values always gets a combo
                    // box; otherwise the control registered for its .NET type is used, and
                    // raw-byte editing is the fallback.
                    if (field.Values != null && field.Values.Length > 0)
                        newControl = new ConfigFieldControlComboBox();
                    else
                        if (knownControls.ContainsKey(t))
                            newControl = (IConfigFieldControl)Activator.CreateInstance(knownControls[t]);
                        else
                            newControl = new ConfigFieldControlRawBytes();

                    newControl.Init(t, field.Size, field.MinValue, field.MaxValue, field.Values, field.isReadonly);
                    ((Control)newControl).Dock = DockStyle.Fill;

                    // Row index is post-incremented so the label (column 0) and its editor (column
                    // 1) share row i before moving on.
                    tableLayoutPanelConfig.Controls.Add((Control)newControl, 1, i++);

                    ConfigField configField = new ConfigField();
                    configField.Info = field;
                    configField.Control = newControl;

                    configFields.Add(configField);
                }
            }
            c.Close();

            // Fixes every row at 30 pixels so the 50 percent rows set up in the designer do not
            // stretch the few field rows across the panel.
            foreach (RowStyle rs in tableLayoutPanelConfig.RowStyles)
            {
                rs.SizeType = SizeType.Absolute;
                rs.Height = 30;
            }

            // A small empty panel placed in the row after the last field.
            Panel border = new Panel();
            border.Size = new Size(5, 5);

            tableLayoutPanelConfig.Controls.Add(border, 1, i);

            // A null sender marks this as an internal call, so the read fills the new controls
            // without logging "Read successful".
            buttonCfgRead_Click(null, null);
        }

        /// <summary>
        /// Shows the tabs that fit the selected device's mode, or hides the tab control when
        /// nothing is selected.
        /// </summary>
        private void updateView()
        {
            if (listBoxDevices.SelectedIndex == -1)
            {
                if(this.Controls.Contains(tabControlDevice))
                    this.Controls.Remove(tabControlDevice);
                return;
            }

            ListItem item = (ListItem)listBoxDevices.Items[listBoxDevices.SelectedIndex];
            CALRENORDevice calrenorDevice = item.CALRENORDevice;

            // Pages are cleared and re-added in each case, so the visible set always matches the
            // current mode: normal mode shows configuration then firmware, update-agent mode only
            // firmware.
            tabControlDevice.TabPages.Clear();

            try
            {
                switch (calrenorDevice.Mode)
                {
                    case DeviceMode.Normal:
                        updateConfigPage();

                        tabControlDevice.TabPages.Add(tabPageConfig);
                        tabControlDevice.TabPages.Add(tabPageFirmware);
                        break;

                    case DeviceMode.UpdateAgent:
                        UpdateAgent ua = UpdateAgent.Open(calrenorDevice.HidDevice);

                        if (ua != null)
                        {
                            // In update-agent mode the firmware page stays reachable even when
                            // validation fails, which is how a device without working firmware
                            // gets reflashed.
                            if (!ua.ValidateFirmware())
                                log("No firmware or firmware invalid. Please update firmware.");

                            tabControlDevice.TabPages.Add(tabPageFirmware);
                            ua.Close();
                        }
                        else
                        {
                            log("Communication with device failed. Please unplug the USB connector for 10 seconds and try again. If the problem persists, contact manufacturer.");
                        }

                        break;
                }

                if (!this.Controls.Contains(tabControlDevice))
                    this.Controls.Add(tabControlDevice);
            }
            catch (Exception)
            {
                // Any failure talking to the device, such as one unplugged mid-call, hides the
                // tabs and rebuilds the list from the current device set.
                if (this.Controls.Contains(tabControlDevice))
                    this.Controls.Remove(tabControlDevice);

                manager.UpdateDeviceList();
                refreshList();
            }
        }

        /// <summary>
        /// Runs when the user picks a list entry; ignored while refreshList is rebuilding the list
        /// or while a previous selection is still being processed.
        /// </summary>
        private void listBoxDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (disableListChangedEvent) return;
            if (listChangedEventInProgress) return;

            listChangedEventInProgress = true;

            if (listBoxDevices.SelectedIndex != -1)
                updateView();
            else if (this.Controls.Contains(tabControlDevice))
                this.Controls.Remove(tabControlDevice);

            listChangedEventInProgress = false;
        }

        /// <summary>
        /// Reads every displayed field from the device into its control. A per-field failure is
        /// logged and the loop moves on, so the status bar ends up showing whichever message came
        /// last.
        /// </summary>
        private void buttonCfgRead_Click(object sender, EventArgs e)
        {
            if (listBoxDevices.SelectedIndex == -1)
            {
                updateView();
                return;
            }

            ListItem item = (ListItem)listBoxDevices.Items[listBoxDevices.SelectedIndex];
            CALRENORDevice calrenorDevice = item.CALRENORDevice;

            Configurator c = Configurator.Open(calrenorDevice.HidDevice);

            if (c != null)
            {
                foreach (ConfigField field in configFields)
                {
                    try
                    {
                        byte[] rawData = c.ReadConfigValue(field.Info.Id);

                        field.Control.SetValue(rawData);

                        // Only user clicks report success; the internal calls from
                        // updateConfigPage and Load pass a null sender.
                        if(sender != null)
                            log("Read successful");
                    }
                    catch (Exception ex)
                    {
                        log(field.Info.Name + ": " + ex.Message);
                    }
                }

                c.Close();
            }
        }

        /// <summary>
        /// Writes every displayed field's control value to the device in row order; the first
        /// exception stops the loop and is shown in the status bar.
        /// </summary>
        private void buttonCfgWrite_Click(object sender, EventArgs e)
        {
            if (listBoxDevices.SelectedIndex == -1)
            {
                updateView();
                return;
            }

            ListItem item = (ListItem)listBoxDevices.Items[listBoxDevices.SelectedIndex];
            CALRENORDevice calrenorDevice = item.CALRENORDevice;

            try
            {
                Configurator c = Configurator.Open(calrenorDevice.HidDevice);

                if (c != null)
                {
                    foreach (ConfigField field in configFields)
                        c.WriteConfigValue(field.Info.Id, field.Control.GetValue());

                    c.Close();
                    log("Write successful");
                }
                else
                {
                    log("Could not connect to device.");
                }
            }
            catch (Exception ex)
            {
                log("Error when writing to device: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the device to reload its configuration from flash, then re-reads all fields so the
        /// controls show the reloaded values.
        /// </summary>
        private void buttonCfgLoad_Click(object sender, EventArgs e)
        {
            if (listBoxDevices.SelectedIndex == -1)
            {
                updateView();
                return;
            }

            ListItem item = (ListItem)listBoxDevices.Items[listBoxDevices.SelectedIndex];
            CALRENORDevice calrenorDevice = item.CALRENORDevice;

            Configurator c = Configurator.Open(calrenorDevice.HidDevice);

            if (c != null)
            {
                if (c.LoadConfigFromFlash())
                    log("Loaded config from flash.");
                else
                    log("Loading config failed.");

                c.Close();

                buttonCfgRead_Click(null, null);
            }
            else
            {
                log("Could not connect to device.");
            }
        }

        /// <summary>
        /// Pushes the on-screen values to the device and then asks it to save them to flash.
        /// </summary>
        private void buttonCfgStore_Click(object sender, EventArgs e)
        {
            if (listBoxDevices.SelectedIndex == -1)
            {
                updateView();
                return;
            }

            ListItem item = (ListItem)listBoxDevices.Items[listBoxDevices.SelectedIndex];
            CALRENORDevice calrenorDevice = item.CALRENORDevice;

            //first write, just to be sure that flash contains latest configuration
            buttonCfgWrite_Click(null, null);

            Configurator c = Configurator.Open(calrenorDevice.HidDevice);
            if (c != null)
            {
                // The failure message attributes a failed store to the device allowing only one
                // flash write per power cycle.
                if (c.StoreConfigToFlash())
                    log("Stored config to flash.");
                else
                    log("Storing config failed. Only one write per powercycle allowed.");

                c.Close();
            }
            else
            {
                log("Could not connect to device.");
            }
        }

        /// <summary>
        /// Lets the user pick a .uabin file; the path box is read-only, so this dialog is the only
        /// way to set it.
        /// </summary>
        private void buttonBrowseFirmware_Click(object sender, EventArgs e)
        {
            if (listBoxDevices.SelectedIndex == -1)
            {
                updateView();
                return;
            }

            OpenFileDialog fd = new OpenFileDialog();
            fd.Multiselect = false;
            fd.CheckFileExists = true;
            fd.Filter = "UpdateAgent binary | *.uabin";

            DialogResult res = fd.ShowDialog();

            if (res == DialogResult.OK && fd.FileName != null)
            {
                textBoxPath.Text = fd.FileName;
                // Places the caret at the end so the file name, not the start of a long path, is
                // visible in the box.
                textBoxPath.SelectionStart = textBoxPath.Text.Length - 1;
                textBoxPath.SelectionLength = 0;
            }
        }

        private void buttonUpdateFirmware_Click(object sender, EventArgs e)
        {
            if (listBoxDevices.SelectedIndex == -1)
            {
                updateView();
                return;
            }

            // Silently does nothing unless the path exists and ends in ".uabin"; the extension
            // test is case-sensitive.
            if (!File.Exists(textBoxPath.Text))
                return;

            if (!textBoxPath.Text.EndsWith(".uabin"))
                return;

            ListItem item = (ListItem)listBoxDevices.Items[listBoxDevices.SelectedIndex];
            CALRENORDevice calrenorDevice = item.CALRENORDevice;

            // Locks the list and firmware buttons so the device cannot change mid-update;
            // workerFirmwareUpgrade_RunWorkerCompleted re-enables them.
            listBoxDevices.Enabled = false;
            buttonBrowseFirmware.Enabled = false;
            buttonUpdateFirmware.Enabled = false;

            textBoxFirmwareUpdateLog.ResetText();

            // Path and device are passed as an object array because DoWork runs on another thread
            // and must not read controls directly.
            workerFirmwareUpgrade.RunWorkerAsync(new object[] { textBoxPath.Text, calrenorDevice });
        }

        /// <summary>
        /// Runs on the worker thread. Reads the file, checks the product id list in its first line,
        /// switches a normal-mode device into the update agent, then wipes, transmits, validates
        /// and restarts, raising progress to 10, 20, 50, 90 and 100 along the way.
        /// </summary>
        private void workerFirmwareUpgrade_DoWork(object sender, DoWorkEventArgs e)
        {
            string path = (string)((object[])e.Argument)[0];
            CALRENORDevice calrenorDevice = (CALRENORDevice)((object[])e.Argument)[1];

            UpdateAgent ua = null;
            var lines = File.ReadAllLines(path);
            
            //parse first line for compatible pids
            List<ushort> compatiblePids = new List<ushort>();

            string[] longPid;
            // The first line holds one or more decimal product ids, comma-separated; entries that
            // do not parse are skipped, e.g. "4660, x, 4661" yields 4660 and 4661. An empty file
            // makes lines[0] throw, which reaches RunWorkerCompleted as e.Error.
            if (lines[0].Contains(','))
            {
                longPid = lines[0].Trim().Split(new char[]{','});
                foreach (string pidStr in longPid)
                {
                    ushort tempPidVal;
                    if (ushort.TryParse(pidStr.Trim(), out tempPidVal))
                    {
                        compatiblePids.Add(tempPidVal);
                    }
                }   
            }
            else
            {
                ushort pid;
                if (ushort.TryParse(lines[0].Trim(), out pid))
                {
                    compatiblePids.Add(pid);
                }
            }
            // without the first line 
            DataBlock[] blocks = TIHexReader.ReadLines(lines.Skip(1).ToArray());

            // The compatibility check is skipped when the device's Pid is null or UInt16.MaxValue;
            // otherwise it must appear in the list, so a first line with no parsable id rejects
            // every such device.
            if (calrenorDevice.Pid != null && calrenorDevice.Pid != UInt16.MaxValue && !compatiblePids.Contains((ushort)calrenorDevice.Pid))
            {
                logFirmwareUpdate("Firmware binary is for another product. Aborting");
                e.Result = false;
                return;
            }

            workerFirmwareUpgrade.ReportProgress(10);

            // A device running normal firmware is told to jump into the update agent and given up
            // to 10 seconds to reappear in that mode; on timeout the worker ends without a log
            // line.
            if (calrenorDevice.Mode == DeviceMode.Normal)
            {
                Configurator cfg = Configurator.Open(calrenorDevice.HidDevice);
                if (cfg != null)
                {
                    cfg.JumpToUpdateAgent();
                    cfg.Close();
                    logFirmwareUpdate("Switching to update mode.");

                    if (!calrenorDevice.WaitForMode(DeviceMode.UpdateAgent, 10000))
                    {
                        e.Result = false;
                        return;
                    }
                }
            }

            ua = UpdateAgent.Open(calrenorDevice.HidDevice);

            // Each step only runs if the previous one succeeded; on any failure the agent is still
            // restarted and closed before returning false.
            if (ua != null)
            {
                workerFirmwareUpgrade.ReportProgress(20);

                logFirmwareUpdate("Wiping firmware...");
                if (ua.WipeFirmware())
                {
                    workerFirmwareUpgrade.ReportProgress(50);

                    logFirmwareUpdate("Transmitting new firmware...");
                    if (ua.TransmitFirmware(blocks))
                    {
                        workerFirmwareUpgrade.ReportProgress(90);

                        logFirmwareUpdate("Validating firmware...");
                        if (ua.ValidateFirmware())
                        {
                            workerFirmwareUpgrade.ReportProgress(100);

                            logFirmwareUpdate("Restarting device...");
                            ua.Restart();
                            ua.Close();

                            // Success is logged only if the device comes back in normal mode
                            // within 10 seconds, but the result is true either way.
                            if (calrenorDevice.WaitForMode(DeviceMode.Normal, 10000))
                                logFirmwareUpdate("Firmware update successful.");

                            e.Result = true;
                            return;
                        }
                        else
                        {
                            logFirmwareUpdate("Firmware validation failed.");
                        }
                    }
                    else
                    {
                        logFirmwareUpdate("Firmware transmit failed.");
                    }
                }
                else
                {
                    logFirmwareUpdate("Wipe failed.");
                }

                ua.Restart();
                ua.Close();
            }
            else
            {
                logFirmwareUpdate("Could not connect to update agent.");
            }

            e.Result = false;
        }

        /// <summary>
        /// Raised on the UI thread, so the progress bar can be set directly.
        /// </summary>
        private void workerFirmwareUpgrade_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBarFirmwareUpdate.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends; restores the controls locked when the
        /// update started and clears the bar. Exceptions thrown inside DoWork arrive here as
        /// e.Error.
        /// </summary>
        void workerFirmwareUpgrade_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            listBoxDevices.Enabled = true;
            buttonBrowseFirmware.Enabled = true;
            buttonUpdateFirmware.Enabled = true;

            progressBarFirmwareUpdate.Value = 0;

            if (e.Error != null)
                logFirmwareUpdate("Firmware update failed: " + e.Error.Message);
        }

        void tabControlDevice_Selecting(object sender, TabControlCancelEventArgs e)
        {
            //prevent tab switching while firmware is updating
            e.Cancel = workerFirmwareUpgrade.IsBusy;
        }

        /// <summary>
        /// Asks for a manufacturer password and, if the device accepts it, rebuilds the
        /// configuration page so protected fields appear. The entered password is not stored in
        /// savedUnlockString.
        /// </summary>
        private void buttonUnlock_Click(object sender, EventArgs e)
        {
            if (listBoxDevices.SelectedIndex == -1)
            {
                updateView();
                return;
            }

            PasswordForm pf = new PasswordForm();
            DialogResult res = pf.ShowDialog();

            if (res == DialogResult.OK)
            {
                ListItem item = (ListItem)listBoxDevices.Items[listBoxDevices.SelectedIndex];
                CALRENORDevice calrenorDevice = item.CALRENORDevice;

                // Current edits are written first because updateConfigPage re-reads every value
                // from the device and would otherwise discard them.
                buttonCfgWrite_Click(null, null);

                Configurator c = Configurator.Open(calrenorDevice.HidDevice);
                if (c != null)
                {
                    if(c.SendPassword(pf.Password))
                    {
                        log("Manufacturer mode unlocked.");
                        updateConfigPage();
                    }
                    else
                    {
                        log("Wrong password.");
                    }

                    c.Close();
                }
                else
                {
                    log("Could not connect to device.");
                }
            }
        }

        /// <summary>
        /// refreshList restores the selection with events suppressed, so the view is rebuilt here
        /// explicitly.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            refreshList();
            if(listBoxDevices.SelectedIndex != -1)
                updateView();
        }

        /// <summary>
        /// Blinks the device's button backlight three times, looking the field up by its display
        /// name; if that field is not shown on the page, nothing is written.
        /// </summary>
        private void buttonIdentify_Click(object sender, EventArgs e)
        {
            if (listBoxDevices.SelectedIndex == -1)
            {
                updateView();
                return;
            }

            ListItem item = (ListItem)listBoxDevices.Items[listBoxDevices.SelectedIndex];
            CALRENORDevice calrenorDevice = item.CALRENORDevice;

            try
            {
                Configurator c = Configurator.Open(calrenorDevice.HidDevice);
                ConfigField backlightField = configFields.FirstOrDefault(x => x.Info.Name == "Button Backlight Brightness");
                if (c != null && backlightField != null)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // Two-byte values in machine byte order, alternating every 500 ms;
                        // Thread.Sleep runs on the UI thread, so the window is unresponsive for
                        // about 3 seconds. The loop ends on 0, which the device keeps until the
                        // next write or load.
                        c.WriteConfigValue(backlightField.Info.Id, BitConverter.GetBytes((ushort)1500));
                        Thread.Sleep(500);
                        c.WriteConfigValue(backlightField.Info.Id, BitConverter.GetBytes((ushort)0));
                        Thread.Sleep(500);
                    }
                    c.Close();
                    log("Write successful");
                }
                else
                if (c == null)
                {
                    log("Could not connect to device.");
                } 
                else
                {
                    c.Close();
                    log("Backlight field not found.");
                }

            }
            catch (Exception ex)
            {
                log("Error when writing to device: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a reset command to the selected device through a short configurator session.
        /// </summary>
        private void buttonReset_Click(object sender, EventArgs e)
        {
            if (listBoxDevices.SelectedIndex == -1)
            {
                updateView();
                return;
            }

            ListItem item = (ListItem)listBoxDevices.Items[listBoxDevices.SelectedIndex];
            CALRENORDevice calrenorDevice = item.CALRENORDevice;

            try
            {
                Configurator c = Configurator.Open(calrenorDevice.HidDevice);

                if (c != null)
                {
                    c.Reset();
                    c.Close();
                    log("Reset successful");
                }
                else
                {
                    log("Could not connect to device.");
                }
            }
            catch (Exception ex)
            {
                log("Error when writing to device: " + ex.Message);
            }
        }

        /// <summary>
        /// Bound to the Simple Mode "Configure Device" button. Opens a modal defaults dialog,
        /// handing it the device, the type-to-control map and the ids of the fields currently
        /// shown, and disposes it once closed.
        /// </summary>
        private void buttonCfgLoadDefaults_Click(object sender, EventArgs e)
        {
            if (listBoxDevices.SelectedIndex == -1)
            {
                updateView();
                return;
            }

            ListItem item = (ListItem)listBoxDevices.Items[listBoxDevices.SelectedIndex];
            CALRENORDevice calrenorDevice = item.CALRENORDevice;

            try
            {
                List<ushort> configFieldIds = new List<ushort>();
                foreach (ConfigField field in configFields)
                    configFieldIds.Add(field.Info.Id);

                LoadDefaultsForm frmDefaults = new LoadDefaultsForm(calrenorDevice, knownControls, configFieldIds);
                frmDefaults.ShowDialog();
                frmDefaults.Dispose();
            }
            catch (Exception ex)
            {
                log("Couldn't load defaults: " + ex.Message);
            }
        }
    }
}
