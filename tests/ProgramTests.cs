/*
 * Drives the main window through its controls against the simulated devices. The tests cover
 * listing and device arrival, showing and editing config fields, storing and loading flash,
 * unlocking protected fields, identify and reset, default sets, firmware updates and a broken
 * definition file. Each test calls Start, selects a device by serial and checks the status bar,
 * the config rows or the firmware log. Where a result can appear later, or a device must come back
 * after a restart, the tests poll with WaitFor.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HidLibrary;
using Xunit;

namespace HIDConfigurator.Tests
{
    public class ProgramTests : ProgramTest
    {
        [Fact]
        public void MainWindowListsTheDevicesAndPicksUpOneThatArrives()
        {
            Start();
            // Sorted before comparing. Each entry is the product name, with [UA] in update agent
            // mode, or a blank or unknown label, followed by the serial.
            Assert.Equal(new[] { "Blank device - CAL-0003", "CALRENOR Button Panel - CAL-0001", "CALRENOR Button Panel [UA] - CAL-0002", "Unknown device - CAL-0004" },
                Devices.OrderBy(d => d));

            string more = Path.GetTempFileName();
            // Reloading the simulation with a fifth normal-mode device makes it arrive while the
            // program runs, and the window must add it without any action from the test.
            File.WriteAllText(more, File.ReadAllText(Path.Combine(Here, "SimulatedDevices.txt")) + "device CAL-0005 normal 1001 calrenor\n");
            SimulatedDevices.Load(more);
            WaitFor(() => Devices.Contains("CALRENOR Button Panel - CAL-0005"));
        }

        [Fact]
        public void NormalDeviceShowsEachFieldWithItsControlAndValue()
        {
            Start();
            Select("CAL-0001");

            Assert.Equal(new[] { "Configuration", "Firmware" }, Do(() => Find<TabControl>("tabControlDevice").TabPages.Cast<TabPage>().Select(p => p.Text).ToArray()));
            // Hardware Key is absent here because protected fields stay hidden until unlocked.
            Assert.Equal(new[] { "Button Backlight Brightness", "Keyboard Layout", "Key Beep", "Device Name", "Firmware Version" }, Rows().Keys);
            Assert.Equal(1000, Do(() => Row<NumericUpDown>("Button Backlight Brightness").Value));
            Assert.Equal("US", Do(() => Row<ComboBox>("Keyboard Layout").Text));
            Assert.True(Do(() => Row<CheckBox>("Key Beep").Checked));
            Assert.Equal("PANEL-01", Do(() => Row<TextBox>("Device Name").Text));
            Assert.Equal("v.1.2.3.4", Do(() => Row<Label>("Firmware Version").Text));
        }

        [Fact]
        public void UnknownProductAndUpdateAgentWithoutValidFirmwareAreReportedAtSelection()
        {
            Start();
            Select("CAL-0004");
            // A product id with no definition yields a single row carrying the message instead of
            // fields.
            Assert.Equal(new[] { "Unknown product id 0x2002." }, Rows().Keys);

            Select("CAL-0002");
            Assert.Equal("No firmware or firmware invalid. Please update firmware.", Status);
            Assert.Equal(new[] { "Firmware" }, Do(() => Find<TabControl>("tabControlDevice").TabPages.Cast<TabPage>().Select(p => p.Text).ToArray()));
        }

        [Fact]
        public void WriteSendsTheControlsAndReadFillsThemFromTheDevice()
        {
            Start(unlock: "calrenor");
            Select("CAL-0001");
            Do(() => Row<NumericUpDown>("Button Backlight Brightness").Value = 1500);
            // Index 2 of the layout selections is French, as the read below shows.
            Do(() => Row<ComboBox>("Keyboard Layout").SelectedIndex = 2);
            Do(() => Row<CheckBox>("Key Beep").Checked = false);
            Do(() => Row<TextBox>("Hardware Key").Text = "ABCDEF0"); // odd digits: the device refuses the 3 bytes
            Click("buttonCfgWrite");
            Assert.Equal("Write successful", Status);

            Do(() => Row<NumericUpDown>("Button Backlight Brightness").Value = 0);
            Do(() => Row<ComboBox>("Keyboard Layout").SelectedIndex = 0);
            Do(() => Row<CheckBox>("Key Beep").Checked = true);
            Click("buttonCfgRead");
            Assert.Equal("Read successful", Status);
            Assert.Equal(1500, Do(() => Row<NumericUpDown>("Button Backlight Brightness").Value));
            Assert.Equal("French", Do(() => Row<ComboBox>("Keyboard Layout").Text));
            Assert.False(Do(() => Row<CheckBox>("Key Beep").Checked));
            // The device kept DEADBEEF because it refused the odd-length key, while the other
            // fields came back with the written values.
            Assert.Equal("DEADBEEF", Do(() => Row<TextBox>("Hardware Key").Text));
        }

        [Fact]
        public void StoreWritesToFlashOncePerPowerCycleAndLoadBringsItBack()
        {
            Start();
            Select("CAL-0001");
            Do(() => Row<NumericUpDown>("Button Backlight Brightness").Value = 1500);
            Click("buttonCfgStore");
            Assert.Equal("Stored config to flash.", Status);
            Click("buttonCfgStore");
            // A second store in the same power cycle is refused.
            Assert.Equal("Storing config failed. Only one write per powercycle allowed.", Status);

            Do(() => Row<NumericUpDown>("Button Backlight Brightness").Value = 700);
            Click("buttonCfgWrite");
            // 700 goes to the device's working config, and Load then replaces it with the 1500
            // stored in flash.
            Click("buttonCfgLoad");
            Assert.Equal("Loaded config from flash.", Status);
            Assert.Equal(1500, Do(() => Row<NumericUpDown>("Button Backlight Brightness").Value));
        }

        [Fact]
        public void UnlockShowsTheProtectedFieldsOnlyForTheRightPassword()
        {
            Start();
            Select("CAL-0001");
            Assert.DoesNotContain("Hardware Key", Rows().Keys);

            PasswordForm dialog = ClickForDialog<PasswordForm>("buttonUnlock");
            Do(() => Find<TextBox>("textBoxPassword", dialog).Text = "guess");
            Click("buttonOK", dialog);
            // The password check answers through the status bar, so the test waits for the
            // message.
            WaitFor(() => Status == "Wrong password.");
            Assert.DoesNotContain("Hardware Key", Rows().Keys);

            dialog = ClickForDialog<PasswordForm>("buttonUnlock");
            Do(() => Find<TextBox>("textBoxPassword", dialog).Text = "calrenor");
            Click("buttonOK", dialog);
            WaitFor(() => Status == "Manufacturer mode unlocked.");
            Assert.Equal("DEADBEEF", Do(() => Row<TextBox>("Hardware Key").Text));
            Assert.False(Do(() => Front(Find<Button>("buttonUnlock")).Visible));
        }

        [Fact]
        public void UnlockFileBesideTheProgramUnlocksAtSelection()
        {
            Start(unlock: "calrenor");
            Select("CAL-0001");
            Assert.Equal("DEADBEEF", Do(() => Row<TextBox>("Hardware Key").Text));
            Assert.False(Do(() => Front(Find<Button>("buttonUnlock")).Visible));
        }

        [Fact]
        public void IdentifyBlinksTheBacklightAndResetFallsBackToFlash()
        {
            Start();
            Select("CAL-0004");
            Click("buttonIdentify");
            // CAL-0004 has no definition, so no backlight field can be found. On CAL-0001,
            // identify writes the brightness, which then reads back as 0.
            Assert.Equal("Backlight field not found.", Status);

            Select("CAL-0001");
            Click("buttonIdentify");
            Assert.Equal("Write successful", Status);
            Click("buttonCfgRead");
            Assert.Equal(0, Do(() => Row<NumericUpDown>("Button Backlight Brightness").Value));

            Click("buttonReset");
            Assert.Equal("Reset successful", Status);
            // The reset device is away until it re-enumerates, so Read is clicked again until the
            // brightness shows 1000, the value the device restarts with.
            WaitFor(() =>
            {
                Front(Find<Button>("buttonCfgRead")).PerformClick();
                return Row<NumericUpDown>("Button Backlight Brightness").Value == 1000;
            });
        }

        [Fact]
        public void ConfigureDeviceWritesTheChosenDefaultSetAndCancelChangesNothing()
        {
            Start();
            Select("CAL-0001");
            LoadDefaultsForm dialog = ClickForDialog<LoadDefaultsForm>("buttonConfigDevice");
            Assert.Equal(new[] { "Office", "Night" }, Do(() => Find<ComboBox>("cobxDefSet", dialog).Items.Cast<string>().ToArray()));
            Assert.Equal(new[] { "Button Backlight Brightness", "Keyboard Layout" }, Rows(dialog).Keys);
            Assert.Equal(1200, Do(() => Row<NumericUpDown>("Button Backlight Brightness", dialog).Value));
            Assert.Equal("German", Do(() => Row<ComboBox>("Keyboard Layout", dialog).Text));

            // Choosing the second set, Night, replaces the shown values, and that set shows
            // Keyboard Layout disabled.
            Do(() => Find<ComboBox>("cobxDefSet", dialog).SelectedIndex = 1);
            Assert.Equal(200, Do(() => Row<NumericUpDown>("Button Backlight Brightness", dialog).Value));
            Assert.Equal("US", Do(() => Row<ComboBox>("Keyboard Layout", dialog).Text));
            Assert.False(Do(() => Row<ComboBox>("Keyboard Layout", dialog).Enabled));
            Click("btnConfirm", dialog);
            WaitFor(() => !dialog.Visible);
            // Read is repeated until the device reports the set's 200 together with a successful
            // read.
            WaitFor(() =>
            {
                Front(Find<Button>("buttonCfgRead")).PerformClick();
                return Row<NumericUpDown>("Button Backlight Brightness").Value == 200 && Status == "Read successful";
            });

            HidDevice device = Do(() => ((ListItem)Find<ListBox>("listBoxDevices").SelectedItem).CALRENORDevice.HidDevice);
            dialog = ClickForDialog<LoadDefaultsForm>("buttonConfigDevice");
            Click("btnCancel", dialog);
            // Cancel must release the device: the test waits until the HID handle is closed, then
            // checks that the value from the confirmed set is unchanged.
            WaitFor(() => !device.IsOpen, 5000);
            Click("buttonCfgRead");
            Assert.Equal(200, Do(() => Row<NumericUpDown>("Button Backlight Brightness").Value));
        }

        [Fact]
        public void FirmwareUpdateOfANormalModeDevice()
        {
            Start();
            Select("CAL-0001");
            Update(MakeImage(4097));

            // The log shows the whole sequence, starting with the switch from normal mode to the
            // update agent.
            WaitFor(() => Log.EndsWith("Firmware update successful."), 30000);
            Assert.Equal(new[] { "Switching to update mode.", "Wiping firmware...", "Transmitting new firmware...", "Validating firmware...", "Restarting device...", "Firmware update successful." },
                Log.Split(new[] { "\r\n" }, System.StringSplitOptions.None));
            WaitFor(() => Devices.Contains("CALRENOR Button Panel - CAL-0001"));
        }

        [Fact]
        public void FirmwareForAnotherProductOrWithABadCrcIsRefused()
        {
            Start();
            Select("CAL-0001");
            string empty = Path.Combine(Path.GetTempPath(), "empty.uabin");
            File.WriteAllText(empty, "");
            // An empty file cannot be parsed, so the update stops with a failure message.
            Update(empty);
            WaitFor(() => Log.StartsWith("Firmware update failed: "));

            // 4098 is 0x1002 while this device reports 0x1001, so the image is refused with that
            // single log line.
            Update(MakeImage(4098));
            WaitFor(() => Log == "Firmware binary is for another product. Aborting");

            string image = MakeImage(4097);
            // Changing one data byte leaves the header CRC stale, so the transfer completes but
            // validation fails and the device stays in update agent mode.
            File.WriteAllText(image, File.ReadAllText(image).Replace("31 40 00 44", "31 40 00 45"));
            // Waits until the update button is enabled again before starting the next attempt.
            WaitFor(() => Find<Button>("buttonUpdateFirmware").Enabled);
            Update(image);
            WaitFor(() => Log.EndsWith("Firmware validation failed."), 30000);
            WaitFor(() => Devices.Contains("CALRENOR Button Panel [UA] - CAL-0001"));
        }

        [Fact]
        public void ADefinitionThatCannotBeReadIsReported()
        {
            string broken = Path.Combine(ProgramFolder, "DeviceData", "Broken.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(broken));
            File.WriteAllText(broken, "<ConfigInfo>");
            try
            {
                // Start is posted because a definition that fails to load is reported in a modal
                // message box while the window is built. An Invoke would wait until that box
                // closed, and form is set only once it does.
                Post(() => Start());
                WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm"));
                Form box = Do(() => Application.OpenForms.Cast<Form>().First(f => f.GetType().Name == "MessageBoxForm"));
                // The message begins with the full path of the broken file.
                Assert.StartsWith("Could not load config file: " + broken, Do(() => (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(box)));
                Do(() => { box.Close(); return 0; });
                WaitFor(() => form != null);
            }
            finally
            {
                // Removing the file keeps later tests from hitting the same error.
                File.Delete(broken);
            }
        }

        private string Log
        {
            get { return Do(() => Find<TextBox>("textBoxFirmwareUpdateLog").Text); }
        }

        private void Update(string image)
        {
            // The path is typed into the box and the update button clicked, as a user would do it.
            Do(() => Find<TextBox>("textBoxPath").Text = image);
            Click("buttonUpdateFirmware");
        }

        /// <summary>A .uabin for the given product, as the library's example builds it from its TI-TXT image.</summary>
        private static string MakeImage(int productId)
        {
            // One file per product id in the temp folder, rebuilt by each call.
            string path = Path.Combine(Path.GetTempPath(), "firmware" + productId + ".uabin");
            Assert.Equal(0, VALTEVO.Example.Program.Main(new[] { "image", Path.Combine(Here, "firmware.txt"), productId.ToString(), path }));
            return path;
        }
    }
}
