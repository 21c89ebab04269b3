/*
 * Holds one combo box entry, a stored value and a display name; ToString returns the name, so the
 * list shows names.
 */
namespace HIDConfigurator.ConfigFieldControls.ComboBoxHelper
{
    public class ComboBoxOption
    {
        public object Value;
        public string Name;

        public ComboBoxOption(object value, string name)
        {
            this.Value = value;
            this.Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
