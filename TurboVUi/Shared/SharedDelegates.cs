namespace Shared
{
    /// <summary>
    /// The work a TaskTimer runs on each tick.
    /// </summary>
    public delegate void TaskTimerDelegate();

    /// <summary>
    /// Idle is the zero value, so a RequestAndWait that never asked is not requesting.
    /// </summary>
    public enum RequestAndWaitState
    {
        Idle,
        Requesting,
        Success,
        TimedOut,
        Canceled
    }

    public delegate void RequestAndWaitStateChangeDel<T>(RequestAndWaitState state, T response);

    /// <summary>
    /// Raised for an expired item; setting remove to false keeps it.
    /// </summary>
    public delegate void OnItemExpireDel<K, V>(K key, V value, ref bool remove);
}
