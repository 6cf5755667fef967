using SecretariatModel;

namespace Secretariat
{
    /// <summary>
    /// Values of the running session that the secretariat reads.
    /// </summary>
    public static class CGlobalValue
    {
        /// <summary>
        /// The signed-in user; set once by the program's start.
        /// </summary>
        public static UserModel User = new UserModel();
    }
}
