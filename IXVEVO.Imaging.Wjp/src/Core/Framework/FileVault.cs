using System;
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using System.IO;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    /// <summary>
    /// Every public method works under the FileStore type folder of the dynamic config directory.
    /// subDir picks a folder below that, and AddFile never overwrites an existing file.
    /// </summary>
    public class FileVault : IFileStore
    {
        /// <summary>
        /// Builds paths as config directory, then the FileType name, then subDir. For subDir
        /// "Reports\" the directory is "&lt;config&gt;\FileStore\Reports", with the trailing
        /// backslash trimmed.
        /// </summary>
        class FVInfo
        {
            FileType fType;
            string subDir;
            string dir;
            string filename;

            public FVInfo()
            {
                dir = DirectoryFinder.GetDynamicConfigDirectory();
                fType = FileType.FileStore;
            }

            public FVInfo(FileType fType, string subDir)
                : this()
            {
                this.fType = fType;
                this.subDir = subDir;
            }

            public FVInfo(FileType fType, string subDir, string filename)
                : this(fType, subDir)
            {
                Filename = filename;
            }

            public String Filename
            {
                set
                {
                    // Only the last path segment is kept, so "..\logs\a.txt" is stored as "a.txt"
                    // inside subDir.
                    string f = Path.GetFileName(value);
                    // GetFileName returns null only for null input. An empty name, or one ending
                    // in a separator, yields "" and is rejected later by FullFilePath.
                    if (f == null)
                        throw new ArgumentNullException(value, "The filename did not include a valid file");

                    filename = f;
                }
            }

            public string FullDirectory
            {
                get
                {
                    return Path.Combine(dir, this.Directory).TrimEnd(new char[] { '\\' });
                }
            }

            public string Directory
            {
                get
                {
                    return Path.Combine(fType.ToString(), subDir).TrimEnd(new char[] { '\\' });
                }
            }

            public string FullFilePath
            {
                get
                {
                    // Reached when the FVInfo was built without a filename, or when the setter
                    // produced "".
                    if (String.IsNullOrEmpty(filename))
                        throw new ArgumentNullException("Filename cannot be null");

                    return (Path.Combine(this.FullDirectory, filename));
                }
            }
        }
        /// <summary>
        /// The FileVault should provide an abstracted interface to a disk or memory based file storage system
        /// 
        /// This first version stores files in a dynamic config directory and requires that files do not already exist 
        /// when trying to add new ones.
        /// </summary>

        // Set the size of stream chunks for download
        int fileChunk = 1024;

        public FileVault()
        { }

        /// <summary>
        /// List files in a particular subDir under FileStore
        /// </summary>
        /// <param name="subDir"></param>
        /// <returns></returns>
        public ICollection<String> ListFiles(String subDir)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir);

            return (ListFiles(fvInfo));
        }

        public Boolean AddFile(String filename, FileStream file, String directory)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, directory, filename);
            
            return (AddFile(fvInfo, file));
        }

        public String GetFileStoreDir(String subDir)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir);

            return fvInfo.FullDirectory;
        }

        public void Cleanup(string subDir)
        {
            // Deletes only the files directly in subDir. Subfolders and their contents stay.
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir);

            // Get a list of all the files in the directory
            ICollection<String> fList = ListFiles(fvInfo);

            // Now remove all of those files
            foreach (String f in fList)
            {
                // Names come from ListFiles and are already bare file names, so the setter keeps
                // them unchanged.
                FVInfo fileFvInfo = new FVInfo(FileType.FileStore, subDir, f);

                File.Delete(fileFvInfo.FullFilePath);
            }

        }

        public FileStream ReadFile(String filename, String subDir)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir, filename);

            // The caller owns the returned stream and must dispose it. While it is open, others
            // may read the file but not write it.
            return File.Open(fvInfo.FullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public void DeleteFile(String filename, String subDir)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir, filename);

            DeleteFile(fvInfo);
        }

        public Boolean FileExists(String filename, String subDir)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir, filename);

            return (CheckFile(fvInfo));
        }

        public String GetFullFilename(String filename, String subDir)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir, filename);
            // Stays null when the file does not exist, so callers must check the result before
            // using it.
            String retVal = null;

            if (CheckFile(fvInfo))
            {
                retVal = fvInfo.FullFilePath;
            }

            return retVal;
        }

        private Boolean AddFile(FVInfo fvInfo, FileStream file)
        {
            // If the file already exists, this returns false and leaves the file untouched.
            if (CheckFile(fvInfo))       // verify the file isn't already there
                return false;

            // Setup the directory if needed
            if (!Directory.Exists(fvInfo.FullDirectory))
                Directory.CreateDirectory(fvInfo.FullDirectory);


            //create file and write stream
            using (FileStream filestream = File.Create(fvInfo.FullFilePath))
            {
                // Copying starts at the input stream's current position. The stream is not rewound
                // here.
                CopyFile(file, filestream);
            }

            return true;
        }

        private void CopyFile(FileStream inFile, FileStream outFile)
        {
            // Copy in the bytes of the file
            byte[] data = new byte[fileChunk];
            // Reads happen in pieces of up to fileChunk bytes; a read may return fewer before the
            // end, so only a read of 0 bytes ends the loop.
            int bytesRead = 0;

            do
            {
                bytesRead = inFile.Read(data, 0, data.Length);

                // write that data to stream
                outFile.Write(data, 0, bytesRead);
            } while (bytesRead > 0);
        }

        private Boolean CheckFile(FVInfo fvInfo)
        {
            // verify the file is there
            if (File.Exists(fvInfo.FullFilePath))
                return true;

            return false;
        }

        private void DeleteFile(FVInfo fvInfo)
        {
            // A missing file is a no-op, not an error.
            if (CheckFile(fvInfo))
                File.Delete(fvInfo.FullFilePath);
        }

        private ICollection<String> ListFiles(FVInfo fvInfo)
        {
            List<String> files = new List<String>();

            // A missing directory yields an empty list instead of an exception.
            if (Directory.Exists(fvInfo.FullDirectory))
                foreach (String s in Directory.GetFiles(fvInfo.FullDirectory))
                {
                    files.Add(Path.GetFileName(s));
                }

            return files;
        }
    }

}
