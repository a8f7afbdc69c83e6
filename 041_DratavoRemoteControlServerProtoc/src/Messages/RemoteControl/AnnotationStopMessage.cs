namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Annotation Stop message.
    /// </summary>
    public class AnnotationStopMessage : AnnotationMessage
    {
        /// <summary>
        /// This sends only the command byte, and CommandId must be set by the caller.
        /// </summary>
        public AnnotationStopMessage()
        {
        }
    }
}
