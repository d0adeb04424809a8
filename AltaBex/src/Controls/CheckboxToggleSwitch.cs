using System.Windows.Controls;

namespace AltaBex.Controls
{
    public class CheckboxToggleSwitch : CheckBox
    {
        /// <summary>
        /// The label beside the switch.
        /// </summary>
        public string Text
        {
            get => Content as string;
            set => Content = value;
        }
    }
}
