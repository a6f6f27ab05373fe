/*
 * Keeps a time manager reference; Simulate has an empty body, so that reference is never used.
 */
namespace RalsaNo
{
    public class EconomyManager
    {
        protected TimeManager timeManager;

        public EconomyManager(TimeManager timeManager) {
            this.timeManager = timeManager;
        }

        public void Simulate(float deltaTime) {
        }
    }
}
