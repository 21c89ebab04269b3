/*
 * Drop-down editor for fields whose default value carries a fixed list of selections. Init adds
 * one option per selection in array order, so a position in the selection array is also a position
 * in Items. SetValue decodes the raw bytes by the field's integer type and selects the matching
 * entry. GetValue encodes the chosen option's value back into bytes of that type. Init must run
 * first, because both directions depend on the type and selections it stores.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using VALTEVO.Configurator;

namespace HIDConfigurator.ConfigFieldControls
{
    class ConfigFieldControlComboBox : ComboBox, IConfigFieldControl
    {

        private Type type;
        /// <summary>
        /// Kept in the same order as Items, so Array.IndexOf on this array gives the item index to
        /// select.
        /// </summary>
        private Selection[] selections;

        public void Init(Type type, int size, object min, object max, object[] values, bool isReadonly)
        {
            this.type = type;
            // DropDownList blocks free text, so SelectedItem is one of the added options or null.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Enabled = !isReadonly;

            this.selections = (Selection[])values;
            foreach (Selection value in selections)
            {
                ComboBoxHelper.ComboBoxOption opt = new ComboBoxHelper.ComboBoxOption(value.Value, value.Name);
                this.Items.Add(opt);
            }
        }

        public Type[] GetAcceptedTypes()
        {
            // Returns null because this control is chosen when a selection list is present, not by
            // matching a type.
            return null;
        }

        public void SetValue(byte[] value)
        {
            // BitConverter reads bytes in the machine's byte order. For example, a ushort field
            // with bytes 02 00 on a little-endian machine decodes to 2, and a selection with value
            // 2 at position 1 gives SelectedIndex 1.
            decimal converted = 0;
            Selection selected = null;

            if (type == typeof(short))
            {
                converted = Convert.ToDecimal(BitConverter.ToInt16(value, 0));
                selected = selections.FirstOrDefault(x => Convert.ToInt16(x.Value) == converted);
            }
            else if (type == typeof(ushort))
            {
                converted = Convert.ToDecimal(BitConverter.ToUInt16(value, 0));
                selected = selections.FirstOrDefault(x => Convert.ToUInt16(x.Value) == converted);
            }
            else if (type == typeof(int))
            {
                converted = Convert.ToDecimal(BitConverter.ToInt32(value, 0));
                selected = selections.FirstOrDefault(x => Convert.ToInt32(x.Value) == converted);
            }
            else if (type == typeof(uint))
            {
                converted = Convert.ToDecimal(BitConverter.ToUInt32(value, 0));
                selected = selections.FirstOrDefault(x => Convert.ToUInt32(x.Value) == converted);
            }
            else if (type == typeof(byte))
            {
                converted = Convert.ToDecimal(value[0]);
                selected = selections.FirstOrDefault(x => Convert.ToDecimal(x.Value) == converted);
            }
            else if (type == typeof(sbyte))
            {
                converted = Convert.ToDecimal((sbyte)value[0]);
                selected = selections.FirstOrDefault(x => (sbyte)x.Value == converted);
            }

            // With no match, including a type outside the chain, which leaves selected null, the
            // first option is shown.
            if (selected != null)
            {
                this.SelectedIndex = Array.IndexOf(selections, selected);
            }
            else
            {
                this.SelectedIndex = 0;
            }
        }

        public byte[] GetValue()
        {
            // Returns null when nothing is selected.
            if (SelectedItem == null)
            {
                return null;
            }
            else
            {
                if (type == typeof(short))
                {
                    return BitConverter.GetBytes(Convert.ToInt16(((ComboBoxHelper.ComboBoxOption)SelectedItem).Value));
                }
                else if (type == typeof(ushort))
                {
                    return BitConverter.GetBytes(Convert.ToUInt16(((ComboBoxHelper.ComboBoxOption)SelectedItem).Value));
                }
                else if (type == typeof(int))
                {
                    return BitConverter.GetBytes(Convert.ToInt32(((ComboBoxHelper.ComboBoxOption)SelectedItem).Value));
                }
                else if (type == typeof(uint))
                {
                    return BitConverter.GetBytes(Convert.ToUInt32(((ComboBoxHelper.ComboBoxOption)SelectedItem).Value));
                }
                else if (type == typeof(byte))
                {
                    // byte and sbyte options are widened to a two-byte Int16, so a byte value 5
                    // comes out as 05 00 on a little-endian machine.
                    return BitConverter.GetBytes(Convert.ToInt16(Convert.ToByte(((ComboBoxHelper.ComboBoxOption)SelectedItem).Value)));
                }
                else if (type == typeof(sbyte))
                {
                    return BitConverter.GetBytes(Convert.ToInt16(Convert.ToSByte(((ComboBoxHelper.ComboBoxOption)SelectedItem).Value)));
                }

                // Reached only for a type outside the six integer types handled above.
                throw new ArgumentException("Type " + type.ToString() + " not supported by " + this.GetType().Name);
            }
        }
    }
}
