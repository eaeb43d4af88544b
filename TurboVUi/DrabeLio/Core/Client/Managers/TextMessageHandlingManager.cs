/*
 * Delegate types for a received ReceiveTextMsg and a sent OnSendTextMsg.
 */
using TurboVUi;
using DrabeLio.Core.IO.MessageDispatcher;

namespace DrabeLio.Core.Client.Managers
{
    public delegate void TextMessageReceivedHandler(ReceiveTextMsg msg);
    public delegate void TextMessageSentHandler(OnSendTextMsg msg);
}
