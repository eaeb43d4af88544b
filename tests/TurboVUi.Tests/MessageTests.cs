/*
 * Round-trips every public message class in the TurboVUi namespace through two protocol instances
 * and compares every serialized field. It also checks which password form a login request carries
 * at each gateway version, and how users compare. Fill builds a message by reflection, and Sample
 * picks a value for each field type. AssertSameFields and AssertValue walk the same ordered fields
 * back through nested objects and arrays.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using CustomSerializer;
using DrabeLio.Core.ApplicationModels.PacketStructure;
using DrabeLio.Core.Serialization.TurboVUi_V2;
using Xunit;

namespace TurboVUi.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// Attribute classes and the protocol class itself sit in that namespace but are not
        /// messages, so they are filtered out.
        /// </summary>
        private static readonly Type[] MessageTypes = typeof(LoginRequest).Assembly.GetTypes()
            .Where(t => t.Namespace == "TurboVUi" && t.IsClass && t.IsPublic && !t.IsAbstract && !typeof(Attribute).IsAssignableFrom(t) && t != typeof(TurboVUiProtocol))
            .ToArray();

        [Fact]
        public void EveryMessageTypeComesBackThroughTheProtocolWithEqualFields()
        {
            // A separate receiving instance means decoding must work from the frame alone and
            // cannot draw on the sender instance.
            var sender = new CT_ProtocolV3();
            var receiver = new CT_ProtocolV3();
            ushort uid = 1;
            foreach (Type type in MessageTypes)
            {
                object message = Fill(type, 0);
                byte[] frame = sender.Serialize(new Packet(message, new PacketHeader(uid, CT_BaseHeaderType.CompactSerializer)));

                Packet packet = Assert.Single(receiver.Deserialize(frame));
                // uid++ compares the current value and then moves on, so each message is sent and
                // expected back with its own uid: 1, 2, 3 and so on.
                Assert.Equal(uid++, packet.Header.UniqueID);
                Assert.IsType(type, packet.Payload);
                AssertSameFields(type, message, packet.Payload);
            }
        }

        private static object Fill(Type type, int depth)
        {
            // Passing true lets types with a non-public parameterless constructor be created.
            object obj = Activator.CreateInstance(type, true);
            // Top-level fields are sampled at depth 1, and each nested level goes one deeper.
            foreach (FieldInfo field in FieldSerializer.GetOrderedFields(type))
                field.SetValue(obj, Sample(field.FieldType, depth + 1));
            return obj;
        }

        private static object Sample(Type type, int depth)
        {
            if (type == typeof(string)) return "text " + depth;
            if (type == typeof(bool)) return true;
            if (type == typeof(DateTime)) return new DateTime(2026, 12, 13, 10, 20, 30, DateTimeKind.Utc);
            if (type == typeof(TimeSpan)) return TimeSpan.FromSeconds(3.5);
            if (type == typeof(byte[])) return new byte[] { 1, 2, 3 };
            if (type.IsEnum) return Enum.GetValues(type).Cast<object>().Last();
            // Numbers grow with depth: an int field of the message gets 8, and a field of a nested
            // object gets 9.
            if (type.IsPrimitive) return Convert.ChangeType(7 + depth, type);
            if (type.IsArray)
            {
                var array = Array.CreateInstance(type.GetElementType(), 2);
                // At depth 4 or more the two elements stay null, which stops arrays of nested
                // types from recursing without end.
                if (depth < 4) for (int i = 0; i < 2; i++) array.SetValue(Sample(type.GetElementType(), depth + 1), i);
                return array;
            }
            // Classes are filled at depths 1 to 3, and at depth 4 the value is null. For example,
            // message (depth 0) → nested class (1) → its class field (2) → (3) → null.
            return depth < 4 ? Fill(type, depth) : null;
        }

        private static void AssertSameFields(Type type, object expected, object actual)
        {
            if (expected == null || actual == null)
            {
                // Both sides must be null together, and a null on one side only fails.
                Assert.Equal(expected == null, actual == null);
                return;
            }
            foreach (FieldInfo field in FieldSerializer.GetOrderedFields(type))
            {
                object e = field.GetValue(expected), a = field.GetValue(actual);
                string where = type.Name + "." + field.Name;
                // Arrays other than byte[] are compared element by element after their counts. A
                // byte[] goes to AssertValue, which compares its contents.
                if (field.FieldType.IsArray && field.FieldType != typeof(byte[]) && e != null)
                {
                    var ea = (IList)e;
                    var aa = (IList)a;
                    Assert.True(aa != null && ea.Count == aa.Count, where);
                    for (int i = 0; i < ea.Count; i++) AssertValue(field.FieldType.GetElementType(), ea[i], aa[i], where);
                }
                else AssertValue(field.FieldType, e, a, where);
            }
        }

        private static void AssertValue(Type type, object e, object a, string where)
        {
            // Any other class is compared field by field through AssertSameFields.
            if (type.IsClass && type != typeof(string) && type != typeof(byte[])) AssertSameFields(type, e, a);
            else if (type == typeof(DateTime)) Assert.True(((DateTime)e).Kind == ((DateTime)a).Kind && e.Equals(a), where);
            else Assert.True(Equals(e, a) || (e is byte[] eb && a is byte[] ab && eb.SequenceEqual(ab)), where);
        }

        [Fact]
        public void LoginRequestSendsOnlyTheHashFromMajorVersionEight()
        {
            var v8 = new LoginRequest(LICENSE_TYPE.CLIENT_LICENSE, "ann", "secret", "Android", "phone", new string[0], "0A0B", 8, 0);
            // From major version 8 the plain password is empty and only its SHA-256 hash is set.
            // At version 7 it is the reverse.
            Assert.Equal("", v8.pass);
            Assert.Equal(Shared.SHA256.GetAsciiHash("secret"), v8.SHA256Password);
            Assert.NotEqual("", v8.SHA256Password);

            var v7 = new LoginRequest(LICENSE_TYPE.CLIENT_LICENSE, "ann", "secret", "Android", "phone", new string[0], "0A0B", 7, 0);
            Assert.Equal("secret", v7.pass);
            Assert.Equal("", v7.SHA256Password);
        }

        [Fact]
        public void UsersAreEqualByIdAndGroupWhateverTheirNameAndKind()
        {
            var radio = new User(100, "Truck 1") { isMototrboRadio = true };
            var client = new PCUserEx { id = 100, name = "other", computerUser = "Android" };
            // A radio and a PC client with the same id and no group flag are equal, even though
            // their names and kinds differ. Setting isGroup or changing the id breaks equality.
            Assert.Equal(radio, client);
            Assert.Equal(radio.GetHashCode(), client.GetHashCode());
            Assert.True(radio.IsEqualTo(client));
            Assert.NotEqual(radio, new User(100, "Truck 1") { isGroup = true });
            Assert.NotEqual(radio, new User(101, "Truck 1"));

            User unknown = User.CreateUnknownId();
            Assert.True(unknown.IsUnknown);
            // Each call makes a new unknown user object, not a shared one.
            Assert.NotSame(unknown, User.CreateUnknownId());
            Assert.False(radio.IsUnknown);
            Assert.True(User.CreateAllCall().IsAllCall());
            Assert.False(User.CreateAllCall().IsUnknown);
        }
    }
}
