using System;
using beltavia.Common;

namespace beltavia.MsCrm.Core
{
    /// <summary>
    /// the main exception to throw in case of error usage
    /// </summary>
    public class QCrmException : QGenericException
    {
        #region methods
        #region constructors

        /// <summary>
        /// initializes new instance of QCrmException
        /// </summary>
        /// <param name="v_csMessage"></param>
        /// <param name="v_csDescription"></param>
        /// <param name="v_cResultCode"></param>
        /// <param name="v_oInner"></param>
        public QCrmException(string v_csMessage, string v_csDescription, int v_cResultCode, Exception v_oInner)
            : base(v_csMessage, v_csDescription, v_cResultCode, v_oInner)
        {
            // Only this constructor sets the source from the stack trace; the shorter overloads
            // chain to the base directly and skip it.
            SetSourceByStacktrace();
        }

        /// <summary>
        /// initializes new instance of QCrmException
        /// </summary>
        /// <param name="v_csMessage"></param>
        /// <param name="v_csDescription"></param>
		/// <param name="v_cResultCode"></param>
        public QCrmException(string v_csMessage, string v_csDescription, int v_cResultCode)
            : base(v_csMessage, v_csDescription, v_cResultCode, null)
        { }

        /// <summary>
        /// initializes new instance of QCrmException
        /// </summary>
        /// <param name="v_csMessage"></param>
        /// <param name="v_csDescription"></param>
        public QCrmException(string v_csMessage, string v_csDescription)
            : this(v_csMessage, v_csDescription, 256)
        { }

        #endregion

        /// <summary>
        /// overriden to be able to convert internal module references to QServerCall instead
        /// </summary>
        public override string StackTrace
        {
            get
            {
                // A null or empty trace is passed through unchanged so the replacements never run
                // on null.
                string sTrace = base.StackTrace;
                if (string.IsNullOrEmpty(sTrace))
                {
                    return sTrace;
                }
                // Each internal module identifier in the trace is swapped for a readable
                // module_QServerCall name, for example the BP entry becomes BP_QServerCall.
                return
                    sTrace.
                    Replace("EB804FB1_6C7E_4b19_918D_3204065013DD", "AC_QServerCall").
                    Replace("E08F289D_E54B_4b24_805F_C079DFD45792", "AS_QServerCall").
                    Replace("BBAEDD16_1608_4a98_A150_E08F2F8470CD", "BP_QServerCall").
                    Replace("B9157FAE_CBA0_4b90_B6AC_C9F19D956A2F", "DC_QServerCall").
                    Replace("C38B2A1E_7EAD_4055_9B56_C9BAC08E5791", "SDK_QServerCall").
                    Replace("F0729AB1_029A_47ed_B0DF_D33643B9C26A", "TS_QServerCall");
            }
            set
            {
                base.StackTrace = value;
            }
        }

        /// <summary>
        /// converts exception to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only the message is returned, so the description, result code and inner exception do
            // not appear in ToString output.
            return Message;
        }
        #endregion
    }
}
