using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SimConfigs
{
    public partial class SelectMqttCertificateView : UserControl
    {
        /// <summary>
        /// Code-behind only loads markup; behaviour lives in SelectMqttCertificateViewModel.
        /// </summary>
        public SelectMqttCertificateView()
        {
            InitializeComponent();
        }
    }
}
