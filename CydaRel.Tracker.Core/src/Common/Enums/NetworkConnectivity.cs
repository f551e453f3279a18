/*
 * Network states are numbered from one, so a default zero value matches no member.
 */
namespace CydaRel.Tracker.Core.Common.Enums;

public enum NetworkConnectivity
{
    Available = 1,
    NotAvailable = 2,
    SiteDown = 3
}
