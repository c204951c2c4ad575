using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using Cognex.Cnx.Net.Implementation;
using Cognex.Cnx.Net.Implementation.Attributes;

namespace Cognex.CogNode.Data
{
    /// <summary>
    /// A Cognex device, such as an In-Sight vision system, DataMan reader, etc.
    /// <para>
    /// Use discovery services to find these devices dynamically. Static services
    /// can be used to list the well-known devices.
    /// </para>
    /// </summary>
    [DataContract]
    public class CogNamerDevice
    {
        /// <summary>
        /// A human readable description of the connected host.
        /// </summary>
        [DataMember]
        public string Description;

        /// <summary>
        /// Network host name
        /// </summary>
        [DataMember]
        public string HostName;

        /// <summary>
        /// DNS domain name, if applicable
        /// </summary>
        [DataMember]
        public string DomainName;

        /// <summary>
        /// The device's IP address, e.g. <c>172.16.202.1</c>
        /// </summary>
        public IPAddress IPAddress;

        /// <summary>
        /// The device's IP address, e.g. <c>172.16.202.1</c>, exposed as string type
        /// for talking to the Javascript side
        /// </summary>
        [DataMember]
        public string IPAddressString;

        /// <summary>
        /// Local interface that initiated the host discovery
        /// </summary>
        public IPAddress LocalInterface;

        /// <summary>
        /// IP address string of local interface that initiated the host discovery
        /// </summary>
        [DataMember]
        public string LocalInterfaceString;

        /// <summary>
        /// The device's MAC address, e.g. <c>11-22-33-44-55-66</c>
        /// </summary>
        [DataMember]
        public string MACAddress;

        /// <summary>
        /// The device's model number, e.g. <c>VP700</c>
        /// </summary>
        [DataMember]
        public string ModelNumber;

        /// <summary>
        /// The device's serial number
        /// </summary>
        public string SerialNumber;

        /// <summary>
        /// DeviceType
        /// </summary>
        public DeviceType Type;

        /// <summary>
        /// Device version 
        /// </summary>
        public Version Version;

        /// <summary>
        /// Device version as string, used for talking to Javascript
        /// </summary>
        [DataMember]
        public string VersionString;

        /// <summary>
        /// List of available protocols and corresponding network ports
        /// </summary>
        public Dictionary<string, int> Protocols;

        /// <summary>
        /// A list of the well-known devices.
        /// </summary>
        public enum DeviceType
        {
            /// <summary>
            /// Special value used to find any device in discovery.
            /// </summary>
            Any = 0,

            /// <summary>
            /// DataMan 200 Series Barcode Reader
            /// </summary>
            DataMan200Series = (0x5 << 8) | (0x1),

            /// <summary>
            /// DataMan 300 Series Barcode Reader
            /// </summary>
            DataMan300Series = (0x5 << 8) | (0x6),

            /// <summary>
            /// DataMan 8100 Barcode Reader, Ethernet
            /// </summary>
            DataMan8100Ethernet = (0x5 << 8) | (0x2),

            /// <summary>
            /// DataMan 8100 Barcode Reader, WiFi
            /// </summary>
            DataMan8100WiFi = (0x5 << 8) | (0x3),

            /// <summary>
            /// DataMan 8500 Barcode Reader, Ethernet
            /// </summary>
            DataMan8500Ethernet = (0x5 << 8) | (0x4),

            /// <summary>
            /// DataMan 8500 Barcode Reader, WiFi
            /// </summary>
            DataMan8500WiFi = (0x5 << 8) | (0x5),

            /// <summary>
            /// DataMan parent type for the family.
            /// </summary>
            DataManAny = (0x5 << 8),

            /// <summary>
            /// In-Sight 1700 Series Wafer Reader
            /// </summary>
            /// <remarks>Don't change because this value gets sent as number over JSON</remarks>
            InSight1700SeriesWaferReader = (0x1 << 8) | (0x3),

            /// <summary>
            /// In-Sight 3400 Vision Sensor
            /// </summary>
            /// <remarks>Don't change because this value gets sent as number over JSON</remarks>
            InSight3400 = (0x1 << 8) | (0x2),

            /// <summary>
            /// In-Sight 5000 Series Vision Sensor
            /// </summary>
            /// <remarks>Don't change because this value gets sent as number over JSON</remarks>
            InSight5000Series = (0x1 << 8) | (0x1),

            /// <summary>
            /// InSight parent type for the family.
            /// </summary>
            /// <remarks>Don't change because this value gets sent as number over JSON</remarks>
            InSightAny = (0x1 << 8),

            /// <summary>
            /// Cognex Software Package InSight Emulator
            /// </summary>
            InSightEmulatorAny = (0x2 << 8),

            /// <summary>
            /// Cognex Software Package InSight Emulator running on PC host
            /// </summary>
            InSightEmulatorPcHost = (0x2 << 8) | (0x1),

            /// <summary>
            /// In-Sight Micro Vision Sensor
            /// </summary>
            /// <remarks>Don't change because this value gets sent as number over JSON</remarks>
            InSightMicroSeries = (0x1 << 8) | (0x4),

            /// <summary>
            /// IO Module family parent type
            /// </summary>
            IOModuleAny = (0x4 << 8),

            /// <summary>
            /// CIO-Micro standard DIN 35-mm rail mount IO Module (24 VDC in/out)
            /// </summary>
            IOModuleCioMicro = (0x4 << 8) | (0x1),

            /// <summary>
            /// CIO-Micro Custom Configurable standard DIN 35-mm rail mount IO Module (24 VDC in/out)
            /// </summary>
            IOModuleCioMicroCC = (0x4 << 8) | (0x2),

            /// <summary>
            /// Type has variable number of bits.  Slash marks separate multiple
            /// parameters: Really Blank/Parameter Type/Subtype
            /// </summary>
            ParentTypeMask = 0xff << 8,

            /// <summary>
            /// SubtypeMask
            /// </summary>
            SubtypeMask = 0xff,

            /// <summary>
            /// VisionView 700 Industrial HMI with 7" Display
            /// </summary>
            VisionView700 = (0x3 << 8) | (0x1),

            /// <summary>
            /// VisionView 700A Industrial HMI with 7" Display
            /// </summary>
            VisionView700A = (0x3 << 8) | (0x4),

            /// <summary>
            /// VisionView family parent type
            /// </summary>
            VisionViewAny = (0x3 << 8),

            /// <summary>
            /// VisionView CE
            /// </summary>
            VisionViewCE = (0x3 << 8) | (0x10),

            /// <summary>
            /// VisionView PC
            /// </summary>
            VisionViewPC = (0x3 << 8) | (0x3),

            /// <summary>
            /// VisionView VGA Industrial Visualization Controller
            /// </summary>
            VisionViewVGA = (0x3 << 8) | (0x2),

            /// <summary>
            /// PC Host Software
            /// </summary>
            PCAny = (0x7 << 8)
        }

        /// <summary>
        /// Builds a serializable copy of a discovered device. The argument must be non-null, and
        /// its IPAddress must be non-null too, because ToString is called on it here.
        /// </summary>
        public static CogNamerDevice FromCnxCogNamerDevice(CnxCogNamerDevice cnxCogNamerDevice)
        {
            // Protocols starts as a fresh dictionary, so the copy never shares its service map
            // with the source device.
            CogNamerDevice dev = new CogNamerDevice
            {
                Protocols = new Dictionary<string, int>(),
                Description = cnxCogNamerDevice.Description,
                HostName = cnxCogNamerDevice.HostName,
                DomainName = cnxCogNamerDevice.DomainName,
                IPAddress = cnxCogNamerDevice.IPAddress,
                IPAddressString = cnxCogNamerDevice.IPAddress.ToString(),
                MACAddress = cnxCogNamerDevice.MacAddress,
                ModelNumber = cnxCogNamerDevice.ModelNumber,
                SerialNumber = cnxCogNamerDevice.SerialNumber,
                Type = (DeviceType) cnxCogNamerDevice.Type,
                Version = cnxCogNamerDevice.Version,
                LocalInterface = cnxCogNamerDevice.LocalInterface,
                LocalInterfaceString = cnxCogNamerDevice.LocalInterfaceString,
                VersionString = cnxCogNamerDevice.VersionString
            };

            // Services are copied entry by entry into the new dictionary. Assigning through the
            // indexer means a repeated key keeps its last port instead of throwing.
            Dictionary<string, int> services = cnxCogNamerDevice.GetServices();
            foreach (KeyValuePair<string, int> keyValuePair in services)
            {
                dev.Protocols[keyValuePair.Key] = keyValuePair.Value;
            }

            return dev;
        }
    }
}
