/*
 * Pairs a configuration field's description with the editor control that holds its value.
 */
using VALTEVO.Configurator;
using System.Windows.Forms;
using HIDConfigurator.ConfigFieldControls;

namespace HIDConfigurator
{
    public class ConfigField
    {
        public ConfigurationField Info;
        public IConfigFieldControl Control;
    }
}
