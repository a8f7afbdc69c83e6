namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Annotation Reset message.
    /// </summary>
    public class AnnotationResetMessage : AnnotationMessage
    {
        /// <summary>
        /// This sends only the command byte, and CommandId must be set by the caller.
        /// </summary>
        public AnnotationResetMessage()
        {
        }
    }
}
