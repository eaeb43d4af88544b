/*
 * Serializes one object to bytes; deserializing bytes may yield several objects.
 */
namespace ValneTia.IO.Serialization
{
    public interface ISerializer<T>
    {
        byte[] Serialize(T obj);
        T[] Deserialize(byte[] data);
    }
}
