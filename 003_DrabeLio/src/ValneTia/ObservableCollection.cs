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

    public enum LocationPrecision
    {
        Default,
        High,
        Low,
    }
}
