namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Annotation Laser Message. It is like abstraction layer for laser type of annotations.
    /// </summary>
    public class AnnotationLaserMessage : AnnotationMessage
    {
        /// <summary>
        /// It has no extra fields, so only the command byte is sent.
        /// </summary>
        public AnnotationLaserMessage()
        {
        }
    }
}
