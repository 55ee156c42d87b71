/*
 * Builds the error text for a missing configuration entry, and flattens an exception chain into
 * one string.
 */
using System;
using System.Text;
using beltavia.Common;

namespace beltavia.MsCrm.Core
{
    /// <summary>
    /// A required element or attribute of the configuration file is missing (code 513).
    /// </summary>
    public class QCrmConfigurationException : QCrmException
    {
        public QCrmConfigurationException(string element)
            : base(string.Format(QCrmErrorMessages.ConfigElementNotFoundF, element), String.Empty, 513)
        { }

        public QCrmConfigurationException(string element, string attribute, bool isAttribute)
            : base(string.Format(QCrmErrorMessages.ConfigElementNotFoundF, isAttribute ? element + "/@" + attribute : element + "/" + attribute), String.Empty, 513)
        { }
    }

    /// <summary>
    /// Text of an exception and its inner exceptions for logs and error results.
    /// </summary>
    public static class QCrmExceptionInfoFormatter
    {
        public static string Get(Exception ex)
        {
            return Get(ex, false);
        }

        /// <summary>
        /// Walks from the outermost exception inward, joining messages with " ---&gt; " and
        /// appending a QGenericException's Details in parentheses. Outer "A" over inner "B",
        /// without stack traces, gives "A ---&gt; B", and a null exception gives an empty string.
        /// </summary>
        public static string Get(Exception ex, bool withoutStackTrace)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ---> ");
                }
                sb.Append(e.Message);
                QGenericException qex = e as QGenericException;
                if (qex != null && !string.IsNullOrEmpty(qex.Details))
                {
                    sb.AppendFormat(" ({0})", qex.Details);
                }
                // An exception that was never thrown has no stack trace, so nothing is added for
                // it.
                if (!withoutStackTrace && !string.IsNullOrEmpty(e.StackTrace))
                {
                    sb.Append(Environment.NewLine).Append(e.StackTrace);
                }
            }
            return sb.ToString();
        }
    }

    public partial class QCrmLicenseValidationException
    {
        public enum ID : ushort
        {
            ApplicationVersion = 4609,
            MsCrm = 4610,
            ModuleDisabled = 4611
        }
    }
}
