namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    public class UploadFileInBlobInputModel
    {
    }
}
