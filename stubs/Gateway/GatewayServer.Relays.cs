// Part of the gateway stand-in (see GatewayServer.cs): channels and calls.
using System;
using System.Collections.Generic;
using System.Linq;
using DrabeLio.Core.IO.MessageDispatcher;
using TurboVUi;

namespace TurboVUiGateway
{
    public partial class GatewayServer
    {
        /// <summary>
        /// A call the gateway relayed, kept for the history.
        /// </summary>
        private class CallRecord
        {
            public AudioID AudioId;
            public User From;
            public User To;
            public PCMAudioFormat Format;
            public DateTime Start = DateTime.UtcNow;
            public DateTime End;
            public readonly List<byte[]> Data = new List<byte[]>();
        }

        private readonly List<CallRecord> calls = new List<CallRecord>();
        private ClientSession talker;
        private CallRecord talking;

        /// <summary>
        /// The message families relayed between clients.
        /// </summary>
        private void RegisterRelays()
        {
            listener.RegisterObject<ChannelZoneStateMsg>(OnChannelZoneState, false);
            listener.RegisterObject<RequestToSendAudioMsg>(OnRequestToSendAudio, false);
            listener.RegisterObject<AudioStreamBeginMsg>(OnAudioStreamBegin, false);
            listener.RegisterObject<AudioStreamDataMsg>(OnAudioStreamData, false);
            listener.RegisterObject<AudioStreamEndMsg>(OnAudioStreamEnd, false);
        }

        private IEnumerable<ClientSession> Others(ClientSession session)
        {
            return LoggedIn().Where(s => s.Welcomed && s != session);
        }

        /// <summary>
        /// Who hears a stream: only the addressee's sessions when it is addressed to one user, all
        /// the others when it goes to the channel (no user, or a group).
        /// </summary>
        private IEnumerable<ClientSession> Listeners(ClientSession session, User to)
        {
            bool toOneUser = to != null && !to.IsUnknown && !to.isGroup;
            return Others(session).Where(s => !toOneUser || s.User.Equals(to));
        }

        /// <summary>
        /// A client sets the channel; every client is told the channel now set.
        /// </summary>
        private void OnChannelZoneState(object connection, MessageReceivedArgs<ChannelZoneStateMsg> args)
        {
            Log(connection, "ChannelZoneStateMsg zone " + args.Payload.zone + " channel " + args.Payload.chan);
            Zone requested = config.Zones.FirstOrDefault(z => z.id == args.Payload.zone);
            if (requested == null || !requested.channels.Any(c => c.id == args.Payload.chan)) return;
            zone = args.Payload.zone;
            channel = args.Payload.chan;
            foreach (ClientSession session in LoggedIn().Where(s => s.Welcomed))
                Send(session, new ChannelZoneStateMsg(channel, zone));
        }

        /// <summary>
        /// Granted, with the stream id asked for, when nobody else talks on the gateway.
        /// </summary>
        private void OnRequestToSendAudio(object connection, MessageReceivedArgs<RequestToSendAudioMsg> args)
        {
            ClientSession session = Session(connection);
            RequestToSendAudioMsg request = args.Payload;
            bool granted;
            lock (calls)
            {
                granted = session.User != null && (talker == null || talker == session);
                if (granted) talker = session;
            }
            Log(connection, "RequestToSendAudioMsg " + request.audioId + " -> " + (granted ? "granted" : "refused"));
            Reply(connection, args, new RequestToSendAudioReplyMsg { success = granted, audioId = request.audioId, audioDir = request.dir, toUser = request.target });
        }

        private void OnAudioStreamBegin(object connection, MessageReceivedArgs<AudioStreamBeginMsg> args)
        {
            ClientSession session = Session(connection);
            AudioStreamBeginMsg begin = args.Payload;
            lock (calls)
            {
                if (talker != session) return;
                talking = new CallRecord { AudioId = begin.aid, From = begin.fromUser, To = begin.toUser, Format = begin.audioFormat };
            }
            Log(connection, "AudioStreamBeginMsg " + begin.aid + " (" + begin.audioFormat.compression + ")");
            foreach (ClientSession other in Listeners(session, begin.toUser))
            {
                Send(other, begin);
                Send(other, new CallStatusChangeMsg { dir = CALL_DIRECTION.DIR_TALKING, fromUser = begin.fromUser, toUser = begin.toUser });
            }
        }

        private void OnAudioStreamData(object connection, MessageReceivedArgs<AudioStreamDataMsg> args)
        {
            ClientSession session = Session(connection);
            User to;
            lock (calls)
            {
                if (talker != session || talking == null || !talking.AudioId.Equals(args.Payload.aid)) return;
                talking.Data.Add(args.Payload.data);
                to = talking.To;
            }
            foreach (ClientSession other in Listeners(session, to))
                Send(other, args.Payload);
        }

        private void OnAudioStreamEnd(object connection, MessageReceivedArgs<AudioStreamEndMsg> args)
        {
            ClientSession session = Session(connection);
            Log(connection, "AudioStreamEndMsg " + args.Payload.aid);
            EndCall(session, args.Payload);
        }

        /// <summary>
        /// The talker stops (or leaves): the others hear the end and that nobody talks, and the
        /// call is kept.
        /// </summary>
        private void EndCall(ClientSession session, AudioStreamEndMsg end)
        {
            CallRecord call;
            lock (calls)
            {
                if (talker != session) return;
                talker = null;
                call = talking;
                talking = null;
                if (call != null)
                {
                    call.End = DateTime.UtcNow;
                    calls.Add(call);
                }
            }
            if (call == null) return;
            foreach (ClientSession other in Listeners(session, call.To))
            {
                Send(other, end ?? new AudioStreamEndMsg(call.AudioId));
                Send(other, new CallStatusChangeMsg { dir = CALL_DIRECTION.DIR_NONE, fromUser = call.From, toUser = call.To });
            }
            CallKept(call);
        }

        private void ClientLeft(ClientSession session)
        {
            EndCall(session, null);
        }

        partial void CallKept(CallRecord call);
    }
}
