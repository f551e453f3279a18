namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>
    /// Sign-in credentials for a company the user picked.
    /// </summary>
    public class CompanyLoginCredentialsUiEntity
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public System.Guid? CompanyId { get; set; }
    }
}
