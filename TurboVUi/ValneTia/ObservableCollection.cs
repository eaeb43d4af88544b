namespace ValneTia
{
    /// <summary>
    /// One handler reports Add, Remove and Clear; check operation before using item.
    /// </summary>
    public delegate void ListOperationHandler<T>(ObservableList<T> list, ListOp operation, T item);

    public enum ListOp
    {
        Add,
        Remove,
        Clear,
    }

    /// <summary>
    /// Precise is the high-accuracy request under the name the location manager reads.
    /// </summary>
    public enum LocationPrecision
    {
        Default,
        High,
        Low,
        Best,
        BestForNavigation,
        Tactical,
        Precise = BestForNavigation,
    }
}
