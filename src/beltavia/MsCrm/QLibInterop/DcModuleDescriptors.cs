using System;
using beltavia.MsCrm.Core;
using beltavia.garmebex.PH;
using beltavia.garmebex.TS;

namespace beltavia.MsCrm.QLibInterop
{
    /// <summary>
    /// Represents general similar object information
    /// </summary>
    public class SimilarObject<T>
    {
        #region Fields

        private readonly T _oRecord;

        private readonly int _iSimilarity;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Create new SimilarObject instance
        /// </summary>
        /// <param name="record">Account address</param>
        /// <param name="similarity">Similarity value</param>
        public SimilarObject(T record, int similarity)
        {
            _oRecord = record;
            _iSimilarity = similarity;
        }

        /// <summary>
        /// Create empty SimilarObject instance
        /// </summary>
        public SimilarObject()
            : this(default(T), -1)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Address record
        /// </summary>
        public T Record
        {
            get
            {
                return _oRecord;
            }
        }

        /// <summary>
        /// Similarity value from 0 to 100
        /// </summary>
        public int Similarity
        {
            get
            {
                return _iSimilarity;
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// Represents q.DuplicateCheck similar object information
    /// </summary>
    public sealed class DcSimilarObject : SimilarObject<QPHDBADDRESS>
    {
        #region Constructors

        /// <summary>
        /// Create empty DcSimilarObject instance
        /// </summary>
        public DcSimilarObject()
        {
        }

        /// <summary>
        /// Create new DcSimilarObject instance
        /// </summary>
        /// <param name="record"></param>
        /// <param name="similarity"></param>
        public DcSimilarObject(QPHDBADDRESS record, int similarity)
            : base(record, similarity)
        {
        }

        #endregion Constructors
    }

    /// <summary>
    /// Represents general q.Solutions processing result
    /// </summary>
    /// <typeparam name="T1">q.Solutions address data type</typeparam>
    /// <typeparam name="T2">Similarity object type</typeparam>
    public class ProcessingResultT<T1, T2>
        where T1 : new()
        where T2 : SimilarObject<T1>, new()
    {
        #region Fields

        private readonly int _ciErrorCode;

        private readonly Exception _coException;

        private readonly SimilarObject<T1>[] _caoSimilarities;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates new ProcessingResultT instance
        /// </summary>
        /// <param name="similarities">Array of similarities</param>
        /// <param name="error">Error code</param>
        /// <param name="exception">Rised exception</param>
        public ProcessingResultT(int error, Exception exception, T2[] similarities)
        {
            _ciErrorCode = error;
            _coException = exception;
            // A null array is replaced with an empty one, so SimilarObjects and
            // SplitSimilarityPairs never see null.
            _caoSimilarities = similarities ?? new T2[0];
        }

        /// <summary>
        /// Creates new ProcessingResultT instance
        /// </summary>
        public ProcessingResultT()
            : this(0, null, null)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Error code of request processing
        /// </summary>
        public int ErrorCode
        {
            get
            {
                return _ciErrorCode;
            }
        }

        /// <summary>
        /// Exception raised while processing
        /// </summary>
        public Exception InnerException
        {
            get
            {
                return _coException;
            }
        }

        /// <summary>
        /// Has wrong result status or not
        /// </summary>
        public bool IsError
        {
            get
            {
                // Only a nonzero code counts as an error. A result built with code 0 and an
                // exception is not an error.
                return _ciErrorCode != 0;
            }
        }

        /// <summary>
        /// Array of similarities
        /// </summary>
        public T2[] SimilarObjects
        {
            get
            {
                // The cast succeeds because the constructor only ever stores a T2 array.
                return (T2[])_caoSimilarities;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Split similarity pairs (T1, int) into arrays of T1 and int
        /// </summary>
        /// <param name="records"></param>
        /// <param name="similarities"></param>
        public void SplitSimilarityPairs(out T1[] records, out int[] similarities)
        {
            // Both output arrays are always allocated, so an empty result gives empty arrays,
            // never null. The index i pairs each record with its similarity.
            records = new T1[_caoSimilarities.Length];
            similarities = new int[_caoSimilarities.Length];

            if (_caoSimilarities.Length == 0)
            {
                return;
            }

            for (int i = 0; i < _caoSimilarities.Length; i++)
            {
                records[i] = _caoSimilarities[i].Record;
                similarities[i] = _caoSimilarities[i].Similarity;
            }
        }

        #endregion Methods
    }

    /// <summary>
    /// Interactive report processing result
    /// </summary>
    public sealed class TsInteractiveProcessingResult : ProcessingResultT<QTSRECORD, TsSimilarObject>
    {
        #region Fields

        private readonly EISResultFlags _eFlags;

        #endregion Fields

        #region Constructors

        internal TsInteractiveProcessingResult(int error, Exception exception, TsSimilarObject[] similarities, EISResultFlags resultFlags)
            : base(error, exception, similarities)
        {
            _eFlags = resultFlags;
        }

        /// <summary>
        /// Create new request status object
        /// </summary>
        public TsInteractiveProcessingResult()
            : this(0, null, null, EISResultFlags.NONE)
        {
        }

        /// <summary>
        /// Create new request status object
        /// </summary>
        /// <param name="similarities">Similarity objects</param>
        /// <param name="resultFlags">Result flags</param>
        public TsInteractiveProcessingResult(TsSimilarObject[] similarities, EISResultFlags resultFlags)
            : this(0, null, similarities, resultFlags)
        {
            // Repeats the assignment already done by the chained constructor.
            _eFlags = resultFlags;
        }

        /// <summary>
        /// Create new request response object
        /// </summary>
        /// <param name="error">Error code</param>
        /// <param name="exception">Inrecord error exception</param>
        public TsInteractiveProcessingResult(int error, Exception exception)
            : this(error, exception, null, EISResultFlags.NONE)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Request result flags
        /// </summary>
        public EISResultFlags ResultFlags
        {
            get
            {
                return _eFlags;
            }
        }

        #endregion Properties
    }
}
