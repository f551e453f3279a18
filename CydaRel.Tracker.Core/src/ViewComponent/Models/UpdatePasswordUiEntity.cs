namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>
    /// A new password, posted to the server's password update.
    /// </summary>
    public class UpdatePasswordUiEntity
    {
        public string EmailId { get; set; }
        public string Otp { get; set; }
        public string NewPassword { get; set; }
    }
}
