/*
 * Check box editor for boolean fields that maps a one-byte value to its checked state and back.
 */
using System;
using System.Windows.Forms;

namespace HIDConfigurator.ConfigFieldControls
{
    public class ConfigFieldControlBool : CheckBox, IConfigFieldControl, ITypeConsumer
    {

        private Type type;


        public void Init(Type type, int size, object min, object max, object[] values, bool isReadonly)
        {
            this.type = type;
            this.Enabled = !isReadonly;
        }

        public Type[] GetAcceptedTypes()
        {
            return new Type[] { typeof(bool) };
        }

        public void SetValue(byte[] value)
        {
            // Only a first byte equal to 1 checks the box; 0, 2 or any other value leaves it
            // unchecked.
            this.Checked = value[0] == 1;
        }

        public byte[] GetValue()
        {
            // Writes exactly one byte: 1 when checked, 0 otherwise.
            return new byte[] { Checked == true ? (byte)1 : (byte)0 };
        }
    }
}
