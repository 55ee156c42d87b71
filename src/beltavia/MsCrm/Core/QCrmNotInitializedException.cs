/*
 * Exception for use before initialization; the detail reads "Object name: " plus the type's full
 * name, and the error type is ObjectNotInitialized.
 */
using System;

namespace beltavia.MsCrm.Core
{
    public class QCrmNotInitializedException : QCrmException
    {
        public QCrmNotInitializedException(Type obj)
            : base(QCrmErrorMessages.ObjectNotInitialized,
                   string.Format("Object name: {0}", obj.FullName),
                   ErrorTypes.ObjectNotInitialized)
        {
        }
    }
}
