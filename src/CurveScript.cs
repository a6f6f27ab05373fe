using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Holds one animation curve as a loadable resource (from Resources/Curves).
	/// </summary>
	public class CurveScript : MonoBehaviour
	{
		public AnimationCurve curve;
	}
}
