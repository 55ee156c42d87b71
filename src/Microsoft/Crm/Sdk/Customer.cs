/*
 * Refers to a customer record by type name and Guid, and offers a ready-made explicit null value.
 */
namespace Microsoft.Crm.Sdk {
    using System;
    using System.Xml.Serialization;


    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class Customer : CrmReference {
        public Customer() {
        }

        public Customer(string type, Guid value) {
            this.type = type;
            Value = value;
        }

        /// <summary>
        /// Builds a fresh instance on every read, so callers never share one null object or change
        /// a common one.
        /// </summary>
        public static Customer Null {
            get { return new Customer() { IsNull = true, IsNullSpecified = true }; }
        }
    }
}
