/*
 * Plain settings objects; Auth starts as an empty instance, so its fields can be read without a
 * null check unless it is replaced.
 */
namespace SmartDigitLib
{
    /// <summary>
    /// The settings FrmSettings edits in place.
    /// </summary>
    public class SmartDigitSettings
    {
        public string Url { get; set; }
        public Auth Auth { get; set; } = new Auth();
        public string Company { get; set; }
        public string Store { get; set; }
    }

    public class Auth
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
