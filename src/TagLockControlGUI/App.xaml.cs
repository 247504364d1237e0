using System.Windows;

namespace TagLockControlGUI
{
    /// <summary>
    /// Application class for Tag Lock Control GUI.
    /// </summary>
    public partial class App : Application
    {
    }
}
