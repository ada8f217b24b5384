/*
 * Empty model type that the profile view and its presenter are bound to.
 */
namespace Fusion.EncryptedUserProfile.Models
{
    public class ProfileViewModel
    {
    }
}
