// Part of the gateway stand-in (see GatewayServer.cs): texts, radio checks, call alerts,
// emergencies and positions.
using System;
using System.Collections.Generic;
using System.Linq;
using DrabeLio.Core.IO.MessageDispatcher;
using TurboVUi;

namespace TurboVUiGateway
{
    public partial class GatewayServer
    {
        private readonly List<GWTextHistoryEvent> texts = new List<GWTextHistoryEvent>();
        private readonly List<GWEmergencyHistoryEvent> emergencies = new List<GWEmergencyHistoryEvent>();

        /// <summary>
        /// Texts, radio checks, call alerts and emergencies.
        /// </summary>
        private void RegisterMessages()
        {
            listener.RegisterObject<SendTextMsg>(OnSendText, false);
            listener.RegisterObject<RemoteCheckRadioMsg>(OnRemoteCheckRadio, false);
            listener.RegisterObject<CallAlertMsg>((c, a) => Log(c, "CallAlertMsg to " + a.Payload.user?.ToDisplayString()), false);
            listener.RegisterObject<EmergencyStateMsg>(OnEmergencyState, false);
            listener.RegisterObject<UpdateMobileGpsInfoMsg>(OnUpdateMobileGpsInfo, false);
        }

        /// <summary>
        /// Keeps the client's position and tells the others, as its current location.
        /// </summary>
        private void OnUpdateMobileGpsInfo(object connection, MessageReceivedArgs<UpdateMobileGpsInfoMsg> args)
        {
            ClientSession session = Session(connection);
            UpdateMobileGpsInfoMsg gps = args.Payload;
            Log(connection, "UpdateMobileGpsInfoMsg " + gps.Status + " " + gps.Lat + "," + gps.Lon + " speed " + gps.Speed);
            if (session.User == null) return;
            session.Gps = new MobileGpsInfo { Status = MobileGpsStatus.CurrentLocation, Lat = gps.Lat, Lon = gps.Lon, Speed = gps.Speed };
            foreach (ClientSession other in Others(session))
                Send(other, Presence(new[] { session }, true));
        }

        /// <summary>
        /// The sender gets the text back as sent, the addressed user's clients get it as received,
        /// and both get it as a history event (each its own copy).
        /// </summary>
        private void OnSendText(object connection, MessageReceivedArgs<SendTextMsg> args)
        {
            ClientSession session = Session(connection);
            SendTextMsg text = args.Payload;
            Log(connection, "SendTextMsg to " + text.to?.ToDisplayString() + ": " + text.text);
            if (session.User == null || text.to == null) return;
            DateTime now = DateTime.UtcNow;
            var kept = new GWTextHistoryEvent { timestamp = now, user = session.User, toUser = text.to, text = text.text };
            lock (texts) texts.Add(kept);
            Send(session, new OnSendTextMsg { fromUser = session.User, toUser = text.to, text = text.text, dateTime = now });
            Send(session, TextFor(session, kept));
            foreach (ClientSession other in LoggedIn().Where(s => s.Welcomed && s != session && s.User.Equals(text.to)))
            {
                Send(other, new ReceiveTextMsg { user = session.User, text = text.text, dateTime = now });
                Send(other, TextFor(other, kept));
            }
        }

        /// <summary>
        /// Ok for a radio of the settings that is available, otherwise not.
        /// </summary>
        private void OnRemoteCheckRadio(object connection, MessageReceivedArgs<RemoteCheckRadioMsg> args)
        {
            User radio = args.Payload.user;
            bool available = radio != null && config.Radios.Any(r => r.Id == radio.id && r.Available);
            Log(connection, "RemoteCheckRadioMsg " + radio?.ToDisplayString() + " -> " + (available ? "available" : "not found"));
            Reply(connection, args, new ServerReplyMsg { reply = available ? SERVER_REPLY.Ok : SERVER_REPLY.Failed });
        }

        /// <summary>
        /// Acknowledged on the request; an emergency that starts reaches the other clients and is
        /// kept.
        /// </summary>
        private void OnEmergencyState(object connection, MessageReceivedArgs<EmergencyStateMsg> args)
        {
            ClientSession session = Session(connection);
            Log(connection, "EmergencyStateMsg " + (args.Payload.enabled ? "on" : "off"));
            Reply(connection, args, new ServerReplyMsg { reply = session.User != null ? SERVER_REPLY.Ok : SERVER_REPLY.Failed });
            if (session.User == null || !args.Payload.enabled) return;
            var kept = new GWEmergencyHistoryEvent { timestamp = DateTime.UtcNow, user = session.User };
            lock (emergencies) emergencies.Add(kept);
            foreach (ClientSession other in Others(session))
            {
                Send(other, new EmergencyReceiveMsg { user = session.User });
                Send(other, new GWEmergencyHistoryEvent { timestamp = kept.timestamp, user = Seen(other, kept.user) });
            }
        }
    }
}
