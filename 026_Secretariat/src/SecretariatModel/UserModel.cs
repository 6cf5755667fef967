using System;

namespace SecretariatModel
{
    /// <summary>
    /// The user the secretariat works for.
    /// </summary>
    public class UserModel
    {
        public Guid GUserID { get; set; }
    }
}
