/*
 * Relays CreateProjectile calls to whatever action the attacker last assigned, and does nothing
 * when none is set.
 */
using System;
using UnityEngine;

namespace RalsaNo
{
	public class AttackCallbackScript : MonoBehaviour
	{
		public System.Action createProjectileCallback;

		public void CreateProjectile()
		{
			createProjectileCallback?.Invoke();
		}
	}
}
