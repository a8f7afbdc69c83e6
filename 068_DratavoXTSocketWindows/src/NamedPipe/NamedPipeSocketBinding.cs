/*
 * Binds a program ID to a Windows named pipe and hands out server sockets for it. Bind builds a
 * DACL granting the authenticated-users group read and write, wraps it in a security descriptor
 * and attributes kept in fields, and claims the name with a first pipe instance. Each
 * CreateServerSocket call wraps a pipe instance, the pre-created one first and then fresh ones
 * with the same attributes, in a server socket from the injected factory. Unbind frees the
 * unmanaged descriptor and DACL, and every public method runs under lockObj.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Common.Error.Base;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Windows.Interop;
using Dratavo.XTSocket.Windows.Interop.SafeHandles;
using Dratavo.XTSocket.Windows.NamedPipe.Interfaces;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Dratavo.XTSocket.Windows.NamedPipe;

internal class NamedPipeSocketBinding : ISocketBinding
{
    /// <summary>
    /// Factory from the DI setup; each call must return a new server socket, since every pipe
    /// instance gets its own socket.
    /// </summary>
    private Func<INamedPipeServerSocket> createNamedPipeServerSocket;
    private readonly ILogger<NamedPipeSocketBinding> logger;
    private bool isDisposed;
    private string? progId;
    /// <summary>
    /// Holds a pointer to the memory in pSecurityDescriptor, so it is valid only while that memory
    /// stays allocated.
    /// </summary>
    private SECURITY_ATTRIBUTES securityAttributes;
    private SafeAclHandle? pDacl;
    private IntPtr pSecurityDescriptor;
    private NamedPipeServerStream? firstInstance;
    private readonly object lockObj;

    public NamedPipeSocketBinding(Func<INamedPipeServerSocket> createNamedPipeServerSocket,
        ILogger<NamedPipeSocketBinding>? logger = null)
    {
        this.createNamedPipeServerSocket = createNamedPipeServerSocket;
        this.logger = logger ?? NullLogger<NamedPipeSocketBinding>.Instance;
        pSecurityDescriptor = IntPtr.Zero;
        lockObj = new();
    }

    /// <summary>
    /// Claims the name by opening a first instance, kept for the first CreateServerSocket call; later
    /// instances reuse the same security attributes.
    /// </summary>
    public void Bind(string programId)
    {
        lock (lockObj)
        {
            progId = programId;

            var dacl = CreateCustomDacl();
            var securityDescriptor = CreateSecurityDescriptor();
            securityAttributes = CreateSecurityAttributes(securityDescriptor, dacl);

            pDacl = dacl;
            pSecurityDescriptor = securityDescriptor;

            try
            {
                firstInstance = CreateSecurePipe(PathUtil.GetSocketPath(programId), 
                           isFirstInstance: true);
                logger.LogInformation("Binding named pipe {ProgId}", programId);
            }
            catch (IOException ex)
            {
                // Every pipe creation failure surfaces as IOException from CreateSecurePipe, so
                // any such failure here, including a name already taken by another process, is
                // reported as AddressInUseException after the partly built state is released.
                Unbind();
                logger.LogError(ex, "The program ID is already in use");
                throw new AddressInUseException(programId, XTSStatus.RPC_ListenError);
            }
            catch
            {
                Unbind();
                throw;
            }
        }
    }

    public IServerSocket CreateServerSocket()
    {
        lock (lockObj)
        {
            logger.LogDebug("Get {ProgId}", progId);

            // Returns null before Bind or after Unbind; a non-null progId marks the bound state.
            if (progId == null)
            {
                return null;
            }

            var serverStream = firstInstance ?? CreateSecurePipe(PathUtil.GetSocketPath(progId));
            // The first instance is handed out once; clearing the field moves its ownership to the
            // new socket, so Unbind will not dispose it.
            firstInstance = null;

            var namedPipeServerSocket = createNamedPipeServerSocket();
            namedPipeServerSocket.SetNamedPipeServerStream(serverStream);

            return namedPipeServerSocket;
        }
    }

    public void Unbind()
    {
        lock (lockObj)
        {
            // progId is cleared first so a later CreateServerSocket returns null instead of
            // creating a pipe with the freed descriptor.
            progId = null;

            firstInstance?.Dispose();
            firstInstance = null;

            if (pSecurityDescriptor != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pSecurityDescriptor);
                pSecurityDescriptor = IntPtr.Zero;
            }

            if (pDacl == null)
            {
                return;
            }

            pDacl.Dispose();
            pDacl = null;
        }
    }

    public void Dispose()
    {
        lock (lockObj)
        {
            if (isDisposed)
            {
                return;
            }

            Unbind();

            isDisposed = true;
        }
    }

    private NamedPipeServerStream CreateSecurePipe(string pipeName, bool isFirstInstance = false)
    {
        logger.LogDebug("CreateSecurePipe {PipeName}", pipeName);

        const uint pipeAccessDuplex = 0x00000003;
        const uint fileFlagOverlapped = 0x40000000;
        const uint fileFlagFirstPipeInstance = 0x00080000;
        const uint pipeTypeByteReadModeByteWait = 0;
        // 255 is the Win32 value for unlimited instances; the zero arguments below leave the
        // buffer sizes and default timeout to the system.
        const uint pipeUnlimitedInstances = 255;

        string pipePath = $@"\\.\pipe\{pipeName}";
        // The overlapped flag has to match the isAsync argument of the stream created below; the
        // first-instance flag makes creation fail when the pipe name already exists, which Bind
        // relies on.
        uint dwOpenMode = pipeAccessDuplex
                          | fileFlagOverlapped
                          | (isFirstInstance ? fileFlagFirstPipeInstance : 0);

        var handle = Kernel32.CreateNamedPipe(
            pipePath,
            dwOpenMode,
            pipeTypeByteReadModeByteWait,
            pipeUnlimitedInstances,
            0,
            0,
            0,
            ref securityAttributes);

        if (!handle.IsInvalid)
        {
            // InOut direction, asynchronous, not yet connected; the stream takes ownership of the
            // handle, and a connection still has to be awaited on it.
            return new NamedPipeServerStream(PipeDirection.InOut, true, false, handle);
        }

        // The last Win32 error is passed as the exception's HResult value.
        throw new IOException("Failed to create named pipe", Marshal.GetLastWin32Error());
    }

    private static SafeAclHandle CreateCustomDacl()
    {
        // The SID is unmanaged memory from GetWellKnownSid and is referenced by the trustee below.
        var authenticatedUserSid = GetWellKnownSid(WellKnownSidType.AuthenticatedUserSid);

        const uint genericRead = 0x80000000;
        const uint genericWrite = 0x40000000;

        var accessEntries = new EXPLICIT_ACCESS
        {
            grfAccessPermissions = genericRead | genericWrite,
            grfAccessMode = (uint)ACCESS_MODE.GRANT_ACCESS,
            grfInheritance = 0,
            Trustee = new TRUSTEE {
                TrusteeForm = 0,
                TrusteeType = (int)SECURITY_TRUSTEE_TYPE.TRUSTEE_IS_WELL_KNOWN_GROUP,
                ptstrName = authenticatedUserSid
            }
        };

        // One entry is merged into an empty ACL; SetEntriesInAcl returns 0 on success and gives
        // the new ACL through the handle.
        if (AdvApi32.SetEntriesInAcl(1, ref accessEntries, new SafeAclHandle(), out var pDacl) == 0)
        {
            return pDacl;
        }

        Marshal.FreeHGlobal(authenticatedUserSid);

        throw new Win32Exception("Failed to create ACL.");
    }

    private static IntPtr GetWellKnownSid(WellKnownSidType wellKnownSidType)
    {
        int sidSize = 0;
        // Two-call pattern: the first call, with no buffer, only reports the needed size through
        // sidSize.
        AdvApi32.CreateWellKnownSid(wellKnownSidType, IntPtr.Zero, IntPtr.Zero, ref sidSize);
        if (sidSize == 0)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to get SID size.");
        }

        var sidPtr = Marshal.AllocHGlobal(sidSize);
        if (AdvApi32.CreateWellKnownSid(wellKnownSidType, IntPtr.Zero, sidPtr, ref sidSize)) return sidPtr;

        Marshal.FreeHGlobal(sidPtr);

        throw new Win32Exception(Marshal.GetLastWin32Error(), $"Failed to create {wellKnownSidType}.");
    }

    private static SECURITY_ATTRIBUTES CreateSecurityAttributes(
        IntPtr securityDescriptor,
        SafeAclHandle dacl)
    {
        // The DACL is marked present and not defaulted, so the pipe uses exactly the entry built
        // in CreateCustomDacl.
        if (!AdvApi32.SetSecurityDescriptorDacl(
                securityDescriptor, true, dacl, false))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to set DACL.");
        }

        return new SECURITY_ATTRIBUTES
        {
            nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES)),
            lpSecurityDescriptor = securityDescriptor,
            bInheritHandle = false
        };
    }

    private static IntPtr CreateSecurityDescriptor()
    {
        // Fixed-size buffer that InitializeSecurityDescriptor fills in place; it is freed in
        // Unbind.
        const int securityDescriptorLength = 64;
        var securityDescriptor = Marshal.AllocHGlobal(securityDescriptorLength);

        const int securityDescriptorRevision1 = 1;
        if (!AdvApi32.InitializeSecurityDescriptor(securityDescriptor, securityDescriptorRevision1))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to initialize security descriptor.");
        }

        return securityDescriptor;
    }
}
