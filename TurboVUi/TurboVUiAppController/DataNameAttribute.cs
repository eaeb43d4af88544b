/*
 * Declares a display-name attribute for classes and properties, which refuses a null or empty
 * name, and an immutable rectangle whose float position and size are set once in its constructor.
 */
using System;

namespace TurboVUiAppController
{
    /// <summary>
    /// Indicates display name on client UI
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class DataNameAttribute : Attribute
    {
        public string Name { get; private set; }

        public DataNameAttribute(string name)
        {
            // An empty name is refused too, with the same exception type.
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            this.Name = name;
        }
    }

    public class KeyboardRect
    {
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }

        public KeyboardRect(float x, float y, float width, float height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }
    }
}
