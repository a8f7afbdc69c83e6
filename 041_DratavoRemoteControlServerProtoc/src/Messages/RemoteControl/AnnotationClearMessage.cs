namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Annotation Clear message.
    /// </summary>
    public class AnnotationClearMessage : AnnotationMessage
    {
        /// <summary>
        /// The command byte is left at its default value, so the sender must set CommandId before
        /// serializing.
        /// </summary>
        public AnnotationClearMessage()
        {
        }
    }
}
