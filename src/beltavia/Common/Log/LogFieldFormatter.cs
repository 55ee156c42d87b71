using System.Reflection;
using System.Text;

namespace beltavia.Common.Log
{
    /// <summary>
    /// Formats the string to be appended in log message.
    /// </summary>
    public class LogFieldFormatter
    {
        /// <summary>
        /// Formats the information about the method.
        /// </summary>
        /// <param name="action">"Entering to" or "Exiting from" string.</param>
        /// <param name="method">The method.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>Returns formatted string to log.</returns>
        public static string FormatMethodInfo(string action, MethodBase method, params object[] args)
        {
            if (method == null)
                return "<unknown>";

            string methodClass = method.DeclaringType.FullName;

            var sb = new StringBuilder();

            sb.AppendFormat("{0} {1}.{2}()", action, methodClass, method.Name);

            // Without arguments only the header line is produced, for example "Entering to
            // Ns.Cls.Run()".
            if (args == null || args.Length == 0)
            {
                return sb.ToString();
            }

            sb.AppendLine();
            ParameterInfo[] pi = method.GetParameters();
            // Arguments pair with parameters by position; extra arguments are ignored and missing
            // ones end the list. The AppendLine above leaves a blank line between the header and
            // the first "Type name: value" line.
            for (int i = 0; i < method.GetParameters().Length; i++)
            {
                if (i >= args.Length)
                    break;
                string type = pi[i].ParameterType.Name;
                string name = pi[i].Name;
                string val = (args[i] ?? "<null>").ToString();

                sb.AppendLine();
                sb.AppendFormat("{0} {1}: {2}", type, name, val);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Formats the information about the method.
        /// </summary>
        /// <param name="action">"Entering to" or "Exiting from" string.</param>
        /// <param name="method">The method.</param>
        /// <returns>Returns formatted string to log.</returns>
        public static string FormatMethodInfo(string action, MethodBase method)
        {
            // A null params array arrives as args == null, so only the header is written.
            return FormatMethodInfo(action, method, null);
        }
    }
}
