using System;
using System.Runtime.Serialization;

namespace JaldeMex.Data.CitectClient
{
	/// <summary>
	/// Represents an exception originating from a failed <see cref="ICitectConnection"/> instance.
	/// </summary>
	[Serializable]
	public class CitectException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CitectException"/> class.
		/// </summary>
		public CitectException()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CitectException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public CitectException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CitectException"/> class with a specified error message and advance exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">An inner exception that caused this exception.</param>
		public CitectException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CitectException"/> class with a specified error message and error code.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="error">The error code of the exception.</param>
		public CitectException(string message, CitectApiError error)
			: base(message)
		{
			// ErrorCode is an auto-property, so the constructors that take no error argument leave
			// it at the default value of CitectApiError. Only these three constructors and the
			// serialization constructor set it, and its public setter lets it be changed after the
			// exception is created.
			this.ErrorCode = error;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CitectException"/> class with a specified error message, error code and advance exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="error">The error code of the exception.</param>
		/// <param name="innerException">An inner exception that caused this exception.</param>
		public CitectException(string message, CitectApiError error, Exception innerException)
			: base(message, innerException)
		{
			// The code is set alongside the inner exception, so handlers can read both ErrorCode
			// and InnerException from one instance.
			this.ErrorCode = error;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CitectException"/> class with a specified error code.
		/// </summary>
		/// <param name="error">The error code of the exception.</param>
		public CitectException(CitectApiError error)
			: base()
		{
			// No message is passed to the base constructor, so Message falls back to the
			// framework's generic default text. The error code is then the only specific detail
			// this instance carries.
			this.ErrorCode = error;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CitectException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized error.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that provides the source of a serialization stream.</param>
		protected CitectException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.ErrorCode = (CitectApiError)info.GetValue("ErrorCode", typeof(CitectApiError));
		}

		/// <summary>
		/// Gets or sets the error code of the exception.
		/// </summary>
		public CitectApiError ErrorCode { get; set; }

		/// <summary>
		/// Sets the <see cref="SerializationInfo"/> with information about the exception.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized error.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that provides the source of a serialization stream.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ErrorCode", this.ErrorCode);
		}
	}
}
