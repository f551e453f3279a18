namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>
    /// The sign-in form's input, posted to the server's login.
    /// </summary>
    public class LoginInputUiEntity
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
