/*
 * An exception that carries a value from a caller-chosen enum as its error code, plus an optional
 * parameter string, so handlers can branch on the code instead of parsing messages.
 */
namespace Dratavo.Connect.Common.Exceptions;

public class BaseException<TErrorEnum> : Exception
	where TErrorEnum : struct, Enum
{
	public BaseException(TErrorEnum errorCode)
	{
		ErrorCode = errorCode;
	}

	public BaseException(TErrorEnum errorCode, string parameter)
	{
		ErrorCode = errorCode;
		Parameter = parameter;
	}

	public BaseException(TErrorEnum errorCode, string parameter, string message)
		: base(message)
	{
		ErrorCode = errorCode;
		Parameter = parameter;
	}

	public BaseException(TErrorEnum errorCode, string parameter, string message, Exception innerException)
		: base(message, innerException)
	{
		ErrorCode = errorCode;
		Parameter = parameter;
	}

	public TErrorEnum ErrorCode { get; }

	/// <summary>
	/// This stays null when the single-argument constructor is used.
	/// </summary>
	public string Parameter { get; }
}
