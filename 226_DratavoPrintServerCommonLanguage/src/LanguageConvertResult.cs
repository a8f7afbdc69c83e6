/*
 * Models a language conversion's outcome as an abstract base record with three derived shapes: an
 * error message, bytes or text.
 */
namespace Dratavo.PrintServer.Common.LanguageConverter;

/// <summary>
/// Being abstract, it is never created directly.
/// </summary>
public abstract record LanguageConvertResult;

public record LanguageConvertError(string ErrorMessage) : LanguageConvertResult;

public record LangugeConvertByteResult(byte[] Result) : LanguageConvertResult;

public record LangugeConvertStringResult(string Result) : LanguageConvertResult;
