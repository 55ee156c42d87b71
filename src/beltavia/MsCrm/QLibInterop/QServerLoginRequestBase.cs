/*
 * Holds login request values as named text fields keyed "@product", "@licname" and "@licdata",
 * plus any other fields set through the indexer, and converts them to and from a single string. A
 * derived class builds one either from the three values, which are checked for null or empty
 * before they are stored, or from a login string that is parsed and then checked for the same
 * three fields. Both paths start from the private constructor, so the field collection exists
 * before any property setter runs. The string form comes from ExportToString with ":" and "||",
 * the same arguments Parse passes to ImportFromString.
 */
namespace beltavia.MsCrm.QLibInterop
{
    /// <summary>
    /// Serevr request base
    /// </summary>
    public abstract class QServerLoginRequestBase
    {
        #region Fields

        /// <summary>
        /// Backing store for every value; it is not readonly because Parse replaces it with the
        /// imported collection.
        /// </summary>
        private Common.Text.TextFieldCollection _oFields;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Both protected constructors chain to this one, so _oFields is never null when the
        /// indexer first runs.
        /// </summary>
        private QServerLoginRequestBase()
        {
            _oFields = new Common.Text.TextFieldCollection();
        }

        /// <summary>
        /// Create new request object with basic request values
        /// </summary>
        /// <param name="productCode">Product code</param>
        /// <param name="licName">License name</param>
        /// <param name="licData">License data</param>
        protected QServerLoginRequestBase(string productCode, string licName, string licData)
            : this()
        {
            // All three arguments are checked before anything is stored, so a failed check leaves
            // no partial values in the collection.
            if (string.IsNullOrEmpty(productCode))
            {
                throw new Common.QGenericException("Product code cannot be null or empty", Common.ExceptionFormatter.ArgumentName("productCode"), beltavia.Common.QErrorCode.ERR_INVALIDARG);
            }

            if (string.IsNullOrEmpty(licName))
            {
                throw new Common.QGenericException("License name cannot be null or empty", Common.ExceptionFormatter.ArgumentName("licName"), beltavia.Common.QErrorCode.ERR_INVALIDARG);
            }

            if (string.IsNullOrEmpty(licData))
            {
                throw new Common.QGenericException("License data cannot be null or empty", Common.ExceptionFormatter.ArgumentName("licData"), beltavia.Common.QErrorCode.ERR_INVALIDARG);
            }

            // Each private setter writes through the indexer, so these values become ordinary
            // fields that the string export includes.
            LicenseData = licData;
            LicenseName = licName;
            ProductCode = productCode;
        }

        /// <summary>
        /// Create new request from string
        /// </summary>
        protected QServerLoginRequestBase(string loginInfo)
            : this()
        {
            Parse(loginInfo);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets/sets login info value
        /// </summary>
        /// <param name="fieldName">Fiedl name</param>
        /// <returns></returns>
        public string this[string fieldName]
        {
            // A missing field reads as string.Empty rather than null. For example,
            // this["@product"] on a collection without that key returns "", which is what lets
            // Parse detect absent fields with IsNullOrEmpty.
            get
            {
                Common.Text.TextField field = _oFields[fieldName];
                return (field == null) ? string.Empty : field.Value;
            }
            set
            {
                // Overwrites the value when the key exists and adds a new field otherwise, so
                // setting the same name twice keeps a single field.
                if (_oFields.ContainsKey(fieldName))
                {
                    _oFields[fieldName].Value = value;
                }
                else
                {
                    _oFields.Add(fieldName, value);
                }
            }
        }

        /// <summary>
        /// License data
        /// </summary>
        public string LicenseData
        {
            get
            {
                return this["@licdata"];
            }
            private set
            {
                this["@licdata"] = value;
            }
        }

        /// <summary>
        /// License name
        /// </summary>
        public string LicenseName
        {
            get
            {
                return this["@licname"];
            }
            private set
            {
                this["@licname"] = value;
            }
        }

        /// <summary>
        /// Product code
        /// </summary>
        public string ProductCode
        {
            get
            {
                return this["@product"];
            }
            private set
            {
                this["@product"] = value;
            }
        }

        #endregion Properties

        #region Methods

        private void Parse(string loginInfo)
        {
            if (string.IsNullOrEmpty(loginInfo))
            {
                throw new System.ArgumentNullException("loginInfo");
            }

            // Discards the empty collection created by the private constructor; the checks below
            // then read from the imported one.
            _oFields = Common.Text.TextFieldCollection.ImportFromString(loginInfo, ":", "||", false, true);

            // Checks run in the order product code, license data, license name, so a string
            // missing several fields reports only the first one it finds.
            if (string.IsNullOrEmpty(ProductCode))
            {
                throw new Common.QGenericException("Input string is not valid login info strig", "Product code is not defined.", Common.QErrorCode.ERR_INVALIDARG);
            }

            if (string.IsNullOrEmpty(LicenseData))
            {
                throw new Common.QGenericException("Input string is not valid login info strig", "License data is not defined.", Common.QErrorCode.ERR_INVALIDARG);
            }

            if (string.IsNullOrEmpty(LicenseName))
            {
                throw new Common.QGenericException("Input string is not valid login info strig", "License name is not defined.", Common.QErrorCode.ERR_INVALIDARG);
            }
        }

        /// <summary>
        /// Returns string representation of the object
        /// </summary>
        /// <returns>String representation of the object</returns>
        public static implicit operator string(QServerLoginRequestBase obj)
        {
            // A null reference converts to an empty string instead of throwing.
            return obj != null ? obj._oFields.ExportToString(":", "||") : string.Empty;
        }

        /// <summary>
        /// Returns string representation of the object
        /// </summary>
        /// <returns>String representation of the object</returns>
        public override string ToString()
        {
            return _oFields.ExportToString(":", "||");
        }

        #endregion Methods
    }
}
