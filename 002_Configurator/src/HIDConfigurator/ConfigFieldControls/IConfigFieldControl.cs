using System;

namespace HIDConfigurator.ConfigFieldControls
{
    /// <summary>
    /// Editor for one config field, exchanging values as raw device byte arrays.
    /// </summary>
    public interface IConfigFieldControl
    {
        void Init(Type type, int size, object min, object max, object[] values, bool isReadonly);
        void SetValue(byte[] value);
        byte[] GetValue();
    }
}
