using System.Text;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    public class WebcamConfigModel
    {
        private int _webcamSnapshotsInterval;
        public WebcamConfigModel()
        {
            // Snapshots stay off unless settings turn them on.
            AreWebcamSnapshotsEnabled = false;
        }

        public bool AreWebcamSnapshotsEnabled { get; set; }
        public int WebcamSnapshotsInterval
        {
            // An unset field reads as 5, so a model built by the constructor reports 5 until
            // assigned.
            get
            {
                // Default to 5m
                return _webcamSnapshotsInterval == 0 ? 5 : _webcamSnapshotsInterval;
            }
            set
            {
                // Zero or negative input is stored as 5, so the interval is always at least 1; for
                // example, setting -3 then reading gives 5.
                _webcamSnapshotsInterval = value <= 0 ? 5 : value;
            }
        }

        /// <summary>
        /// Determines at a given interval, how many webcam snapshots should be take within that interval.
        /// e.g. say if the WebcamSnapshotsInterval is 2 minutes and then this value is set to 2,
        /// at every two minutes, there will be two webcam snapshots taken, one at 1min and one at 2min.
        /// </summary>
        public int NumberOfWebcamSnapshotsWithinTheInterval { get; set; }

        /// <summary>
        /// Determines if the above two webcam settings should work together to enable random timing for the webcam screenshots.
        /// Given the same context, if this is set to true, the same number of snapshots will be taken for every 2 mins,
        /// however, the timing for the webcam snapshots will be somewhere around 1 & 2 mins.
        /// </summary>
        public bool IsRandomTimingEnabled { get; set; }

        public override string ToString()
        {
            var str = new StringBuilder();
            str.AppendLine($"{nameof(AreWebcamSnapshotsEnabled)} = {AreWebcamSnapshotsEnabled}");
            str.AppendLine($"{nameof(WebcamSnapshotsInterval)} = {WebcamSnapshotsInterval}");
            str.AppendLine($"{nameof(NumberOfWebcamSnapshotsWithinTheInterval)} = {NumberOfWebcamSnapshotsWithinTheInterval}");
            str.AppendLine($"{nameof(IsRandomTimingEnabled)} = {IsRandomTimingEnabled}");
            return str.ToString();
        }
    }
}
