using System;
using System.Collections.Generic;
using System.ComponentModel;
using JetBrains.Annotations;
using JaldeMex.Collections.Generic;
using JaldeMex.Diagnostics;
using JaldeMex.Properties;

namespace JaldeMex
{
	/// <summary>
	/// Helper to argument validation
	/// </summary>
	public static class ThrowHelper
	{
		/// <summary>
		/// Every failure raised by this class is logged through this single logger before it
		/// reaches the caller.
		/// </summary>
		private static readonly ILogger logger = LogManager.GetLogger("Arg");

		/// <summary>
		/// Checks that the argument is not <see langword="null"/>
		/// </summary>
		/// <param name="argument">Argument to validate</param>
		/// <param name="argumentName">Name of argument</param>
		/// <exception cref="ArgumentNullException"><paramref name="argument"/> is <see langword="null"/>.</exception>
		[AssertionMethod]
		public static void ThrowIfArgumentNull(
			[AssertionCondition(AssertionConditionType.IS_NOT_NULL), NoEnumeration, ValidatedNotNull]object? argument,
			string argumentName)
		{
			if (argument == null)
			{
				// The exception is logged first, then rethrown, so callers see it only after a log
				// entry exists.
				LogAndThrow(new ArgumentNullException(argumentName));
			}
		}

		/// <summary>
		/// Checks that the argument is not <see langword="null"/>
		/// </summary>
		/// <typeparam name="T">Argument type</typeparam>
		/// <param name="argument">Argument to validate</param>
		/// <param name="argumentName">Name of argument</param>
		/// <exception cref="ArgumentNullException"><paramref name="argument"/> is <see langword="null"/>.</exception>
		[AssertionMethod]
		public static void ThrowIfArgumentNull<T>(
			[AssertionCondition(AssertionConditionType.IS_NOT_NULL), NoEnumeration, ValidatedNotNull]T? argument,
			string argumentName) where T : class
		{
			// The class constraint means only reference types reach this check; a value-type
			// argument cannot be null.
			if (null == argument)
			{
				LogAndThrow(new ArgumentNullException(argumentName));
			}
		}

		/// <summary>
		/// Checks that the argument is not <see langword="null"/>
		/// </summary>
		/// <typeparam name="T">Argument type</typeparam>
		/// <param name="argument">Argument to validate</param>
		/// <param name="argumentName">Name of argument</param>
		[AssertionMethod]
		public static void ThrowIfArgumentNullOrEmpty<T>([ValidatedNotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL)]IEnumerable<T>? argument, string argumentName)
		{
			if (argument == null)
			{
				LogAndThrow(new ArgumentNullException(argumentName));
			}
			// Null was already rejected above, so IsEmpty runs only on a non-null sequence and
			// null and empty give different exception types.
			if (argument.IsEmpty())
			{
				LogAndThrow(new ArgumentException("Value must not be empty.", argumentName));
			}
		}

		/// <summary>
		/// Checks that the string argument is not null, empty or only whitespace
		/// </summary>
		/// <param name="argument">Argument to validate</param>
		/// <param name="argumentName">Name of argument</param>
		[AssertionMethod]
		public static void ThrowIfArgumentNullOrWhiteSpace(
			[AssertionCondition(AssertionConditionType.IS_NOT_NULL), ValidatedNotNull]string? argument,
			string argumentName)
		{
			if (argument == null)
			{
				LogAndThrow(new ArgumentNullException(argumentName));
			}

			// Null is handled first so it raises ArgumentNullException; this check then catches ""
			// and strings such as "   ".
			if (string.IsNullOrWhiteSpace(argument))
			{
				LogAndThrow(new ArgumentException("Value must not be empty or only whitespace.", argumentName));
			}
		}

		/// <summary>
		/// Checks that the argument is in range
		/// </summary>
		/// <param name="outOfRange">If true, argument is out of range</param>
		/// <param name="argumentName">Name of argument</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="outOfRange"/> is <see langword="true"/>.</exception>
		[AssertionMethod]
		public static void ThrowIfArgumentOutOfRange(
			[AssertionCondition(AssertionConditionType.IS_FALSE)]bool outOfRange,
			string argumentName)
		{
			// Callers pass the result of their own range test, so the condition is inverted: true
			// means the value is bad.
			if (outOfRange)
			{
				LogAndThrow(new ArgumentOutOfRangeException(argumentName, "Value out of range."));
			}
		}

		/// <summary>
		/// Checks that the argument is valid
		/// </summary>
		/// <param name="invalid">If true, argument is not valid</param>
		/// <param name="argumentName">Name of argument</param>
		/// <param name="message">Message can be localized</param>
		[AssertionMethod]
		public static void ThrowArgumentException([AssertionCondition(AssertionConditionType.IS_FALSE)]bool invalid,
		                                          [Localizable(false)]string argumentName, string message)
		{
			// Unlike the factory methods below, this throws itself; argumentName is marked
			// non-localizable, message may be localized.
			if (invalid) LogAndThrow(new ArgumentException(message, argumentName));
		}

		/// <summary>
		/// Creates <see cref="ArgumentException"/> instance with name and message
		/// </summary>
		public static ArgumentException ArgumentException(string argumentName, string message)
		{
			var e = new ArgumentException(message, argumentName);
			// The exception is logged here but returned, not thrown; the caller must throw it, and
			// a second log entry is not made then.
			Log(e);
			return e;
		}

		/// <summary>
		/// Creates <see cref="ArgumentException"/> instance with name and message
		/// </summary>
		public static ArgumentException ArgumentException(string argumentName, string message, Exception inner)
		{
			var e = new ArgumentException(message, argumentName, inner);
			Log(e);
			return e;
		}

		/// <summary>
		/// Checks that condition is valid, otherwise throws exception
		/// </summary>
		/// <param name="invalid">If true, invalid state</param>
		/// <param name="message">Message can be localized</param>
		[AssertionMethod]
		public static void ThrowInvalidOperation([AssertionCondition(AssertionConditionType.IS_FALSE)]bool invalid,
												 string message)
		{
			if (invalid)
			{
				LogAndThrow(new InvalidOperationException(message));
			}
		}

		/// <summary>
		/// Throws <see cref="InvalidOperationException"/>
		/// </summary>
		/// <param name="message">message can be localized</param>
		[TerminatesProgram]
		public static void ThrowInvalidOperation([Localizable(false)]string message)
		{
			// Always throws, which is why it carries TerminatesProgram: analysis treats code after
			// the call as unreachable.
			LogAndThrow(new InvalidOperationException(message));
		}



		#region Private Helpers

		/// <summary>
		/// Marks parameters as checked for null so code analysis does not warn about use after
		/// these helpers return.
		/// </summary>
		[AttributeUsage(AttributeTargets.Parameter)]
		private sealed class ValidatedNotNullAttribute : Attribute 
		{}

		private static void LogAndThrow(ArgumentException exception)
		{
			// Throwing inside try fills in the stack trace before the exception is logged; logging
			// an unthrown exception would show none.
			try
			{
				throw exception;
			}
			catch (ArgumentException e)
			{
				logger.LogException(e, Resource.Log_ArgumentException);
				// A bare throw keeps the stack trace captured at the throw above.
				throw;
			}
		}

		private static void Log(ArgumentException exception)
		{
			try
			{
				// Thrown only to populate the stack trace for the log entry; the exception is
				// swallowed here and handed back by the caller.
				throw exception;
			}
			catch (ArgumentException e)
			{
				logger.LogException(e, Resource.Log_ArgumentException);
			}
		}

		private static void LogAndThrow(InvalidOperationException exception)
		{
			try
			{
				throw exception;
			}
			catch (InvalidOperationException e)
			{
				logger.LogException(e, Resource.Log_InvalidOperation);
				throw;
			}
		}

		#endregion
	}
}
