// Stand-in for the CredentialManagement package's Credential over the Windows Credential Manager:
// each credential is the file credentials/<target> (user line, password line) in the folder named
// by STUB_STATE (default $HOME/.stub-state), where the cmdkey.exe stand-in keeps its entries too.
using System;
using System.IO;

namespace CredentialManagement
{
    public enum PersistanceType
    {
        LocalComputer = 2
    }

    public class Credential
    {
        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public PersistanceType PersistanceType { get; set; }

        private string FilePath
        {
            get
            {
                string state = Environment.GetEnvironmentVariable("STUB_STATE");
                if (string.IsNullOrEmpty(state))
                {
                    state = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".stub-state");
                }
                return Path.Combine(state, "credentials", Target);
            }
        }

        public bool Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, new[] { Username, Password });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Load()
        {
            if (!File.Exists(FilePath))
            {
                return false;
            }
            string[] lines = File.ReadAllLines(FilePath);
            Username = lines.Length > 0 ? lines[0] : "";
            Password = lines.Length > 1 ? lines[1] : "";
            return true;
        }

        public bool Delete()
        {
            if (!File.Exists(FilePath))
            {
                return false;
            }
            File.Delete(FilePath);
            return true;
        }
    }
}
