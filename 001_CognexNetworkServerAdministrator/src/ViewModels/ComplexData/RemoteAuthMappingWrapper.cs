using System;
using System.Linq;
using Cognex.NetworkServer.ServiceBase.Internal;
using GalaSoft.MvvmLight;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels.ComplexData
{
    /// <summary>
    /// A wrapper around a RemoteAuthMapping to provide property change notification.
    /// </summary>
    public class RemoteAuthMappingWrapper : ObservableObject
    {
        /// <summary>
        /// The internal mapping (from <see cref="ServiceBase.Internal"/>).
        /// </summary>
        private readonly RemoteAuthMapping _internalMapping;

        /// <summary>
        /// Creates a new empty wrapper.
        /// </summary>
        public RemoteAuthMappingWrapper() : this(new RemoteAuthMapping())
        {
        }

        /// <summary>
        /// Create a new wrapper from an existing RemoteAuthMapping.
        /// </summary>
        /// <param name="mapping">The mapping to wrap.</param>
        public RemoteAuthMappingWrapper(RemoteAuthMapping mapping)
        {
            // Every setter writes straight through to this instance, so whoever holds the mapping
            // sees the edits without a copy step.
            _internalMapping = mapping;
        }

        /// <summary>
        /// Gets or sets the domain.
        /// </summary>
        public string Domain
        {
            get
            {
                return _internalMapping.Domain;
            }
            set
            {
                _internalMapping.Domain = value;
                // The name string must match the property name exactly, or bound controls will not
                // refresh.
                RaisePropertyChanged("Domain");
            }
        }

        /// <summary>
        /// Gets or sets the host name.
        /// </summary>
        public string Host
        {
            get
            {
                return _internalMapping.Host;
            }
            set
            {
                _internalMapping.Host = value;
                RaisePropertyChanged("Host");
            }
        }

        /// <summary>
        /// Gets or sets the host port.
        /// </summary>
        public Int32 Port
        {
            get
            {
                return _internalMapping.Port;
            }
            set
            {
                _internalMapping.Port = value;
                // The notification is raised even when the new port equals the old one, so
                // listeners may see repeated changes.
                RaisePropertyChanged("Port");
            }
        }

        /// <summary>
        /// Gets the wrapped mapping.
        /// </summary>
        public RemoteAuthMapping InternalMapping()
        {
            // This returns the live mapping rather than a copy, so changes made to it bypass this
            // wrapper and raise no notification.
            return _internalMapping;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // A list that displays wrappers without a template shows only the domain, so two
            // mappings with the same domain look identical.
            return Domain;
        }
    }
}
