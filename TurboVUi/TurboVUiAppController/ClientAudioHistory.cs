/*
 * Sends audio history queries over the client connection and blocks the caller until the matching
 * reply handler stores the reply and signals a ManualResetEvent, or until 2 seconds pass. Each
 * query kind has its own reply field and event, filled by the handler registered in the
 * constructor. Replies are sorted newest first and passed through
 * LimitAudioHistoryListRemoveDuplicates, so callers get at most count entries. A timeout yields an
 * empty list.
 */
using DrabeLio.Core.Client;
using DrabeLio.Core.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TurboVUi;

namespace TurboVUiAppController
{
    /// <summary>
    /// Queries the TurboVUi gateway's audio history
    /// </summary>
    public class ClientAudioHistory
    {
        private ClientController client;
        /// <summary>
        /// Set by OnQueryHistoryReply once replyMsg holds an audio reply; reset before each query.
        /// </summary>
        private readonly ManualResetEvent queryReplyEvent = new ManualResetEvent(false);
        private QueryHistoryReply replyMsg = null;
        private readonly ManualResetEvent queryMostRecentReplyEvent = new ManualResetEvent(false);
        private QueryMostRecentHistoryReply replyMostRecentMsg = null;
        public ClientAudioHistory(ClientController client)
        {
            this.client = client;
            this.client.Connection.RegisterObject<QueryHistoryReply>(this.OnQueryHistoryReply);
            this.client.Connection.RegisterObject<QueryMostRecentHistoryReply>(this.OnQueryMostRecentHistoryReply);
        }

        public List<GWAudioHistoryEventV2> GetLastAudioList(TurboVUi.User user, int count)
        {
            if (sendLastAudio(user))
            {
                if (replyMsg != null)
                {
                    List<GWAudioHistoryEventV2> UnFilteredList = replyMsg.audio.OrderByDescending(a => a.timestamp).ToList();
                    return LimitAudioHistoryListRemoveDuplicates(UnFilteredList, count);
                }
            }
            return new List<GWAudioHistoryEventV2>();
        }

        /// <summary>
        /// Removes only neighbouring entries that share a source user and stream id, so the list
        /// should already be in order. Example with count 3: entries A(u1,s1), B(u1,s1), C(u2,s1),
        /// D(u1,s1) give A, C, D. B matches A and is skipped, D differs from C and is kept, and the
        /// third add ends the loop.
        /// </summary>
        public List<GWAudioHistoryEventV2> LimitAudioHistoryListRemoveDuplicates(List<GWAudioHistoryEventV2> originalList, int count)
        {
            List<GWAudioHistoryEventV2> FilteredList = new List<GWAudioHistoryEventV2>();
            ulong lastUserIdChecked = 0;
            ushort lastStreamIdChecked = 0;
            int Cnt = 0;

            foreach (GWAudioHistoryEventV2 Item in originalList)
            {
                if (Item.audio_id.SourceUserId != lastUserIdChecked || Item.audio_id.SourceStreamId != lastStreamIdChecked)
                {
                    FilteredList.Add(Item);
                    Cnt++;
                    if (Cnt >= count)
                    {
                        break;
                    }
                }
                // Updated for every entry, skipped ones too, so each entry in a run of repeats is
                // compared with the one just before it.
                lastUserIdChecked = Item.audio_id.SourceUserId;
                lastStreamIdChecked = Item.audio_id.SourceStreamId;
            }

            return FilteredList;
        }

        private bool sendLastAudio(TurboVUi.User user)
        {
            QueryHistoryMsg qry = new QueryHistoryMsg(DateTime.MaxValue, user, false, 10);
            qry.Filter = QueryHistoryFilter.Audio;
            // Cleared before sending so that a reply to an earlier query is not taken for this
            // one.
            replyMsg = null;
            queryReplyEvent.Reset();
            client.Connection.Send(qry);
            // wait for reply for up to 2 seconds
            bool replyReceived = queryReplyEvent.WaitOne(TimeSpan.FromSeconds(2));
            return replyReceived;
        }

        private void OnQueryHistoryReply(object connection, DrabeLio.Core.IO.MessageDispatcher.MessageReceivedArgs<QueryHistoryReply> args)
        {
            var reply = args.Payload;
            // Replies with other filters are ignored so that they don't wake a caller waiting for
            // audio.
            if (reply.Filter == QueryHistoryFilter.Audio)
            {
                replyMsg = reply;
                queryReplyEvent.Set();
            }
        }

        public List<GWAudioHistoryEventV2> GetMostRecentAudioList(int count)
        {
            if (sendMostRecentAudio())
            {
                if (replyMostRecentMsg != null)
                {
                    List<GWAudioHistoryEventV2> UnFilteredList = replyMostRecentMsg.audio.OrderByDescending(a => a.timestamp).ToList();
                    return LimitAudioHistoryListRemoveDuplicates(UnFilteredList, count);
                }
            }
            return new List<GWAudioHistoryEventV2>();
        }

        private bool sendMostRecentAudio()
        {
            QueryMostRecentHistoryMsg qry = new QueryMostRecentHistoryMsg();
            qry.Filter = QueryHistoryFilter.Audio;
            replyMsg = null;
            queryMostRecentReplyEvent.Reset();
            client.Connection.Send(qry);
            // wait for reply for up to 2 seconds
            bool replyReceived = queryMostRecentReplyEvent.WaitOne(TimeSpan.FromSeconds(2));
            return replyReceived;
        }

        private void OnQueryMostRecentHistoryReply(object connection, DrabeLio.Core.IO.MessageDispatcher.MessageReceivedArgs<QueryMostRecentHistoryReply> args)
        {
            var reply = args.Payload;
            // Takes any reply of this type, whatever its filter.
            replyMostRecentMsg = reply;
            queryMostRecentReplyEvent.Set();

        }
    }
}
