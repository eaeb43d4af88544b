/*
 * Deep-copies and compares objects by round-tripping them through BinaryFormatter, and copies
 * public instance fields between objects by matching names through reflection.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Reflection;

namespace Shared
{
    public static class ObjectCloner
    {
        /// <summary>
        /// Perform a deep copy of the object.
        /// </summary>
        /// <typeparam name="T">The type of object being copied.</typeparam>
        /// <param name="source">The object instance to copy.</param>
        /// <returns>The copied object.</returns>
        public static T Clone<T>(T source)
        {
            // A null source returns default(T) without serializing.
            if (!Object.ReferenceEquals(source, null))
            {
                var bytes = GetStreamFromObject(source);
                IFormatter formatter = new BinaryFormatter();
                Object obj = formatter.Deserialize(new MemoryStream(bytes));

                return (T)obj;
            }
            else return default(T);
        }

        /// <summary>
        /// Two objects count as equal only when their serialized bytes match exactly. Two nulls
        /// both serialize to empty arrays and so compare equal.
        /// </summary>
        public static Boolean CompareCopies<T>(T copy1, T copy2)
        {
            byte[] stream1 = GetStreamFromObject<T>(copy1);
            byte[] stream2 = GetStreamFromObject<T>(copy2);
            return ByteArrayCompare(stream1, stream2);
        }

        /// <summary>
        /// A null value gives an empty array. The serializable check is made on the declared type
        /// T, not on the runtime type of obj. ToArray still works after the using block has closed
        /// the MemoryStream.
        /// </summary>
        private static byte[] GetStreamFromObject<T>(T obj)
        {
            // Don't serialize a null object, simply return the default for that object
            MemoryStream stream = new MemoryStream();
            if (obj != null)
            {
                if(typeof(T).IsSerializable == false)
                {
                    throw new ArgumentException("The type must be serializable.", typeof(T).ToString());
                }

                // Create the serializer
                IFormatter formatter = new BinaryFormatter();

                // Write the object to the stream and close the stream.
                using (stream)
                {
                    formatter.Serialize(stream, obj);
                }
            }

            return stream.ToArray();
        }
        /// <summary>
        /// Compares lengths first, then stops at the first differing byte.
        /// </summary>
        private static Boolean ByteArrayCompare(byte[] a1, byte[] a2)
        {
            if (a1.Length != a2.Length)
            {
                return false;
            }

            for (int i = 0; i < a1.Length; i++)
                if (a1[i] != a2[i])
                    return false;

            return true;
        }

        /// <summary>
        /// For each public instance field of src, this sets the field with the same name on dst
        /// when that field is non-static and has the same type. A field that is missing, of a
        /// different type or that fails to copy raises an exception, which the catch swallows, so
        /// only that field is skipped.
        /// </summary>
        public static void CopyFieldsByName(Object src, Object dst)
        {
            Type srcType = src.GetType();
            Type dstType = dst.GetType();

            // Copy public non-static fields
            foreach (FieldInfo srcFld in srcType.GetFields())
            {
                try
                {
                    if (srcFld.IsPublic && !srcFld.IsStatic)
                    {
                        FieldInfo dstFld = dstType.GetField(srcFld.Name);
                        if (!dstFld.IsStatic)
                        {
                            if (dstFld == null)
                                throw new Exception("Field does not exist in dst: " + srcFld.Name);
                            if (dstFld.FieldType != srcFld.FieldType)
                                throw new Exception("Src and dst fields are not the same type: " + srcFld.Name);

                            var srcVal = srcFld.GetValue(src);
                            dstFld.SetValue(dst, srcVal);
                        }
                    }
                }
                catch (Exception) { }
            }

        }
    }
}
