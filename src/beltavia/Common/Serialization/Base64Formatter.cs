using System.Runtime.Serialization.Formatters.Binary;

namespace beltavia.Common.Serialization
{
    /// <summary>
    /// Serializes and deserializes the object to the base 64 encoded string.
    /// </summary>
    public static class Base64Formatter
    {
        /// <summary>
        /// Deserializes the object from base 64 encoded string.
        /// </summary>
        /// <typeparam name="T">Return type.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns>Returns the deserialized object.</returns>
        public static T Deserialize<T>(string source)
        {
            // Null or empty input yields default(T). This pairs with Serialize returning an empty
            // string for default values: an int 0 goes out as "" and comes back as 0.
            if (string.IsNullOrEmpty(source))
            {
                return default(T);
            }

            System.IO.MemoryStream xmlStream = Convert.Base64StringToStream(source);

            var formatter = new BinaryFormatter();
            // BinaryFormatter restores whatever type the payload names, and the cast throws
            // InvalidCastException when that type is not T.
            return (T)formatter.Deserialize(xmlStream);
        }

        /// <summary>
        /// Serializes the specified object to base 64 encoded string.
        /// </summary>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="opts">Serialization options.</param>
        /// <returns>Serialized object as base 64 encoded string.</returns>
        public static string Serialize<T>(T source, System.Base64FormattingOptions opts)
        {
            // Default values, meaning null for reference types and zero for numbers, produce an
            // empty string instead of a payload.
            if (Equals(source, default(T)))
            {
                return string.Empty;
            }

            // serializes the object 
            var xmlStream = new System.IO.MemoryStream();
            var formatter = new BinaryFormatter();
            // Every type in the object graph must be marked [Serializable], otherwise
            // SerializationException is thrown.
            formatter.Serialize(xmlStream, source);

            // converts the stream
            return Convert.Base64StreamToString(xmlStream, opts);
        }

        /// <summary>
        /// Serializes the specified object to base 64 encoded string.
        /// </summary>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns>Serialized object as base 64 encoded string.</returns>
        public static string Serialize<T>(T source)
        {
            return Serialize(source, System.Base64FormattingOptions.None);
        }
    }
}
