/*
 * Dialog that lets the user pick one of the device's named default sets and writes that set's
 * values to the device. The constructor opens a configurator on the device's HID handle and lists
 * the sets. Each change of selection rebuilds a two-column table with one label and one editor per
 * default value whose field is both described in the config info and listed in the known ids.
 * Confirm reads the bytes from every editor, writes them, stores them to flash, resets and closes
 * the configurator; Dispose closes it on any other outcome.
 */
using VALTEVO;
using VALTEVO.Configurator;
using HIDConfigurator.ConfigFieldControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
namespace HIDConfigurator
{
    public class LoadDefaultsForm : Form
    {
        private CALRENORDevice dev;
        /// <summary>
        /// Maps a field's value type to the control type used to edit it; a type missing from the
        /// map falls back to the raw byte editor.
        /// </summary>
        private Dictionary<Type, Type> knownControls;
        private List<ushort> knownIds;
        /// <summary>
        /// One entry per shown row, in row order; it is rebuilt on every set change and read by
        /// Confirm.
        /// </summary>
        private List<ConfigField> configFields;
        private Configurator devConfig;
        private ConfigInfo info;
        private IContainer components;
        private TableLayoutPanel tableLayoutPanelConfig;
        private Button btnConfirm;
        private ComboBox cobxDefSet;
        private Label label1;
        private Button btnCancel;

        public LoadDefaultsForm(CALRENORDevice dev, Dictionary<Type, Type> knownControls, List<ushort> knownIds)
        {
            this.InitializeComponent();
            this.dev = dev;
            this.knownControls = knownControls;
            this.knownIds = knownIds;
            this.configFields = new List<ConfigField>();
            this.devConfig = Configurator.Open(dev.HidDevice);
            this.info = dev.ConfigInfo;
            // Setting SelectedIndex to 0 inside populateDefaultSet raises SelectedIndexChanged, so
            // the table is built there once and rebuilt here.
            this.populateDefaultSet();
            this.populateDefaultValues(this.cobxDefSet.SelectedIndex);
        }

        private void cobxDefSet_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.populateDefaultValues(this.cobxDefSet.SelectedIndex);
        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            // Values are written in row order from each editor's GetValue, then stored to flash
            // before the reset.
            foreach (ConfigField field in this.configFields)
            {
                this.devConfig.WriteConfigValue(field.Info.Id, field.Control.GetValue());
            }
            this.devConfig.StoreConfigToFlash();
            this.devConfig.Reset();
            this.devConfig.Close();
            // Setting OK closes the modal dialog and tells Dispose that the configurator needs no
            // closing.
            base.DialogResult = DialogResult.OK;
        }

        private void btnStore_Click(object sender, EventArgs e)
        {
            // Stores the device's current configuration to flash without writing the editor
            // values.
            this.devConfig.StoreConfigToFlash();
        }

        private void populateDefaultSet()
        {
            this.cobxDefSet.Items.Clear();
            foreach (DefaultSet set in this.info.DefaultSets)
            {
                this.cobxDefSet.Items.Add(set.Name);
            }
            // Requires at least one default set, because index 0 is out of range on an empty list.
            this.cobxDefSet.SelectedIndex = 0;
        }

        private void populateDefaultValues(int defSetIndex)
        {
            ConfigurationField def;
            Label lbl;
            Type t;
            IConfigFieldControl control;
            byte[] rawData;
            ConfigField field;
            DefaultSet selectedDefaultSet = this.info.DefaultSets[defSetIndex];
            this.configFields.Clear();
            // Disposing a child removes it from the panel, so the loop ends once every old control
            // is gone.
            while (this.tableLayoutPanelConfig.Controls.Count > 0)
                this.tableLayoutPanelConfig.Controls[0].Dispose();
            // The row counter rises only for shown fields, so skipped defaults leave no gaps in
            // the table.
            int i = 0;
            foreach (DefaultValue value in selectedDefaultSet.DefaultValues)
            {
                def = this.getConfigurationField(value.Id);
                // A default with no matching field description, or with an id outside knownIds,
                // gets no row.
                if ((def != null) && this.knownIds.Contains(def.Id))
                {
                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Margin = new Padding(3, 6, 3, 3);
                    lbl.Text = def.Name;
                    this.tableLayoutPanelConfig.Controls.Add(lbl, 0, i);
                    t = Type.GetType(def.Type);
                    control = null;
                    // A non-empty selection list takes priority over the type map and always
                    // produces a drop-down.
                    if ((value.Values != null) && (value.Values.Length > 0))
                    {
                        control = new ConfigFieldControlComboBox();
                        rawData = getRawData(t, value.Value);
                    }
                    else
                    {
                        if (this.knownControls.ContainsKey(t))
                            control = (IConfigFieldControl)Activator.CreateInstance(this.knownControls[t]);
                        else
                            control = new ConfigFieldControlRawBytes();
                        rawData = getRawData(t, value.Value);
                    }
                    // Init runs before SetValue because the editors decode bytes by the type and
                    // range it stores.
                    control.Init(t, def.Size, def.MinValue, def.MaxValue, value.Values, value.IsReadOnly);
                    ((Control)control).Dock = DockStyle.Fill;
                    this.tableLayoutPanelConfig.Controls.Add((Control)control, 1, i);
                    control.SetValue(rawData);
                    field = new ConfigField();
                    field.Info = def;
                    field.Control = control;
                    this.configFields.Add(field);
                    i++;
                }
            }
        }

        /// <summary>
        /// Linear search over the config info's fields that returns the first with the id, or null.
        /// </summary>
        private ConfigurationField getConfigurationField(ushort id)
        {
            foreach (ConfigurationField def in this.info.Fields)
            {
                if (def.Id == id)
                {
                    return def;
                }
            }
            return null;
        }

        /// <summary>
        /// Encodes a default value as bytes for the field type using BitConverter, in the machine's
        /// byte order; a null value gives null.
        /// </summary>
        private byte[] getRawData(Type type, object value)
        {
            if (value == null)
            {
                return null;
            }
            if (type == typeof(short))
            {
                return BitConverter.GetBytes(Convert.ToInt16(value));
            }
            if (type == typeof(ushort))
            {
                return BitConverter.GetBytes(Convert.ToUInt16(value));
            }
            if (type == typeof(int))
            {
                return BitConverter.GetBytes(Convert.ToInt32(value));
            }
            if (type == typeof(uint))
            {
                return BitConverter.GetBytes(Convert.ToUInt32(value));
            }
            // byte and sbyte become two-byte Int16 values, the same encoding the numeric and
            // drop-down editors write back.
            if (type == typeof(byte))
            {
                return BitConverter.GetBytes(Convert.ToInt16(Convert.ToByte(value)));
            }
            if (type == typeof(sbyte))
            {
                return BitConverter.GetBytes(Convert.ToInt16(Convert.ToSByte(value)));
            }
            // Only byte-array fields given as a string are parsed as hex. For example, "0a1B"
            // becomes 0A 1B, "ABC" fails the length check, and "0G" fails the hex check.
            if (type == typeof(byte[]) && value is string)
            {
                string valueString = (value as string);
                valueString = valueString.ToUpper().Trim();
                char[] hexchars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
                if (valueString.Any(x => !hexchars.Contains(x)))
                {
                    throw new ArgumentException("Hex string " + valueString + " contains non hex characters.");
                }
                if (valueString.Length < 2 || valueString.Length % 2 != 0)
                {
                    throw new ArgumentException("Hex string " + valueString + " has invalid length.");
                }
                return (from x in Enumerable.Range(0, valueString.Length)
                        where x % 2 == 0
                        select Convert.ToByte(valueString.Substring(x, 2), 0x10)).ToArray<byte>();
            }
            // Any other type, or a byte-array default not given as a string, ends here.
            throw new ArgumentException("Type " + type.ToString() + " not supported by " + base.GetType().Name);
        }

        /// <summary>
        /// Frees the designer components, then closes the configurator unless the dialog ended with
        /// OK.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            if (disposing && (this.devConfig != null) && (base.DialogResult != DialogResult.OK))
            {
                this.devConfig.Close(); // Confirm closes it itself
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout places the table between the set chooser and the buttons; Cancel closes
        /// the dialog through its DialogResult without writing anything.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadDefaultsForm));
            this.tableLayoutPanelConfig = new System.Windows.Forms.TableLayoutPanel();
            this.btnConfirm = new System.Windows.Forms.Button();
            this.cobxDefSet = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tableLayoutPanelConfig
            // 
            this.tableLayoutPanelConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanelConfig.AutoSize = true;
            this.tableLayoutPanelConfig.ColumnCount = 2;
            this.tableLayoutPanelConfig.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelConfig.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelConfig.Location = new System.Drawing.Point(12, 50);
            this.tableLayoutPanelConfig.Name = "tableLayoutPanelConfig";
            this.tableLayoutPanelConfig.RowCount = 1;
            this.tableLayoutPanelConfig.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelConfig.Size = new System.Drawing.Size(480, 290);
            this.tableLayoutPanelConfig.TabIndex = 1;
            // 
            // btnConfirm
            // 
            this.btnConfirm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnConfirm.Location = new System.Drawing.Point(336, 346);
            this.btnConfirm.Name = "btnConfirm";
            this.btnConfirm.Size = new System.Drawing.Size(75, 23);
            this.btnConfirm.TabIndex = 2;
            this.btnConfirm.Text = "Confirm";
            this.btnConfirm.UseVisualStyleBackColor = true;
            this.btnConfirm.Click += new System.EventHandler(this.btnConfirm_Click);
            // 
            // cobxDefSet
            // 
            this.cobxDefSet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cobxDefSet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobxDefSet.FormattingEnabled = true;
            this.cobxDefSet.Location = new System.Drawing.Point(122, 13);
            this.cobxDefSet.Name = "cobxDefSet";
            this.cobxDefSet.Size = new System.Drawing.Size(370, 21);
            this.cobxDefSet.TabIndex = 4;
            this.cobxDefSet.SelectedIndexChanged += new System.EventHandler(this.cobxDefSet_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Configuration Set";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(417, 346);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // LoadDefaultsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(504, 381);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cobxDefSet);
            this.Controls.Add(this.btnConfirm);
            this.Controls.Add(this.tableLayoutPanelConfig);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadDefaultsForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure Device";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
