/*
 * Wraps a device so it can sit in a list control, which displays it as its name and serial joined
 * by a dash.
 */
namespace HIDConfigurator
{
    using VALTEVO;

    public class ListItem
    {
        private CALRENORDevice calrenorDevice;

        public ListItem(CALRENORDevice calrenorDevice)
        {
            this.calrenorDevice = calrenorDevice;
        }

        public CALRENORDevice CALRENORDevice
        {
            get
            {
                return this.calrenorDevice;
            }
        }

        public override string ToString()
        {
            return calrenorDevice.Name + " - " + calrenorDevice.Serial;
        }
    }
}
