namespace Cognex.NetworkServer.Manager
{
    /// <summary>
    /// A page of the manager.
    /// </summary>
    public abstract class BasePresenter
    {
        /// <summary>
        /// Shared by every page.
        /// </summary>
        public static CertInfo Cert { get; } = new CertInfo();

        public abstract ConfigurationStep ThisStep { get; }

        public abstract bool IsEnabled { get; }

        public abstract void UpdateControls();
    }
}
