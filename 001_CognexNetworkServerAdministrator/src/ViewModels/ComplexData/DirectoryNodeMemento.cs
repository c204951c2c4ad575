namespace Cognex.NetworkServer.Administrator.Client.ViewModels.ComplexData
{
    /// <summary>
    /// Provides a mechanism to restore TreeView selection state.
    /// </summary>
    /// <remarks>
    /// Tree view selection state cannot be persisted on the visual node directly, as the visual node is
    /// regenerated multiple times as the tree grows. Therefore, the original state needs to be mapped to
    /// an item that remains alive between tree regenerations. One way to do this is to store a reference
    /// to the expansion state within the view-model *above* the tree.
    /// </remarks>
    public class DirectoryNodeMemento
    {
        /// <summary>
        /// The value is fixed at construction, so a node whose expansion changes needs a new
        /// memento rather than an update to this one.
        /// </summary>
        public bool Expanded
        {
            get;
            private set;
        }

        public DirectoryNodeMemento(bool expanded)
        {
            this.Expanded = expanded;
        }
    }
}
