namespace CydaRel.Tracker.Core.InMemoryDatabase.Interfaces
{
    /// <summary>
    /// What the task tracker lets this user do, as the server reports it.
    /// </summary>
    public class EttUserContextModel
    {
        public bool DisableRunWithoutTask { get; set; }

        public bool? DisableRunOnProject { get; set; }

        public bool? EnableActivityTypes { get; set; }

        public bool? RequireTaskDescriptionOnStart { get; set; }

        public bool CanCreateMy { get; set; }

        public bool CanCreateTeam { get; set; }

        public bool CanCreateOrg { get; set; }
    }
}
