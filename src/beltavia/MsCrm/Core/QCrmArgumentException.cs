/*
 * Exception for an invalid argument, typed as ErrorTypes.InvalidArgument, whose description names
 * the argument and the method's reflected type and name, for example "sName,
 * Some.Namespace.Type.Method()".
 */
using System.Reflection;
using beltavia.MsCrm.Core.Settings;

namespace beltavia.MsCrm.Core
{
    public class QCrmArgumentException : QCrmException
    {
        public QCrmArgumentException(string message, MethodBase method, string argName)
            : base(message, 
                   string.Format("{0}, {1}.{2}()", argName, method.ReflectedType.FullName, method.Name), 
                   ErrorTypes.InvalidArgument)
        {
        }

        public QCrmArgumentException(MethodBase method, string argName)
            : this(QCrmErrorMessages.ArgumentIsNotValid, method, argName)
        {
        }
    }
}
