namespace TurboVUiForms
{
    public partial class SubscriberTmsItemModel
    {
        /// <summary>
        /// When the latest message came, in local time; empty without one.
        /// </summary>
        string GetMessageDateTime()
        {
            return Message == null ? "" : Message.TextEvent.timestamp.ToLocalTime().ToString("M/d/yyyy h:mm tt");
        }
    }
}
