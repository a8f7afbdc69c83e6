namespace Dratavo.Connect.Protocols.Stacks.Rest.TcpConnection;

/// <summary>
/// Record contains options for TCP requests.
/// </summary>
public sealed record TcpRequestOptions
{
    /// <summary>
    /// Record equality compares this field, so any two options with the same flag are equal.
    /// </summary>
    private readonly bool _isFileTransfer;

    /// <summary>
    /// Gets or initializes a value indicating whether the request is a file transfer.
    /// </summary>
    /// <value>If <c>true</c> the request is a file transfer<c>false</c> otherwise.</value>
    public bool IsFileTransfer
    {
        get => _isFileTransfer;
        // Init-only keeps instances unchanged after creation, so the shared Default cannot be
        // altered.
        init => _isFileTransfer = value;
    }

    /// <summary>
    /// Gets the default options.
    /// </summary>
    /// <returns>Default <see cref="TcpRequestOptions"/>.</returns>
    public static TcpRequestOptions Default { get; } = new();
}
