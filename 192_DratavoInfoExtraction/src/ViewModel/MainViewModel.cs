/*
 * Backs the main window. The user picks either a file through a dialog or an installed package
 * from a drop-down, and PopulateInfoFields sends that choice to an ApplicationDescriptorHandler
 * built from four engines. The returned description is turned into view models whose public
 * properties are exposed by reflection as key/value lists for binding. The raw SHA-1 and SHA-256
 * strings and the chosen hash type sit in static fields, so every instance shares them, and
 * switching CurrentHashType re-reads them through GetHash. The constructor does not fill the
 * package list, so LoadDropDownItems must be called for that.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Dratavo.InfoExtraction.Controls;
using Dratavo.InfoExtraction.Data.Engines;
using Dratavo.InfoExtraction.Models;
using Dratavo.InfoExtraction.Properties;
using FileInfo = Dratavo.InfoExtraction.Models.FileInfo;

namespace Dratavo.InfoExtraction.ViewModel
{
    /// <summary>
    ///     This class contains properties that the main View can data bind to.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Appended after every entry in the copied text, so each key/value pair ends with a CRLF.
        /// </summary>
        private const string BlankLine = "\r\n";
        private const string HashTypeKeyString = "Hash type: ";
        private const string HashKeyString = "Hash: ";

        /// <summary>
        ///     Backing field for FileInfo.
        /// </summary>
        private FileInfoViewModel _fileInfo;

        /// <summary>
        ///     Backing field for PublisherInfo.
        /// </summary>
        private PublisherInfoViewModel _publisherInfo;

        /// <summary>
        ///     Backing field for HashInfo.
        /// </summary>
        private string _hashInfo;

        /// <summary>
        ///     Backing field for ByFile.
        /// </summary>
        private bool _byFile;

        /// <summary>
        ///     Backing field for ByApp.
        /// </summary>
        private bool _byApp;

        /// <summary>
        ///     Backing field for FileName.
        /// </summary>
        private string _fileName;

        /// <summary>
        ///     Backing field for DropDownSelectedItem.
        /// </summary>
        private DropDownItem _dropDownSelectedItem;

        /// <summary>
        ///     Backing field for DropDownItemIndex.
        /// </summary>
        private int _dropDownItemIndex;

        /// <summary>
        ///     Backing store for CurrentHashType.
        /// </summary>
        internal static HashType InternalCurrentHashType;

        /// <summary>
        ///     Backing store for Sha1Hash.
        /// </summary>
        private static string _sha1Hash;

        /// <summary>
        ///     Backing store for Sha256Hash.
        /// </summary>
        private static string _sha256Hash;

        /// <summary>
        ///     The application descriptor handler.
        /// </summary>
        private readonly ApplicationDescriptorHandler _applicationDescriptorHandler;

        /// <summary>
        ///     Backing field for DropDownItems.
        /// </summary>
        private List<DropDownItem> _dropDownItems;

        /// <summary>
        ///     Backing field for DropDownItemsUnavailable.
        /// </summary>
        private bool _dropDownItemsUnavailable;

        /// <summary>
        /// Assigned once in the constructor; the private setters keep outside code from replacing
        /// the bound commands.
        /// </summary>
        public RelayCommand BrowseClick { get; private set; }

        public RelayCommand HelpClick { get; private set; }

        public RelayCommand CopyAllClick { get; private set; }

        /// <summary>
        /// Set to true by LoadDropDownItems when building the package list throws; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool DropDownItemsUnavailable
        {
            get { return _dropDownItemsUnavailable; }
            set { Set(ref _dropDownItemsUnavailable, value); }
        }

        /// <summary>
        /// -1 means no package is selected; the constructor and a successful file browse both set
        /// it to -1.
        /// </summary>
        public int DropDownItemIndex
        {
            get { return _dropDownItemIndex; }
            set { Set(ref _dropDownItemIndex, value); }
        }

        /// <summary>
        /// The backing field is static and shared across instances. PopulateInfoFields writes the
        /// field directly, which skips the change notification this setter would raise.
        /// </summary>
        public string Sha1Hash
        {
            get { return _sha1Hash; }
            set { Set(ref _sha1Hash, value); }
        }

        public string Sha256Hash
        {
            get { return _sha256Hash; }
            set { Set(ref _sha256Hash, value); }
        }

        public List<DropDownItem> DropDownItems
        {
            get { return _dropDownItems; }
            set { Set(ref _dropDownItems, value); }
        }

        public List<HashType> HashChoices { get; set; }

        /// <summary>
        /// The hash type is held in a static field that ConvertHashInfo also reads, so a change
        /// here affects both the hash shown now and how the next selection's hash is formatted.
        /// </summary>
        public HashType CurrentHashType
        {
            get { return InternalCurrentHashType; }
            set
            {
                Set(ref InternalCurrentHashType, value);
                // GetHash does nothing unless both hashes are cached, so for a description without
                // hashes HashInfo keeps its current text, such as N/A.
                GetHash(value);
            }
        }

        public bool ByFile
        {
            get { return _byFile; }
            set { Set(ref _byFile, value); }
        }

        public bool ByApp
        {
            get { return _byApp; }
            set { Set(ref _byApp, value); }
        }

        public string FileName
        {
            get { return _fileName; }
            set { Set(ref _fileName, value); }
        }

        /// <summary>
        ///     Load Drop down items
        /// </summary>
        public void LoadDropDownItems()
        {
            // Any exception from querying packages or reading manifests is swallowed.
            // DropDownItems then keeps its previous value (null on the first call), and the
            // unavailable flag is raised for the view.
            try
            {
                DropDownItems = CreateDropDownItems();
            }
            catch (Exception)
            {
                DropDownItemsUnavailable = true;
            }
        }

        /// <summary>
        ///     Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel()
        {
            BrowseClick = new RelayCommand(ExecuteBrowseButton);
            HelpClick = new RelayCommand(ExecuteHelpClick);
            CopyAllClick = new RelayCommand(ExecuteCopyAllClick);

            // Empty view models give both lists their rows before anything is chosen;
            // ConvertFileInfo is not used here, so the values start as null rather than N/A.
            FileInfo = new FileInfoViewModel();
            PublisherInfo = new PublisherInfoViewModel();
            HashChoices = CreateHashChoices();
            // Writing the static field directly bypasses the property setter, and with it GetHash
            // and the change notification. Because the field is static, this also resets the hash
            // type seen by any other instance.
            InternalCurrentHashType = HashType.Sha256;
            // Clearing both static caches makes GetHash a no-op until a description has been
            // loaded.
            Sha1Hash = null;
            Sha256Hash = null;
            DropDownItemIndex = -1;
            // The handler receives one engine for each family of input types and is reused for
            // every selection.
            _applicationDescriptorHandler = new ApplicationDescriptorHandler(
                ApplicationDescriptorFactory.CreateApplicationDescriptorEngine(EngineType.AppxAndXap),
                ApplicationDescriptorFactory.CreateApplicationDescriptorEngine(EngineType.ExeAndDll),
                ApplicationDescriptorFactory.CreateApplicationDescriptorEngine(EngineType.MsiAndPs1),
                ApplicationDescriptorFactory.CreateApplicationDescriptorEngine(EngineType.PackageBased));
        }

        private void ExecuteBrowseButton()
        {
            // Each filter entry is a description and a semicolon-separated pattern list, joined by
            // '|'. The first entry combines every supported extension, and the last allows any
            // file.
            var dlg = new OpenFileDialog
            {
                Filter =
                    "All Supported Files|*.appx;*.xap;*.exe;*.dll;*.ps1;*.msi;" +
                    "|APPX Files (*.appx)|*.appx" +
                    "|XAP Files (*.xap)|*.xap" +
                    "|EXE Files (*.exe)|*.exe" +
                    "|DLL Files (*.dll)|*.dll" +
                    "|Power Shell Files (*.ps1)|*.ps1" +
                    "|MSI Files (*.msi)|*.msi" +
                    "|All Files (*.*)|*.*"
            };
            // With AddExtension off, the chosen name comes back as picked, with no default
            // extension appended.
            dlg.AddExtension = false;

            if (dlg.ShowDialog() == true)
            {
                // This check is needed because the dialog's "All Files" filter lets any file be
                // chosen. Case is ignored, so "APP.EXE" passes like "app.exe".
                if (!SupportedFileTypes.CombinedListOfFileTypes.Any(s => dlg.FileName.EndsWith(s, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBox.Show(Resources.FileTypeNotSupported, "Windows Companion for MobiControl", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    // Returning here leaves the display exactly as it was before the dialog
                    // opened.
                    return;
                }
                // The fields switch to file mode only when a description loaded. On failure,
                // PopulateInfoFields has already shown a message and the previous display is kept.
                if (PopulateInfoFields(dlg.FileName, null, null))
                {
                    FileName = dlg.FileName;
                    ByFile = true;
                    ByApp = false;
                    // Clears the drop-down selection while file data is shown.
                    DropDownItemIndex = -1;
                }
            }
        }

        private void ExecuteHelpClick()
        {
            // Opens the help page with the shell's default handler for web addresses.
            Process.Start("http://help.example/mc/help/v13/en/default.htm#cshid=AppLockUtilityDetailDialog_windowsphone");
        }

        private void ExecuteCopyAllClick()
        {
            var copyString = new StringBuilder();
            foreach (var item in ApplicationList.Concat(PublisherList))
            {
                copyString.Append(item.Key + ": " + item.Value + BlankLine);
            }
            // The hash section always goes last as two lines, e.g. 'Hash type: Sha256' followed by
            // 'Hash: ' and the displayed HashInfo, which may be N/A.
            copyString.Append(HashTypeKeyString + CurrentHashType + "\r\n" + HashKeyString + HashInfo + BlankLine);

            Clipboard.SetText(copyString.ToString());

            // Broadcast through the default messenger so any registered listener can react to the
            // copy; this method neither waits for a receiver nor checks that one exists.
            Messenger.Default.Send(new CopyAllNotificationMessage());
        }

        //Used to load the PublisherInfo and the ApplicationInfo on drop down-item selection
        public DropDownItem DropDownSelectedItem
        {
            get { return _dropDownSelectedItem; }
            set
            {
                // Storing the value first means the reads of DropDownSelectedItem below see the
                // new item.
                Set(ref _dropDownSelectedItem, value);
                // A null selection only stores null and leaves the displayed data alone.
                if (value != null)
                {
                    // Package selection passes no file name. The mode flags below are set whatever
                    // PopulateInfoFields returns.
                    PopulateInfoFields(null, DropDownSelectedItem.Package, DropDownSelectedItem.DisplayName);
                    ByFile = false;
                    FileName = "";
                    ByApp = true;
                }
            }
        }

        private static List<HashType> CreateHashChoices()
        {
            // Sha256 is listed first, matching the constructor's default hash type.
            return new List<HashType> { HashType.Sha256, HashType.Sha1 };
        }

        //Loads Name of application by traversing all folders for the one with given fullName.
        //Returns null if no application with given fullName find.
        public static string GetAppName(string fullName)
        {
            // Scans the folders under the fixed WindowsApps path and matches each folder's last
            // path segment against fullName with a case-sensitive ordinal comparison. Errors while
            // listing the folder propagate to the caller.
            foreach (var directory in Directory.GetDirectories("c:\\program files\\WindowsApps\\"))
            {
                if (directory.Split('\\').Last().Equals(fullName))
                {
                    // A matching folder with no manifest, or with a manifest that lacks
                    // DisplayName, does not end the loop; if nothing else matches, the method
                    // returns null.
                    if (File.Exists(directory + "\\AppxManifest.xml"))
                    {
                        var manifest = new XmlDocument();
                        // With no resolver set, external DTDs and entities referenced by the
                        // manifest are not fetched during loading.
                        manifest.XmlResolver = null;
                        manifest.Load(directory + "\\AppxManifest.xml");
                        // Only the first DisplayName element in document order is used. Its text
                        // may be an 'ms-resource:' reference, which CreateDropDownItems rejects.
                        if (manifest.GetElementsByTagName("DisplayName")[0] != null)
                        {
                            return manifest.GetElementsByTagName("DisplayName")[0].InnerText;
                        }
                    }
                }
            }
            return null;
        }

        private static List<DropDownItem> CreateDropDownItems()
        {
            // FindPackages with no arguments covers packages for all users and requires elevated
            // rights. Its failures, like those of GetAppName, propagate to LoadDropDownItems.
            var packageManager = new PackageManager();

            var packages = packageManager.FindPackages();
            var dropDownItems = new List<DropDownItem>();
            foreach (var package in packages)
            {
                // The manifest's display name is preferred; package.Id.Name is the fallback.
                var name = GetAppName(package.Id.FullName);
                // Empty names and unresolved resource strings are rejected. Example: a package
                // whose manifest name starts with 'ms-resource:' is listed under its Id.Name
                // instead.
                if (!string.IsNullOrEmpty(name) && !name.StartsWith("ms-resource:"))
                {
                    // A display name already used by an earlier package also falls through to the
                    // Id.Name branch. So two packages titled 'Photos' appear once as 'Photos' and
                    // once under the second package's Id.Name, and the second is skipped if that
                    // name is taken too.
                    if (dropDownItems.All(template => template.DisplayName != name))
                    {
                        dropDownItems.Add(new DropDownItem { DisplayName = name, Package = package });
                        // continue skips the fallback, so a package is added at most once.
                        continue;
                    }
                }
                if (dropDownItems.All(template => template.DisplayName != package.Id.Name))
                {
                    dropDownItems.Add(new DropDownItem { DisplayName = package.Id.Name, Package = package });
                }
            }
            // The final list is sorted by DisplayName with the default string comparer.
            return dropDownItems.Distinct().OrderBy(d => d.DisplayName).ToList();
        }

        /// <summary>
        ///     The FileInfo property.
        /// </summary>
        public FileInfoViewModel FileInfo
        {
            get { return _fileInfo; }
            set
            {
                // Notifies ApplicationList, the reflected view of this object, so bound lists
                // re-enumerate. Changing a property on the existing FileInfoViewModel raises
                // nothing.
                _fileInfo = value;
                RaisePropertyChanged("ApplicationList");
            }
        }

        /// <summary>
        ///     The ApplicationList property reflects data from the FileInfo property.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> ApplicationList
        {
            get
            {
                // A null FileInfo yields an empty sequence, not null.
                if (FileInfo != null)
                {
                    var type = typeof (FileInfoViewModel);
                    // Produces one row per public instance property of FileInfoViewModel, labelled
                    // with its DisplayName attribute when present and otherwise with the property
                    // name. The getter is lazy, so reflection runs again on every enumeration.
                    foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    {
                        var displayName = property.GetCustomAttribute<DisplayNameAttribute>();
                        // Values go through ToString, so non-string properties show their default
                        // text form and null stays null.
                        var value = property.GetValue(FileInfo) == null ? null : property.GetValue(FileInfo).ToString();
                        yield return new KeyValuePair<string, string>(displayName == null ? property.Name : displayName.DisplayName, value);
                    }
                }
            }
            // The empty setter accepts and discards any assignment, such as one from a two-way
            // binding.
            set { }
        }

        /// <summary>
        ///     The PublisherInfo property.
        /// </summary>
        public PublisherInfoViewModel PublisherInfo
        {
            get { return _publisherInfo; }
            set
            {
                _publisherInfo = value;
                // As with FileInfo, notifies the derived PublisherList so its rows are read again.
                RaisePropertyChanged("PublisherList");
            }
        }

        /// <summary>
        ///     The PublisherList property reflects data from the PublisherInfo property.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> PublisherList
        {
            get
            {
                // Uses the same reflection scheme as ApplicationList, applied to the three
                // labelled properties of PublisherInfoViewModel.
                if (PublisherInfo != null)

                {
                    var type = typeof (PublisherInfoViewModel);
                    foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    {
                        var displayName = property.GetCustomAttribute<DisplayNameAttribute>();
                        var value = property.GetValue(PublisherInfo) == null ? null : property.GetValue(PublisherInfo).ToString();
                        yield return new KeyValuePair<string, string>(displayName == null ? property.Name : displayName.DisplayName, value);
                    }
                }
            }
            set { }
        }

        /// <summary>
        ///     The HashInfo property.
        /// </summary>
        public string HashInfo
        {
            get { return _hashInfo; }
            set { Set(ref _hashInfo, value); }
        }

        /// <summary>
        ///     The GetHash method sets the contents of the HashInfo property for a given HashType.
        /// </summary>
        public void GetHash(HashType? hashChoice)
        {
            // Both cached hashes must be present; if either is null, HashInfo keeps whatever
            // PopulateInfoFields or an earlier call set.
            if (_sha1Hash == null || _sha256Hash == null)
            {
                return;
            }
            // A null hashChoice, or any other enum value, matches no case and leaves HashInfo
            // unchanged.
            switch (hashChoice)
            {
                case HashType.Sha1:
                    // The raw cached string is shown, so unlike ConvertHashInfo, an empty hash is
                    // not replaced with N/A.
                    HashInfo = _sha1Hash;
                    break;
                case HashType.Sha256:
                    HashInfo = _sha256Hash;
                    break;
            }
        }

        /// <summary>
        /// fileName is set for a file selection and null for a package selection, where package and
        /// packageDisplayName are given instead. Returns true only when the display was updated.
        /// </summary>
        public bool PopulateInfoFields(string fileName, Package package, string packageDisplayName)
        {
            FullApplicationDescription fullDescription;

            try
            {
                fullDescription = _applicationDescriptorHandler.GetApplicationDescription(new InputForFullDescription { FilePath = fileName, Package = package, PackageDisplayName = packageDisplayName });
            }
            catch (FileLoadException)
            {
                // The specific exception types are caught first so each gets its own message, and
                // anything else is reported as a parse failure. Every failure shows a message and
                // returns false before any displayed field changes.
                MessageBox.Show(Resources.UnableToOpenFile, "Windows Companion for MobiControl", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return false;
            }
            catch (InvalidDataException)
            {
                MessageBox.Show(Resources.InputFileOfIncorrectType, "Windows Companion for MobiControl", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return false;
            }
            catch (NotSupportedException)
            {
                MessageBox.Show(Resources.FileCouldNotBeRead, "Windows Companion for MobiControl", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return false;
            }
            catch (Exception)
            {
                MessageBox.Show(Resources.FailedToParseFile, "Windows Companion for MobiControl", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return false;
            }

            if (fullDescription == null)
            {
                // A null description is reported the same way as a parse failure.
                MessageBox.Show(Resources.FailedToParseFile, "Windows Companion for MobiControl", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return false;
            }

            // Expects FileInfo, PublisherInfo and HashInfo to be non-null, because the converters
            // dereference them outside the try block.
            FileInfo = ConvertFileInfo(fullDescription.FileInfo);
            PublisherInfo = ConvertPublisherInfo(fullDescription.PublisherInfo);
            // Formatted for the hash type currently selected, so a SHA-1 choice carries over to
            // the next file.
            HashInfo = ConvertHashInfo(fullDescription.HashInfo);
            // The raw values are cached in the static fields, bypassing the Sha1Hash and
            // Sha256Hash setters and their notifications. A null value here keeps GetHash inert
            // until a description arrives with both hashes.
            _sha1Hash = fullDescription.HashInfo.Sha1Hash;
            _sha256Hash = fullDescription.HashInfo.Sha256Hash;
            return true;
        }

        public static FileInfoViewModel ConvertFileInfo(FileInfo fileInfo)
        {
            // Each null or empty string becomes 'N/A' so no row is blank; non-empty values are
            // copied unchanged.
            return new FileInfoViewModel
            {
                AppId = string.IsNullOrEmpty(fileInfo.AppId) ? "N/A" : fileInfo.AppId,
                ApplicationId = string.IsNullOrEmpty(fileInfo.ApplicationId) ? "N/A" : fileInfo.ApplicationId,
                ApplicationName = string.IsNullOrEmpty(fileInfo.ApplicationName) ? "N/A" : fileInfo.ApplicationName,
                ApplicationType = string.IsNullOrEmpty(fileInfo.ApplicationType) ? "N/A" : fileInfo.ApplicationType,
                PackageFullName = string.IsNullOrEmpty(fileInfo.PackageFullName) ? "N/A" : fileInfo.PackageFullName, 
                PackageFamilyName = string.IsNullOrEmpty(fileInfo.PackageFamilyName) ? "N/A" : fileInfo.PackageFamilyName,
                Version = string.IsNullOrEmpty(fileInfo.Version) ? "N/A" : fileInfo.Version
            };
        }

        public static PublisherInfoViewModel ConvertPublisherInfo(PublisherInfo publisherInfo)
        {
            // Applies the same N/A rule; e.g. the null BinaryName that a Xap description carries
            // is shown as 'N/A'.
            return new PublisherInfoViewModel
            {
                BinaryName = string.IsNullOrEmpty(publisherInfo.BinaryName) ? "N/A" : publisherInfo.BinaryName,
                ProductName = string.IsNullOrEmpty(publisherInfo.ProductName) ? "N/A" : publisherInfo.ProductName,
                Publisher = string.IsNullOrEmpty(publisherInfo.Publisher) ? "N/A" : publisherInfo.Publisher
            };
        }

        public static string ConvertHashInfo(HashInfo hashInfo)
        {
            // Reads the static hash type rather than a parameter, so the result depends on the
            // selection at call time. For example, with Sha1 selected and a null Sha1Hash, the
            // text is 'N/A' even when Sha256Hash is present.
            switch (InternalCurrentHashType)
            {
                case HashType.Sha256:
                    return string.IsNullOrEmpty(hashInfo.Sha256Hash) ? "N/A" : hashInfo.Sha256Hash;
                case HashType.Sha1:
                    return string.IsNullOrEmpty(hashInfo.Sha1Hash) ? "N/A" : hashInfo.Sha1Hash;
                // Any hash type other than the two listed yields 'N/A'.
                default:
                    return "N/A";
            }
        }
    }
}
