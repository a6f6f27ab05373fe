using System;

namespace Infrastructure
{
	/// <summary>
	/// An exception made only to be logged (Debug.LogException, Utils.LogException) with a
	/// formatted message and the stack trace of where it was made.
	/// </summary>
	public class LoggedException : Exception
	{
		private readonly string stack;

		public LoggedException(string message) : base(message)
		{
			stack = Environment.StackTrace;
		}

		public LoggedException(string format, params object[] args) : this(string.Format(format, args))
		{
		}

		public override string StackTrace => base.StackTrace ?? stack;
	}
}
