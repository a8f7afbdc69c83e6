// The messages of this assembly are typed by the remote-control message types of Dratavo.Comm.Protocol; both
// Dratavo.Comm.Protocol and Dratavo.Comm.Protocol.RemoteControl declare a MessageType, so the name is bound here.
global using MessageType = Dratavo.Comm.Protocol.RemoteControl.MessageType;
