/*
 * Numeric up-down editor for integer fields of six fixed-width types. Init stores the type and
 * sets the allowed range from the field's min and max. SetValue decodes raw bytes by that type and
 * clamps the result into the range. GetValue encodes the shown number back into bytes of the same
 * type.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace HIDConfigurator.ConfigFieldControls
{
    class ConfigFieldControlNumber : NumericUpDown, IConfigFieldControl, ITypeConsumer
    {

        private Type type;

        public void Init(Type type, int size, object min, object max, object[] values, bool isReadonly)
        {
            this.type = type;
            this.Maximum = Convert.ToDecimal(max);
            this.Minimum = Convert.ToDecimal(min);

            this.Enabled = !isReadonly;
        }

        public Type[] GetAcceptedTypes()
        {
            return new Type[] { typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(byte), typeof(sbyte) };
        }

        public void SetValue(byte[] value)
        {
            // A type outside the chain leaves data at 0, which is then clamped like any other
            // value.
            decimal data = 0;

            if (type == typeof(short))
            {
                data = Convert.ToDecimal(BitConverter.ToInt16(value, 0));
            }
            else if (type == typeof(ushort))
            {
                data = Convert.ToDecimal(BitConverter.ToUInt16(value, 0));
            }
            else if (type == typeof(int))
            {
                data = Convert.ToDecimal(BitConverter.ToInt32(value, 0));
            }
            else if (type == typeof(uint))
            {
                data = Convert.ToDecimal(BitConverter.ToUInt32(value, 0));
            }
            else if (type == typeof(byte))
            {
                data = Convert.ToDecimal(value[0]);
            }
            else if (type == typeof(sbyte))
            {
                data = Convert.ToDecimal((sbyte)value[0]);
            }
            // Clamping keeps the assignment to Value inside the control's range. For example, a
            // byte field with byte C8 (200) and Maximum 100 shows 100.
            if (data > Maximum) data = Maximum;
            if (data < Minimum) data = Minimum;

            Value = data;
        }

        public byte[] GetValue()
        {
            if (type == typeof(short))
            {
                return BitConverter.GetBytes(Convert.ToInt16(Value));
            }
            else if (type == typeof(ushort))
            {
                return BitConverter.GetBytes(Convert.ToUInt16(Value));
            }
            else if (type == typeof(int))
            {
                return BitConverter.GetBytes(Convert.ToInt32(Value));
            }
            else if (type == typeof(uint))
            {
                return BitConverter.GetBytes(Convert.ToUInt32(Value));
            }
            else if (type == typeof(byte))
            {
                // byte and sbyte are written as two-byte Int16 values, the same encoding the
                // defaults dialog uses when it loads them.
                return BitConverter.GetBytes(Convert.ToInt16(Convert.ToByte(Value)));
            }
            else if (type == typeof(sbyte))
            {
                return BitConverter.GetBytes(Convert.ToInt16(Convert.ToSByte(Value)));
            }

            // Only a type outside the six handled above reaches this throw.
            throw new ArgumentException("Type " + type.ToString() + " not supported by " + this.GetType().Name);
        }

    }
}
