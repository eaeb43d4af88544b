using System;

namespace CustomSerializer
{
    /// <summary>
    /// Position of a public field in the compact encoding; unique per class, starting at 0, never
    /// reused or reordered. Fields without it are not sent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FieldOrderAttribute : Attribute
    {
        public FieldOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; private set; }
    }
}
