/*
 * Reads, saves and deletes username/password pairs in the system credential store, keyed by a
 * target name, through the CredentialManagement library. Each call builds a fresh Credential
 * object, so no state is kept between calls.
 */
using CredentialManagement;

namespace MyShares___C_
{
    public class UserPass
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public UserPass(string username, string password)
        {
            this.Username = username;
            this.Password = password;
        }
    }
    public static class CredentialUtil
    {
        /// <summary>
        /// Returns null when Load finds nothing under the target; otherwise copies the stored
        /// username and password into a new UserPass.
        /// </summary>
        public static UserPass GetCredential(string target)
        {
            var cred = new Credential { Target = target };
            if (!cred.Load())
            {
                return null;
            }
            else
            {
                return new UserPass(cred.Username, cred.Password);
            }
        }
        /// <summary>
        /// Returns Save's success flag; persistenceType sets how the stored entry persists.
        /// </summary>
        public static bool SetCredentials(string target, string username, string password, PersistanceType persistenceType)
        {
            return new Credential { Target = target, Username = username, Password = password, PersistanceType = persistenceType }.Save();
        }
        public static bool RemoveCredentials(string target)
        {
            return new Credential { Target = target }.Delete();
        }
    }
}
