/*
 * Declares a file store that groups files by subdirectory. Each operation takes the subdirectory
 * as its last argument, which AddFile names directory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>The file-store operations FileVault offers.</summary>
    public interface IFileStore
    {
        ICollection<String> ListFiles(String subDir);
        Boolean AddFile(String filename, FileStream file, String directory);
        String GetFileStoreDir(String subDir);
        void Cleanup(string subDir);
        FileStream ReadFile(String filename, String subDir);
        void DeleteFile(String filename, String subDir);
        Boolean FileExists(String filename, String subDir);
        String GetFullFilename(String filename, String subDir);
    }
}
