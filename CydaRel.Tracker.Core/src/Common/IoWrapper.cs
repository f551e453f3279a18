using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using Unity;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// Wraps file-system calls for the agent. Most calls go through Retry with an interval and
    /// attempt count that vary per method.
    /// </summary>
    public class IoWrapper : IIoWrapper
    {
        public bool FileExists(string path)
        {
            Utilities.EnsureNotRunningInUiThread();
            return Retry.Do(() => File.Exists(path), TimeSpan.FromMilliseconds(100), 20);
        }

        public byte[] GetByteDataOfTheFile(string filename)
        {
            Utilities.EnsureNotRunningInUiThread();
            // One Read call fills the buffer, and the length is converted to Int32, which throws
            // OverflowException above 2 GB.
            var fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            var bytes = new byte[fs.Length];
            fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
            fs.Close();
            return bytes;
        }

        public string PathGetTempFileName()
        {
            // Creates a zero-byte file on disk and returns its path, rather than only a name.
            return Path.GetTempFileName();
        }

        public void FileDelete(string path)
        {
            Utilities.EnsureNotRunningInUiThread();
            Retry.Do(() =>
            {
                File.Delete(path);
            }, TimeSpan.FromMilliseconds(100), 20);
        }

        public void FileMove(string sourcePath, string destinationPath)
        {
            Retry.Do(() =>
            {
                // File.Move throws if the destination exists, so a retry cannot succeed in that
                // case.
                File.Move(sourcePath, destinationPath);
            }, TimeSpan.FromMilliseconds(100), 20);
        }

        public async Task<byte[]> ReadFileIntoBytes(string path)
        {
            Utilities.EnsureNotRunningInUiThread();
            return await Retry.DoAsync(async () => {


                // The file is reopened on every attempt, so no partial read carries over between
                // attempts.
                using (var sourceStream =
                    File.OpenRead(path))
                {
                    using (var ms = new MemoryStream())
                    {
                        await sourceStream.CopyToAsync(ms);
                        return ms.ToArray();
                    }
                }
            }, TimeSpan.FromMilliseconds(100), 20);
        }

        public bool DirectoryExists(string directoryPath)
        {
            Utilities.EnsureNotRunningInUiThread();
            return Retry.Do(() => Directory.Exists(directoryPath), TimeSpan.FromMilliseconds(10), 5);
        }

        public string PathCombine(string firstPath, string secondPath)
        {
            return Path.Combine(firstPath, secondPath);
        }


        public void DirectoryCreateDirectory(string path)
        {
            Utilities.EnsureNotRunningInUiThread();
            Retry.Do(() =>
            {
                // Directory.CreateDirectory creates any missing parent folders and does nothing if
                // the folder already exists.
                return Directory.CreateDirectory(path);
            }, TimeSpan.FromMilliseconds(50), 15);
        }

        public string PathGetFileNameWithoutExtension(string fileFullPath)
        {
            return Path.GetFileNameWithoutExtension(fileFullPath);
        }

        public string PathGetExtension(string fileName)
        {
            return Path.GetExtension(fileName);
        }

        /// <summary>
        /// The argument order is content, then path. This is the reverse of File.WriteAllText and
        /// of FileAppendAllText below.
        /// </summary>
        public void FileWriteAllText(string content, string filePath)
        {
            Utilities.EnsureNotRunningInUiThread();
            Retry.Do(() =>
            {
                 File.WriteAllText(filePath, content);

            }, TimeSpan.FromMilliseconds(50), 15);
        
        }

        public string ReadAllText(string path)
        {
            Utilities.EnsureNotRunningInUiThread();
            return Retry.Do(() =>
            {
                var text = String.Empty;
                // A missing file gives an empty string, not an exception. FileExists runs its own
                // retries inside this one.
                if (FileExists(path))
                {
                    // If the file starts with a byte-order mark, that encoding is used. Otherwise
                    // the text is read as UTF-8.
                    using (StreamReader reader = new StreamReader(path, Encoding.UTF8, true))
                    {

                        text = reader.ReadToEnd();
                    }
                }
                return text;
            }, TimeSpan.FromMilliseconds(50), 15);
        }

        public void FileAppendAllText(string fileFullPath, string content)
        {
            Utilities.EnsureNotRunningInUiThread();
            Retry.Do(() =>
            {
                File.AppendAllText(fileFullPath, content);

            }, TimeSpan.FromMilliseconds(50), 15);
        }

        public void FileCopy(string sourceFileName, string destFileName)
        {
            Utilities.EnsureNotRunningInUiThread();
            Retry.Do(() =>
            {
                // Without an overwrite flag, File.Copy throws IOException when destFileName
                // already exists.
                File.Copy(sourceFileName, destFileName);
            }, TimeSpan.FromMilliseconds(50), 15);
        }

        public void CreateDirectoryRecursively(string path)
        {
            Utilities.EnsureNotRunningInUiThread();
            Retry.Do(() => { CreateDirectoryRecursivelyInternal(path); }, TimeSpan.FromMilliseconds(50), 15);
            


        }

        private void CreateDirectoryRecursivelyInternal(string path)
        {
            Utilities.EnsureNotRunningInUiThread();
            if (!DirectoryExists(path))
            {
               // Resolved from the static container at call time, so the container must be
               // configured before this runs.
               var loggingManager= ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();
                loggingManager.Info($"CreateDirectoryRecursively Internal = {path}");
                DirectoryCreateDirectory(path);
                loggingManager.Info($"Created CreateDirectoryRecursively Internal = {path}");


            }
        }

        public List<string> DirectoryGetFiles(string directoryLocation)
        {
            if (DirectoryExists(directoryLocation))
            {
                // Returns full paths from the top directory only. A missing directory yields an
                // empty list.
                return Directory.GetFiles(directoryLocation).ToList();
            }
            else
            {
                return new List<string>();
            }
        }

        public DateTime GetLastWriteTime(string fileFullPath)
        {
            return File.GetLastWriteTime(fileFullPath);
        }

        public string PathGetFileName(string filePath)
        {
            return Path.GetFileName(filePath);
        }

        public string PathGetTempPath()
        {
            return Path.GetTempPath();
        }
    }
}
