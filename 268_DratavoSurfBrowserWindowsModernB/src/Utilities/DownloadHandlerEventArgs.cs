namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;

    /// <summary>
    /// DownloadHandler EventArgs.
    /// </summary>
    public class DownloadHandlerEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadHandlerEventArgs"/> class.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="percentage">The percentage.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="url">The URL.</param>
        /// <param name="fileStatus">The file status.</param>
        public DownloadHandlerEventArgs(string location, double percentage, int id, string url, string fileStatus)
        {
            // Progress is passed as a percentage, so 50 means half done; the identifier ties
            // repeated updates to one download.
            this.Id = id;
            this.Url = url;
            this.Location = location;
            this.Percentage = percentage;
            this.FileStatus = fileStatus;
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the percentage.
        /// </summary>
        /// <value>
        /// The percentage.
        /// </value>
        public double Percentage { get; set; }

        /// <summary>
        /// Gets or sets the file status.
        /// </summary>
        /// <value>
        /// The file status.
        /// </value>
        public string FileStatus { get; set; }
    }
}
