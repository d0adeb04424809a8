using System.Net;
using System.Windows.Controls;
using System.Windows.Media;

namespace AltaBex.Controls
{
    public class TextBoxIPAddress : TextBox
    {
        /// <summary>
        /// The field's name, kept in Tag like the captions of the other text boxes.
        /// </summary>
        public string Caption
        {
            get => Tag as string;
            set => Tag = value;
        }

        /// <summary>
        /// Shown as the tool tip, with a red border, while the text is not an IPv4 address.
        /// </summary>
        public string ErrorCaption { get; set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // An empty box is no error yet. IPAddress.TryParse also takes "1" (0.0.0.1), so four
            // dotted parts are asked for.
            bool valid = string.IsNullOrEmpty(Text) || (Text.Split('.').Length == 4 && IPAddress.TryParse(Text, out _));
            ToolTip = valid ? null : ErrorCaption;
            if (valid)
                ClearValue(BorderBrushProperty);
            else
                BorderBrush = Brushes.Red;
        }
    }
}
