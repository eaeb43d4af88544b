/*
 * Turns objects into bytes and back by reflection. Serialize and Deserialize walk the FieldOrder
 * fields that GetOrderedFields returns. WriteValue and ReadValue pick an encoding from each
 * field's declared type and recurse through WriteFields and ReadFields, with a depth counter, for
 * nested structs and classes. The write and read branches mirror each other one for one, so a type
 * added to one must be added to the other. The read side throws InvalidDataException on a bad
 * count, presence byte, depth or leftover bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace CustomSerializer
{
    /// <summary>
    /// The compact encoding of a message: its [FieldOrder] fields in ascending order, little-endian.
    /// bool/byte 1 byte, short/ushort/char 2, int/uint/float 4, long/ulong/double 8, an enum as its
    /// underlying type, DateTime as Int64 ToBinary, TimeSpan as Int64 ticks, Guid 16 bytes; a string,
    /// byte[], T[] or List&lt;T&gt; as an Int32 count (-1 = null) and then its UTF-8 bytes or elements;
    /// Nullable&lt;T&gt; as a bool and the value; a nested class as a presence byte and its own fields;
    /// a struct as its fields. The declared type decides the encoding.
    /// </summary>
    public static class FieldSerializer
    {
        /// <summary>
        /// Each nested struct or class level adds 1, and a message's own fields sit at depth 1. The
        /// limit also stops an object that refers back to itself from recursing forever on write.
        /// </summary>
        private const int MaxDepth = 32;
        /// <summary>
        /// UTF-8 without a byte-order mark, used both for strings and as the encoding of the reader
        /// and writer.
        /// </summary>
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);
        /// <summary>
        /// Shared by all threads; GetOrderedFields touches it only under its lock.
        /// </summary>
        private static readonly Dictionary<Type, FieldInfo[]> orderedFields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// The tagged public instance fields of type, inherited ones included, in wire order. A
        /// repeated order number throws InvalidOperationException.
        /// </summary>
        public static FieldInfo[] GetOrderedFields(Type type)
        {
            lock (orderedFields)
            {
                FieldInfo[] fields;
                if (orderedFields.TryGetValue(type, out fields)) return fields;
                var tagged = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                    .Select(f => new { Field = f, Attribute = f.GetCustomAttribute<FieldOrderAttribute>(true) })
                    .Where(x => x.Attribute != null).ToList();
                // The check runs before caching, so a type with a repeated number is never stored
                // and throws again on every call.
                var repeated = tagged.GroupBy(x => x.Attribute.Order).FirstOrDefault(g => g.Count() > 1);
                if (repeated != null)
                    throw new InvalidOperationException("FieldOrder(" + repeated.Key + ") is used twice in " + type.FullName);
                // Gaps are allowed: fields with orders 0, 2 and 5 are written one after another,
                // with nothing for the missing numbers.
                fields = tagged.OrderBy(x => x.Attribute.Order).Select(x => x.Field).ToArray();
                orderedFields[type] = fields;
                return fields;
            }
        }

        public static byte[] Serialize(object obj)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Utf8))
            {
                // The top level uses the object's runtime type, and every level below uses the
                // field's declared type; obj must not be null.
                WriteFields(writer, obj, obj.GetType(), 0);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads an object of type from count bytes; a count or nesting that does not fit, or bytes
        /// left over, throw InvalidDataException.
        /// </summary>
        public static object Deserialize(Type type, byte[] data, int offset, int count)
        {
            using (var stream = new MemoryStream(data, offset, count, false))
            using (var reader = new BinaryReader(stream, Utf8))
            {
                object obj = ReadFields(reader, type, 0);
                // Leftover bytes mean the data was for another type: a 4-byte payload read as a
                // message with one ushort leaves 2 bytes unread.
                if (stream.Position != stream.Length)
                    throw new InvalidDataException(type.FullName + ": " + (stream.Length - stream.Position) + " bytes left over");
                return obj;
            }
        }

        public static void WriteString(BinaryWriter writer, string value)
        {
            if (value == null)
            {
                // -1 stands for null and 0 for an empty string, so the two come back distinct.
                writer.Write(-1);
                return;
            }
            byte[] bytes = Utf8.GetBytes(value);
            // The count is in UTF-8 bytes, not characters: "é" writes 2.
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        public static string ReadString(BinaryReader reader)
        {
            int count = ReadCount(reader);
            return count < 0 ? null : Utf8.GetString(reader.ReadBytes(count));
        }

        private static int ReadCount(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            // A count beyond the bytes still unread is rejected before anything is allocated: with
            // 10 bytes left, a count of 1000 throws.
            if (count < -1 || count > reader.BaseStream.Length - reader.BaseStream.Position)
                throw new InvalidDataException("bad count " + count);
            return count;
        }

        private static void WriteFields(BinaryWriter writer, object obj, Type type, int depth)
        {
            if (depth > MaxDepth) throw new InvalidDataException("nesting too deep");
            foreach (FieldInfo field in GetOrderedFields(type))
                WriteValue(writer, field.GetValue(obj), field.FieldType, depth + 1);
        }

        private static object ReadFields(BinaryReader reader, Type type, int depth)
        {
            if (depth > MaxDepth) throw new InvalidDataException("nesting too deep");
            object obj;
            // A parameterless constructor, private ones included, runs if there is one; otherwise
            // the object is made without running any constructor or field initializer.
            try { obj = Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { obj = RuntimeHelpers.GetUninitializedObject(type); }
            foreach (FieldInfo field in GetOrderedFields(type))
                field.SetValue(obj, ReadValue(reader, field.FieldType, depth + 1));
            return obj;
        }

        /// <summary>
        /// A char is written as one UTF-16 code unit in two bytes rather than through the writer's
        /// UTF-8 char encoding, so every char has the same size.
        /// </summary>
        private static void WriteValue(BinaryWriter writer, object value, Type type, int depth)
        {
            // An enum is written as its underlying integer type, so an enum over byte takes one
            // byte and one over int takes four.
            if (type.IsEnum) type = Enum.GetUnderlyingType(type);
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                // A Nullable without a value arrives boxed as null and is written as a false flag
                // alone; otherwise the flag is true and the value follows in the underlying type's
                // encoding.
                writer.Write(value != null);
                if (value != null) WriteValue(writer, value, underlying, depth);
            }
            else if (type == typeof(bool)) writer.Write((bool)value);
            else if (type == typeof(byte)) writer.Write(Convert.ToByte(value));
            else if (type == typeof(sbyte)) writer.Write(Convert.ToSByte(value));
            else if (type == typeof(short)) writer.Write(Convert.ToInt16(value));
            else if (type == typeof(ushort)) writer.Write(Convert.ToUInt16(value));
            else if (type == typeof(char)) writer.Write((ushort)(char)value);
            else if (type == typeof(int)) writer.Write(Convert.ToInt32(value));
            else if (type == typeof(uint)) writer.Write(Convert.ToUInt32(value));
            else if (type == typeof(long)) writer.Write(Convert.ToInt64(value));
            else if (type == typeof(ulong)) writer.Write(Convert.ToUInt64(value));
            else if (type == typeof(float)) writer.Write((float)value);
            else if (type == typeof(double)) writer.Write((double)value);
            else if (type == typeof(string)) WriteString(writer, (string)value);
            else if (type == typeof(DateTime)) writer.Write(((DateTime)value).ToBinary());
            else if (type == typeof(TimeSpan)) writer.Write(((TimeSpan)value).Ticks);
            else if (type == typeof(Guid)) writer.Write(((Guid)value).ToByteArray());
            else if (type == typeof(byte[]))
            {
                var bytes = (byte[])value;
                // Uses the same -1 for null as strings.
                writer.Write(bytes == null ? -1 : bytes.Length);
                if (bytes != null) writer.Write(bytes);
            }
            else if (IsList(type))
            {
                var list = (IList)value;
                writer.Write(list == null ? -1 : list.Count);
                if (list == null) return;
                Type elementType = ElementType(type);
                // Elements use the declared element type, so null elements of a class type get
                // their own presence byte.
                foreach (object element in list) WriteValue(writer, element, elementType, depth);
            }
            else if (type.IsValueType) WriteFields(writer, value, type, depth);
            else
            {
                // Only reference types get a presence byte, 0 for null and 1 otherwise; structs
                // cannot be null and are written as bare fields.
                writer.Write((byte)(value == null ? 0 : 1));
                if (value != null) WriteFields(writer, value, type, depth);
            }
        }

        private static object ReadValue(BinaryReader reader, Type declared, int depth)
        {
            // The declared type is kept so an enum can be rebuilt from its underlying value at the
            // end.
            Type type = declared.IsEnum ? Enum.GetUnderlyingType(declared) : declared;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) return reader.ReadBoolean() ? ReadValue(reader, underlying, depth) : null;

            object value;
            // The primitive branches only set value and fall through to the enum conversion; the
            // others return directly because no enum has those types.
            if (type == typeof(bool)) value = reader.ReadBoolean();
            else if (type == typeof(byte)) value = reader.ReadByte();
            else if (type == typeof(sbyte)) value = reader.ReadSByte();
            else if (type == typeof(short)) value = reader.ReadInt16();
            else if (type == typeof(ushort)) value = reader.ReadUInt16();
            else if (type == typeof(char)) value = (char)reader.ReadUInt16();
            else if (type == typeof(int)) value = reader.ReadInt32();
            else if (type == typeof(uint)) value = reader.ReadUInt32();
            else if (type == typeof(long)) value = reader.ReadInt64();
            else if (type == typeof(ulong)) value = reader.ReadUInt64();
            else if (type == typeof(float)) value = reader.ReadSingle();
            else if (type == typeof(double)) value = reader.ReadDouble();
            else if (type == typeof(string)) return ReadString(reader);
            else if (type == typeof(DateTime)) return DateTime.FromBinary(reader.ReadInt64());
            else if (type == typeof(TimeSpan)) return new TimeSpan(reader.ReadInt64());
            else if (type == typeof(Guid)) return new Guid(reader.ReadBytes(16));
            else if (type == typeof(byte[]))
            {
                int count = ReadCount(reader);
                return count < 0 ? null : reader.ReadBytes(count);
            }
            else if (IsList(type))
            {
                int count = ReadCount(reader);
                if (count < 0) return null;
                Type elementType = ElementType(type);
                // An array is sized from the count up front; a List<T> starts empty and is added
                // to.
                IList list = type.IsArray ? Array.CreateInstance(elementType, count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < count; i++)
                {
                    object element = ReadValue(reader, elementType, depth);
                    if (type.IsArray) list[i] = element; else list.Add(element);
                }
                return list;
            }
            else if (type.IsValueType) return ReadFields(reader, type, depth);
            else
            {
                byte present = reader.ReadByte();
                // Any presence byte other than 0 or 1 means misaligned or corrupt data.
                if (present > 1) throw new InvalidDataException("bad presence byte " + present);
                return present == 0 ? null : ReadFields(reader, type, depth);
            }
            // Enum.ToObject accepts numbers the enum does not define, so such numbers come back
            // unchanged.
            return declared.IsEnum ? Enum.ToObject(declared, value) : value;
        }

        private static bool IsList(Type type)
        {
            // Only arrays and exactly List<T> count as lists. Any other collection class falls to
            // the nested-class branch and is encoded by its own FieldOrder fields.
            return type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>));
        }

        private static Type ElementType(Type type)
        {
            return type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
        }
    }
}
