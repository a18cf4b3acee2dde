using System;
using System.Security.Cryptography;
using System.Text;

namespace EldeTra.Services.Common
{
    /// <summary>
    /// Reads back what the login dialog (DRASATIX.WPF.Tools.Controls.Login.VmLogin) stored: the
    /// password protected with the user name as entropy, as Base64.
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// The plain password of an encrypted one; entropy is the text given when it was protected
        /// (the user name), scope the same scope as then.
        /// </summary>
        public static string Unprotect(string encryptedBase64, string entropy, DataProtectionScope scope)
        {
            byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(encryptedBase64), Encoding.UTF8.GetBytes(entropy ?? string.Empty), scope);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
