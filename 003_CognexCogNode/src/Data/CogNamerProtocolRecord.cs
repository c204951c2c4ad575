using System.Runtime.Serialization;

namespace Cognex.CogNode.Data
{
    /// <summary>
    /// Protocol record of the advertiser contract (IAdvertiser); nothing in this program sends one.
    /// </summary>
    [DataContract]
    public class CogNamerProtocolRecord
    {
    }
}
