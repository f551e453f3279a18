using CydaRel.Tracker.Core.Common;
using Xunit;

namespace Core.Tests
{
    public class FileNameEncryptorTests
    {
        [Fact]
        public void NameLongerThanOneBlockRoundTripsAndIsSafeOnDisk()
        {
            const string name = "screenshot_2024-03-05_10-15-30_user-1234567890.png";

            var encrypted = FileNameEncryptor.Encrypt(name);

            // The encrypted text is used as a file name, where '/' would split the path.
            Assert.DoesNotContain("/", encrypted);
            Assert.Equal(name, FileNameEncryptor.Decrypt(encrypted));
        }
    }
}
