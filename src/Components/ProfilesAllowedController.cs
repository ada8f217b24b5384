/*
 * Static CRUD for rows of Fusion_EUP_ProfilesAllowed, mapped through ProfilesAllowedInfo. Each
 * method opens its own DataContext, runs one operation through the generic repository and disposes
 * the context. The count uses raw SQL whose owner and qualifier tokens
 * Utils.ReplaceSqlPlaceholders fills in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Data;

using DotNetNuke;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace Fusion.EncryptedUserProfile.Components
{
    public class ProfilesAllowedController
    {

        #region CRUD Methods

        public static void AddProfileAllowed(ProfilesAllowedInfo ProfileAllowed)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<ProfilesAllowedInfo>();
                rep.Insert(ProfileAllowed);
            }
        }
        public static void DeleteProfileAllowed(int itemID)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<ProfilesAllowedInfo>();
                // The delete runs as a WHERE fragment on the primary key with @0 bound to itemID,
                // so no entity is loaded first; an unknown id matches nothing.
                rep.Delete("WHERE AllowedProfileId = @0 ", itemID);

            }
        }

        public static ProfilesAllowedInfo GetProfileAllowed(int itemID)
        {
            ProfilesAllowedInfo retVal;
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<ProfilesAllowedInfo>();
                retVal = rep.GetById(itemID);
            }
            return retVal;
        }
        public static IEnumerable<ProfilesAllowedInfo> GetProfilesAllowed()
        {
            IEnumerable<ProfilesAllowedInfo> retVal;
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<ProfilesAllowedInfo>();
                retVal = rep.Get();
            }
            return retVal;
        }
        /// <summary>
        /// sqlcondition is a SQL fragment handed unchanged to Find along with the page index and
        /// size, so the caller is responsible for its content.
        /// </summary>
        public static IEnumerable<ProfilesAllowedInfo> GetProfilesAllowedPage(int pageIndex, int pagesize, string sqlcondition)
        {
            IEnumerable<ProfilesAllowedInfo> retVal;
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<ProfilesAllowedInfo>();
                retVal = rep.Find(pageIndex, pagesize, sqlcondition);
            }
            return retVal;
        }
        public static void UpdateProfileAllowed(ProfilesAllowedInfo ProfileAllowed)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<ProfilesAllowedInfo>();
                rep.Update(ProfileAllowed);
            }
        }
        #endregion

        #region Specialized Methods


        public static int GetProfilesAllowedCount()
        {
            // The braced tokens are not SQL; without the replacement on the next line, the table
            // name would not resolve.
            string sql = "select count(*) from {databaseOwner}{objectQualifier}Fusion_EUP_ProfilesAllowed ";
            sql = Utils.ReplaceSqlPlaceholders(sql);
            using (IDataContext ctx = DataContext.Instance())
            {
                // CommandType.Text is used because this is an inline statement, not a stored
                // procedure.
                return ctx.ExecuteScalar<int>
                    (System.Data.CommandType.Text, sql);
            }
        }
        #endregion
    }
}
