using System.Security;

namespace CYTEREN.Domain.Models
{
    /// <summary>
    /// What a login to the PBX needs: host, port and the user's credentials.
    /// </summary>
    public class ConnectionSettings
    {
        private string _loginId;

        public string NetworkHost { get; set; }

        public int UciPort { get; set; }

        /// <summary>
        /// The user's login id; an Active Directory login (user@domain) keeps the user part.
        /// </summary>
        public string LoginId
        {
            get => _loginId;
            set
            {
                var separator = value?.IndexOf('@') ?? -1;
                IsActiveDirectoryLogin = separator >= 0;
                _loginId = IsActiveDirectoryLogin ? value.Substring(0, separator) : value;
            }
        }

        public bool IsActiveDirectoryLogin { get; private set; }

        public SecureString Password { get; set; }

        public bool UseSoftPhone { get; set; }

        public string ManualWebPortOverride { get; set; }

        public void ValidateConnectionSettings()
        {
            if (string.IsNullOrEmpty(NetworkHost))
            {
                throw new ArgumentException("Network host undefined.");
            }

            if (string.IsNullOrEmpty(LoginId))
            {
                throw new ArgumentException("Login id undefined.");
            }

            if (UciPort is < 0 or > 65535)
            {
                throw new ArgumentException($"UCI port {UciPort} out of range.");
            }
        }
    }
}
