namespace ValneTia.ObjectMapping.ImmutableObjects
{
    /// <summary>
    /// This specifies how to build an object dynamically at runtime
    /// </summary>
    public interface IBuilder
    {
        /// <summary>
        /// Loads all the values from an existing object
        /// </summary>
        void LoadFromObject(object obj);
        /// <summary>
        /// Builds a new object from parameters that were setup
        /// </summary>
        object Build();
    }

    /// <summary>
    /// Integrates 'IDataErrorInfo' usage but attaches to a builder
    /// </summary>
    public interface IBuilderDataErrorInfo
    {

        /// <summary>
        /// Gets an error on the immediate object
        /// </summary>
        string Error { get; }

        /// <summary>
        /// Gets the error on a specific column
        /// </summary>
        string this[string columnName] { get; }
    }

    /// <summary>
    /// This builder binds a specific type instance to the builder
    /// </summary>
    public interface IBuilder<T> : IBuilder
    {
        /// <summary>
        /// Loads all the values from an existing object
        /// </summary>
        void LoadFromObject(T obj);

        /// <summary>
        /// Builds a new object from parameters that were setup
        /// </summary>
        new T Build();
    }
}
