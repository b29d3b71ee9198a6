/*
 * Carries one confirmation result: whether it was accepted, its type, a quantity and a payload.
 */
namespace ConfirmationDefines
{
    public class ConfirmationAnswer
    {
        public bool IsAccepted;
        public ConfirmationTypes ConfirmationType;
        public int Quantity;
        public object ConfirmationData;
    }
}
