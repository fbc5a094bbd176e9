/*
 * Keeps a trimmed snapshot of file metadata: attributes masked to ReadOnly, Hidden, System and
 * Archive, three UTC times and a size. A record is filled from a FileSystemInfo, or from the text
 * that ToString writes plus a separately supplied size, since the text holds no size. ToString
 * writes "A+,R-,S-,H+|creation|access|write" with the times as Windows file-time numbers, and the
 * string constructor parses that same layout back. Equals compares attributes, creation time, last
 * write time and size, but not last access time.
 */
using System;
using System.IO;

namespace Box.Client
{
    internal class FileInfoEx
    {
        /// <summary>
        /// FileInfo Attributes with only some of the flags set
        /// Don't set this field directly, use the Attributes property instead to get around .Net's finicky flags
        /// </summary>
        FileAttributes attribs_;

        public FileAttributes Attributes
        {
            get { return attribs_; }
            // Every assigned value is masked, so flags outside the four kept ones are dropped; for
            // example Hidden|Directory is stored as Hidden.
            set { attribs_ = FilterAttributes(value); }
        }

        public static FileAttributes FilterAttributes(FileAttributes attributes)
        {
            // Normal is not in the mask, so FilterAttributes(FileAttributes.Normal) is 0.
            return attributes & (FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);
        }

        public DateTime CreationTimeUtc { get; set; }
        public DateTime LastAccessTimeUtc { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }
        public long FileSize { get; set; }

        public bool IsValid
        {
            get
            {
                // Valid only when some kept flag is set, which a default record lacks, and all three
                // times are later than DateTime.MinValue.
                return Attributes != FilterAttributes(FileAttributes.Normal) && IsValidDateTime(CreationTimeUtc) 
                    && IsValidDateTime(LastAccessTimeUtc) && IsValidDateTime(LastWriteTimeUtc);
            }
        }

        static bool IsValidDateTime(DateTime dateTime)
        {
            return dateTime > DateTime.MinValue;
        }

        /// <summary>
        /// Check if another FileInfoEx has the same creation time, last write time and size
        /// </summary>
        public bool HasSameData(FileInfoEx rhs)
        {
            // Attributes and last access time are left out, so a file that was only read, or only
            // had its flags changed, still counts as having the same data.
            return CreationTimeUtc == rhs.CreationTimeUtc && LastWriteTimeUtc == rhs.LastWriteTimeUtc 
                && FileSize == rhs.FileSize;
        }

        public override bool Equals(object obj)
        {
            FileInfoEx fileInfoEx = obj as FileInfoEx;
            return fileInfoEx != null && Attributes == fileInfoEx.Attributes && HasSameData(fileInfoEx);
        }

        public override int GetHashCode()
        {
            // Hashes exactly the fields Equals compares, so equal records always hash alike even
            // when their last access times differ.
            return Attributes.GetHashCode() ^ CreationTimeUtc.GetHashCode()
                ^ LastWriteTimeUtc.GetHashCode() ^ FileSize.GetHashCode(); 
        }

        public FileInfoEx()
        {
            // Normal filters to 0, so a fresh record has no kept flag and IsValid stays false
            // until one is set.
            Attributes = FileAttributes.Normal;
            // Defaulting the times to now keeps IsValid's date checks passing when they are never
            // overwritten.
            CreationTimeUtc = LastWriteTimeUtc = LastAccessTimeUtc = DateTime.UtcNow;
            FileSize = 0;
        }

        public FileInfoEx(FileSystemInfo fsi) : this()
        {
            if (fsi != null)
            {        
                // Goes through the setter, so flags such as Directory are masked away here.
                Attributes = fsi.Attributes;
                CreationTimeUtc = fsi.CreationTimeUtc;
                LastAccessTimeUtc = fsi.LastAccessTimeUtc;
                LastWriteTimeUtc = fsi.LastWriteTimeUtc;
                // Only files report a length; directories keep a size of 0.
                if (fsi is FileInfo)
                {
                    FileSize = (fsi as FileInfo).Length;
                }
            }
        }

        /// <summary>
        /// Create FileInfoEx from string constructed with ToString()
        /// </summary>
        public FileInfoEx(string fileInfoString, long size)
            : this()
        {
            // The text carries no size, so the size comes only from this argument, even when the
            // text is null or empty.
            FileSize = size;
            if (!string.IsNullOrEmpty(fileInfoString))
            {
                // Expects at least four '|'-separated parts: the attribute list and three
                // file-time numbers.
                string[] fileInfo = fileInfoString.Split('|');
                Attributes = AttribsFromString(fileInfo[0]);
                // FromFileTimeUtc reverses the ToFileTimeUtc call in MakeFileTimesString, so a
                // written time reads back as the same UTC value.
                CreationTimeUtc = DateTime.FromFileTimeUtc(Int64.Parse(fileInfo[1]));
                LastAccessTimeUtc = DateTime.FromFileTimeUtc(Int64.Parse(fileInfo[2]));
                LastWriteTimeUtc = DateTime.FromFileTimeUtc(Int64.Parse(fileInfo[3]));
            }
        }


        FileAttributes AttribsFromString(string attribsString)
        {
            int result = 0;
            foreach (string s in attribsString.Split(','))
            {
                // Each token is a letter followed by a sign, e.g. "H+" adds Hidden and "H-" adds
                // nothing; tokens with any other first letter are skipped.
                switch (s[0])
                {
                    case 'A':
                            result |= GetAttribValue(FileAttributes.Archive, s[1]);
                            break;              
                    case 'R':
                            result |= GetAttribValue(FileAttributes.ReadOnly, s[1]);
                            break;
                    case 'S':
                            result |= GetAttribValue(FileAttributes.System, s[1]);
                            break;
                    case 'H':    
                            result |= GetAttribValue(FileAttributes.Hidden, s[1]);
                            break;
                }      
            }
            return (FileAttributes)result;
        }

        int GetAttribValue(FileAttributes attrib, char sign)
        {
            // Only '+' sets the flag; any other sign character yields 0.
            if (sign == '+')
            {
                return (int)attrib;
            }
            return 0;
        }

        public override string ToString()
        {
            /* Attribs
             * Archive (A) File Normal  
             * Hidden (H)
             * System (S)
             * ReadOnly (R)
             */                       
            string stringRep = MakeAttribsString();
            stringRep += "|" + MakeFileTimesString();
            return stringRep;
        }

        private string MakeAttribsString()
        {            
            // All four flags are always written, in the order A, R, S, H; for example
            // Archive|Hidden gives "A+,R-,S-,H+".
            string attribsString = MakeAttrib(Attributes, FileAttributes.Archive, "A") + "," ;
            attribsString += MakeAttrib(Attributes, FileAttributes.ReadOnly, "R") + ",";
            attribsString += MakeAttrib(Attributes, FileAttributes.System, "S") + ",";
            attribsString += MakeAttrib(Attributes, FileAttributes.Hidden, "H");
            return attribsString;
        }

        string MakeAttrib(FileAttributes attributes, FileAttributes attribToCheck, string attribName)
        {
            if ((attributes & attribToCheck) == attribToCheck)
            {
                attribName += "+";
            }
            else
            {
                attribName += "-";
            }
            return attribName;
        }

        string MakeFileTimesString()
        {
            // Each time is written as a Windows file-time count of 100-nanosecond ticks since 1601
            // UTC.
            return string.Format("{0}|{1}|{2}", 
                CreationTimeUtc.ToFileTimeUtc(), LastAccessTimeUtc.ToFileTimeUtc(), LastWriteTimeUtc.ToFileTimeUtc());
        }
    }
}
