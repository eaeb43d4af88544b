using System.Linq;
using TurboVUi;

namespace TurboVUiGateway
{
    public partial class GatewayServer
    {
        /// <summary>
        /// The message families relayed between clients (channels, calls, texts, statuses, history).
        /// </summary>
        private void RegisterRelays()
        {
        }

        private void ClientLeft(ClientSession session)
        {
        }

        private QueryMostRecentHistoryReply MostRecentHistory(QueryHistoryFilter filter)
        {
            return new QueryMostRecentHistoryReply();
        }
    }
}
