/*
 * Reports a failed CRM web service call with a fixed message, error code 4865 and the request that
 * caused it. The wrapper constructors pick detail text from the caught exception and keep its own
 * message in InnerErrorMessage. They then hand the request to the main constructor, which keeps a
 * string request as it is and serializes any other object to XML.
 */
using System;
using System.Web.Services.Protocols;
using System.Reflection;

namespace beltavia.MsCrm.Core
{
    public class QCrmWebServiceException : QCrmException
    {
        #region Constants

        private const string c_DefaultMessage = "Unable to process MS CRM web service request.";

        #endregion

        #region Private data members

        /// <summary>
        /// Dump of the request that caused the error.
        /// </summary>
        private readonly string _sRequestDump;

        /// <summary>
        /// Exception.Message for inner exception.
        /// </summary>
        private readonly string _sInnerErrorMessage;

        #endregion

        #region Public Properties

        public string Request
        {
            get
            {
                return _sRequestDump;
            }
        }

        public string InnerErrorMessage
        {
            get
            {
                return _sInnerErrorMessage;
            }
        }

        #endregion

        #region Constructors

        public QCrmWebServiceException(string details, object request)
            : base(c_DefaultMessage, details, 4865)
        {
            if (request == null)
                return;

            // A string request is kept as it is; any other object is serialized to XML, and if
            // serialization throws, the dump stays null.
            if (request is string)
            {
                this._sRequestDump = request.ToString();
                return;
            }

            // Trying to serialize request object
            try
            {
                this._sRequestDump = Common.Serialization.XmlFormatter.Serialize(request);
            }
            catch
            { 
                /* ignoring all errors */
            }
        }

        /// <summary>
        /// Details prefer the nested exception's message when there is one; the outer message is
        /// kept separately in InnerErrorMessage.
        /// </summary>
        public QCrmWebServiceException(InvalidOperationException inner, object request)
            : this(inner.InnerException != null ? inner.InnerException.Message : inner.Message, request)
        {
            this._sInnerErrorMessage = inner.Message;
        }

        /// <summary>
        /// For a SOAP fault, the detail element's inner text becomes the details when a detail
        /// element is present.
        /// </summary>
        public QCrmWebServiceException(SoapException inner, object request)
            : this(inner.Detail != null ? inner.Detail.InnerText : inner.Message, request)
        {
            this._sInnerErrorMessage = inner.Message;
        }

        public QCrmWebServiceException(TargetInvocationException inner, object request)
            : this(inner.InnerException != null ? inner.InnerException.Message : inner.Message, request)
        {
            this._sInnerErrorMessage = inner.Message;
        }

        public QCrmWebServiceException(string details)
            : this(details, null)
        {
        }

        #endregion
    }
}
