/*
 * Four grantee kinds numbered 0 to 3 with explicit, fixed values.
 */
namespace CydaRel.Tracker.Core.ServerComponent.StorageAdapters.Models;

public enum GDriveFileType
{
    User = 0,        
    Group = 1,
    Domain = 2,
    Anyone = 3
}
