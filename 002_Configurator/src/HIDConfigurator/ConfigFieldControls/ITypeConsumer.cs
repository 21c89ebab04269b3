using System;

namespace HIDConfigurator.ConfigFieldControls
{
    /// <summary>
    /// MainForm maps each returned type to the implementing control.
    /// </summary>
    public interface ITypeConsumer
    {
        Type[] GetAcceptedTypes();
    }
}
