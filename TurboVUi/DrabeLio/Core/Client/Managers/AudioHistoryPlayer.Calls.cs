using System.Collections.Generic;
using DrabeLio.Core.IO.MessageDispatcher;

namespace DrabeLio.Core.Client.Managers
{
    public partial class AudioHistoryPlayer
    {
        private readonly Dictionary<string, TurboVUi.AudioID> callsById = new Dictionary<string, TurboVUi.AudioID>();
        private readonly Dictionary<TurboVUi.User, string> lastCallIds = new Dictionary<TurboVUi.User, string>();

        /// <summary>
        /// The id of the last call heard from user, which GetAudioByCallId turns back into the
        /// stream to replay; null when none was heard.
        /// </summary>
        public string GetLastCallId(TurboVUi.User user)
        {
            lock (callsById)
            {
                string callId;
                return user != null && lastCallIds.TryGetValue(user, out callId) ? callId : null;
            }
        }

        /// <summary>
        /// The stream of a call heard since login; null for an unknown id.
        /// </summary>
        public TurboVUi.AudioID GetAudioByCallId(string callId)
        {
            lock (callsById)
            {
                TurboVUi.AudioID audioId;
                return callId != null && callsById.TryGetValue(callId, out audioId) ? audioId : null;
            }
        }

        void connection_AudioStreamBegin(object connection, MessageReceivedArgs<TurboVUi.AudioStreamBeginMsg> args)
        {
            TurboVUi.AudioStreamBeginMsg begin = args.Payload;
            if (begin.aid == null || begin.fromUser == null) return;
            lock (callsById)
            {
                string callId = begin.aid.ToString();
                callsById[callId] = begin.aid;
                lastCallIds[begin.fromUser] = callId;
            }
        }
    }
}
