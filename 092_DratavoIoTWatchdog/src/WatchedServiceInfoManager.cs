/*
 * Creates WatchedServiceInfo rows on one form and stacks them, the first at YPosFirstRow (50) and
 * each next one YSpaceBetweenRows (40) lower, so the third service sits at 130.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using System.Windows.Forms;

namespace Dratavo.IoT.Watchdog
{
    internal class WatchedServiceInfoManager
    {
        /// <summary>
        /// Y position the next added row will use.
        /// </summary>
        private int posY;
        private Form form;

        public WatchedServiceInfoManager(Form theForm)
        {
            this.WatchedServices = new List<WatchedServiceInfo>();
            posY = Dimensions.YPosFirstRow;
            form = theForm;
        }

        public List<WatchedServiceInfo> WatchedServices { get; set; }

        /// <summary>
        /// Row order on screen follows the order of calls.
        /// </summary>
        public void AddService(string serviceName, string computerName)
        {
            WatchedServiceInfo info = new WatchedServiceInfo(serviceName, computerName, this.form, posY);
            this.WatchedServices.Add(info);
            posY += Dimensions.YSpaceBetweenRows;
        }
    }
}
