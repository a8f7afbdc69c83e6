namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Components
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;

    /// <summary>
    /// A popup that stays above its own window only: a plain WPF popup is topmost and would cover
    /// other applications' windows.
    /// </summary>
    public class NonTopmostPopup : Popup
    {
        private static readonly IntPtr HwndNoTopmost = new IntPtr(-2);
        private const uint SwpNoSize = 0x0001;
        private const uint SwpNoMove = 0x0002;
        private const uint SwpNoActivate = 0x0010;

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            if (this.Child != null && PresentationSource.FromVisual(this.Child) is HwndSource source)
            {
                SetWindowPos(source.Handle, HwndNoTopmost, 0, 0, 0, 0, SwpNoMove | SwpNoSize | SwpNoActivate);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    }
}
