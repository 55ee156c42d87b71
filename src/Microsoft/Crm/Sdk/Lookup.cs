/*
 * Refers to a record by type name and Guid, and has equality that also takes the null flags into
 * account.
 */
namespace Microsoft.Crm.Sdk {
    using System;
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class Lookup : CrmReference {
        public Lookup() {
        }

        public Lookup(string type, Guid value) {
            this.type = type;
            Value = value;
        }

        public static Lookup Null {
            get { return new Lookup() { IsNull = true, IsNullSpecified = true }; }
        }

        /// <summary>
        /// Two lookups are equal only when both null flags and Value match, and the type string is
        /// not compared, so ("account", g) equals ("contact", g). Hashing on Value alone stays
        /// consistent, because equal lookups always share their Value.
        /// </summary>
        public override bool Equals(object obj) {
            Lookup look = obj as Lookup;
            if (look == null)
                return false;
            if (this.IsNull != look.IsNull || this.IsNullSpecified != look.IsNullSpecified)
                return false;

            return this.Value.Equals(look.Value);
        }

        public override int GetHashCode() {
            return Value.GetHashCode();
        }
    }
}
