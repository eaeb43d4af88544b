// Part of the gateway stand-in (see GatewayServer.cs): history queries and replay of kept calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DrabeLio.Core.IO.MessageDispatcher;
using TurboVUi;

namespace TurboVUiGateway
{
    public partial class GatewayServer
    {
        private void RegisterHistory()
        {
            listener.RegisterObject<QueryHistoryMsg>(OnQueryHistory, false);
            listener.RegisterObject<HistoryAudioFileStartMsg>(OnHistoryAudioFileStart, false);
            listener.RegisterObject<HistoryAudioFileStopMsg>(OnHistoryAudioFileStop, false);
        }

        /// <summary>
        /// A call that ended goes out to every client as a live history event.
        /// </summary>
        partial void CallKept(CallRecord call)
        {
            foreach (ClientSession session in LoggedIn().Where(s => s.Welcomed))
                Send(session, new GWAudioHistoryEvent { timestamp = call.Start, user = Seen(session, call.From), toUser = Seen(session, call.To), audio_dir = AUDIOEVENT_DIR.AUDIODIR_FROM, event_elaps = call.End - call.Start });
        }

        /// <summary>
        /// A user in a client's copy of a history event: marked as a client only when it is that
        /// client itself, which is how the client tells its own events from the others'.
        /// </summary>
        private static User Seen(ClientSession session, User user)
        {
            if (user == null) return null;
            User seen = user.Clone();
            seen.isClient = user.Equals(session.User);
            return seen;
        }

        private static GWAudioHistoryEventV2 AudioEvent(ClientSession session, CallRecord call)
        {
            return new GWAudioHistoryEventV2 { timestamp = call.Start, user = Seen(session, call.From), toUser = Seen(session, call.To), audio_dir = AUDIOEVENT_DIR.AUDIODIR_FROM, event_elaps = call.End - call.Start, audio_id = call.AudioId };
        }

        private static GWTextHistoryEvent TextFor(ClientSession session, GWTextHistoryEvent text)
        {
            return new GWTextHistoryEvent { timestamp = text.timestamp, user = Seen(session, text.user), toUser = Seen(session, text.toUser), text = text.text };
        }

        private static GWEmergencyHistoryEvent EmergencyFor(ClientSession session, GWEmergencyHistoryEvent emergency)
        {
            return new GWEmergencyHistoryEvent { timestamp = emergency.timestamp, user = Seen(session, emergency.user) };
        }

        private bool Involves(ClientSession session, GWTextHistoryEvent text)
        {
            return text.user.Equals(session.User) || session.User.Equals(text.toUser);
        }

        /// <summary>
        /// The newest event of each user, of the kinds the filter names (all when none).
        /// </summary>
        private QueryMostRecentHistoryReply MostRecentHistory(ClientSession session, QueryHistoryFilter filter)
        {
            var reply = new QueryMostRecentHistoryReply();
            if (filter == QueryHistoryFilter.All || filter == QueryHistoryFilter.Audio)
                lock (calls) reply.audio = calls.GroupBy(c => c.From).Select(g => AudioEvent(session, g.OrderBy(c => c.Start).Last())).ToArray();
            if (filter == QueryHistoryFilter.All || filter == QueryHistoryFilter.Text)
                lock (texts) reply.text = texts.Where(t => Involves(session, t))
                    .GroupBy(t => t.user.Equals(session.User) ? t.toUser : t.user).Select(g => TextFor(session, g.OrderBy(t => t.timestamp).Last())).ToArray();
            if (filter == QueryHistoryFilter.All || filter == QueryHistoryFilter.Emergency)
                lock (emergencies) reply.emergency = emergencies.GroupBy(e => e.user).Select(g => EmergencyFor(session, g.OrderBy(e => e.timestamp).Last())).ToArray();
            return reply;
        }

        /// <summary>
        /// Up to count events of the user, before start (after it when searching forward), newest
        /// first, of the kinds the filter names; the reply echoes the query.
        /// </summary>
        private void OnQueryHistory(object connection, MessageReceivedArgs<QueryHistoryMsg> args)
        {
            ClientSession session = Session(connection);
            QueryHistoryMsg query = args.Payload;
            Log(connection, "QueryHistoryMsg " + query.user?.ToDisplayString() + " " + query.Filter + (query.searchForward ? " after " : " before ") + query.start.ToString("o") + " x" + query.count);
            Func<DateTime, bool> inRange = t => query.searchForward ? t > query.start : t < query.start;
            Func<User, bool> ofUser = u => query.user == null || query.user.Equals(u);
            var reply = new QueryHistoryReply { user = query.user, start = query.start, searchForward = query.searchForward, Filter = query.Filter };
            var events = new List<GWHistoryEvent>();
            if (session.User != null && (query.Filter == QueryHistoryFilter.All || query.Filter == QueryHistoryFilter.Audio))
                lock (calls) events.AddRange(calls.Where(c => inRange(c.Start) && (ofUser(c.From) || ofUser(c.To))).Select(c => AudioEvent(session, c)));
            if (session.User != null && (query.Filter == QueryHistoryFilter.All || query.Filter == QueryHistoryFilter.Text))
                lock (texts) events.AddRange(texts.Where(t => Involves(session, t) && inRange(t.timestamp) && (ofUser(t.user) || ofUser(t.toUser))).Select(t => TextFor(session, t)));
            if (session.User != null && (query.Filter == QueryHistoryFilter.All || query.Filter == QueryHistoryFilter.Emergency))
                lock (emergencies) events.AddRange(emergencies.Where(e => inRange(e.timestamp) && ofUser(e.user)).Select(e => EmergencyFor(session, e)));
            IEnumerable<GWHistoryEvent> ordered = query.searchForward ? events.OrderBy(e => e.timestamp) : events.OrderByDescending(e => e.timestamp);
            GWHistoryEvent[] page = ordered.Take(Math.Max(0, query.count)).ToArray();
            reply.audio = page.OfType<GWAudioHistoryEventV2>().ToArray();
            reply.text = page.OfType<GWTextHistoryEvent>().ToArray();
            reply.emergency = page.OfType<GWEmergencyHistoryEvent>().ToArray();
            Reply(connection, args, reply);
        }

        /// <summary>
        /// Ends the replay where it is; the client has paused it already.
        /// </summary>
        private void OnHistoryAudioFileStop(object connection, MessageReceivedArgs<HistoryAudioFileStopMsg> args)
        {
            Log(connection, "HistoryAudioFileStopMsg");
            Session(connection).Replay = null;
        }

        /// <summary>
        /// Plays a kept call back from the position asked (0 to 1), a recorded buffer at a time at
        /// the pace it was recorded, then reports the player idle. A stop or a new start ends it.
        /// </summary>
        private void OnHistoryAudioFileStart(object connection, MessageReceivedArgs<HistoryAudioFileStartMsg> args)
        {
            ClientSession session = Session(connection);
            HistoryAudioFileStartMsg start = args.Payload;
            CallRecord call;
            lock (calls) call = calls.LastOrDefault(c => c.AudioId.Equals(start.aid));
            Log(connection, "HistoryAudioFileStartMsg " + start.aid + " at " + start.position + (call == null ? " (unknown call)" : ""));
            if (session.User == null || call == null) return;
            object replay = new object();
            session.Replay = replay;
            new Thread(() =>
            {
                Send(session, new HistoryAudioFileStateChangeMsg { audioFormat = call.Format, audioId = call.AudioId, state = FILESTREAMERSTATE.FST_PLAYING });
                int count = call.Data.Count;
                for (int i = (int)(Math.Min(1, Math.Max(0, start.position)) * count); i < count && session.Replay == replay; i++)
                {
                    Send(session, new HistoryAudioFileDataMsg { aid = call.AudioId, data = call.Data[i], pos = (i + 1) / (float)count });
                    Thread.Sleep(200);
                }
                if (session.Replay != replay) return;
                session.Replay = null;
                Send(session, new HistoryAudioFileStateChangeMsg { audioFormat = call.Format, audioId = call.AudioId, state = FILESTREAMERSTATE.FST_IDLE });
            }) { IsBackground = true }.Start();
        }
    }
}
