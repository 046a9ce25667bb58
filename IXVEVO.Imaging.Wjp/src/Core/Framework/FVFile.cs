/*
 * Carries a file's name, its directory and a digest kept as raw bytes. The digest can also be read
 * and written as a Base64 string through MD5String and the string constructor. None of the values
 * are checked.
 */
using System;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    public class FVFile
    {
        String filename = null;
        String directory = null;
        byte[] md5 = null;

        public FVFile() { }

        public FVFile(String filename, String directory, byte[] md5)
        {
            this.filename = filename;
            this.directory = directory;
            this.md5 = md5;
        }

        public FVFile(String filename, String directory, String md5)
        {
            this.filename = filename;
            this.directory = directory;
            // The digest text must be Base64, not hex: Convert.FromBase64String throws
            // FormatException on other text and ArgumentNullException on null.
            this.md5 = StringToByteArray(md5);
        }

        public String Filename
        {
            get
            {
                return filename;
            }
            set
            {
                filename = value;
            }
        }

        public String Directory
        {
            get
            {
                return directory;
            }
            set
            {
                directory = value;
            }
        }

        public byte[] MD5
        {
            get
            {
                return md5;
            }
            set
            {
                md5 = value;
            }
        }

        /// <summary>
        /// Reads and writes the same md5 field as MD5, so both views always agree; reading it while
        /// md5 is null throws ArgumentNullException from Convert.ToBase64String.
        /// </summary>
        public String MD5String
        {
            get
            {
                return ByteArrayToString(md5);
            }
            set
            {
                md5 = StringToByteArray(value);
            }
        }

        private String ByteArrayToString(byte[] byteArray)
        {
            return Convert.ToBase64String(byteArray);
        }

        private byte[] StringToByteArray(String str)
        {
            return Convert.FromBase64String(str);
        }
    }

}
