namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    using Cognex.NetworkServer.ServiceBase.Internal;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// Defines what type a device type is.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// A single device.
        /// </summary>
        Device,
        /// <summary>
        /// A group of devices.
        /// </summary>
        DeviceGroup,
        /// <summary>
        /// A product entry, distinct from individual devices and groups.
        /// </summary>
        Product
    }
}
