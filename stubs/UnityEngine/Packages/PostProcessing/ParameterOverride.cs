// Stands in for UnityEngine.Rendering.PostProcessing.ParameterOverride<T>, one overridable setting of an effect: its value and override flag; leaves out interpolation between volumes.
namespace UnityEngine.Rendering.PostProcessing
{
	public class ParameterOverride<T>
	{
		public T value;

		public bool overrideState;

		public void Override(T x)
		{
			overrideState = true;
			value = x;
		}

		public static implicit operator T(ParameterOverride<T> prop) => prop.value;
	}
}
