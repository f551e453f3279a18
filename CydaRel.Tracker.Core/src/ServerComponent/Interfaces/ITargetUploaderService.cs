/*
 * Upload contract like the blob uploader's, except each call also receives a
 * StorageConfigurationModel alongside the input model and returns a string.
 */
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ServerComponent.Interfaces;

public interface ITargetUploaderService
{
    string UploadTrackerFileInBlob(UploadFileInBlobInputModel uploadFileInBlobInputModel, StorageConfigurationModel storageConfiguration);
}
