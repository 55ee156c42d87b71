/*
 * Defines an exception whose error type is always InvalidOperation, plus a table of shared
 * error-message strings used by exceptions and settings readers across the namespace. Names ending
 * in F are string.Format templates with placeholders, filled by callers, as QCrmSqlSettings does
 * with ConfigElementNotFoundF.
 */
using beltavia.Common;

namespace beltavia.MsCrm.Core
{
    public class QCrmInvalidOpException : QCrmException
    {
        /// <summary>
        /// The inner exception is handed to the base so the original cause stays attached; the
        /// two-argument overload passes null here.
        /// </summary>
        public QCrmInvalidOpException(string msg, string description, System.Exception inner)
            : base(msg, description, QCrmException.ErrorTypes.InvalidOperation, inner)
        {
        }

        public QCrmInvalidOpException(string msg, string description)
            : this(msg, description, null)
        {
        }
    }


    /// <summary>
    /// Helper class provides constants that are defining an error messages
    /// </summary>
    public static class QCrmErrorMessages
    {
        /// <summary>
        /// These are static readonly fields, not const, so other assemblies read the text at run
        /// time instead of copying it at compile time.
        /// </summary>
        public static readonly string ArgumentIsNull = "Value of the specific argument can not be null";
        public static readonly string ArgumentIsNotValid = "Value of the specific argument is not valid";
        public static readonly string CannotCreateObjectF = "Can not create '{0}'";
        /// <summary>
        /// Takes two arguments: {0} the object name and {1} its id.
        /// </summary>
        public static readonly string CannotDeleteObjectF = "Can not delete '{0}' (id:{1})";
        public static readonly string CannotRetrieveAccessRightsF = "Can not retrieve access rights for '{0}'";
        public static readonly string CannotRetrieveObjectF = "Can not retrieve '{0}'";
        public static readonly string CannotRetrieveMetadata = "Can not retrieve object's metadata";
        public static readonly string CannotUpdateObjectF = "Can not update '{0}'";
        public static readonly string ConfigElementNotFoundF = "Required configuration element '{0}' not found";
        public static readonly string InvalidAspNetSessionState = "Asp.NET session state is not valid";
        public static readonly string InvalidConfigurationData = "q.address configuration data is not valid";
        public static readonly string InvalidDataFormat = "Data is not in valid format";
        public static readonly string InvalidObjectNameF = "Object name '{0}' is not valid";
        public static readonly string InvalidSessionHandleF = "Session handle '{0}' is not valid";
        public static readonly string InvalidUrlQuery = "Argument of Url's queryis is missed or not valid";
        /// <summary>
        /// Takes one argument naming what is disabled.
        /// </summary>
        public static readonly string ModuleIsDisabledF = "q.address {0} is disabled by the license limitaions";
        public static readonly string ObjectAlreadyInitialized = "Object already initialized";
        public static readonly string ObjectNotInitialized = "Object is not initialized";
        public static readonly string OperationTimeout = "Operation execution timed out";

        /// <summary>
        /// The entries from here on take no arguments; EmptyOrganizationName is thrown by
        /// SettingsManager for a null or empty organization name.
        /// </summary>
        public static readonly string EmptyOrganizationName = "Organization name can not be empty";
        public static readonly string RegistryKeyNotExists = "Specific registry key does not exists";
        public static readonly string ValidationError = "Validation error";
        public static readonly string XmlDocRootIsNull = "DocumentElement of the specific xml document is null";
    }
}
