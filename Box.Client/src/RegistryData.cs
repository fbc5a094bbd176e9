/*
 * Keeps per-account sync state in the current user's registry: a key per checkout folder named
 * after its path, and under it a subkey per entry named by the entry's path relative to that
 * folder. Each entry subkey holds the remote creation and update times and the local write time
 * from the last sync, as FILETIME numbers. The IsFileModified methods compare these with the
 * remote entry given to the constructor and with the file on disk.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Box.Client
{
    enum ExpectedAction
    {
        DoNothing,
        Download,
        Upload,
        DeleteLocally,
        DeleteRemotely
    }

    class RegistryData
    {
        internal string accountName_;
        internal string checkoutPath_;
        private RegistryKey rootKey_;
        private BoxEntry remoteEntry_;
        private const string BOX_REG_ROOT = @"Software\GalroRen\Box.Client\Checkout";
        private const string BOX_ENTRY_VERSION_NAME = "Revision";
        private const string BOX_ENTRY_LAST_UPDATED_ON_BOX_NAME = "UpdatedOnBox";
        private const string BOX_ENTRY_CREATED_ON_BOX_NAME = "CreatedOnBox";
        private const string BOX_ENTRY_LAST_WRITE_LOCALLY_NAME = "LastWriteTime";

        public string AccountName
        {
            get
            {
                return accountName_;
            }
        }

        public string CheckoutPath
        {
            get
            {
                return checkoutPath_;
            }
        }

        /// <summary>
        /// Without a remote entry, only AccountName, CheckoutPath, ChangeCheckoutPath and
        /// LastUpdate can be used; the other members read remoteEntry_.
        /// </summary>
        public RegistryData(string accountName, string checkoutPath) : this(accountName, checkoutPath, null)
        {
        }

        public RegistryData(string accountName, string checkoutPath, BoxEntry remoteEntry)
        {
            accountName_ = accountName;
            checkoutPath_ = checkoutPath;
            OpenRootKey();
            remoteEntry_ = remoteEntry;
        }

        private void OpenRootKey()
        {
            // With an empty account or path, rootKey_ stays null, and members that use it then
            // throw.
            if (!String.IsNullOrEmpty(accountName_) && !String.IsNullOrEmpty(checkoutPath_))
            {
                string accountRegroot = GetAccountRegPath();
                string entryName = ConvertPathToRegKeyName(checkoutPath_);
                // E.g. account acct with checkout C:\Box gives the key ...\Checkout\acct\C:/Box,
                // created if missing.
                rootKey_ = Registry.CurrentUser.CreateSubKey(accountRegroot + "\\" + entryName);
            }
        }

        public void ChangeCheckoutPath(string newPath)
        {
            string accountRegroot = GetAccountRegPath();
            string oldEntryName = ConvertPathToRegKeyName(checkoutPath_);
            string newEntryName = ConvertPathToRegKeyName(newPath);

            using RegistryKey accountRegKey = Registry.CurrentUser.CreateSubKey(accountRegroot);
            // The old handle names the key that the rename deletes; OpenRootKey then opens the
            // copy under the new name.
            rootKey_.Close();
            RegistryUtilities.RenameSubKey(accountRegKey, oldEntryName, newEntryName);

            checkoutPath_ = newPath;
            OpenRootKey();
        }

        private string GetAccountRegPath()
        {

            return Path.Combine(BOX_REG_ROOT, accountName_);
        }

        string ConvertPathToRegKeyName(string filePath)
        {
            // The registry uses backslash as its key separator. Swapping it keeps the whole
            // checkout path as one key name, e.g. C:\Box becomes C:/Box. A leading separator is
            // dropped, so /home/box becomes home/box.
            return filePath.Replace('\\', '/').TrimStart(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// DeleteSubKeyTree throws if the entry's subkey does not exist.
        /// </summary>
        public void Delete()
        {
            rootKey_.DeleteSubKeyTree(GetEntrySubPath());
        }

        /// <summary>
        /// A missing stored or remote update time makes the lifted comparison false, so an
        /// unrecorded entry is not reported as changed on the server.
        /// </summary>
        public bool IsFileModifiedOnBox()
        {
            return UpdatedOnBox < remoteEntry_.UpdatedOnBox;
        }

        public bool IsFileModifiedLocally(BoxEntry entryOnFs)
        {
            if (entryOnFs == null)
            {
                return false;
            }
            // With no recorded write time, the entry counts as changed locally.
            if (LastWriteLocally == null)
            {
                return true;
            }

            // Attributes are compared with the remote entry held here; folders are judged by this
            // alone.
            bool hasSameAttributes = entryOnFs.HasSameAttributes(this.remoteEntry_);
            if (entryOnFs.IsFolder)
            {
                return !hasSameAttributes;
            }
            else
            {
                // For files, a write time newer than the one recorded at the last sync, or
                // changed attributes, marks the file as modified.
                return LastWriteLocally.Value < entryOnFs.Info.LastWriteTimeUtc || !hasSameAttributes;
            }
        }

        public bool WasFileDownloadedEarlier()
        {
            return UpdatedOnBox != null;
        }

        /// <summary>
        /// A missing or non-string value gives null; other text must be a decimal FILETIME or
        /// long.Parse throws. A stored 0 reads back as the FILETIME epoch, not null.
        /// </summary>
        private DateTime? FromStringObject(object str)
        {
            string text = str as string;
            return (String.IsNullOrEmpty(text))
                ? null
                : DateTime.FromFileTimeUtc(long.Parse(text));
        }

        public DateTime? CreatedOnBox
        {
            get
            {
                using RegistryKey key = GetEntryRegKey();
                return FromStringObject(key.GetValue(BOX_ENTRY_CREATED_ON_BOX_NAME));
            }
        }

        public DateTime? UpdatedOnBox
        {
            get
            {
                using RegistryKey key = GetEntryRegKey();
                return FromStringObject(key.GetValue(BOX_ENTRY_LAST_UPDATED_ON_BOX_NAME));
            }
        }

        public DateTime? LastWriteLocally
        {
            get
            {
                using RegistryKey key = GetEntryRegKey();
                return FromStringObject(key.GetValue(BOX_ENTRY_LAST_WRITE_LOCALLY_NAME));
            }
        }

        /// <summary>
        /// CreateSubKey makes an empty key for an entry never written, so reads return null values;
        /// callers dispose the key.
        /// </summary>
        private RegistryKey GetEntryRegKey()
        {
            return rootKey_.CreateSubKey(GetEntrySubPath());
        }

        /// <summary>
        /// FullPath must start with the checkout path, or Substring cuts the wrong part or throws.
        /// </summary>
        string GetEntrySubPath()
        {
            // Entry path relative to the checkout folder, e.g. C:\Box\a\b.txt under C:\Box gives
            // a\b.txt. Its separators make nested subkeys.
            return remoteEntry_.FullPath.Substring(checkoutPath_.Length).Trim(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Snapshot that IsFileModifiedOnBox and IsFileModifiedLocally later compare against.
        /// SetValue stores a long given without a kind as a string, which FromStringObject parses
        /// back.
        /// </summary>
        public void WriteToRegistry()
        {
            using RegistryKey key = GetEntryRegKey();
            key.SetValue(BOX_ENTRY_CREATED_ON_BOX_NAME, GetUtcFileTimeSafe(remoteEntry_.CreatedOnBox));
            key.SetValue(BOX_ENTRY_LAST_UPDATED_ON_BOX_NAME, GetUtcFileTimeSafe(remoteEntry_.UpdatedOnBox));
            key.SetValue(BOX_ENTRY_LAST_WRITE_LOCALLY_NAME, GetUtcFileTimeSafe(remoteEntry_.Info.LastWriteTimeUtc));
        }

        long GetUtcFileTimeSafe(DateTime? dateTime)
        {
            // MinValue also maps to 0, since ToFileTimeUtc throws for times before the FILETIME
            // epoch.
            return (dateTime == null || dateTime == DateTime.MinValue)
                ? 0
                : dateTime.Value.ToFileTimeUtc();
        }

        /// <summary>
        /// Kept on the checkout key itself, under the same value name that entries use for their
        /// update time.
        /// </summary>
        public DateTime? LastUpdate
        {
            get
            {
                return FromStringObject(rootKey_.GetValue(BOX_ENTRY_LAST_UPDATED_ON_BOX_NAME));
            }
            set
            {
                if (value != null)
                {
                    rootKey_.SetValue(BOX_ENTRY_LAST_UPDATED_ON_BOX_NAME, value.Value.ToFileTimeUtc());
                }
                else
                {
                    // DeleteValue throws if the value is absent.
                    rootKey_.DeleteValue(BOX_ENTRY_LAST_UPDATED_ON_BOX_NAME);
                }
            }
        }
    }
}
