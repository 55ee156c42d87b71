/*
 * Exception for an object initialized twice, carrying the fixed message, the type's full name and
 * the ObjectAlreadyInitialized error type.
 */
using System;

namespace beltavia.MsCrm.Core
{
    public class QCrmAlreadyInitializedException : QCrmException
    {
        public QCrmAlreadyInitializedException(Type obj)
            : base(QCrmErrorMessages.ObjectAlreadyInitialized, obj.FullName, ErrorTypes.ObjectAlreadyInitialized)
        {
        }
    }
}
