/*
 * Text box editor for raw byte fields that shows bytes as one uppercase hex string and parses the
 * text back into bytes.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace HIDConfigurator.ConfigFieldControls
{
    class ConfigFieldControlRawBytes : TextBox, IConfigFieldControl, ITypeConsumer
    {
        private byte[] data;
        private int size;

        public void Init(Type type, int size, object min, object max, object[] values, bool isReadonly)
        {
            data = new byte[size];
            this.size = size;
            this.ReadOnly = isReadonly;
        }

        public Type[] GetAcceptedTypes()
        {
            return new Type[] { typeof(byte[]) };
        }

        public void SetValue(byte[] value)
        {
            data = value;
            // BitConverter.ToString gives dash-separated pairs such as 1A-2B, and removing the
            // dashes shows 1A2B.
            this.Text = BitConverter.ToString(value, 0).ToUpper().Replace("-", "");
        }

        private static char[] hexchars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        public byte[] GetValue()
        {
            // Characters that are not hex digits are dropped before pairing, so typed spaces or
            // dashes are ignored.
            string hex = new string(this.Text.ToUpper().Where(x => hexchars.Contains(x)).ToArray());
            if (hex.Length >= 2)
            {
                // Pairs start at even offsets below Length - 1, so a trailing odd digit is
                // dropped: 1A2B3 gives 1A 2B.
                return Enumerable.Range(0, hex.Length - 1).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
            }
            return new byte[0];
        }

    }
}
