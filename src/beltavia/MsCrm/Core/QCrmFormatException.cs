using System.Reflection;

namespace beltavia.MsCrm.Core
{
    /// <summary>
    /// common exception to throw in case of wrong formats
    /// </summary>
    public class QCrmFormatException : QCrmException
    {
        #region methods
        #region constructors

        /// <summary>
        /// initializes new instance of QCrmFormatException
        /// </summary>
        /// <param name="v_csDescription"></param>
        public QCrmFormatException(string v_csDescription)
            : base(QCrmErrorMessages.InvalidDataFormat, v_csDescription, ErrorTypes.InvalidDataFormat)
        { }

        /// <summary>
        /// initializes new instance of QCrmFormatException with the method where the error occurred
        /// </summary>
        /// <param name="v_csDescription"></param>
        /// <param name="method"></param>
        public QCrmFormatException(string v_csDescription, MethodBase method)
            : base(QCrmErrorMessages.InvalidDataFormat, string.Format("{0} at {1}.{2}()", v_csDescription, method.ReflectedType.FullName, method.Name), ErrorTypes.InvalidDataFormat)
        { }

        #endregion
        #endregion

    }
}
