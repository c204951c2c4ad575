/*
 * Holds string names of visual states and state groups: Busy and Idle for busy status, Visible and
 * Hidden for visibility.
 */
namespace Cognex.NetworkServer.Administrator.Client.Controls
{
    // Class to manage the Visual States for our Controls
    internal static class VisualStates 
    {
        public const string StateBusy = "Busy";
        public const string StateIdle = "Idle";
        public const string GroupBusyStatus = "BusyStatusStates";
        public const string StateVisible = "Visible";
        public const string StateHidden = "Hidden";
        public const string GroupVisibility = "VisibilityStates";
    }
}
