/*
 * Binds the profile module's MVP view to ProfileViewModel and adds no members of its own.
 */
using DotNetNuke.Web.Mvp;
using Fusion.EncryptedUserProfile.Models;

namespace Fusion.EncryptedUserProfile.Views
{
    public interface IProfileView : IModuleView<ProfileViewModel>
    {
    }
}
