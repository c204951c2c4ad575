/*
 * Lets shared code read and set the CognexUID string on any entity.
 */
using System;


namespace Cognex.NetworkServer.ServiceBase.Internal
{
    public interface IHasCognexUID
    {
        String CognexUID { get; set; }
    }
}
