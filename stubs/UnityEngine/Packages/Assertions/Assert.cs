// Stands in for UnityEngine.Assertions.Assert: checks that throw AssertionException on failure; leaves out the approximate and negated checks.
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null)
		{
			if (!condition)
			{
				throw new AssertionException("Value was False", message);
			}
		}

		public static void IsNotNull(object value, string message = null)
		{
			if (value is null || value is Object o && o == null)
			{
				throw new AssertionException("Value was Null", message);
			}
		}

		public static void AreEqual<T>(T expected, T actual, string message = null)
		{
			if (!EqualityComparer<T>.Default.Equals(expected, actual))
			{
				throw new AssertionException("Values are not equal.\nExpected: " + expected + " == " + actual, message);
			}
		}
	}
}
