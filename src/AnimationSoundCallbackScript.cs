/*
 * Plays a named clip through AudioManager, either at the camera or at a world point;
 * PlaySoundLocal falls back to this object's transform and keeps it in playPoint.
 */
using UnityEngine;

namespace RalsaNo
{
	public class AnimationSoundCallbackScript : MonoBehaviour
	{
		public string clipName;
		public Transform playPoint; //! If not set will use script's game object

		public void PlaySoundCamera()
		{
			AudioManager.PlayClipAtCamera(clipName);
		}

		public void PlaySoundLocal()
		{
			if (playPoint == null)
			{
				playPoint = transform;
			}
			AudioManager.PlayClipAtPoint(clipName, playPoint.position);
		}
	}
}
