/*
 * Persists objects as XML text in key-value stores. Each path opens its own store from the
 * factory, the store is disposed after every call, and the document sits under the single fixed
 * key "key".
 */
using System;
using System.IO;
using System.Xml.Serialization;
namespace TurboVUiAppController
{
    public class XmlDataStorage : IDataStorage
    {
        private readonly IKeyValueStorageFactory factory;

        public XmlDataStorage(IKeyValueStorageFactory factory)
        {
            this.factory = factory;
        }

        public void Write(Object obj, String path)
        {
            using (IKeyValueStorage storage = factory.Open(path))
            {
                // Serializes by the object's runtime type, so a null obj throws here, and Read
                // must ask for a compatible T.
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                var stringwriter = new StringWriter();
                serializer.Serialize(stringwriter, obj);
                String xml = stringwriter.GetStringBuilder().ToString();
                storage.Put("key", xml);
            }
        }

        public T Read<T>(String path)
        {
            using (IKeyValueStorage storage = factory.Open(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));

                string xml = storage.Get("key");
                return (T)serializer.Deserialize(new StringReader(xml));
            }
        }
    }
}
