using System;

namespace beltavia.Common
{
    /// <summary>
    /// Registry exception class.
    /// </summary>
    public class QRegistryException : QGenericException
    {
        private readonly string _sValueName;
        private readonly bool _bWritePermission;

        /// <summary>
        /// Initializes a new instance of the <see cref="QRegistryException"/> class.
        /// </summary>
        /// <param name="msg">Custom message.</param>
        /// <param name="path">The registry path.</param>
        /// <param name="writePermission">If set to <c>true</c> write permission.</param>
        /// <param name="error">The error.</param>
        public QRegistryException(string msg, string path, bool writePermission, int error)
            : base(msg, path, error, null)
        {
            // ValueName stays null with this constructor. The constructors taking an inner
            // exception set it, to an empty string when no name is given.
            _bWritePermission = writePermission;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QRegistryException"/> class.
        /// </summary>
        /// <param name="inner">The inner exception.</param>
        /// <param name="path">The registry path.</param>
        /// <param name="writePermission">If set to <c>true</c> write permission.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="error">The error.</param>
        public QRegistryException(Exception inner, string path, bool writePermission, string valueName, int error)
          : base(inner.Message, path, error, inner)
        {
            // inner must not be null, since its Message is read for the base call; the same object
            // is also passed to the base.
            _bWritePermission = writePermission;
            _sValueName = valueName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QRegistryException"/> class.
        /// </summary>
        /// <param name="inner">The inner exception.</param>
        /// <param name="path">The registry path.</param>
        /// <param name="writePermission">If set to <c>true</c> write permission.</param>
        /// <param name="error">The error.</param>
        public QRegistryException(Exception inner, string path, bool writePermission, int error)
          : this(inner, path, writePermission, string.Empty, error)
        {
        }

        /// <summary>
        /// Gets the name of the registry value.
        /// </summary>
        public string ValueName
        {
            get { return _sValueName; }
        }

        /// <summary>
        /// Gets a value indicating whether write permissions requested.
        /// </summary>
        public bool WritePermissionsRequested
        {
            get { return _bWritePermission; }
        }
    }
}
