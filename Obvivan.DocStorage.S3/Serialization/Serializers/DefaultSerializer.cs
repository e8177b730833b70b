/*
 * Converts objects to and from in-memory streams. Streams pass through as copied bytes and
 * anything else goes through BinaryFormatter, with reading limited by a nested binder to the types
 * reachable from the requested one.
 */
using Obvivan.DocStorage.S3.Serialization.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Obvivan.DocStorage.S3.Serialization.Serializers
{
    public class DefaultSerializer : IObjectSerializer
    {
        public Stream Serialize(object item)
        {
            var result = new MemoryStream();

            // A stream is copied from its current position rather than its start, and the caller's
            // stream is left at its end.
            if (item is Stream) //already a stream. just copy it
                (item as Stream).CopyTo(result);
            else //need to serialize
            {
                var bf = new BinaryFormatter();
                bf.Serialize(result, item);
            }

            result.Position = 0; //make it read to read
            return result;
        }

        public T Deserialize<T>(Stream item)
        {
            // Copying first gives a rewindable stream that does not depend on the source stream's
            // position.
            var result = new MemoryStream();
            item.CopyTo(result);
            result.Position = 0; //reset position

            if (typeof(Stream).IsAssignableFrom(typeof(T))) //just return the memorystream since someone wants a stream
                return (T)(object)result;

            // The binder is built per call from T, so the allowed types come only from the
            // requested type.
            var bf = new BinaryFormatter { Binder = new ExpectedTypesBinder(typeof(T)) };
            return (T)bf.Deserialize(result);
        }

        /// <summary>
        /// Binds only the requested type and the types its serialized fields are declared with, so
        /// the stored bytes can't make the formatter create any other type.
        /// </summary>
        private class ExpectedTypesBinder : SerializationBinder
        {
            private readonly HashSet<Type> _expected = new HashSet<Type>();

            public ExpectedTypesBinder(Type type)
            {
                Expect(type);
            }

            private void Expect(Type type)
            {
                // Add returns false for a type already seen, which ends recursion on
                // self-referencing types such as a node with a field of its own type.
                if (type == null || !_expected.Add(type))
                    return;
                Expect(type.GetElementType());
                foreach (var argument in type.GetGenericArguments())
                    Expect(argument);
                // DeclaredOnly on each base type picks up private fields of base classes, and
                // NonSerialized fields are skipped.
                for (var declaring = type; declaring != null; declaring = declaring.BaseType)
                    foreach (var field in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.IsNotSerialized)
                            Expect(field.FieldType);
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the full type name is compared and assemblyName is ignored.
                var type = _expected.FirstOrDefault(x => x.FullName == typeName);
                if (type == null)
                    throw new SerializationException("The stored type " + typeName + " isn't the requested one");
                return type;
            }
        }
    }
}
