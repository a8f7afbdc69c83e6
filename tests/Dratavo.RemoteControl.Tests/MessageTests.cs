using System;
using System.IO;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using Dratavo.RemoteControl.Server.Permissions;
using Dratavo.RemoteControl.Server.Protocol;
using Dratavo.RemoteControl.Server.Protocol.Messages;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl;
using Dratavo.XSight.Framework.MobiControl.Client.Models;
using MessageType = Dratavo.Comm.Protocol.RemoteControl.MessageType;
using PkkCmd = Dratavo.RemoteControl.Server.Permissions.PkkCmd;

namespace Dratavo.RemoteControl.Tests;

public class MessageTests
{
    [Fact]
    public void EachPkkCmdMapsToItsPermission()
    {
        Assert.True(PermissionsMap.IsMessageAllowed(PkkCmd.RemControl, RCPermissions.View));
        Assert.True(PermissionsMap.IsMessageAllowed(PkkCmd.FileRename, RCPermissions.FileSupport));
        Assert.True(PermissionsMap.IsMessageAllowed(PkkCmd.ProcTerminate, RCPermissions.Processes));
        Assert.True(PermissionsMap.IsMessageAllowed(PkkCmd.RegSetValue, RCPermissions.Registry));
        Assert.True(PermissionsMap.IsMessageAllowed(PkkCmd.PkgUninstall, RCPermissions.Packages));
        Assert.True(PermissionsMap.IsMessageAllowed(PkkCmd.SysGetWindowText, RCPermissions.Windows));
        Assert.True(PermissionsMap.IsMessageAllowed(PkkCmd.PropGetList, RCPermissions.Properties));
        Assert.True(PermissionsMap.IsMessageAllowed(PkkCmd.FormatEx, RCPermissions.RemoteWipe));
        Assert.True(PermissionsMap.IsMessageAllowed(PkkCmd.KeyPress, RCPermissions.RemoteControl));
        // Combined requirements need every bit, and a missing one refuses.
        Assert.True(PermissionsMap.IsMessageAllowed(PkkCmd.FileGetEx, RCPermissions.FileSupport | RCPermissions.JavaDownload));
        Assert.False(PermissionsMap.IsMessageAllowed(PkkCmd.FileGetEx, RCPermissions.FileSupport));
        Assert.False(PermissionsMap.IsMessageAllowed(PkkCmd.CommChangeReport, RCPermissions.View));
        Assert.False(PermissionsMap.IsMessageAllowed(PkkCmd.RegGetValue, RCPermissions.View | RCPermissions.FileSupport));
    }

    [Fact]
    public void KeyboardAnnotationAndFileMessagesSerializeAndParseBack()
    {
        // Keyboard: the console's key frame parses into the key message.
        var key = new RemoteControlMessage(MessageType.PC_SENDKEY);
        using (var writer = new DratavoStreamWriter(key.Payload))
        {
            writer.Write(0x41);
        }
        var keyboard = new KeyboardSendMessage();
        keyboard.Deserialize(key.Serialize());
        Assert.Equal(0x41, keyboard.Code);

        var pen = Decode<AnnotationSetPenModeMessage>(new AnnotationSetPenModeMessage { CommandId = AnnotationMessageType.SetPenMode, StrokeColor = "#FF0000", StrokeWidth = 3 });
        Assert.Equal(("#FF0000", 3u), (pen.StrokeColor, pen.StrokeWidth));

        var rename = Decode<DosRenameFileMessage>(new DosRenameFileMessage { OrigName = "a.txt", NewName = "b.txt" });
        Assert.Equal(("a.txt", "b.txt"), (rename.OrigName, rename.NewName));

        var zip = Decode<DosCompressFileMessage>(new DosCompressFileMessage { Command = CompressionCommandTypes.Compress, FilePath = @"\Logs" });
        Assert.Equal((CompressionCommandTypes.Compress, @"\Logs"), (zip.Command, zip.FilePath));

        // A file reply with an error code carries no path.
        var failed = Decode<DosCompressFileMessage>(new DosCompressFileMessage { Command = CompressionCommandTypes.Decompress, FilePath = @"\Logs", ErrorCode = 5 });
        Assert.Null(failed.FilePath);
    }

    [Fact]
    public void AgentDumpLogRequestAndResponseKeepTheirFieldsThroughTheServer()
    {
        // The console's by-list request goes on to the device with its categories.
        var request = Decode<AgentDumpLogRequest>(new AgentDumpLogRequest { DumpType = DumpLogMessageTypes.MCDebugReportByList, Categories = new[] { "Comm", "Ui" } });
        Assert.Equal(new[] { "Comm", "Ui" }, request.Categories);

        // The device's answers go on to the console with the dump type, the file path and the categories.
        var report = FromDevice(new AgentDumpLogResponse { DumpType = DumpLogMessageTypes.MCDebugReport, FilePathOnAgent = @"\Logseport.zip" });
        Assert.Equal((DumpLogMessageTypes.MCDebugReport, @"\Logseport.zip"), (report.DumpType, report.FilePathOnAgent));
        var query = FromDevice(new AgentDumpLogResponse { DumpType = DumpLogMessageTypes.MCDebugReportQuery, Categories = new[] { "Comm" } });
        Assert.Equal(new[] { "Comm" }, query.Categories);
    }

    private static AgentDumpLogResponse FromDevice(AgentDumpLogResponse message)
    {
        using var frame = new PocketCommMessageHandler().Encode(message, true);
        Assert.True(new PocketCommMessageHandler().Decode(frame, false, out PocketCommMsg parsed));
        return Assert.IsType<AgentDumpLogResponse>(parsed);
    }

    private static T Decode<T>(PocketCommMsg message) where T : PocketCommMsg
    {
        using var frame = new PocketCommMessageHandler().Encode(message, false);
        Assert.True(new PocketCommMessageHandler().Decode(frame, true, out PocketCommMsg parsed));
        return Assert.IsType<T>(parsed);
    }
}
