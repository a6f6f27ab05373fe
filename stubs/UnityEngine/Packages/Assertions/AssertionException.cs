// Stands in for UnityEngine.Assertions.AssertionException, thrown by a failed Assert; nothing left out.
using System;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage)
		{
		}
	}
}
