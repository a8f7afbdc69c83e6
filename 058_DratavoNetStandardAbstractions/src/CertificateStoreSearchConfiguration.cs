/*
 * Describes one search of an X.509 certificate store: which store location and name to open, and
 * which find type and value to match. All three constructors funnel into the four-argument one, so
 * every instance is filled the same way and its properties cannot change afterwards. ToString
 * gives a bracketed one-line text form of all four values.
 */
namespace Dratavo.NetStandard.Abstractions
{
    using System.Security.Cryptography.X509Certificates;

    public class CertificateStoreSearchConfiguration
    {
        /// <summary>
        /// Copies all four values from the mutable data object. A null data argument throws
        /// NullReferenceException while the arguments for the chained constructor are evaluated.
        /// </summary>
        public CertificateStoreSearchConfiguration(CertificateStoreSearchConfigurationData data)                   
          : this(data.StoreLocation, data.StoreName, data.FindType, data.FindValue)
        { }                                                                                                         
                                                                                                                    
        /// <summary>
        /// Store-only form: FindType defaults to FindBySubjectName and FindValue is left null.
        /// </summary>
        public CertificateStoreSearchConfiguration(StoreLocation storeLocation, StoreName storeName)                
          : this(storeLocation, storeName, X509FindType.FindBySubjectName, null)
        { }                                                                                                         
                                                                                                                    
        /// <summary>
        /// No argument is validated here. FindValue may be null, and the enum values are stored as
        /// given, even when undefined.
        /// </summary>
        public CertificateStoreSearchConfiguration(StoreLocation storeLocation, StoreName storeName, X509FindType findType, string findValue)
        {                                                                                                           
            this.StoreLocation = storeLocation;                                                                     
            this.StoreName     = storeName;                                                                         
            this.FindType      = findType;                                                                          
            this.FindValue     = findValue;                                                                         
        }                                                                                                           
                                                                                                                    
        public StoreLocation  StoreLocation { get; }                                                                
        public StoreName      StoreName     { get; }                                                                
        public X509FindType   FindType      { get; }                                                                
        public string         FindValue     { get; }                                                                
                                                                                                                    
        /// <summary>
        /// Example: LocalMachine, My, FindByThumbprint and "AB12" give
        /// [CertificateStoreSearchConfiguration 'LocalMachine' 'My' 'FindByThumbprint' 'AB12']. A
        /// null FindValue prints as ''.
        /// </summary>
        public override string ToString() => $"[{nameof(CertificateStoreSearchConfiguration)} '{this.StoreLocation}' '{this.StoreName}' '{this.FindType}' '{this.FindValue}']";
    }                                                                                                               
}
