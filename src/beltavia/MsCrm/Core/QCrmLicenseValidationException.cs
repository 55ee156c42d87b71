/*
 * Exception for license-limit failures with a fixed message; the first constructor formats the
 * detail, e.g. "Users (current: 6, limit: 5)", and both pass the caller's numeric error code
 * through.
 */
namespace beltavia.MsCrm.Core
{
    public partial class QCrmLicenseValidationException : QCrmException
    {
        public QCrmLicenseValidationException(string target, string current, string limit, ushort error)
            :
                base("License validation error", string.Format("{0} (current: {1}, limit: {2})", target, current, limit), error)
        {
        }

        public QCrmLicenseValidationException(string details, ushort error)
            :
                base("License validation error", details, error)
        {
        }
    }
}
