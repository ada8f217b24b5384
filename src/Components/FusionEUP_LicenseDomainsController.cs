/*
 * Stored-procedure CRUD for license domain records. Each method opens a DataContext, runs one
 * Fusion_EUP_LicenseDomains procedure with the entity's fields as positional arguments, and
 * disposes the context. Rows are mapped onto FusionEUP_LicenseDomainsInfo. That type's Domain,
 * LastCheck and DomainStatus setters encrypt values when EncryptInput is on, so whatever those
 * properties hold at call time is what gets stored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Data;

namespace Fusion.EncryptedUserProfile.Components
{ 
	/// <summary>
	/// Controller class for FusionEUP_LicenseDomainsInfo
	/// Performs CRUD, plus other support functions                                             
	/// </summary>
	public class FusionEUP_LicenseDomainsController
	{
        #region Public Methods


        /// <summary>
        /// Adds an entry into FusionEUP_LicenseDomains.
        /// </summary>                                
        public int Add(FusionEUP_LicenseDomainsInfo fusionEUP__LicenseDomains)
        {
            // Returns int                
            using (IDataContext context = DataContext.Instance())
            {
                // The procedure's scalar result is returned as an int. Domain, LastCheck and
                // DomainStatus are passed positionally, so their order must match the procedure's
                // parameters.
                return context.ExecuteScalar<int>(
                                                    CommandType.StoredProcedure,
                                 "Fusion_EUP_LicenseDomainsAdd",
                                fusionEUP__LicenseDomains.Domain,
                                fusionEUP__LicenseDomains.LastCheck,
                                fusionEUP__LicenseDomains.DomainStatus
                   );
            }
        }
        
        /// <summary>
        /// Updates an entry in FusionEUP_LicenseDomains
        /// </summary>                            
        public void Update(FusionEUP_LicenseDomainsInfo fusionEUP__LicenseDomains)
        {
            using (IDataContext context = DataContext.Instance())
            {
                // Unlike Add, the id comes first so the procedure can locate the row; the
                // remaining fields keep the same order as in Add.
                context.Execute(
                    CommandType.StoredProcedure,
                    "Fusion_EUP_LicenseDomainsUpdate",
                    fusionEUP__LicenseDomains.DomainLicId,
                    fusionEUP__LicenseDomains.Domain,
                    fusionEUP__LicenseDomains.LastCheck,
                    fusionEUP__LicenseDomains.DomainStatus
                    );
            }
        }

        /// <summary>
        /// Deletes an entry from FusionEUP_LicenseDomains
        /// </summary>
        /// <param name="DomainLicId"></param>
        public void Delete(int DomainLicId)
        {
            using (IDataContext context = DataContext.Instance())
            {
                // Only the id is sent, and the procedure's outcome is not reported back to the
                // caller.
                context.Execute(
                    CommandType.StoredProcedure,
                    "Fusion_EUP_LicenseDomainsDelete",
                    DomainLicId
                    );
            }
        }

        /// <summary>
        /// Get an entry form FusionEUP_LicenseDomains
        /// </summary>
        /// <param name="DomainLicId"></param>
        public FusionEUP_LicenseDomainsInfo GetItem(int DomainLicId)
        {
            using (IDataContext context = DataContext.Instance())
            {
                // The whole result is materialized and at most the first row is kept, so
                // SingleOrDefault never throws on several rows and returns null when none match.
                return context.ExecuteQuery<FusionEUP_LicenseDomainsInfo>(
                    CommandType.StoredProcedure,
                    "Fusion_EUP_LicenseDomainsGet",
                    DomainLicId
                    ).ToList().Take(1).SingleOrDefault();
            }
        }

        /// <summary>
        ///   returns the number of entries in FusionEUP_LicenseDomains
        /// </summary>
        public int CountAll()
        {
            using (IDataContext context = DataContext.Instance())
            {
                // A dedicated procedure supplies the count, so no rows are loaded to produce it.
                return context.ExecuteScalar<int>(
                    CommandType.StoredProcedure,
                    "Fusion_EUP_LicenseDomainsCountAll"
                );
            }
        }

                /// <summary>
        /// Get all entry of our FusionEUP_LicenseDomains table
        /// </summary>
        public List<FusionEUP_LicenseDomainsInfo> GetAll()
        {
            using (IDataContext context = DataContext.Instance())
            {
                // ToList runs inside the using block so the rows are read before the context is
                // disposed.
                return context.ExecuteQuery<FusionEUP_LicenseDomainsInfo>(
                    CommandType.StoredProcedure,
                    "Fusion_EUP_LicenseDomainsGetAll"
                ).ToList();
            }
        }

        #endregion
    }
}
