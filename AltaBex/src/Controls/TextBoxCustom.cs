using System.Windows.Controls;
using System.Windows.Input;

namespace AltaBex.Controls
{
    public class TextBoxCustom : TextBox
    {
        /// <summary>
        /// Takes the keyboard focus and puts the caret after the text, ready to go on typing.
        /// </summary>
        public void SetFocus()
        {
            Keyboard.Focus(this);
            CaretIndex = Text.Length;
        }
    }
}
