/*
 * Code-behind for the simulator configuration page; the constructor only loads its Avalonia
 * markup.
 */
using Avalonia.Controls;
using Avalonia.Logging;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.AdminUtility.Features.SimConfigs
{
    public partial class SimConfigsPageView : UserControl
    {
        public SimConfigsPageView()
        {
            InitializeComponent();
        }
    }
}
