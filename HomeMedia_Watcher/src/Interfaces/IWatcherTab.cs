using System.Windows.Input;

namespace HomeMedia_Watcher.Interfaces
{
    /// <summary>
    /// A tab of the Watcher window. The window hands each key and mouse event to the selected tab
    /// before its controls see it; the tab may mark the event handled.
    /// </summary>
    public interface IWatcherTab
    {
        void HandleKeyDown(KeyEventArgs e);

        void HandleMouseDown(MouseButtonEventArgs e);

        void HandleMouseUp(MouseButtonEventArgs e);

        void HandleMouseDoubleClick(MouseButtonEventArgs e);
    }
}
