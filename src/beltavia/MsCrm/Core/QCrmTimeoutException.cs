/*
 * Timeout exception whose message names where the timeout occurred: the fixed timeout text plus "
 * at Type.Method()", built from the MethodBase's ReflectedType full name and Name, e.g. "... at
 * Foo.Bar.Save()".
 */
using System.Reflection;

namespace beltavia.MsCrm.Core
{
    public class QCrmTimeoutException : QCrmException
    {
        public QCrmTimeoutException(string description, MethodBase method)
            : base(string.Format("{0} at {1}.{2}()",
                                 QCrmErrorMessages.OperationTimeout,
                                 method.ReflectedType.FullName,
                                 method.Name),
                   description,
                   ErrorTypes.OperationTimeout)
        {
        }
    }
}
