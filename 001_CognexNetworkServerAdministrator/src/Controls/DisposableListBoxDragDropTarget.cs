using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Cognex.NetworkServer.Administrator.Client.Controls
{
    /// <summary>
    /// List drag-and-drop target whose list lets go of the view model it is bound to when
    /// disposed, so that a page left behind no longer follows a view model shared by every visit.
    /// </summary>
    public class DisposableListBoxDragDropTarget : ListBoxDragDropTarget, IDisposable
    {
        public void Dispose()
        {
            ListBox list = (ListBox)Content;
            // The selection binding goes first, so that emptying the list writes no null back.
            list.ClearValue(Selector.SelectedItemProperty);
            list.ClearValue(ItemsControl.ItemsSourceProperty);
        }
    }
}
