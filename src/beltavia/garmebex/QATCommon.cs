using System;

namespace beltavia.garmebex
{
    /// <summary>
    /// QAT global constants
    /// </summary>
    public abstract class QATCommon
    {
        /// <summary>
        /// Country description length.
        /// </summary>
        public const Int32 COUNTRYLEN = 47;

        /// <summary>
        /// Region description length.
        /// </summary>
        public const Int32 REGIONLEN = 47;

        /// <summary>
        /// Maximum length of message to transfer.
        /// </summary>
        public const Int32 MAXMESSAGELEN = 2047;

    }
}
