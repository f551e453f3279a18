/*
 * Contract that wraps file, directory and path operations behind one interface; most members are
 * synchronous, and only ReadFileIntoBytes is asynchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.Common;

public interface IIoWrapper
{
    bool FileExists(string path);

    void FileDelete(string path);

    void FileMove(string sourcePath, string destinationPath);

    Task<byte[]> ReadFileIntoBytes(string path);

    bool DirectoryExists(string oldDocumentsPath);

    string PathCombine(string firstPath, string secondPath);

    void DirectoryCreateDirectory(string path);

    string PathGetFileNameWithoutExtension(string fileFullPath);

    string PathGetExtension(string fileName);

    /// <summary>
    /// The content comes first and the path second, the reverse of File.WriteAllText and of
    /// FileAppendAllText below.
    /// </summary>
    void FileWriteAllText(string content, string filePath);

    string ReadAllText(string path);

    void FileAppendAllText(string fileFullPath, string content);

    void CreateDirectoryRecursively(string path);

    void FileCopy(string source, string dest);

    string PathGetTempPath();

    /// <summary>
    /// This is a synchronous byte read, next to the asynchronous ReadFileIntoBytes.
    /// </summary>
    byte[] GetByteDataOfTheFile(string filename);

    string PathGetTempFileName();

    string PathGetFileName(string fileFullPath);

    /// <summary>
    /// Returns a List of strings rather than an array.
    /// </summary>
    List<string> DirectoryGetFiles(string directoryFullPath);

    DateTime GetLastWriteTime(string fileFullPath);
}
