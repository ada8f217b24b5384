// Stand-in of the DNN platform: users, their profiles and the profile provider, on the host tables of PostgreSQL.
// Sign-in stand-in: the current user is the one whose id the site's appSettings "SignedInUserId" names (-1 or none: anonymous).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using DotNetNuke.Data;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Security.Profile;

namespace DotNetNuke.Entities.Users
{
    public class UserInfo
    {
        public UserInfo() { UserID = -1; Profile = new Profile.UserProfile(); }

        public int UserID { get; set; }
        public string Username { get; set; }
        public int PortalID { get; set; }
        public bool IsSuperUser { get; set; }
        public bool IsDeleted { get; set; }
        public Profile.UserProfile Profile { get; set; }

        /// <summary>
        /// This stub only counts rows in the UserRoles table; unlike DNN's UserInfo.IsInRole, it
        /// makes no exception for a superuser.
        /// </summary>
        public bool IsInRole(string role)
        {
            using (IDataContext context = DataContext.Instance())
            {
                return context.ExecuteScalar<int>(CommandType.Text, "SELECT count(*) FROM " + Table("UserRoles") + " WHERE UserID = @0 AND RoleName = @1", UserID, role) > 0;
            }
        }

        internal static string Table(string name) { return DataProvider.Instance().QualifiedName(name); }
    }

    public class UserController
    {
        public static UserController Instance { get { return new UserController(); } }

        public UserInfo GetCurrentUserInfo()
        {
            int userId;
            int.TryParse(ConfigurationManager.AppSettings["SignedInUserId"], out userId);
            using (IDataContext context = DataContext.Instance())
            {
                return context.ExecuteSingleOrDefault<UserInfo>(CommandType.Text, "SELECT * FROM " + UserInfo.Table("Users") + " WHERE UserID = @0", userId)
                    ?? new UserInfo();
            }
        }

        public static ArrayList GetUsers(int portalId, int pageIndex, int pageSize, ref int totalRecords, bool includeDeleted, bool superUsersOnly)
        {
            string where = " WHERE PortalID = @0 AND (@1 OR NOT IsDeleted) AND (NOT @2 OR IsSuperUser)";
            using (IDataContext context = DataContext.Instance())
            {
                totalRecords = context.ExecuteScalar<int>(CommandType.Text, "SELECT count(*) FROM " + UserInfo.Table("Users") + where, portalId, includeDeleted, superUsersOnly);
                return new ArrayList(context.ExecuteQuery<UserInfo>(CommandType.Text, "SELECT * FROM " + UserInfo.Table("Users") + where
                    + " ORDER BY UserID LIMIT @3 OFFSET @4", portalId, includeDeleted, superUsersOnly, pageSize, pageIndex * pageSize).ToList());
            }
        }
    }
}

namespace DotNetNuke.Entities.Profile
{
    using DotNetNuke.Entities.Users;

    public class ProfilePropertyDefinition
    {
        public int PropertyDefinitionId { get; set; }
        public int PortalId { get; set; }
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
    }

    public class UserProfile
    {
        public UserProfile() { ProfileProperties = new List<ProfilePropertyDefinition>(); }

        public List<ProfilePropertyDefinition> ProfileProperties { get; private set; }

        public string GetPropertyValue(string propName)
        {
            ProfilePropertyDefinition property = ProfileProperties.Find(p => p.PropertyName == propName);
            return property == null ? null : property.PropertyValue;
        }

        public void SetProfileProperty(string propName, string propValue)
        {
            ProfilePropertyDefinition property = ProfileProperties.Find(p => p.PropertyName == propName);
            if (property != null) property.PropertyValue = propValue;
        }
    }

    public class ProfileController
    {
        public static void GetUserProfile(ref UserInfo user) { ProfileProvider.Instance().GetUserProfile(ref user); }

        public static void UpdateUserProfile(UserInfo user) { ProfileProvider.Instance().UpdateUserProfile(user); }

        public static ArrayList GetPropertyDefinitionsByPortal(int portalId)
        {
            using (IDataContext context = DataContext.Instance())
            {
                return new ArrayList(context.ExecuteQuery<ProfilePropertyDefinition>(CommandType.Text,
                    "SELECT * FROM " + UserInfo.Table("ProfilePropertyDefinition") + " WHERE PortalID = @0 ORDER BY ViewOrder", portalId).ToList());
            }
        }

        public static ProfilePropertyDefinition GetPropertyDefinition(int definitionId, int portalId)
        {
            return GetPropertyDefinitionsByPortal(portalId).Cast<ProfilePropertyDefinition>().FirstOrDefault(p => p.PropertyDefinitionId == definitionId);
        }
    }
}

namespace DotNetNuke.Security.Profile
{
    using DotNetNuke.Entities.Profile;
    using DotNetNuke.Entities.Users;

    public abstract class ProfileProvider
    {
        /// <summary>The defaultProvider of web.config's dotnetnuke/profiles section.</summary>
        public static ProfileProvider Instance()
        {
            ProviderConfiguration config = ProviderConfiguration.GetProviderConfiguration("profiles");
            return (ProfileProvider)Activator.CreateInstance(Type.GetType(((Provider)config.Providers[config.DefaultProvider]).Type, true));
        }

        public abstract void GetUserProfile(ref UserInfo user);
        public abstract void UpdateUserProfile(UserInfo user);
    }

    /// <summary>Reads and writes profile values in the host tables as they are stored.</summary>
    public class DNNProfileProvider : ProfileProvider
    {
        public override void GetUserProfile(ref UserInfo user)
        {
            user.Profile = new UserProfile();
            using (IDataContext context = DataContext.Instance())
            {
                user.Profile.ProfileProperties.AddRange(context.ExecuteQuery<ProfilePropertyDefinition>(CommandType.Text,
                    "SELECT d.PropertyDefinitionID, d.PortalID, d.PropertyName, p.PropertyValue FROM " + UserInfo.Table("ProfilePropertyDefinition") + " d LEFT JOIN "
                    + UserInfo.Table("UserProfile") + " p ON p.PropertyDefinitionID = d.PropertyDefinitionID AND p.UserID = @0 WHERE d.PortalID = @1 ORDER BY d.ViewOrder",
                    user.UserID, user.PortalID));
            }
        }

        /// <summary>
        /// This stub writes every property of the profile on each call, null values included; DNN's
        /// own provider writes only properties that have a value and are marked dirty.
        /// </summary>
        public override void UpdateUserProfile(UserInfo user)
        {
            using (IDataContext context = DataContext.Instance())
            {
                foreach (ProfilePropertyDefinition property in user.Profile.ProfileProperties)
                {
                    context.Execute(CommandType.Text, "INSERT INTO " + UserInfo.Table("UserProfile") + " (UserID, PropertyDefinitionID, PropertyValue) VALUES (@0, @1, @2)"
                        + " ON CONFLICT (UserID, PropertyDefinitionID) DO UPDATE SET PropertyValue = @2", user.UserID, property.PropertyDefinitionId, property.PropertyValue);
                }
            }
        }
    }
}
