namespace Dratavo.IoT.Installer
{
    /// <summary>
    /// Type of button that has been pressed when transitioning between forms
    /// </summary>
    internal enum ButtonTypeEnum
    {
        /// <summary>
        /// First member, so an unset value of this enum reads as BACK.
        /// </summary>
        BACK,
        NEXT,
        CANCEL,
        OTHER
    };
}
