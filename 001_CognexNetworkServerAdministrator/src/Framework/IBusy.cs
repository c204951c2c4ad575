namespace Cognex.NetworkServer.Administrator.Client.Framework
{
    // Interface to indicate a ViewModel is busy
    public interface IBusy
    {
        /// <summary>
        /// Setter is public so service helpers can clear the flag on the owner's behalf.
        /// </summary>
        bool IsBusy { get; set; }
    }
}
