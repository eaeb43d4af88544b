/*
 * Generic callback that gets the connection as object plus typed MessageReceivedArgs.
 */
namespace DrabeLio.Core.IO.MessageDispatcher
{
    public delegate void OnReceiveMessageDel<T>(object connection, MessageReceivedArgs<T> args);
}
