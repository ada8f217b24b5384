/*
 * Maps one row of Fusion_EUP_ProfilesAllowed for the DNN repository, keyed by AllowedProfileId and
 * holding a PropertyDefinitionId.
 */
using System.Data.SqlClient;
using DotNetNuke.Data;

using DotNetNuke;

using DotNetNuke.ComponentModel.DataAnnotations;

namespace Fusion.EncryptedUserProfile.Components
{
    [TableName("Fusion_EUP_ProfilesAllowed")]
    [PrimaryKey("AllowedProfileId")]
    public class ProfilesAllowedInfo
    {

        #region Properties

        public int AllowedProfileId { get; set; }

        public int PropertyDefinitionId { get; set; }

        #endregion
    }

}
