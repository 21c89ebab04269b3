/*
 * Label that shows a four-byte version value as text; it is display-only, and GetValue returns an
 * empty array.
 */
using System;
using System.Windows.Forms;

namespace HIDConfigurator.ConfigFieldControls
{
    class ConfigFieldControlVersion : Label, IConfigFieldControl, ITypeConsumer
    {
        private byte[] data;
        private int size;

        public ConfigFieldControlVersion()
            : base()
        {
            // Only the top margin changes, to 8, and the other margins are kept.
            this.Margin = new Padding(this.Margin.Left, 8, this.Margin.Right, this.Margin.Bottom);
        }

        public void Init(Type type, int size, object min, object max, object[] values, bool isReadonly)
        {
            data = new byte[size];
            this.size = size;
        }

        public Type[] GetAcceptedTypes()
        {
            return new Type[] { typeof(Version) };
        }

        public void SetValue(byte[] value)
        {
            // The value must hold at least four bytes.
            byte b1 = value[0];
            byte b2 = value[1];
            byte b3 = value[2];
            byte b4 = value[3];

            // Bytes are shown last first: bytes 01 02 03 04 display as v.4.3.2.1.
            this.Text = "v." + b4 + "." + b3 + "." + b2 + "." + b1;
        }

        public byte[] GetValue()
        {
            return new byte[] { };
        }

    }
}
