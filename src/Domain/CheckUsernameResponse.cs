/*
 * Reports a username check outcome as a success flag plus a message text.
 */
namespace Fusion.EncryptedUserProfile.Domain
{
    public class CheckUsernameResponse
    {
        public bool OK { get; set; }
        public string Message { get; set; }
    }
}
