/*
 * Validation failure carrying the given description, the shared validation message and error code
 * 256.
 */
namespace beltavia.MsCrm.Core
{
    #region QCrmValidationException

    public class QCrmValidationException : QCrmException
    {
        public QCrmValidationException(string description)
            : base(QCrmErrorMessages.ValidationError, description, 256)
        { }
    }

    #endregion
}
