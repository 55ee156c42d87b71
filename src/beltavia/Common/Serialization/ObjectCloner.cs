using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace beltavia.Common.Serialization
{
    /// <summary>
    /// The object cloner.
    /// </summary>
    public static class ObjectCloner
    {
        /// <summary>
        /// Clone the object of type T.
        /// </summary>
        /// <typeparam name="T">The type parameter.</typeparam>
        /// <param name="obj">The object to clone.</param>
        /// <returns>Returns a cloned object</returns>
        public static T Clone<T>(T obj)
        {
            // Create the serializer.
            var formatter = new BinaryFormatter();

            // Create the memory stream.
            var stream = new MemoryStream();

            // Serialize the object into the memory stream.
            formatter.Serialize(stream, obj);

            // Rewind the stream pointer so the deserializer will start with the first byte.
            stream.Position = 0;

            // Deserialize the object from the memory stream.
            return (T)formatter.Deserialize(stream);
        }
    }
}
