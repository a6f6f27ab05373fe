/*
 * Exposes a charge count and a call that decreases the charges, returning a bool.
 */
namespace RalsaNo
{
    public interface IChargesManager
    {
        int GetCharges();
        bool DecreaseCharge();
    }
}
