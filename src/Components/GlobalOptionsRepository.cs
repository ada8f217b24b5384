/*
 * Finds a global option by setting name. It implements IDisposable so callers can use it in a
 * using block; Dispose does nothing.
 */
using Fusion.EncryptedUserProfile.Entities;
using System;
using System.Linq;

namespace Fusion.EncryptedUserProfile.Components
{
    public class GlobalOptionsRepository : EntityRepository<GlobalOptionsInfo>, IGlobalOptionsRepository, IDisposable
    {
        public GlobalOptionsInfo GetItem(string itemId)
        {
            GlobalOptionsInfo gsi = null;
            using (var context = DotNetNuke.Data.DataContext.Instance())
            {
                // Loads every option and filters in memory; a duplicated name makes
                // SingleOrDefault throw.
                gsi = GetItems().SingleOrDefault(x => x.SettingName == itemId);
            }
            return gsi;
        }

        public void Dispose()
        {
        }
    }
}
