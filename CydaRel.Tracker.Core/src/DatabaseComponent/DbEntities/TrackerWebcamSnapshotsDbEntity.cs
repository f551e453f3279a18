using System;
using Newtonsoft.Json;
using SQLite;
using CydaRel.Tracker.Core.ActivityComponent.AppEntities;

namespace CydaRel.Tracker.Core.DatabaseComponent.DbEntities
{
    /// <summary>
    /// Represents an instance of a webcam snapshot recently taken, and not yet uploaded to blob storage.
    /// If capture fails an empty background snapshot entry is also present in the DB awaiting to be deleted (once uploaded/deleted)
    /// Null webcam snapshot directory null snapshot name indicates a webcam screen shot has failed
    /// </summary>
    public class TrackerWebcamSnapshotsDbEntity
    {
        /// <summary>
        /// Parameterless constructor so SQLite-net can create rows when reading the table.
        /// </summary>
        public TrackerWebcamSnapshotsDbEntity()
        {

        }

        public TrackerWebcamSnapshotsDbEntity(WebcamSnapshotAppEntity webcamSnapshotAppEntity)
        {
            Id = webcamSnapshotAppEntity.Id;
            SnapshotName = webcamSnapshotAppEntity.SnapshotName;
            SnapshotDateTime = webcamSnapshotAppEntity.SnapshotDateTime.RunningDateTime;
            // The stored flag is the inverse of the app entity's flag: true means the time came
            // from the local clock, not the server.
            IsSnapshotDateTimeLocal = !webcamSnapshotAppEntity.SnapshotDateTime.IsTheTimeSpecifiedFromServer;
            SnapshotLocalPath = webcamSnapshotAppEntity.SnapshotPath;
            // Without a timesheet date, TimeSheetDate keeps DateTime's default and
            // IsTimeSheetDateFromLocal stays false.
            if (webcamSnapshotAppEntity.TimeSheetDate != null)
            {
                TimeSheetDate = webcamSnapshotAppEntity.TimeSheetDate.RunningDateTime;
                IsTimeSheetDateFromLocal = !webcamSnapshotAppEntity.TimeSheetDate.IsTheTimeSpecifiedFromServer;
            }
            
            UserId = webcamSnapshotAppEntity.UserId;
            // Stored as a plain int so the column does not depend on the enum type; null means no
            // status was recorded.
            CaptureStatus = webcamSnapshotAppEntity.CaptureStatus;
            CaptureStatusDetail = webcamSnapshotAppEntity.CaptureStatusDetail;
        }

        /// <summary>
        /// Tracker Webcam Snapshot Id
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }

        /// <summary>
        /// UserId that this snapshot belongs to
        /// </summary>
        public Guid? UserId { get; set; }

        /// <summary>
        /// Represent timesheet date when this snapshot is taken
        /// </summary>
        public DateTime TimeSheetDate { get; set; }

        /// <summary>
        /// Kept in the local database but left out of JSON sent to the server.
        /// </summary>
        [JsonIgnore]
        public bool IsTimeSheetDateFromLocal { get; set; }

        public DateTime SnapshotDateTime { get; set; }

        [JsonIgnore]
        public bool IsSnapshotDateTimeLocal { get; set; }

        public string SnapshotLocalPath { get; set; }

        /// <summary>
        /// When the snapshot has been uploaded to the blob, this will be the name of blob snapshot.
        /// The same name will be used in the Dashboard to stream the snapshot image.
        /// </summary>
        public string SnapshotName { get; set; }

        /// <summary>
        /// When the tracker webcam snapshot has uploaded to Azure blob, this will hold the blob URL for the snapshot.
        /// </summary>
        public string SnapshotPath { get; set; }

        /// <summary>
        /// Determines if the webcam snapshot blob upload failed.
        /// </summary>
        public bool IsBlobUploadFailed { get; set; }

        /// <summary>
        /// Total number of retries this snapshot blob upload has made, once it is successful, the value will be set to zero.
        /// </summary>
        public int NumberOfUploadRetries { get; set; }

        /// <summary>
        /// When used by Webcam snapshot repository, it will determine when the next webcam snapshot
        /// blob upload should retry. i.e. Inside this, DateTime.Today value or nothing has beed specified
        /// indicates that the snapshot blob has not yet been uploaded and should be included in the upload queue straight away.
        /// </summary>
        public DateTime NextRetryUtc { get; set; }

        /// <summary>
        /// Local bookkeeping only; left out of JSON so the server never receives it.
        /// </summary>
        [JsonIgnore]
        public bool IsUploadedToBlob { get; set; }

        /// <summary>
        /// Depicts whether or not the webcam snapshot has been recorded in the DWH/DB bythe dashboard service.
        /// Should be set to True only when the tracker webcam snapshot has been 'processed' by the dashboard service.
        /// </summary>
        [JsonIgnore]
        public bool IsPublishedToServer { get; set; }

        public int? CaptureStatus { get; set; }
        
        public string CaptureStatusDetail { get; set; }
    }
}
