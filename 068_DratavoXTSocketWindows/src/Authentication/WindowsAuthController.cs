using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Windows.Authentication.Interfaces;
using System;

namespace Dratavo.XTSocket.Windows.Authentication;

/// <summary>
/// Checks the Authenticode signature of the file a peer process runs from.
/// </summary>
internal class WindowsAuthController : IAuthController
{
    private readonly IFilePathExtractor filePathExtractor;
    private readonly ICertificateExtractor certificateExtractor;
    private readonly IValidator validator;
    private readonly ILogger<WindowsAuthController> logger;

    public WindowsAuthController(IFilePathExtractor filePathExtractor, ICertificateExtractor certificateExtractor,
        IValidator validator, ILogger<WindowsAuthController>? logger = null)
    {
        this.filePathExtractor = filePathExtractor;
        this.certificateExtractor = certificateExtractor;
        this.validator = validator;
        // The logger is optional; without one, log messages are discarded.
        this.logger = logger ?? NullLogger<WindowsAuthController>.Instance;
    }

    public bool HasTrustedDratavoCertificate(int processId)
    {
        // A null path means no file could be found for the process, and the check fails.
        var path = filePathExtractor.GetFilePath(processId);
        if (path == null)
        {
            logger.LogDebug("No file found for process {ProcessId}", processId);
            return false;
        }

        // The signature content is judged only by the injected validator.
        return validator.Validate(certificateExtractor.ExtractSignedCms(path));
    }

    /// <summary>
    /// The thumbprint is the fingerprint ICallerInfo computed for the process file.
    /// </summary>
    public bool IsAuthentic(ProcessData processData, string thumbprint)
    {
        // Case is ignored so hex thumbprints in upper or lower case match. A null processData or a
        // null sign always fails.
        return processData?.sign != null && string.Equals(processData.sign, thumbprint, StringComparison.OrdinalIgnoreCase);
    }
}
