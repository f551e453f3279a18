namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// A late-in violation of an agent-actions rule, sent for the manager's mail and returned by the server.
    /// </summary>
    public class AgentActionsLateInViolationEmailModel
    {
    }
}
