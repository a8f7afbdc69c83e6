/*
 * Pixel layout constants shared by the form's column headers and by each service row; each
 * column's X starts after the previous column's width plus a gap.
 */
namespace Dratavo.IoT.Watchdog
{
    internal class Dimensions
    {
        public const int TotalFormWidth = 1100;
        public const int TotalFormHeight = 700;
        public const int YPosLabelHeaders = 30;
        /// <summary>
        /// The first row sits 20 px below the headers, at 50; later rows follow YSpaceBetweenRows
        /// apart.
        /// </summary>
        public const int YPosFirstRow = YPosLabelHeaders + 20;
        public const int YSpaceBetweenRows = 40;
        public const int XPosConfiguredServiceName = 20;
        public const int WidthConfiguredServiceName = 200;
        /// <summary>
        /// The chained sums give 20+200+20 = 240 here, then XPosComputerName 540, XPosStatus 690,
        /// XPosBtnStart 800 and XPosBtnStop 880.
        /// </summary>
        public const int XPosServiceDisplayName = XPosConfiguredServiceName + WidthConfiguredServiceName + 20;
        public const int WidthServiceDisplayName = 270;
        public const int XPosComputerName = XPosServiceDisplayName + WidthServiceDisplayName + 30;
        public const int WidthComputerName = 120;
        public const int XPosStatus = XPosComputerName + WidthComputerName + 30;
        public const int WidthStatus = 100;
        public const int XPosBtnStart = XPosStatus + WidthStatus + 10;
        public const int WidthBtnStart = 70;
        public const int XPosBtnStop = XPosBtnStart + WidthBtnStart +10;
        public const int WidthBtnStop = 70;
    }
}
