/*
 * Three formula kinds; Multiplicative shares Multiplier's underlying value zero.
 */
using UnityEngine;

namespace RalsaNo
{
	public enum StatFormulaType
	{
		Multiplier,
		Additive,
		Exponential,
		Multiplicative = Multiplier
	}
}
