/*
 * Holds the security panel's options and trusted host list for binding, and setting some options
 * resets others. Turning certificate authentication off clears AcceptByThumbprint and turning it
 * on clears AcceptByActiveDirectoryUser; each of those setters then clears its own value field.
 * Trusted hosts live in a private list, every change raises a TrustedHosts notification, and
 * reading TrustedHosts returns a new ObservableCollection copy. Hosts get ids from an increasing
 * counter, which DeleteTrustedHost uses.
 */
using CloudLinkAdminUtility.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace CloudLinkAdminUtility.ViewModels
{
    public class SecurityPanelViewModel : ViewModelBase
    {
        private string _certificateThumbprint;
        /// <summary>
        /// Next id handed out by CreateHostInfo; it only increases, so ids stay unique after
        /// deletes and clears.
        /// </summary>
        private int _nextAvailableHostId = 0;
        private bool? _acceptRequestsFromSelectedHosts;
        private bool? _useCertificateAuthentication;
        
        private bool? _acceptByActiveDirectoryUser;

        private bool? _acceptByThumbprint;
        private string _activeDirectoryUser;
        private List<HostInfo> _trustedHosts = new List<HostInfo>();

        public string CertificateThumbprint
        {
            get
            {
                return _certificateThumbprint;
            }

            set
            {
                _certificateThumbprint = value;
                OnPropertyChanged(() => CertificateThumbprint);
            }
        }

        public bool? AcceptRequestsFromSelectedHosts
        {
            get
            {
                return _acceptRequestsFromSelectedHosts;
            }

            set
            {
                _acceptRequestsFromSelectedHosts = value;
                OnPropertyChanged(() =>
                    AcceptRequestsFromSelectedHosts);

                // Any assignment, even of the same value, empties the host list, so hosts must be
                // added after it, as MainViewModel.Load does.
                _trustedHosts.Clear();
                OnPropertyChanged(() => TrustedHosts);
            }
        }

        public bool? UseCertificateAuthentication
        {
            get
            {
                return _useCertificateAuthentication;
            }

            set
            {
                _useCertificateAuthentication = value;
                OnPropertyChanged(() =>
                    UseCertificateAuthentication);

                // Null counts as off.
                if (!value.GetValueOrDefault())
                {
                    AcceptByThumbprint = false;
                }
                else
                {
                    AcceptByActiveDirectoryUser = false;
                }
            }
        }

        public string ActiveDirectoryUser
        {
            get
            {
                return _activeDirectoryUser;
            }

            set
            {
                _activeDirectoryUser = value;
                OnPropertyChanged(() => ActiveDirectoryUser);
            }
        }

        public bool? AcceptByActiveDirectoryUser
        {
            get
            {
                return _acceptByActiveDirectoryUser;
            }

            set
            {
                _acceptByActiveDirectoryUser = value;
                OnPropertyChanged(() =>
                    AcceptByActiveDirectoryUser);
                // Every assignment, true or false, clears the user name.
                ActiveDirectoryUser = null;
            }
        }

        public bool? AcceptByThumbprint
        {
            get
            {
                return _acceptByThumbprint;
            }

            set
            {
                _acceptByThumbprint = value;
                OnPropertyChanged(() => AcceptByThumbprint);
                // Every assignment, true or false, clears the thumbprint.
                CertificateThumbprint = null;
            }
        }

        public ObservableCollection<HostInfo> TrustedHosts
        {
            get
            {
                // A fresh copy on every read: bindings rebuild on each notification, and adding to
                // the returned collection leaves _trustedHosts unchanged.
                return new ObservableCollection<HostInfo>(_trustedHosts);
            }

            set
            {
                // Copies the incoming collection; these hosts are not subscribed to
                // TrustedHostsChanged.
                _trustedHosts = new List<HostInfo>(value);
                OnPropertyChanged(() => TrustedHosts);
            }
        }

        public void AddNewTrustedHost(string newTrustedHostName)
        {
            if (!string.IsNullOrEmpty(newTrustedHostName))
            {
                _trustedHosts.Add(CreateHostInfo(newTrustedHostName));
                OnPropertyChanged(() => TrustedHosts);
            }            
        }

        public void DeleteTrustedHost(int hostId)
        {
            // An unknown id gives null from FirstOrDefault and Remove(null) returns false, so
            // nothing changes, but the notification still fires.
            _trustedHosts.Remove(_trustedHosts.FirstOrDefault(host => host.Id == hostId));
            OnPropertyChanged(() => TrustedHosts);
        }

        public void AddNewTrustedHostRange(List<string> hosts)
        {
            // Replaces the whole list; null or empty names are skipped.
            _trustedHosts.Clear();
            _trustedHosts.AddRange(
                hosts.Where(host => !string.IsNullOrEmpty(host))
                    .Select(host => CreateHostInfo(host))
                    .ToList());

            OnPropertyChanged(() => TrustedHosts);
        }

        /// <summary>
        /// Re-raises TrustedHosts when a host's HostName changes, so bindings read a new copy.
        /// </summary>
        private void TrustedHostsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HostName")
            {
                OnPropertyChanged(() => TrustedHosts);
            }
        }

        private HostInfo CreateHostInfo(string newTrustedHostName)
        {
            // Post-increment: the first host gets id 0, the next 1, and so on.
            HostInfo hostInfo = new HostInfo(_nextAvailableHostId++, newTrustedHostName);
            hostInfo.PropertyChanged += TrustedHostsChanged;
            return hostInfo;
        }
    }
}
