/*
 * Wraps failures from the QAT library layer in a QCrmException and keeps the library's numeric
 * error code available through QatErrorCode; constructors that take no QATException store
 * 0x80000000 there instead.
 */
using System;
using beltavia.garmebex;

namespace beltavia.MsCrm.Core
{
    public sealed class QCrmQLibException : QCrmException
    {
        #region Data members

        private readonly uint _cuiQatErrorCode;

        #endregion


        public QCrmQLibException(string msg, ushort error, string description)
            : base(msg, description, error)
        {
            _cuiQatErrorCode = 0x80000000;
        }

        public QCrmQLibException(string msg, ushort error, Exception inner)
            : base(msg, inner.Message, error, inner)
        {
            _cuiQatErrorCode = 0x80000000;
        }

        /// <summary>
        /// The description appends the code as eight uppercase hex digits, so a code of 0x1F
        /// appears as "(QAT 0x0000001F)".
        /// </summary>
        public QCrmQLibException(string msg, QATException inner, ushort error)
            : base(msg,
                   string.Format("{0} (QAT 0x{1})", inner.Message, ((uint)inner.ErrorCode).ToString("X8")),
                   error)
        {
            _cuiQatErrorCode = (uint)inner.ErrorCode;
        }

        public QCrmQLibException(string msg, QATException inner)
            : this(msg, inner, 4352)
        {
        }


        #region Public Properties

        public uint QatErrorCode
        {
            get
            {
                return this._cuiQatErrorCode;
            }
        }

        #endregion
    }
}
