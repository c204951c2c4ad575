using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows;
using System.Windows.Input;

namespace Cognex.NetworkServer.Administrator.Client.Controls
{
    /// <summary>
    /// Tree drag-and-drop target that only lets an item drag start while the left mouse button is
    /// known to be down.
    /// </summary>
    public class FixedTreeViewDragDropTarget : TreeViewDragDropTarget
    {
        public FixedTreeViewDragDropTarget()
            : base()
        {
            // The last argument true makes these handlers fire even after the tree items have
            // marked the mouse events handled. Without it, IsMouseDown might never change.
            AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleMouseLeftButtonDown), true);
            AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleMouseLeftButtonUp), true);
        }

        /// <summary>
        /// Returns the nearest TreeViewItem under the pointer. It falls back to the base lookup
        /// only when no ItemsControl ancestor is found.
        /// </summary>
        protected override ItemsControl GetDropTarget(Microsoft.Windows.DragEventArgs args)
        {
            DependencyObject targetElement = (DependencyObject)args.OriginalSource;
            ItemsControl itemsControl = this.GetItemsControlAncestor(targetElement);
            if (itemsControl != null)
            {
                // This can be null when the pointer is over the ItemsControl but not over an item.
                // The method then returns null rather than using the base fallback.
                TreeViewItem treeViewItem = this.GetItemContainerAncestor(itemsControl, (DependencyObject)args.OriginalSource);

                Orientation? orientation = this.GetOrientation(itemsControl);
                if (orientation != null && treeViewItem != null)
                {
                    Rect itemRect = GetTreeViewItemRectExcludingChildren(treeViewItem);
                    Point position = args.GetPosition(treeViewItem);

                    // arbitrarily make the "hotspots" for the drag/drop one-third the size of the item
                    double horizontalHotSpotSize = itemRect.Width / 3.0;
                    double verticalHotSpotSize = itemRect.Height / 3.0;

                    if ((orientation == Orientation.Horizontal && (position.X > horizontalHotSpotSize && position.X < itemRect.Width - horizontalHotSpotSize)) ||
                        (orientation == Orientation.Vertical && position.Y > verticalHotSpotSize && position.Y  < itemRect.Height - verticalHotSpotSize))
                    {
                        // we're over the middle of the element
                        return treeViewItem;
                    }
                    else
                    {
                        // we're over one end of the element
                        return treeViewItem;
                    }
                }
                // Every path inside this block returns treeViewItem, so the hotspot split above
                // does not change the result.
                return treeViewItem;
            }

            return base.GetDropTarget(args);
        }

        /// <summary>
        ///  Helper method to get the layout orientation for a specific items control.
        ///  VirtualizingStackPanel, StackPanel, and WrapPanel return a specific orientation
        ///  other layout panels return null - they will have to be handled separately.
        /// </summary>
        /// <param name="itemsControl">specific items control to get layout orientation for</param>
        /// <returns>the items control's layout orientation, else null if a nonlinear layout panel was used</returns>
        internal Orientation? GetOrientation(ItemsControl itemsControl)
        {
            // Only the three linear panel types give an orientation. A custom items host yields
            // null, and GetDropTarget then skips the hotspot math.
            Panel itemsHost = this.GetItemsHost(itemsControl);

            VirtualizingStackPanel virtualStackPanel = itemsHost as VirtualizingStackPanel;

            if (virtualStackPanel != null)
            {
                return virtualStackPanel.Orientation;
            }

            StackPanel stackPanel = itemsHost as StackPanel;

            if (stackPanel != null)
            {
                return stackPanel.Orientation;
            }

            WrapPanel wrapPanel = itemsHost as WrapPanel;

            if (wrapPanel != null)
            {
                return wrapPanel.Orientation;
            }

            return null;
        }

        /// <summary>
        /// Static, so the flag is shared by every instance of this control. A press on one tree
        /// counts as a press for all of them.
        /// </summary>
        public static bool IsMouseDown
        {
            get;
            private set;
        }
        
        private void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsMouseDown = true;
        }
        
        private void HandleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsMouseDown = false;
        }
        
        /// <summary>
        /// A drag may start only while the left button is recorded as down. A drag that starts
        /// after the button-up event was seen gets cancelled.
        /// </summary>
        protected override void OnItemDragStarting(ItemDragEventArgs eventArgs)
        {
            if (IsMouseDown)
            {
                base.OnItemDragStarting(eventArgs);
                return;
            }
            // This mouse is not down the drag operation was started by mouse movement.
            // This often happens if you intentionally start a drag operation then hold the
            // mouse button for a little while. In this case we cancel the drag operation.
            eventArgs.Cancel = true;
            // Setting Handled as well as Cancel keeps the cancelled start from being processed
            // further.
            eventArgs.Handled = true;
        }
    }

}
