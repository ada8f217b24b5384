/*
 * Carries one username value for a username check.
 */
namespace Fusion.EncryptedUserProfile.Domain
{
    public class CheckUsernameRequest
    {
        public string Username { get; set; }
    }
}
