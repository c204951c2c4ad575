using Cognex.CogNode.Data;

namespace Cognex.CogNode.Services
{
    /// <summary>
    /// GET on node Uri + "/Info" returns its CogNodeInfo. It is not the node Uri itself, because a
    /// custom service with an empty name already listens there.
    /// </summary>
    internal class InfoServiceImpl : CogWebServiceHost<Info>
    {
        public InfoServiceImpl(CogNodeInfo info)
            : base(new Info(info))
        {
        }

        protected override void AddEndPoints()
        {
            _serviceHost.AddServiceEndpoint(typeof(IInfo), _binding, _cogNodeInfo.Uri + @"/Info");
        }
    }
}
