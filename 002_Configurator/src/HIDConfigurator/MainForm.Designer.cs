namespace HIDConfigurator
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.label1 = new System.Windows.Forms.Label();
            this.listBoxDevices = new System.Windows.Forms.ListBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tabControlDevice = new System.Windows.Forms.TabControl();
            this.tabPageConfig = new System.Windows.Forms.TabPage();
            this.buttonConfigDevice = new System.Windows.Forms.Button();
            this.buttonUnlock = new System.Windows.Forms.Button();
            this.buttonReset = new System.Windows.Forms.Button();
            this.buttonIdentify = new System.Windows.Forms.Button();
            this.buttonCfgStore = new System.Windows.Forms.Button();
            this.buttonCfgLoad = new System.Windows.Forms.Button();
            this.buttonCfgWrite = new System.Windows.Forms.Button();
            this.buttonCfgRead = new System.Windows.Forms.Button();
            this.tableLayoutPanelConfig = new System.Windows.Forms.TableLayoutPanel();
            this.tabPageFirmware = new System.Windows.Forms.TabPage();
            this.textBoxFirmwareUpdateLog = new System.Windows.Forms.TextBox();
            this.progressBarFirmwareUpdate = new System.Windows.Forms.ProgressBar();
            this.buttonUpdateFirmware = new System.Windows.Forms.Button();
            this.buttonBrowseFirmware = new System.Windows.Forms.Button();
            this.textBoxPath = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.tabControlUser = new System.Windows.Forms.TabControl();
            this.tabPageSimpleMode = new System.Windows.Forms.TabPage();
            this.tabPageAdvanced = new System.Windows.Forms.TabPage();
            this.statusStrip1.SuspendLayout();
            this.tabControlDevice.SuspendLayout();
            this.tabPageConfig.SuspendLayout();
            this.tabPageFirmware.SuspendLayout();
            this.tabControlUser.SuspendLayout();
            this.tabPageSimpleMode.SuspendLayout();
            this.tabPageAdvanced.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Devices";
            // 
            // listBoxDevices
            // 
            this.listBoxDevices.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.listBoxDevices.FormattingEnabled = true;
            this.listBoxDevices.Location = new System.Drawing.Point(12, 53);
            this.listBoxDevices.Margin = new System.Windows.Forms.Padding(3, 3, 12, 30);
            this.listBoxDevices.Name = "listBoxDevices";
            this.listBoxDevices.Size = new System.Drawing.Size(211, 680);
            this.listBoxDevices.TabIndex = 6;
            this.listBoxDevices.SelectedIndexChanged += new System.EventHandler(this.listBoxDevices_SelectedIndexChanged);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 739);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(778, 22);
            this.statusStrip1.TabIndex = 12;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(778, 24);
            this.menuStrip1.TabIndex = 13;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // tabControlDevice
            // 
            this.tabControlDevice.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tabControlDevice.Controls.Add(this.tabPageConfig);
            this.tabControlDevice.Controls.Add(this.tabPageFirmware);
            this.tabControlDevice.Location = new System.Drawing.Point(238, 27);
            this.tabControlDevice.MinimumSize = new System.Drawing.Size(400, 407);
            this.tabControlDevice.Name = "tabControlDevice";
            this.tabControlDevice.SelectedIndex = 0;
            this.tabControlDevice.Size = new System.Drawing.Size(528, 707);
            this.tabControlDevice.TabIndex = 14;
            // 
            // tabPageConfig
            // 
            this.tabPageConfig.Controls.Add(this.tabControlUser);
            this.tabPageConfig.Controls.Add(this.tableLayoutPanelConfig);
            this.tabPageConfig.Location = new System.Drawing.Point(4, 22);
            this.tabPageConfig.Name = "tabPageConfig";
            this.tabPageConfig.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageConfig.Size = new System.Drawing.Size(520, 681);
            this.tabPageConfig.TabIndex = 0;
            this.tabPageConfig.Text = "Configuration";
            this.tabPageConfig.UseVisualStyleBackColor = true;
            // 
            // buttonConfigDevice
            // 
            this.buttonConfigDevice.Location = new System.Drawing.Point(6, 6);
            this.buttonConfigDevice.Name = "buttonConfigDevice";
            this.buttonConfigDevice.Size = new System.Drawing.Size(106, 23);
            this.buttonConfigDevice.TabIndex = 3;
            this.buttonConfigDevice.Text = "Configure Device";
            this.buttonConfigDevice.UseVisualStyleBackColor = true;
            this.buttonConfigDevice.Click += new System.EventHandler(this.buttonCfgLoadDefaults_Click);
            // 
            // buttonUnlock
            // 
            this.buttonUnlock.Location = new System.Drawing.Point(436, 6);
            this.buttonUnlock.Name = "buttonUnlock";
            this.buttonUnlock.Size = new System.Drawing.Size(61, 23);
            this.buttonUnlock.TabIndex = 2;
            this.buttonUnlock.Text = "Unlock";
            this.buttonUnlock.UseVisualStyleBackColor = true;
            this.buttonUnlock.Click += new System.EventHandler(this.buttonUnlock_Click);
            // 
            // buttonReset
            // 
            this.buttonReset.Location = new System.Drawing.Point(341, 6);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(61, 23);
            this.buttonReset.TabIndex = 1;
            this.buttonReset.Text = "Reset";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // buttonIdentify
            // 
            this.buttonIdentify.Location = new System.Drawing.Point(274, 6);
            this.buttonIdentify.Name = "buttonIdentify";
            this.buttonIdentify.Size = new System.Drawing.Size(61, 23);
            this.buttonIdentify.TabIndex = 1;
            this.buttonIdentify.Text = "Identify";
            this.buttonIdentify.UseVisualStyleBackColor = true;
            this.buttonIdentify.Click += new System.EventHandler(this.buttonIdentify_Click);
            // 
            // buttonCfgStore
            // 
            this.buttonCfgStore.Location = new System.Drawing.Point(207, 6);
            this.buttonCfgStore.Name = "buttonCfgStore";
            this.buttonCfgStore.Size = new System.Drawing.Size(61, 23);
            this.buttonCfgStore.TabIndex = 1;
            this.buttonCfgStore.Text = "Store";
            this.buttonCfgStore.UseVisualStyleBackColor = true;
            this.buttonCfgStore.Click += new System.EventHandler(this.buttonCfgStore_Click);
            // 
            // buttonCfgLoad
            // 
            this.buttonCfgLoad.Location = new System.Drawing.Point(140, 6);
            this.buttonCfgLoad.Name = "buttonCfgLoad";
            this.buttonCfgLoad.Size = new System.Drawing.Size(61, 23);
            this.buttonCfgLoad.TabIndex = 1;
            this.buttonCfgLoad.Text = "Load";
            this.buttonCfgLoad.UseVisualStyleBackColor = true;
            this.buttonCfgLoad.Click += new System.EventHandler(this.buttonCfgLoad_Click);
            // 
            // buttonCfgWrite
            // 
            this.buttonCfgWrite.Location = new System.Drawing.Point(73, 6);
            this.buttonCfgWrite.Name = "buttonCfgWrite";
            this.buttonCfgWrite.Size = new System.Drawing.Size(61, 23);
            this.buttonCfgWrite.TabIndex = 1;
            this.buttonCfgWrite.Text = "Write";
            this.buttonCfgWrite.UseVisualStyleBackColor = true;
            this.buttonCfgWrite.Click += new System.EventHandler(this.buttonCfgWrite_Click);
            // 
            // buttonCfgRead
            // 
            this.buttonCfgRead.Location = new System.Drawing.Point(6, 6);
            this.buttonCfgRead.Name = "buttonCfgRead";
            this.buttonCfgRead.Size = new System.Drawing.Size(61, 23);
            this.buttonCfgRead.TabIndex = 1;
            this.buttonCfgRead.Text = "Read";
            this.buttonCfgRead.UseVisualStyleBackColor = true;
            this.buttonCfgRead.Click += new System.EventHandler(this.buttonCfgRead_Click);
            // 
            // tableLayoutPanelConfig
            // 
            this.tableLayoutPanelConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanelConfig.ColumnCount = 2;
            this.tableLayoutPanelConfig.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelConfig.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelConfig.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelConfig.Name = "tableLayoutPanelConfig";
            this.tableLayoutPanelConfig.RowCount = 2;
            this.tableLayoutPanelConfig.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelConfig.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelConfig.Size = new System.Drawing.Size(511, 605);
            this.tableLayoutPanelConfig.TabIndex = 0;
            // 
            // tabPageFirmware
            // 
            this.tabPageFirmware.Controls.Add(this.textBoxFirmwareUpdateLog);
            this.tabPageFirmware.Controls.Add(this.progressBarFirmwareUpdate);
            this.tabPageFirmware.Controls.Add(this.buttonUpdateFirmware);
            this.tabPageFirmware.Controls.Add(this.buttonBrowseFirmware);
            this.tabPageFirmware.Controls.Add(this.textBoxPath);
            this.tabPageFirmware.Controls.Add(this.label2);
            this.tabPageFirmware.Location = new System.Drawing.Point(4, 22);
            this.tabPageFirmware.Name = "tabPageFirmware";
            this.tabPageFirmware.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageFirmware.Size = new System.Drawing.Size(520, 681);
            this.tabPageFirmware.TabIndex = 1;
            this.tabPageFirmware.Text = "Firmware";
            this.tabPageFirmware.UseVisualStyleBackColor = true;
            // 
            // textBoxFirmwareUpdateLog
            // 
            this.textBoxFirmwareUpdateLog.Location = new System.Drawing.Point(6, 110);
            this.textBoxFirmwareUpdateLog.Multiline = true;
            this.textBoxFirmwareUpdateLog.Name = "textBoxFirmwareUpdateLog";
            this.textBoxFirmwareUpdateLog.ReadOnly = true;
            this.textBoxFirmwareUpdateLog.Size = new System.Drawing.Size(508, 265);
            this.textBoxFirmwareUpdateLog.TabIndex = 5;
            // 
            // progressBarFirmwareUpdate
            // 
            this.progressBarFirmwareUpdate.Location = new System.Drawing.Point(97, 60);
            this.progressBarFirmwareUpdate.Name = "progressBarFirmwareUpdate";
            this.progressBarFirmwareUpdate.Size = new System.Drawing.Size(417, 23);
            this.progressBarFirmwareUpdate.TabIndex = 4;
            // 
            // buttonUpdateFirmware
            // 
            this.buttonUpdateFirmware.Location = new System.Drawing.Point(6, 60);
            this.buttonUpdateFirmware.Name = "buttonUpdateFirmware";
            this.buttonUpdateFirmware.Size = new System.Drawing.Size(75, 23);
            this.buttonUpdateFirmware.TabIndex = 3;
            this.buttonUpdateFirmware.Text = "Update";
            this.buttonUpdateFirmware.UseVisualStyleBackColor = true;
            this.buttonUpdateFirmware.Click += new System.EventHandler(this.buttonUpdateFirmware_Click);
            // 
            // buttonBrowseFirmware
            // 
            this.buttonBrowseFirmware.Location = new System.Drawing.Point(439, 8);
            this.buttonBrowseFirmware.Name = "buttonBrowseFirmware";
            this.buttonBrowseFirmware.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowseFirmware.TabIndex = 2;
            this.buttonBrowseFirmware.Text = "Browse";
            this.buttonBrowseFirmware.UseVisualStyleBackColor = true;
            this.buttonBrowseFirmware.Click += new System.EventHandler(this.buttonBrowseFirmware_Click);
            // 
            // textBoxPath
            // 
            this.textBoxPath.Location = new System.Drawing.Point(97, 10);
            this.textBoxPath.Name = "textBoxPath";
            this.textBoxPath.ReadOnly = true;
            this.textBoxPath.Size = new System.Drawing.Size(336, 20);
            this.textBoxPath.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Select Firmware";
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Location = new System.Drawing.Point(148, 27);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(75, 23);
            this.buttonRefresh.TabIndex = 15;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // tabControlUser
            // 
            this.tabControlUser.Controls.Add(this.tabPageSimpleMode);
            this.tabControlUser.Controls.Add(this.tabPageAdvanced);
            this.tabControlUser.Location = new System.Drawing.Point(3, 614);
            this.tabControlUser.Name = "tabControlUser";
            this.tabControlUser.SelectedIndex = 0;
            this.tabControlUser.Size = new System.Drawing.Size(511, 61);
            this.tabControlUser.TabIndex = 4;
            // 
            // tabPageSimpleMode
            // 
            this.tabPageSimpleMode.Controls.Add(this.buttonConfigDevice);
            this.tabPageSimpleMode.Location = new System.Drawing.Point(4, 22);
            this.tabPageSimpleMode.Name = "tabPageSimpleMode";
            this.tabPageSimpleMode.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSimpleMode.Size = new System.Drawing.Size(503, 35);
            this.tabPageSimpleMode.TabIndex = 0;
            this.tabPageSimpleMode.Text = "Simple Mode";
            this.tabPageSimpleMode.UseVisualStyleBackColor = true;
            // 
            // tabPageAdvanced
            // 
            this.tabPageAdvanced.Controls.Add(this.buttonCfgRead);
            this.tabPageAdvanced.Controls.Add(this.buttonCfgWrite);
            this.tabPageAdvanced.Controls.Add(this.buttonUnlock);
            this.tabPageAdvanced.Controls.Add(this.buttonCfgLoad);
            this.tabPageAdvanced.Controls.Add(this.buttonReset);
            this.tabPageAdvanced.Controls.Add(this.buttonCfgStore);
            this.tabPageAdvanced.Controls.Add(this.buttonIdentify);
            this.tabPageAdvanced.Location = new System.Drawing.Point(4, 22);
            this.tabPageAdvanced.Name = "tabPageAdvanced";
            this.tabPageAdvanced.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageAdvanced.Size = new System.Drawing.Size(503, 35);
            this.tabPageAdvanced.TabIndex = 1;
            this.tabPageAdvanced.Text = "Advanced";
            this.tabPageAdvanced.UseVisualStyleBackColor = true;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(778, 761);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.tabControlDevice);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listBoxDevices);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "CALRENOR HID Configurator";
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.tabControlDevice.ResumeLayout(false);
            this.tabPageConfig.ResumeLayout(false);
            this.tabPageFirmware.ResumeLayout(false);
            this.tabPageFirmware.PerformLayout();
            this.tabControlUser.ResumeLayout(false);
            this.tabPageSimpleMode.ResumeLayout(false);
            this.tabPageAdvanced.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox listBoxDevices;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.TabControl tabControlDevice;
        private System.Windows.Forms.TabPage tabPageConfig;
        private System.Windows.Forms.TabPage tabPageFirmware;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelConfig;
        private System.Windows.Forms.Button buttonCfgStore;
        private System.Windows.Forms.Button buttonCfgLoad;
        private System.Windows.Forms.Button buttonCfgWrite;
        private System.Windows.Forms.Button buttonCfgRead;
        private System.Windows.Forms.TextBox textBoxPath;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonBrowseFirmware;
        private System.Windows.Forms.Button buttonUpdateFirmware;
        private System.Windows.Forms.ProgressBar progressBarFirmwareUpdate;
        private System.Windows.Forms.TextBox textBoxFirmwareUpdateLog;
        private System.Windows.Forms.Button buttonUnlock;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.Button buttonIdentify;
        private System.Windows.Forms.Button buttonReset;
        private System.Windows.Forms.Button buttonConfigDevice;
        private System.Windows.Forms.TabControl tabControlUser;
        private System.Windows.Forms.TabPage tabPageSimpleMode;
        private System.Windows.Forms.TabPage tabPageAdvanced;
    }
}
