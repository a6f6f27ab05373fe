/*
 * A map object component with a Simulate call that takes a delta time and an unscaled time value.
 */
namespace RalsaNo
{
    public interface IComponentWithSimulate: IMapObjectComponent
    {
        void Simulate(float deltaTime, float unscaledTime);
    }
}
