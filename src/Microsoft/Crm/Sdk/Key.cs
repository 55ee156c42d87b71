/*
 * Wraps a Guid that is serialized as element text, and compares keys by that Guid alone.
 */
namespace Microsoft.Crm.Sdk
{
    using System;
    using System.Xml.Serialization;


    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class Key
    {
        private System.Guid valueField;

        public Key()
        {
        }

        public Key(Guid value)
        {
            Value = value;
        }

        /// <summary>
        /// Any Key, a subclass included, that holds the same Guid is equal, and GetHashCode uses
        /// that same Guid, so equal keys hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            Key key = obj as Key;
            if (key == null)
                return false;

            return Value.Equals(key.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Returns a new Key holding Guid.Empty on each read, so it equals any default-constructed
        /// Key, whose Value is also Guid.Empty.
        /// </summary>
        public static Key Null
        {
            get { return new Key(Guid.Empty); }
        }

        [System.Xml.Serialization.XmlTextAttribute()]
        public System.Guid Value
        {
            get { return this.valueField; }
            set { this.valueField = value; }
        }
    }
}
