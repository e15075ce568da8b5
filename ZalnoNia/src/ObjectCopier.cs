/*
 * Makes a deep copy of an object by binary-serializing it into a memory stream and deserializing a
 * new instance from the same bytes.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Runtime.Serialization;

namespace ZalnoNia
{
    public static class ObjectCopier
    {
        public static T Clone<T>(T source)
        {
            // The check runs before the null test, so a null of a non-serializable type still
            // throws.
            if (!typeof(T).IsSerializable)
                throw new ArgumentException("The type must be serializable.", "source");

            if (Object.ReferenceEquals(source, null))
                return default(T);

            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                // Rewinding is needed because Serialize leaves the position at the end, where
                // Deserialize would find nothing to read.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
