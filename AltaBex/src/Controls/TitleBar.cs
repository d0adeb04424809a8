using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AltaBex.Controls
{
    /// <summary>
    /// Shows the title of the window it sits in.
    /// </summary>
    public class TitleBar : TextBlock
    {
        public TitleBar()
        {
            FontWeight = FontWeights.SemiBold;
            Margin = new Thickness(20, 12, 20, 0);
            Loaded += (s, e) => SetBinding(TextProperty, new Binding(nameof(Window.Title)) { Source = Window.GetWindow(this) });
        }
    }
}
