namespace Cognex.NetworkServer.Administrator.Client.Helpers
{
    using GalaSoft.MvvmLight.Command;

    /// <summary>
	/// Common interface for implementing discardable view models.  This interface allows for polymorphic 
	/// discard operations, but automatically exposes the base functionality via commands using the 
	/// MVVM pattern.
    /// </summary>
    public interface IDiscardable
    {
        /// <summary>
        /// Commands are settable so each implementer can bind them to its own apply and discard
        /// logic.
        /// </summary>
        RelayCommand ApplyChangesCommand { get; set; }
        RelayCommand DiscardChangesCommand { get; set; }
        /// <summary>
        /// Tracks unsaved edits, which the apply and discard operations act on.
        /// </summary>
        bool IsDirty { get; set; }

        void DiscardChanges();
        void ApplyChanges();        
    }
}
