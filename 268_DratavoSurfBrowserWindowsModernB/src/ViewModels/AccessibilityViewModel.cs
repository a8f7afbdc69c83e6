using System;
using System.Windows;
using System.Windows.Input;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// Represents view model for accessibility.
    /// </summary>
    public class AccessibilityViewModel : ViewModelBase
    {
        private readonly IUserSettingsService mUserSettingsService;
        private IWindowControlsViewModel mWindowControlsViewModelInstance;
        private bool mFullScreenMode = false;
        /// <summary>
        /// Set only by the FullScreenMode setter and cleared by FullScreenCommand, so the command
        /// acts only when the choice differs from what the settings service held at the time it was
        /// set.
        /// </summary>
        private bool mIsFullScreenUpdated;
 
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessibilityViewModel"/> class.
        /// </summary>
        /// <param name="userSettingsService">user setting service instance.</param>
        ///
        /// <param name="windowControlsViewModelInstance">Window Controls View Model Instance Reference.</param>
        public AccessibilityViewModel(IUserSettingsService userSettingsService, IWindowControlsViewModel windowControlsViewModelInstance)
        {
            mUserSettingsService = userSettingsService ?? throw new ArgumentNullException(nameof(userSettingsService));
            mWindowControlsViewModelInstance = windowControlsViewModelInstance ?? throw new ArgumentNullException(nameof(windowControlsViewModelInstance));
        }


        /// <summary>
        /// Gets load accessibility setting comamnd.
        /// </summary>
        public ICommand LoadAccessibilitySettingsCommand
        {
            get
            {
                // A new command object is built on every read of this property; it has no
                // can-execute check.
                return new RelayCommands(
                    parameters =>
                    {
                        // Going through the property setter keeps the dirty flag in step, and
                        // because the loaded value equals the stored one, loading alone never
                        // raises it.
                        FullScreenMode = mUserSettingsService.GetFullScreenMode();
                    },
                    null);
            }
        }

        /// <summary>
        /// Gets the full screen mode on or off command.
        /// </summary>
        public ICommand FullScreenCommand
        {
            get
            {
                return new RelayCommands(
                    parameters =>
                    {
                        // The parameter is expected to be an element inside the target window; any
                        // other value gives a null window and the command does nothing.
                        Window window = Window.GetWindow(parameters as FrameworkElement);

                        if (window != null)
                        {
                            // Nothing changed since the last load or apply, so the stored setting
                            // and the window state are left as they are.
                            if (!mIsFullScreenUpdated)
                            {
                                return;
                            }

                            // Cleared before saving, so a repeated invoke without a new change
                            // does not save or resize again.
                            mIsFullScreenUpdated = false;
                            // The flag is stored through its string form, "True" or "False".
                            mUserSettingsService.SetFullScreenMode(mFullScreenMode.ToString());
                            // The window state follows the value read back from the service, not
                            // the local field, so it matches whatever was actually stored.
                            bool isFullScreenEnabled = mUserSettingsService.GetFullScreenMode();

                            WindowStateManager.IsFullScreenEnabled = isFullScreenEnabled;

                            if (isFullScreenEnabled)
                            {
                                WindowStateManager.DoFullscreen(window);
                                // The window controls' maximized flag is taken from the state
                                // manager after the resize, in both branches.
                                WindowControlsViewModelInstance.IsMaximized = WindowStateManager.IsFull;
                            }
                            else
                            {
                                WindowStateManager.DoMaximize(window);
                                WindowControlsViewModelInstance.IsMaximized = WindowStateManager.IsMax;
                            }
                        }
                    },
                    null);
            }
        }

        /// <summary>
        /// Gets value stating if Default Full Screen Mode is available or not.
        /// </summary>
        public bool DefaultFullScreenMode
        {
            get { return mUserSettingsService.DefaultFullScreenMode(); }
        }

        /// <summary>
        /// Gets value stating whether hide screen mode setting was enabled or not.
        /// </summary>
        public bool HideFullScreenMode
        {
            get { return mUserSettingsService.HideFullScreenMode(); }
        }

        /// <summary>
        /// Gets value stating whether hide accessibility setting was enabled or not.
        /// </summary>
        public bool HideAccessibilitySettings
        {
            get { return mUserSettingsService.HideAccessibilitySettings(); }
        }

        /// <summary>
        /// Gets or sets value stating whether full screen mode setting is enabled or not.
        /// </summary>
        public bool FullScreenMode
        {
            get
            {
                return mFullScreenMode;
            }

            set
            {
                // Compared with the stored setting, not the previous local value: toggling on and
                // back off leaves the flag raised, and FullScreenCommand then saves the unchanged
                // value again.
                if (mUserSettingsService.GetFullScreenMode() != value)
                {
                    mIsFullScreenUpdated = true;
                }
                mFullScreenMode = value;
                OnPropertyChanged(nameof(FullScreenMode));
            }
        }

        /// <summary>
        /// Gets or sets the window controls view model instance.
        /// </summary>
        public IWindowControlsViewModel WindowControlsViewModelInstance
        {
            get => mWindowControlsViewModelInstance;
            set
            {
                mWindowControlsViewModelInstance = value;
                OnPropertyChanged(nameof(WindowControlsViewModelInstance));
            }
        }
    }
}
