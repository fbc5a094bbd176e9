/*
 * Moves directories with merging and grants the current user access to files. MoveDirectory sets
 * an existing target aside under a _bak suffix, moves the source into place, then merges the
 * set-aside items back in through MoveDirectoryContent. MoveDirectoryContent checks
 * InterruptionPointsManager before each item, so a cancel stops the merge. OwnTheFile reads and
 * edits an object's owner and access list through the Win32 security wrapper, and DumpObject
 * writes such a description to the program log.
 */
using System;
using System.IO;
using Microsoft.Win32.Security;

namespace Box.Client
{
    class FileOps
    {
        public static void MoveDirectory(string oldPath, string newPath)
        {
            // E.g. C:\Box is set aside as C:\Box_bak; if that name already exists, Directory.Move
            // throws before anything moves.
            string tempPath = newPath + "_bak";
            bool movedAway = false;
            if (Directory.Exists(newPath))
            {
                Directory.Move(newPath, tempPath);
                movedAway = true;
            }
            try
            {
                Directory.Move(oldPath, newPath);
            }
            catch (Exception)
            {
                // Restores the set-aside target so a failed move leaves the folders as they were.
                if (movedAway)
                {
                    Directory.Move(tempPath, newPath);
                }
                throw;
            }
            if (movedAway)
            {
                // A name already brought in from oldPath makes the move throw, leaving the
                // remaining items in the _bak folder, which is then not deleted.
                MoveDirectoryContent(tempPath, newPath);
                Directory.Delete(tempPath, true);
            }
        }

        private static void MoveDirectoryContent(string oldPath, string newPath)
        {
            foreach (string filePath in Directory.GetFiles(oldPath))
            {
                // Throws once a cancel is requested, ending the merge part way.
                InterruptionPointsManager.InterruptionPoint();
                string newFilePath = Path.Combine(newPath, Path.GetFileName(filePath));
                File.Move(filePath, newFilePath);
            }
            foreach (string directoryPath in Directory.GetDirectories(oldPath))
            {
                InterruptionPointsManager.InterruptionPoint();
                string newDirectoryPath = Path.Combine(newPath, Path.GetFileName(directoryPath));
                Directory.Move(directoryPath, newDirectoryPath);
            }
        }

        public static void OwnTheFile(string pathToFile)
        {
            try
            {
                // Any failure is only logged, so callers are not told whether access was granted.
                SecuredObject originalPermissions = new SecuredObject(pathToFile, SecuredObjectType.File);
                AccessRights existingRights = originalPermissions.Permissions.GetEffectiveRights(WindowsUser.CurrentUser);
                if (!DoesIncludeAccess(existingRights, AccessRights.FullControl))
                {
                    WindowsUser originalOwner = originalPermissions.Owner;
                    // Becoming owner first lets the grant succeed, since an owner can change an
                    // object's access list; the previous owner is put back afterwards.
                    originalPermissions.Owner = WindowsUser.CurrentUser;
                    originalPermissions.Permissions.GrantAccess(WindowsUser.CurrentUser, AccessRights.FullControl, AceInheritanceFlags.ObjectInherit | AceInheritanceFlags.ContainerInherit);
                    originalPermissions.Owner = originalOwner;
                }
            }
            catch (Exception e)
            {
                Program.WriteLogLine("Failed to aquire ownership of the entry \"{0}\". Error: {1}", pathToFile, e.Message);
            }
        }

        /// <summary>
        /// True only when every bit of what is set in effective, e.g. read-only rights give false
        /// for a mask of read plus write.
        /// </summary>
        private static bool DoesIncludeAccess(AccessRights effective, AccessRights what)
        {
            return (effective & what) == what;
        }

        private static void DumpObject(SecuredObject sec)
        {
            Program.WriteLogLine("=====================");
            Program.WriteLogLine("Security description for {0}", sec.ObjectName);
            Program.WriteLogLine("Owner: {0}\r\nGroup: {1}", sec.Owner.FullName, sec.Group.FullName);

            Program.WriteLogLine("Permissions:");
            foreach (AccessEntry account in sec.Permissions)
            {
                Program.WriteLogLine("  {0} : {1} : {2}", account.Trustee.FullName, account.Inheritance, account.Rights);
            }

            Program.WriteLogLine("Auditing:");
            foreach (AccessEntry account in sec.Auditing)
            {
                Program.WriteLogLine("  {0} : {1} : {2}", account.Trustee.FullName, account.Inheritance, account.Rights);
            }
            Program.WriteLogLine("=====================");
        }
    }
}
