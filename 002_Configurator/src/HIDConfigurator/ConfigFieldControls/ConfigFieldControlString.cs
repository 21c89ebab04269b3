/*
 * Text box that shows a field's bytes as ASCII text; GetValue gives back no bytes, whatever the
 * box holds.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace HIDConfigurator.ConfigFieldControls
{
    public class ConfigFieldControlString : TextBox, IConfigFieldControl, ITypeConsumer
    {     
        public Type[] GetAcceptedTypes()
        {
            return new Type[] { typeof(string) };
        }

        public void Init(Type type, int size, object min, object max, object[] values, bool isReadonly)
        {
            // A read-only field gets the window background and no border, so it looks like plain
            // text.
            if (isReadonly)
            {
                this.ReadOnly = true;
                this.BackColor = System.Drawing.SystemColors.Window;
                this.BorderStyle = BorderStyle.None;
            }
        }

        /// <summary>
        /// This five-argument overload makes the box read-only unconditionally.
        /// </summary>
        public void Init(Type type, int size, object min, object max, object[] values)
        {
            this.ReadOnly = true;
        }

        public void SetValue(byte[] value)
        {
            try
            {
                string text = System.Text.Encoding.ASCII.GetString(value);
                this.Text = text;
            }
            catch (Exception)
            {
                // If decoding throws, the raw bytes are shown as hex after an error prefix.
                this.Text = "ASCII Error: 0x" + BitConverter.ToString(value).Replace("-","").ToUpper();
            }
        }

        public byte[] GetValue()
        {
            // Returns an empty array whatever the text holds.
            return new byte[] { };
        }

    }
}
