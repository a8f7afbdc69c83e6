/*
 * Avalonia user control whose constructor only builds its markup-defined layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.DatabaseConfigs
{
    public partial class WinAuthTestView : UserControl
    {
        public WinAuthTestView()
        {
            InitializeComponent();
        }
    }
}
