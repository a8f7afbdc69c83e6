using Dratavo.RemoteControl.Server.Protocol;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Dratavo.XSight.Framework.MobiControl.Client.Models;

namespace Dratavo.RemoteControl.Server;

/// <summary>
/// Client state and settings
/// </summary>
public class ClientContext : INotifyPropertyChanged
{
    /// <summary>
    /// Backing fields for the notifying properties below. A new instance leaves them all at their
    /// defaults: false, 0 or null.
    /// </summary>
    private bool _enabled;
    private byte _clientVersionHigh;
    private byte _clientVersionLow;
    private uint _connectionFlags;
    private string _userToken;
    private string _userName;
    private RCPermissions _permissions;

    private bool _fullScreenSent;

    private int _flags;
    private int _monitor;
    private int _scale;
    private int _jpegQuality;
    private ColorQuality _bpp;
    private string _oAuthToken;
    private string _ticketId;
    private string _externalTicketId;
    private string _displayName;

    private string _videoPath;
    private string _agentVideoPath;
    private int _videoActivityId;

    private AgentRecordingState _agentRecordingState;
    private bool _canAddAttachment;
    private bool _isLinuxDevice;

    public ClientContext()
    {
    }

    /// <summary>
    /// Raised synchronously on the thread that runs the setter. Assigning a value equal to the
    /// current one raises nothing.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    public bool Enabled
    {
        get => _enabled;
        set
        {
            // Every setter raises the event only on a real change, so re-assigning the same value
            // cannot be used to force subscribers to refresh.
            if (_enabled != value)
            {
                _enabled = value;
                NotifyPropertyChanged();
            }
        }
    }

    public byte ClientVersionHigh
    {
        get => _clientVersionHigh;
        set
        {
            if (_clientVersionHigh != value)
            {
                _clientVersionHigh = value;
                NotifyPropertyChanged();
            }
        }
    }

    public byte ClientVersionLow
    {
        get => _clientVersionLow;
        set
        {
            if (_clientVersionLow != value)
            {
                _clientVersionLow = value;
                NotifyPropertyChanged();
            }
        }
    }

    public uint ConnectionFlags
    {
        get => _connectionFlags;
        set
        {
            if (_connectionFlags != value)
            {
                _connectionFlags = value;
                NotifyPropertyChanged();
            }
        }
    }

    public string UserToken
    {
        get => _userToken;
        set
        {
            // String != compares by value, so an equal string from another instance raises no
            // event. Changing between null and a non-null value does raise one.
            if (_userToken != value)
            {
                _userToken = value;
                NotifyPropertyChanged();
            }
        }
    }

    public string UserName
    {
        get => _userName;
        set
        {
            if (_userName != value)
            {
                _userName = value;
                NotifyPropertyChanged();
            }
        }
    }

    public RCPermissions Permissions
    {
        get => _permissions;
        set
        {
            // An enum comparison: changing any single permission bit counts as a change and
            // notifies subscribers.
            if (_permissions != value)
            {
                _permissions = value;
                NotifyPropertyChanged();
            }
        }
    }

    public bool FullScreenSent
    {
        get => _fullScreenSent;
        set
        {
            if (_fullScreenSent != value)
            {
                _fullScreenSent = value;
                NotifyPropertyChanged();
            }
        }
    }

    public int Flags
    {
        get => _flags;
        set
        {
            if (_flags != value)
            {
                _flags = value;
                NotifyPropertyChanged();
            }
        }
    }

    public int Monitor
    {
        get => _monitor;
        set
        {
            if (_monitor != value)
            {
                _monitor = value;
                NotifyPropertyChanged();
            }
        }
    }

    public int Scale
    {
        get => _scale;
        set
        {
            if (_scale != value)
            {
                _scale = value;
                NotifyPropertyChanged();
            }
        }
    }

    public int JpegQuality
    {
        get => _jpegQuality;
        set
        {
            if (_jpegQuality != value)
            {
                _jpegQuality = value;
                NotifyPropertyChanged();
            }
        }
    }

    public ColorQuality Bpp
    {
        get => _bpp;
        set
        {
            if (_bpp != value)
            {
                _bpp = value;
                NotifyPropertyChanged();
            }
        }
    }

    public string OAuthToken
    {
        get => _oAuthToken;
        set
        {
            if (_oAuthToken != value)
            {
                _oAuthToken = value;
                NotifyPropertyChanged();
            }
        }
    }

    public string TicketId
    {
        get => _ticketId;
        set
        {
            if (_ticketId != value)
            {
                _ticketId = value;
                NotifyPropertyChanged();
            }
        }
    }

    public string ExternalTicketId
    {
        get => _externalTicketId;
        set
        {
            if (_externalTicketId != value)
            {
                _externalTicketId = value;
                NotifyPropertyChanged();
            }
        }
    }

    public string DisplayName
    {
        get => _displayName;
        set
        {
            if (_displayName != value)
            {
                _displayName = value;
                NotifyPropertyChanged();
            }
        }
    }

    public AgentRecordingState AgentRecordingState
    {
        get => _agentRecordingState;
        set
        {
            if (_agentRecordingState != value)
            {
                _agentRecordingState = value;
                NotifyPropertyChanged();
            }
        }
    }

    public string AgentVideoPath
    {
        get => _agentVideoPath;
        set
        {
            if (_agentVideoPath != value)
            {
                _agentVideoPath = value;
                NotifyPropertyChanged();
            }
        }
    }

    public string VideoPath
    {
        get => _videoPath;
        set
        {
            if (_videoPath != value)
            {
                _videoPath = value;
                NotifyPropertyChanged();
            }
        }
    }

    public int VideoActivityId
    {
        get => _videoActivityId;
        set
        {
            if (_videoActivityId != value)
            {
                _videoActivityId = value;
                NotifyPropertyChanged();
            }
        }
    }

    public bool CanAddAttachment
    {
        get => _canAddAttachment;
        set
        {
            if (_canAddAttachment != value)
            {
                _canAddAttachment = value;
                NotifyPropertyChanged();
            }
        }
    }

    /// <summary>
    /// CallerMemberName reports the change as "IsLInuxDevice", so subscribers that filter on the
    /// property name must use that exact spelling.
    /// </summary>
    public bool IsLInuxDevice
    {
        get => _isLinuxDevice;
        set
        {
            if (_isLinuxDevice != value)
            {
                _isLinuxDevice = value;
                NotifyPropertyChanged();
            }
        }
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name. A call from outside a property setter
    /// must pass the name explicitly.
    /// </summary>
    private void NotifyPropertyChanged([CallerMemberName] string name = "")
    {
        // The handler is copied to a local first, so an unsubscribe on another thread between the
        // null check and the call cannot cause a NullReferenceException.
        PropertyChangedEventHandler handler = PropertyChanged;
        handler?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
