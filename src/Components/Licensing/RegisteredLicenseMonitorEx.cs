/*
 * Keeps the license key and the license status of each domain for this application. On
 * construction it reads the key from a file. It then either moves domain records from an encrypted
 * isolated-storage file into an empty database table, or loads them from the database. Finally it
 * rechecks stale domains against the license service. One LicenseDomainsInfo holds the result,
 * exposed by the properties and replaced wholesale by checkAllDomains. The isolated store that
 * ReadDomains opens is the one DeleteData and Dispose use.
 */
namespace Fusion.EncryptedUserProfile.Components.Licensing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Web.UI;
    using System.Xml.Serialization;
    using DnnMasters.Fusion.LS.Client;
    using DnnMasters.Fusion.LS.Client.LicService;
    using DotNetNuke.Services.Exceptions;

    public class RegisteredLicenseMonitorEx : IDisposable
    {
        #region Constants

        private const string _c_LicenseData = "LicenseData";
        private const string _c_pregisteredDomains = "pregisteredDomains";
        private const string _c_plicenseKey = "licenseKey";
        private const string _c_lastDateCheck = "lastDateCheck";
        private const string _c_registeredDomainsStatuses = "registeredDomainsStatuses";
        private const string _c_DomainsFileName = "seodomains.rgv";
        private const int MAX_ISO_STORE_FILE_OPEN_TRIES = 4;

        #endregion

        #region Private Members

        /// <summary>
        /// TripleDES accepts only a 16- or 24-byte key and an 8-byte IV, so these strings must keep
        /// those ASCII lengths or the assignments in ReadDomains throw; both arrays are shared by
        /// every instance.
        /// </summary>
        private static byte[] _desKey =
           Encoding.ASCII.GetBytes("REPLACE_WITH_24_BYTE_KEY");
        private static byte[] _desIV =
           Encoding.ASCII.GetBytes("IV_PLACE");
        private TripleDESCryptoServiceProvider _tripleDes;
        private IsolatedStorageFile _isoStore;
        private string _licenseKey;
        private bool _invalid;
        private DateTime _lastDateCheck;
        private LicenseDomainsInfo _domainsAll;

        public RegisteredLicenseMonitorEx()
        {
            _licenseKey = string.Empty;
            // Starts one week in the past; nothing in this class assigns it again.
            _lastDateCheck = DateTime.Now.AddDays((-1) * 7);
            _domainsAll = new LicenseDomainsInfo();
            // Any failure while loading, migrating or checking is logged and swallowed, so the
            // object is still created, possibly with an empty key or domain list.
            try
            {
                this.ReadLicenseKeyFile();
                FusionEUP_LicenseDomainsController controller = new FusionEUP_LicenseDomainsController();
                // An empty table means the domains exist only in the isolated-storage file: they
                // are read with the retry count starting at 0, copied into the database one by
                // one, and then the file is deleted.
                if (controller.CountAll() == 0)
                {
                    this.ReadDomains(0);
                    foreach (LicenseDomain item in _domainsAll._listDomains)
                    {
                        FusionEUP_LicenseDomainsInfo domain = new FusionEUP_LicenseDomainsInfo();
                        // The flag is set before the fields are assigned; values are read back
                        // elsewhere through the Decrypted properties.
                        domain.EncryptInput = true;
                        domain.Domain = item.DomainAlias;
                        domain.DomainStatus = item.DomainStatus;
                        domain.LastCheck = item.LastDateCheck.ToString();
                        controller.Add(domain);
                    }
                    this.DeleteData(_c_DomainsFileName);
                }
                else
                {
                    foreach (FusionEUP_LicenseDomainsInfo domain in controller.GetAll())
                    {
                        // Dates are parsed with en-US culture, the culture checkAllDomains uses
                        // when it writes LastCheck.
                        _domainsAll.AddEditDomain(domain.DecryptedDomain.ToLower(), Convert.ToDateTime(domain.DecryptedDomainLastCheck, new CultureInfo("en-US")), domain.DecryptedDomainDomainStatus);
                    }
                }
                // check background data checks
                checkAllDomains();
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
            }
        }

        #endregion

        #region Public Properties

        public DateTime LastDateCheck
        {
            get
            {
                return _lastDateCheck;
            }
        }

        public string LicenseKey
        {
            get
            {
                return _licenseKey;
            }
            set
            {
                _licenseKey = value;
            }
        }

        /// <summary>
        /// Returns status of all registered domains registered with this instance.
        /// </summary>
        public LicenseDomainsInfo Domains
        {
            get
            {
                return _domainsAll;
            }
            set
            {
                _domainsAll = value;
            }
        }

        public bool Invalid
        {
            get
            {
                return _invalid;
            }
        }

        #endregion

        #region Protected Helpers


        /// <summary>
        /// A key domains pair - domain alias and its status.
        /// </summary>
        public Dictionary<string, InstallationStatus> RegisteredDomainsPairs
        {
            get
            {
                var rv = new Dictionary<string, InstallationStatus>(); // result value
                foreach (var item in _domainsAll._listDomains)
                {
                    if (!string.IsNullOrEmpty(item.DomainAlias))
                    {
                        // Keys are lowercased and empty aliases skipped; when aliases differ only
                        // in case, the first one listed keeps its status and later ones are
                        // ignored.
                        if (!rv.ContainsKey(item.DomainAlias.ToLower()))
                        {
                            // Enum.Parse is case-sensitive here and throws when the stored status
                            // is neither an InstallationStatus name nor a number, which fails the
                            // whole getter.
                            rv.Add(item.DomainAlias.ToLower(), (InstallationStatus)Enum.Parse(typeof(InstallationStatus), item.DomainStatus));
                        }
                    }
                }
                return rv;
            }
        }
        

        protected void DeleteData(string productId)
        {
            try
            {
                // Deletion is attempted only when a matching file is present; any error, including
                // a store that was never opened, is swallowed.
                if (_isoStore.GetFileNames(_c_DomainsFileName).Length != 0)
                {                    
                    _isoStore.DeleteFile(productId);
                }
            }
            catch { }
        }

        public void Dispose()
        {
            _isoStore.Close();
        }

        private void writeInternal()
        {
            // Clears the same cache entry that checkAllDomains clears at its end.
            HttpContext.Current.Cache.Remove("FusionEUP_License_Domains_Cache");
        }


        /// <summary>
        /// Reads the license key for a local IIS instance.
        /// </summary>
        protected void ReadLicenseKeyFile()
        {
            LicenseKeyInfo config = new LicenseKeyInfo();
            // When the file is missing, the key keeps its current value, which is empty right
            // after construction.
            string fileName = LicenseUtilsConfig.ReturnLicenseKeyFileName();
            if (File.Exists(fileName))
            {
                config = (LicenseKeyInfo)LicenseUtilsConfig.Deserialize(fileName, config);
                _licenseKey = config.LicenseKey;
            }
        }

        public void SaveLicenseKey()
        {
            // Writes to the same file that ReadLicenseKeyFile reads, so a later instance picks up
            // the key.
            LicenseKeyInfo config = new LicenseKeyInfo { LicenseKey = _licenseKey };
            LicenseUtilsConfig.Serialize(LicenseUtilsConfig.ReturnLicenseKeyFileName(), config);
        }

        /// <summary>
        /// Reads domains information from the special local storage. Valid for the particural IIS application.
        /// </summary>
        protected void ReadDomains(int count)
        {
            // Captures the provider's padding right after setup, and the finally block writes it
            // back.
            PaddingMode paddingMode = PaddingMode.PKCS7;
            try
            {
                // Opens the machine-scoped store for the current domain identity; it stays open in
                // _isoStore for DeleteData and Dispose.
                _isoStore =
                   IsolatedStorageFile.GetMachineStoreForDomain();

                _tripleDes =
                   new TripleDESCryptoServiceProvider();

                _tripleDes.Key = _desKey;
                _tripleDes.IV = _desIV;
                paddingMode = _tripleDes.Padding;
                //Check whether the isoStore file exists.
                if (_isoStore.GetFileNames(_c_DomainsFileName).Length != 0)
                {
                    // The file is decrypted with the key and IV above, read as text and
                    // deserialized as XML into a LicenseDomainsInfo that replaces _domainsAll.
                    using (IsolatedStorageFileStream isoStream =
                       new IsolatedStorageFileStream(
                       _c_DomainsFileName, FileMode.Open, _isoStore))
                    using (CryptoStream decStream =
                       new CryptoStream(isoStream,
                       _tripleDes.CreateDecryptor(),
                       CryptoStreamMode.Read))
                    {
                        StreamReader reader = new StreamReader(decStream);
                        object dbInfo = new LicenseDomainsInfo();
                        XmlSerializer deserializer = new XmlSerializer(dbInfo.GetType());
                        dbInfo = deserializer.Deserialize(reader);
                        reader.Close();
                        _domainsAll = (LicenseDomainsInfo)dbInfo;
                        decStream.Close();
                        isoStream.Close();
                    }
                }
            }
            catch (IsolatedStorageException)
            {
                // Only storage errors are retried, each after a 100 ms pause. Starting from 0,
                // counts 0 to 3 retry, giving up to five attempts. The fifth failure is rethrown
                // up to the constructor, which logs it; decryption or XML errors are never
                // retried.
                Thread.Sleep(100);
                if (count < MAX_ISO_STORE_FILE_OPEN_TRIES)
                {
                    this.ReadDomains(count + 1);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                _tripleDes.Padding = paddingMode;
            }
        }


        /// <summary>
        /// serverside control of all domains
        /// </summary>
        private void checkAllDomains()
        {
            // The list is rebuilt from the database alone, so whatever the constructor loaded is
            // discarded.
            _domainsAll = new LicenseDomainsInfo();
            FusionEUP_LicenseDomainsController da = new FusionEUP_LicenseDomainsController();
            foreach (FusionEUP_LicenseDomainsInfo domain in da.GetAll())
            {
                // TimeSpan.Days counts whole days, so a domain is rechecked only after more than 7
                // full days. For example, 7 days 23 hours gives 7 and keeps the stored status,
                // while 8 days gives 8 and triggers a check.
                if ((DateTime.Now - Convert.ToDateTime(domain.DecryptedDomainLastCheck, new CultureInfo("en-US"))).Days > 7)
                {
                    try
                    {
                        // The status is requested for this assembly, the current key and the
                        // lowercased domain; the result and the current time are then stored both
                        // in memory and in the database.
                        LicenseUtility lu = new LicenseUtility(Assembly.GetExecutingAssembly(), _licenseKey, domain.DecryptedDomain.ToLower());
                        InstallationStatus isStatus = lu.GetInstallationStatus();
                        _domainsAll.AddEditDomain(domain.DecryptedDomain.ToLower(), DateTime.Now, isStatus.ToString());
                        domain.EncryptInput = true;
                        domain.LastCheck = DateTime.Now.ToString(new CultureInfo("en-US"));
                        domain.DomainStatus = isStatus.ToString();
                        da.Update(domain);
                    }
                    catch (Exception exc)
                    {
                        // If the status query throws, the loop continues but the domain is left
                        // out of _domainsAll, since it is added only after the query succeeds.
                        Exceptions.LogException(exc);
                    }
                }
                else
                {
                    _domainsAll.AddEditDomain(domain.DecryptedDomain.ToLower(), Convert.ToDateTime(domain.DecryptedDomainLastCheck, new CultureInfo("en-US")), domain.DecryptedDomainDomainStatus);
                }
            }
            // This needs an active HttpContext; outside a request it throws, and the constructor
            // logs the failure.
            if (HttpContext.Current.Cache["FusionEUP_License_Domains_Cache"] != null)
            {
                HttpContext.Current.Cache.Remove("FusionEUP_License_Domains_Cache");
            }
        }


        #endregion

    }
}
