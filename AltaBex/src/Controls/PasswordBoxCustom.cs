using System.Windows.Controls;

namespace AltaBex.Controls
{
    /// <summary>
    /// PasswordBox is sealed, so the custom box holds one.
    /// </summary>
    public class PasswordBoxCustom : UserControl
    {
        public PasswordBoxCustom()
        {
            Content = new PasswordBox();
        }
    }
}
