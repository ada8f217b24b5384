// Stand-in of the maker's licence client (DnnMasters.Fusion.LS.Client). Its licence server cannot be had here:
// this stand-in always refuses, so no domain is ever Valid and the module's evaluation stays in force.
using System;
using System.Collections.Generic;
using System.Reflection;
using DnnMasters.Fusion.LS.Client.LicService;

namespace DnnMasters.Fusion.LS.Client.LicService
{
    /// <summary>
    /// LicenseUtility ignores its assembly and every argument of OfflineRegistration; only the two
    /// URL builders read the stored domain and key. LicenseDomainsInfo.AddEditDomain overwrites the
    /// date and status of the first entry whose alias matches exactly, or appends a new one.
    /// </summary>
    public enum InstallationStatus { Valid, DomainNotLicensed, LocalLimitExceeded }
}

namespace DnnMasters.Fusion.LS.Client
{
    public class LicenseUtility
    {
        private readonly string _licenseKey;
        private readonly string _domain;

        public LicenseUtility(Assembly assembly, string licenseKey, string domain)
        {
            _licenseKey = licenseKey ?? string.Empty;
            _domain = domain;
        }

        public InstallationStatus GetInstallationStatus() { return InstallationStatus.DomainNotLicensed; }

        public bool OfflineRegistration(string offlineKey, string verifyKey, string licenseKey, string domain) { return false; }

        public bool InstallationIsValid() { return false; }

        public string GetApplicationRegistrationUrl()
        {
            return "http://www.vendor.example/register?domain=" + Uri.EscapeDataString(_domain) + "&key=" + Uri.EscapeDataString(_licenseKey);
        }

        public string GetApplicationDownloadUrl()
        {
            return "http://www.vendor.example/download?domain=" + Uri.EscapeDataString(_domain);
        }
    }

    [Serializable]
    public class LicenseDomain
    {
        public string DomainAlias { get; set; }
        public string DomainStatus { get; set; }
        public DateTime LastDateCheck { get; set; }
    }

    [Serializable]
    public class LicenseDomainsInfo
    {
        public List<LicenseDomain> _listDomains = new List<LicenseDomain>();

        public void AddEditDomain(string domainAlias, DateTime lastDateCheck, string domainStatus)
        {
            LicenseDomain domain = _listDomains.Find(d => d.DomainAlias == domainAlias);
            if (domain == null)
            {
                domain = new LicenseDomain { DomainAlias = domainAlias };
                _listDomains.Add(domain);
            }
            domain.LastDateCheck = lastDateCheck;
            domain.DomainStatus = domainStatus;
        }
    }

    [Serializable]
    public class LicenseKeyInfo
    {
        public string LicenseKey { get; set; }
    }
}
