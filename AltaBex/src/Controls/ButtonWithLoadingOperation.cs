using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AltaBex.Controls
{
    /// <summary>
    /// A button that reads ButtonContentOnLoading while RunningOperation is set, and ButtonContent
    /// otherwise.
    /// </summary>
    public class ButtonWithLoadingOperation : UserControl
    {
        private readonly Button button = new Button();
        private string buttonContent;
        private string buttonContentOnLoading;
        private bool runningOperation;

        public ButtonWithLoadingOperation()
        {
            Content = button;
        }

        /// <summary>
        /// The inner button's Click bubbles up to here, so handlers get this control as sender.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add => AddHandler(ButtonBase.ClickEvent, value);
            remove => RemoveHandler(ButtonBase.ClickEvent, value);
        }

        public string ButtonContent
        {
            get => buttonContent;
            set { buttonContent = value; ShowContent(); }
        }

        public string ButtonContentOnLoading
        {
            get => buttonContentOnLoading;
            set { buttonContentOnLoading = value; ShowContent(); }
        }

        public bool RunningOperation
        {
            get => runningOperation;
            set { runningOperation = value; ShowContent(); }
        }

        private void ShowContent()
        {
            button.Content = RunningOperation && !string.IsNullOrEmpty(ButtonContentOnLoading) ? ButtonContentOnLoading : ButtonContent;
        }
    }
}
