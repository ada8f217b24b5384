/*
 * Presenter attached to the profile view through the DNN MVP base class; it only passes the view
 * to the base and adds no init logic.
 */
using DotNetNuke.Web.Mvp;
using Fusion.EncryptedUserProfile.Models;
using Fusion.EncryptedUserProfile.Views;
using DotNetNuke.Entities.Users;

namespace Fusion.EncryptedUserProfile.Presenters
{
    public class ProfileViewPresenter : ModulePresenter<IProfileView, ProfileViewModel>
    {
        public ProfileViewPresenter(IProfileView view) : base(view)
        {

        }

        protected override void OnInit()
        {

        }
    }
}
