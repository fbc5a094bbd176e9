/*
 * Describes one file or folder of either tree: its id on Box, its name and parent path, its
 * children, and its attributes, times and size kept in a FileInfoEx. A remote entry builds that
 * FileInfoEx by parsing the description text stored on Box together with the size. A local entry
 * reads it from a FileSystemInfo. SystemInfo() makes a new DirectoryInfo or FileInfo from Type and
 * FullPath on every call. Existence checks, data comparison, attribute writing and deletion
 * therefore all see the disk as it is at that moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BoxSync.Core;

namespace Box.Client
{
    /// <summary>
    /// An entry of the local or the remote tree. A remote entry's attributes and times come from
    /// its description on Box, a local entry's from the file system.
    /// </summary>
    class BoxEntry
    {
        /// <summary>
        /// Zero for a local entry and for the parameterless constructor; a remote entry takes the
        /// object's id on Box.
        /// </summary>
        public long Id { get; set; }
        public ObjectType Type { get; private set; }
        public string Name { get; private set; }
        public string ParentPath { get; private set; }
        public string DescriptionOnBox { get; set; }
        public DateTime? CreatedOnBox { get; set; }
        public DateTime? UpdatedOnBox { get; set; }
        public FileInfoEx Info { get; set; }
        /// <summary>
        /// A plain HashSet with reference equality; the name comparer of BoxEntryEqualityComparer
        /// is not applied here.
        /// </summary>
        public HashSet<BoxEntry> Children { get; private set; }

        /// <summary>
        /// An empty file entry with a blank name and parent, so its FullPath is empty.
        /// </summary>
        public BoxEntry() : this(0, ObjectType.file, 0, "", "", "")
        {
        }

        public BoxEntry(long id, ObjectType type, long size, string name, string description, string parentPath)
        {
            Id = id;
            Type = type;
            Name = name;
            DescriptionOnBox = description;
            // A null parent becomes empty, so FullPath is then Name alone.
            ParentPath = parentPath ?? "";
            // Parses the description as FileInfoEx's text form with the given size. The
            // file-system constructor passes null here and then replaces the result.
            Info = new FileInfoEx(description, size);
            Children = new HashSet<BoxEntry>();
        }

        public BoxEntry(BoxSync.Core.Primitives.Folder folder, string parentPath)
            : this(folder.ID, ObjectType.folder, 0, folder.Name, folder.Description, parentPath)
        {
        }

        public BoxEntry(BoxSync.Core.Primitives.File file, string parentPath)
            : this(file.ID, ObjectType.file, file.Size, file.Name, file.Description, parentPath)
        {
            // Only files carry Box times; folder entries leave CreatedOnBox and UpdatedOnBox null.
            CreatedOnBox = file.Created;
            UpdatedOnBox = file.Updated;
        }

        /// <summary>
        /// Splits the full path into parent and name. For example, /home/u/box/a.txt gives parent
        /// /home/u/box and name a.txt, and FullPath joins them back.
        /// </summary>
        public BoxEntry(FileSystemInfo fsi)
            : this(0, fsi is DirectoryInfo ? ObjectType.folder : ObjectType.file, 0, fsi.Name, null, System.IO.Path.GetDirectoryName(fsi.FullName))
        {
            Info = new FileInfoEx(fsi);
        }

        public string FullPath
        {
            get { return System.IO.Path.Combine(ParentPath, Name); }
        }

        public bool IsFile
        {
            get { return Type == ObjectType.file; }
        }

        public bool IsFolder
        {
            get { return Type == ObjectType.folder; }
        }

        public FileSystemInfo SystemInfo()
        {
            return IsFolder ? new DirectoryInfo(FullPath) : new FileInfo(FullPath);
        }

        public bool DoesPhysicallyExist()
        {
            return SystemInfo().Exists;
        }

        public bool HasSamePhysicalData()
        {
            // Compares the stored FileInfoEx with one freshly read from disk; what counts as the
            // same data is decided by FileInfoEx.HasSameData.
            return Info.HasSameData(new FileInfoEx(SystemInfo()));
        }

        public bool HasSameAttributes(BoxEntry rhs)
        {
            // Compares only the attribute flags, not times or size.
            return Info.Attributes == rhs.Info.Attributes;
        }

        /// <summary>
        /// Times go first: a read-only file can't take new times.
        /// </summary>
        public void ApplyAttributes()
        {
            FileSystemInfo fsi = SystemInfo();
            fsi.CreationTimeUtc = Info.CreationTimeUtc;
            fsi.LastAccessTimeUtc = Info.LastAccessTimeUtc;
            fsi.LastWriteTimeUtc = Info.LastWriteTimeUtc;
            fsi.Attributes = Info.Attributes;
        }

        public void DeleteFromFs()
        {
            if (IsFolder)
            {
                // Recursive: the folder goes with everything below it, and Directory.Delete throws
                // if the folder is missing.
                Directory.Delete(FullPath, true);
            }
            else
            {
                File.Delete(FullPath);
            }
        }
    }
}
