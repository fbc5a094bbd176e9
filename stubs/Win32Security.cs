// Stand-in for Microsoft.Win32.Security, Windows ownership and access control of files. These belong
// to the host OS, so this one maps them onto the file's POSIX owner and mode bits with Mono.Unix.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mono.Unix;
using Mono.Unix.Native;

namespace Microsoft.Win32.Security
{
    [Flags]
    public enum AccessRights
    {
        None = 0,
        Read = 1,
        Write = 2,
        Execute = 4,
        FullControl = Read | Write | Execute
    }

    [Flags]
    public enum AceInheritanceFlags
    {
        None = 0,
        ObjectInherit = 1,
        ContainerInherit = 2
    }

    public enum SecuredObjectType
    {
        File
    }

    /// <summary>
    /// A user or group, by its POSIX id.
    /// </summary>
    public class WindowsUser
    {
        internal WindowsUser(long id, string fullName)
        {
            Id = id;
            FullName = fullName;
        }

        internal long Id { get; private set; }
        public string FullName { get; private set; }

        public static WindowsUser CurrentUser
        {
            get { return FromUid(Syscall.geteuid()); }
        }

        internal static WindowsUser FromUid(long uid)
        {
            try
            {
                return new WindowsUser(uid, new UnixUserInfo(uid).UserName);
            }
            catch (ArgumentException)
            {
                return new WindowsUser(uid, uid.ToString());
            }
        }

        internal bool IsInGroup(UnixGroupInfo group)
        {
            return new UnixUserInfo(Id).GroupId == group.GroupId || group.GetMemberNames().Contains(FullName);
        }
    }

    public class AccessEntry
    {
        internal AccessEntry(WindowsUser trustee, AccessRights rights)
        {
            Trustee = trustee;
            Rights = rights;
        }

        public WindowsUser Trustee { get; private set; }
        /// <summary>
        /// Always None in this stub, whatever inheritance was requested, whereas a Windows access
        /// entry keeps the inheritance flags it was given.
        /// </summary>
        public AceInheritanceFlags Inheritance { get { return AceInheritanceFlags.None; } }
        public AccessRights Rights { get; private set; }
    }

    /// <summary>
    /// The mode bits as three entries: owner, group and everyone else.
    /// </summary>
    public class AccessList : IEnumerable<AccessEntry>
    {
        private readonly UnixFileSystemInfo file_;

        internal AccessList(UnixFileSystemInfo file)
        {
            file_ = file;
        }

        /// <summary>
        /// FullControl when the bits that apply to the user give read and write (and execute for a
        /// folder), else the rights they give.
        /// </summary>
        public AccessRights GetEffectiveRights(WindowsUser user)
        {
            file_.Refresh();
            AccessRights rights;
            if (user.Id == file_.OwnerUserId)
            {
                rights = Rights(FileAccessPermissions.UserRead, FileAccessPermissions.UserWrite, FileAccessPermissions.UserExecute);
            }
            else if (user.IsInGroup(file_.OwnerGroup))
            {
                rights = Rights(FileAccessPermissions.GroupRead, FileAccessPermissions.GroupWrite, FileAccessPermissions.GroupExecute);
            }
            else
            {
                rights = Rights(FileAccessPermissions.OtherRead, FileAccessPermissions.OtherWrite, FileAccessPermissions.OtherExecute);
            }
            AccessRights needed = file_.IsDirectory ? AccessRights.FullControl : AccessRights.Read | AccessRights.Write;
            return (rights & needed) == needed ? AccessRights.FullControl : rights;
        }

        /// <summary>
        /// Gives the owner class the bits of the rights; only the object's owner may.
        /// </summary>
        public void GrantAccess(WindowsUser user, AccessRights rights, AceInheritanceFlags inheritance)
        {
            // The inheritance argument is ignored, and only the owner's mode bits can change; on
            // Windows the call adds an access entry for the given user with those rights and
            // flags.
            file_.Refresh();
            if (user.Id != file_.OwnerUserId)
            {
                throw new UnauthorizedAccessException(user.FullName + " does not own " + file_.FullName);
            }
            if (!file_.IsDirectory)
            {
                rights &= ~AccessRights.Execute;
            }
            FileAccessPermissions bits = file_.FileAccessPermissions;
            if ((rights & AccessRights.Read) != 0) bits |= FileAccessPermissions.UserRead;
            if ((rights & AccessRights.Write) != 0) bits |= FileAccessPermissions.UserWrite;
            if ((rights & AccessRights.Execute) != 0) bits |= FileAccessPermissions.UserExecute;
            file_.FileAccessPermissions = bits;
        }

        private AccessRights Rights(FileAccessPermissions read, FileAccessPermissions write, FileAccessPermissions execute)
        {
            FileAccessPermissions bits = file_.FileAccessPermissions;
            return ((bits & read) != 0 ? AccessRights.Read : AccessRights.None)
                | ((bits & write) != 0 ? AccessRights.Write : AccessRights.None)
                | ((bits & execute) != 0 ? AccessRights.Execute : AccessRights.None);
        }

        public IEnumerator<AccessEntry> GetEnumerator()
        {
            file_.Refresh();
            yield return new AccessEntry(WindowsUser.FromUid(file_.OwnerUserId), Rights(FileAccessPermissions.UserRead, FileAccessPermissions.UserWrite, FileAccessPermissions.UserExecute));
            yield return new AccessEntry(new WindowsUser(file_.OwnerGroupId, file_.OwnerGroup.GroupName), Rights(FileAccessPermissions.GroupRead, FileAccessPermissions.GroupWrite, FileAccessPermissions.GroupExecute));
            yield return new AccessEntry(new WindowsUser(-1, "Everyone"), Rights(FileAccessPermissions.OtherRead, FileAccessPermissions.OtherWrite, FileAccessPermissions.OtherExecute));
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SecuredObject
    {
        private readonly UnixFileSystemInfo file_;

        public SecuredObject(string path, SecuredObjectType type)
        {
            ObjectName = path;
            file_ = UnixFileSystemInfo.GetFileSystemEntry(path);
            Permissions = new AccessList(file_);
        }

        public string ObjectName { get; private set; }
        public AccessList Permissions { get; private set; }

        /// <summary>
        /// POSIX has no audit entries.
        /// </summary>
        public IEnumerable<AccessEntry> Auditing
        {
            get { return Enumerable.Empty<AccessEntry>(); }
        }

        public WindowsUser Owner
        {
            get
            {
                file_.Refresh();
                return WindowsUser.FromUid(file_.OwnerUserId);
            }
            set
            {
                file_.SetOwner(value.Id, file_.OwnerGroupId);
                file_.Refresh();
            }
        }

        public WindowsUser Group
        {
            get
            {
                file_.Refresh();
                return new WindowsUser(file_.OwnerGroupId, file_.OwnerGroup.GroupName);
            }
        }
    }
}
