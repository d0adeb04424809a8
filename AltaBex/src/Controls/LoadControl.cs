using System.Windows.Controls;

namespace AltaBex.Controls
{
    /// <summary>
    /// Shows that work is going on, for as long as it is visible.
    /// </summary>
    public class LoadControl : ProgressBar
    {
        public LoadControl()
        {
            IsIndeterminate = true;
            Height = 8;
        }
    }
}
