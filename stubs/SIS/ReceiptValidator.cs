// Stand-in for the SIS kit's receipt validation base: IAPManager asks the scene's validator at
// start (VerificationType.onStart) and on each paid store purchase (onPurchase).
using UnityEngine;
using UnityEngine.Purchasing;

namespace SIS
{
    public enum VerificationType
    {
        onStart,
        onPurchase,
        both
    }

    public abstract class ReceiptValidator : MonoBehaviour
    {
        public VerificationType verificationType = VerificationType.onPurchase;

        public abstract bool shouldValidate(VerificationType verificationType);

        // Validates one product's receipt, or every owned non-consumable when p is null.
        public abstract void Validate(Product p = null);

        public abstract void Validate(string receipt);
    }
}
