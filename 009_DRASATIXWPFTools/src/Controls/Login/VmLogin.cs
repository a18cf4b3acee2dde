/*
 * Drives the login dialog: OK receives the PasswordBox itself, reads its password and encrypts it
 * with DPAPI under the current Windows user, using the UTF-8 user name as entropy. It then hands
 * the name and the Base64 ciphertext in an MLogin to the validation delegate. An accepted login
 * clears Message and raises LoginAccepted, which the hosting control uses to close; a refused one
 * sets Message and keeps the dialog open.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Controls;
using DRASATIX.WPF.Tools.Command;

namespace DRASATIX.WPF.Tools.Controls.Login
{
    /// <summary>
    /// View model of the login dialog. OK encrypts the entered password into an MLogin and asks
    /// the validation (with useIfValid set); the dialog closes when it accepts.
    /// </summary>
    public class VmLogin : ObservableClass
    {
        public enum LanguageE
        {
            English_en
        }

        /// <summary>
        /// Validation delegate given by the caller; ExecuteOk calls it once per OK and always
        /// passes true as its second argument.
        /// </summary>
        private readonly Func<MLogin, bool, bool> _isUserValid;
        private string _userName = string.Empty;
        private string _message = string.Empty;
        private bool _showUserName = true;

        public VmLogin(string title, Func<MLogin, bool, bool> isUserValid, LanguageE language = LanguageE.English_en)
        {
            Title = title;
            Language = language;
            _isUserValid = isUserValid;
            // The command parameter is the PasswordBox, so the password text is only read at the
            // moment OK runs.
            OkCommand = new RelayCommand<PasswordBox>(ExecuteOk);
        }

        /// <summary>
        /// Raised when the validation accepted the login.
        /// </summary>
        public event EventHandler LoginAccepted;

        public string Title { get; private set; }

        public LanguageE Language { get; private set; }

        public bool ShowUserName
        {
            get => _showUserName;
            set
            {
                _showUserName = value;
                RaisePropertyChanged(nameof(ShowUserName));
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// Shown when a login was refused.
        /// </summary>
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        public RelayCommand<PasswordBox> OkCommand { get; private set; }

        private void ExecuteOk(PasswordBox passwordBox)
        {
            // A null user name or a missing password box falls back to an empty string, so Encrypt
            // always gets non-null input.
            MLogin login = new MLogin
            {
                UserName = UserName ?? string.Empty,
                EncryptedPassword = Encrypt(passwordBox?.Password ?? string.Empty, UserName ?? string.Empty)
            };

            if (_isUserValid(login, true))
            {
                Message = string.Empty;
                LoginAccepted?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Message = "Login refused";
            }
        }

        private static string Encrypt(string password, string userName)
        {
            // Decrypting needs the same Windows user and the same user name bytes as entropy; a
            // password encrypted under the name "a" will not decrypt with the entropy "b".
            byte[] encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), Encoding.UTF8.GetBytes(userName), DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encrypted);
        }
    }
}
