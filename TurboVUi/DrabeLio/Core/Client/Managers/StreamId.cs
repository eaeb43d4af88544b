/*
 * Map key for an incoming audio stream. Only the audio ID takes part in equality and hashing, so
 * the call type never changes which entry a lookup finds.
 */
using System;
using TurboVUi;

namespace DrabeLio.Core.Client.Managers
{
    //---------------------------------------------------------------------------------------------
    // StreamId
    //---------------------------------------------------------------------------------------------
    public class StreamId
    {
        public AudioID audioId;
        public CallType callType;
        public StreamId(AudioID audioId, CallType callType)
        {
            this.audioId = audioId;
            this.callType = callType;
        }//ctor
        public override int GetHashCode()
        {
            return audioId == null ? 0 : audioId.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            StreamId other = obj as StreamId;
            // Returns false when either side lacks an audio ID, even if both sides lack one.
            if (other != null && audioId != null && audioId.Equals(other.audioId))
                return true;

            return false;
        }
    }//StreamId
}
