namespace DRASATIX.WPF.Tools.Controls.Login
{
    /// <summary>
    /// What the login dialog hands to the validation: the user name and the password, encrypted
    /// for the current Windows user (DPAPI, CurrentUser scope, the user name as entropy; UTF-8
    /// text, Base64).
    /// </summary>
    public class MLogin
    {
        public string UserName { get; set; } = string.Empty;

        public string EncryptedPassword { get; set; } = string.Empty;
    }
}
