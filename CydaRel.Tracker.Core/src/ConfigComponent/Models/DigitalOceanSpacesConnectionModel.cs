/*
 * Holds the settings for connecting to a DigitalOcean Spaces bucket, with credentials kept in a
 * separate model.
 */
using System.Text;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    public class DigitalOceanSpacesConnectionModel
    {
        public DigitalOceanSpacesCredentialsModel Credential { get; set; }
        public string BucketName { get; set; }
        public string Region { get; set; }
        public string ServiceUrl { get; set; }

        /// <summary>
        /// Writes one "Name = value" line per property; Credential prints whatever its ToString
        /// gives, and a null property prints as an empty value.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine($"DigitalOceanSpacesCredential = {Credential}");
            builder.AppendLine($"BucketName = {BucketName}");
            builder.AppendLine($"Region = {Region}");
            builder.AppendLine($"ServiceUrl = {ServiceUrl}");
            return builder.ToString();
        }
    }

    public class DigitalOceanSpacesCredentialsModel
    {
        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
    }
}
