using System.Windows.Controls;

namespace AltaBex.Interfaces
{
    /// <summary>
    /// A window that can dim itself while a dialog shown above it stays open.
    /// </summary>
    public interface IDimControl
    {
        Border Overlay { get; }
    }
}
