using System;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.AppEntities
{
    /// <summary>
    /// A webcam snapshot as the tracker holds it before it is stored in TrackerWebcamSnapshotsDbEntity.
    /// </summary>
    public class WebcamSnapshotAppEntity
    {
        public Guid Id { get; set; }

        public Guid? UserId { get; set; }

        public string SnapshotName { get; set; }

        public string SnapshotPath { get; set; }

        public ApplicationDateTimeEntity SnapshotDateTime { get; set; }

        public ApplicationDateTimeEntity TimeSheetDate { get; set; }

        public int CaptureStatus { get; set; }

        public string CaptureStatusDetail { get; set; }
    }
}
