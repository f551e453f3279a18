/*
 * Contract with one upload method taking an UploadFileInBlobInputModel and returning a string.
 */
using CydaRel.Tracker.Core.ActivityComponent.Models;

namespace CydaRel.Tracker.Core.ServerComponent.Interfaces;

public interface IBlobUploaderService
{
    string UploadTrackerFileInBlob(UploadFileInBlobInputModel uploadFileInBlobInputModel);
}
