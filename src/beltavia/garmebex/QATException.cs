using System;

namespace beltavia.garmebex
{
    /// <summary>
    /// QAT exception class
    /// </summary>
    public class QATException : ApplicationException
    {
        private EQATErrorCode m_iErrorCode;

        /// <summary>
        /// Create an instance of QATException class
        /// </summary>
        /// <param name="v_iErrorCode">The numeric error code.</param>
        /// <param name="v_sMessage">The error message.</param>
        public QATException(UInt32 v_iErrorCode, string v_sMessage)
          : base(v_sMessage)
        {
            // The cast does not check that the number names a member of EQATErrorCode, so an
            // unmatched code is kept without error.
            m_iErrorCode = (EQATErrorCode)v_iErrorCode;
        }

        /// <summary>
        /// Create an instance of QATException class
        /// </summary>
        /// <param name="v_iErrorCode">The error code.</param>
        /// <param name="v_sMessage">The error message.</param>
        public QATException(EQATErrorCode v_iErrorCode, string v_sMessage)
          : base(v_sMessage)
        {
            m_iErrorCode = v_iErrorCode;
        }

        /// <summary>
        /// Error code of nested exception
        /// </summary>
        public EQATErrorCode ErrorCode
        {
            get { return m_iErrorCode; }
        }

    }
}
