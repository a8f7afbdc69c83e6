using log4net;
using Dratavo.IoT.NetStandardCommon;
using System;
using System.Windows.Forms;

namespace Dratavo.IoT.Installer.Screens
{
    public partial class FileStoreServiceCleanup : BaseInstallForm
    {
        private static readonly ILog Log = LogManager.GetLogger("Installer - FileStoreServiceCleanup");
        /// <summary>
        /// Holds the single lazily created screen, so the wizard reuses the same form and its
        /// chosen state when the user navigates back and forth.
        /// </summary>
        private static FileStoreServiceCleanup instance;
        private System.ComponentModel.IContainer components;

        #region Interface

        private FileStoreServiceCleanup()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
        }

        /// <summary>
        /// Builds the form on first access only, so Initialize runs once and the path sentence is
        /// appended to the label a single time.
        /// </summary>
        internal static FileStoreServiceCleanup Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FileStoreServiceCleanup();
                    Initialize(instance);
                }
                return instance;
            }
        }
        #endregion Interface

        /// <summary>
        /// Seeds the checkbox from the stored installer choice, then appends the file store path to
        /// the existing label text, but only when a path was found.
        /// </summary>
        private static void Initialize(FileStoreServiceCleanup instance)
        {
            instance.cbFilesFromFileSystem.Checked = InstallerConfigs.RemoveFsStoredFilesIfPossible;
            string fileStorePath = instance.GetFileStoreFilesLocation();
            if (fileStorePath != null)
            {
                var label = instance.lblFsCleanupInfo;
                label.Text += ". The files are located at " + fileStorePath;
            }
        }

        /// <summary>
        /// Connects with the installer's SQL host and credentials to the
        /// DratavoConnectFileStoreService database, takes Item1 of the builder's result as the
        /// connection string, and reads the RootFolderName setting. Any failure yields null, which
        /// leaves the label unchanged.
        /// </summary>
        private string GetFileStoreFilesLocation()
        {
            var configs = InstallerConfigs;
            try
            {
                var connectionString = SQLHelper.BuildSQLConnectionString(
                    configs.SQLIntegratedSecurity,
                    configs.SQLServerHost,
                    "DratavoConnectFileStoreService",
                    configs.SQLUsername,
                    configs.SQLPassword
                ).Item1;

                return SQLHelper.GetApplicationConfigFromDb(
                    connectionString,
                    "RootFolderName"
                );
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the checkbox back into the shared installer configuration. There is nothing to
        /// check, so it returns true and Next always proceeds.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            InstallerConfigs.RemoveFsStoredFilesIfPossible = cbFilesFromFileSystem.Checked;

            return true;
        }

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            Navigation.Back(this);
        }

        /// <summary>
        /// Saves the choice before navigating so the later steps see the current checkbox state.
        /// </summary>
        private void BtnNext_Click(object sender, EventArgs e)
        {
            if (ValidateAndSaveChoices())
                Navigation.Next(this);
        }

        /// <summary>
        /// The application exits only when MaybeExit returns true.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (MaybeExit(this))
                Application.Exit();
        }

        /// <summary>
        /// These three handlers forward to the base drag helpers so the window can be moved by
        /// dragging.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            MouseDownDrag(sender, e);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            MouseMoveDrag(sender, e);
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            MouseUpDrag(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
