using System;
using beltavia.MsCrm.Core;
using beltavia.garmebex.AC;

namespace beltavia.MsCrm.QLibInterop
{
    /// <summary>
    /// Address cleansing result
    /// </summary>
    public class AcProcessingResult : ProcessingResultT<QACADDRESS, AcSimilarObject>
    {
        #region Fields

        private readonly QACADDRESS _oResultAddress;

        private readonly EQACStatus _eStatus;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The other constructors all pass through this private one, so the error code,
        /// similarities, address and status are always set together.
        /// </summary>
        private AcProcessingResult(int error, Exception exception, AcSimilarObject[] similarities, QACADDRESS result, EQACStatus status)
            : base(error, exception, similarities)
        {
            _oResultAddress = result;
            _eStatus = status;
        }

        /// <summary>
        /// Create new response status object
        /// </summary>
        public AcProcessingResult(AcSimilarObject[] similarities, QACADDRESS result, EQACStatus status)
            : this(0, null, similarities, result, status)
        {
        }

        /// <summary>
        /// Create new response object
        /// </summary>
        /// <param name="error">Error code</param>
        /// <param name="exception">Inrecord error exception. Can be null.</param>
        /// <param name="inRecord">Input address</param>
        public AcProcessingResult(int error, Exception exception, QACADDRESS inRecord)
            : this(error, exception, new AcSimilarObject[0], inRecord, EQACStatus.ERROR)
        {
        }

        /// <summary>
        /// Create new response object
        /// </summary>
        public AcProcessingResult()
            : this(0, null, new AcSimilarObject[0], new QACADDRESS(), EQACStatus.NOTFOUND)
        {
        }

        /// <summary>
        /// Create new request object based on copying constructor
        /// </summary>
        /// <param name="obj">Source object</param>
        public AcProcessingResult(AcProcessingResult obj)
            : this(obj.ErrorCode, obj.InnerException, obj.SimilarObjects, obj.ResultAddress, obj.Status)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Result address records
        /// </summary>
        public QACADDRESS ResultAddress
        {
            get
            {
                return _oResultAddress;
            }
        }

        /// <summary>
        /// Result status
        /// </summary>
        public EQACStatus Status
        {
            get
            {
                return _eStatus;
            }
        }

        #endregion Properties
    }
}
