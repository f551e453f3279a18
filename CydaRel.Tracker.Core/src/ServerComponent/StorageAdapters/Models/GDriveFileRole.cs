/*
 * Six roles numbered 0 to 5; explicit values keep each number fixed.
 */
namespace CydaRel.Tracker.Core.ServerComponent.StorageAdapters.Models;

public enum GDriveFileRole
{
    Owner = 0,
    Organizer = 1,
    FileOrganizer = 2,
    Writer = 3,
    Commenter = 4,
    Reader = 5
}
