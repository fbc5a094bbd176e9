/*
 * Keeps a local folder and a Box folder in step. The constructor settles a token, builds the SOAP
 * manager and logs in, showing a login dialog when the token is rejected. SyncFolder lists both
 * trees into BoxEntry hierarchies and then compares them child by child, one folder level at a
 * time. EvaluateAction picks an action from the two sides and the per-account registry record, and
 * ExecuteSyncAction carries it out and queues each subfolder pair on the shared thread pool.
 * SyncFolder waits for the pool to go idle, and errors are logged and counted in ErrorsCount
 * rather than stopping the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Resources;

using BoxSync.Core;
using BoxSync.Core.Primitives;
using BoxSync.Core.Statuses;
using Amib.Threading;


namespace Box.Client
{
    class BoxClient
    {
        private static string apiKey_ = "YOUR_BOX_API_KEY";
        /// <summary>
        /// Static initializer: read once from settings when the type is first used, so later
        /// changes to User.Default.Token are not seen here.
        /// </summary>
        private static string stdToken_ = User.Default.Token;
        
        private string token_;
        public string Token
        {
            get { return token_; }
            // Pushes the token to the downloader and persists it in user settings. The downloader_
            // field initializer has already run, so this is safe to call from the constructor.
            internal set
            {
                token_ = value;
                downloader_.Token = value;
                User.Default.Token = value;
            }
        }

        private string lastTimeSyncFolderPath_;
        private BoxSync.Core.Primitives.User account_;
        /// <summary>
        /// Lazily fetched on first use; Login and Logout also set or clear the cached value.
        /// </summary>
        public BoxSync.Core.Primitives.User Account
        {
            get
            {
                if (account_ == null)
                {
                    account_ = manager_.GetAccountInfo().User;
                }

                return account_;
            }
        }

        private BoxManager manager_;

        private SmartThreadPool threadPool_ = new SmartThreadPool();
        private BoxNetworkManager downloader_ = new BoxNetworkManager();

        /// <summary>
        /// Shared by pool threads running SyncFolderAsync, hence the Interlocked increments;
        /// SyncFolder resets it to zero at the start of each run.
        /// </summary>
        public long ErrorsCount;

        private int retriesCount_;

        /// <summary>
        /// An empty or null token falls back to the stored one. Token must be set before the
        /// manager is built because it is passed to the BoxManager constructor. Login runs last, so
        /// account_ is filled before any sync uses it.
        /// </summary>
        public BoxClient(string token)
        {
            if (String.IsNullOrEmpty(token))
            {
                Token = stdToken_;
            }
            else
            {
                Token = token;
            }

            manager_ = new BoxManager(apiKey_, "https://box.net/api/1.0/soap", null, Token);

            UpdateMinMaxThreads(User.Default.MinThreads, User.Default.MaxThreads);
            UpdateRetriesCount(User.Default.RetriesCount);

            Login();
        }

        /// <summary>
        /// Convert.ToInt32 on a decimal rounds half to even (2.5 becomes 2) and throws
        /// OverflowException for values outside the int range.
        /// </summary>
        public void UpdateMinMaxThreads(decimal minThreads, decimal maxThreads)
        {
            threadPool_.MinThreads = Convert.ToInt32(minThreads);
            threadPool_.MaxThreads = Convert.ToInt32(maxThreads);
        }

        public void UpdateRetriesCount(decimal retriesCount)
        {
            retriesCount_ = Convert.ToInt32(retriesCount);
        }

        /// <summary>
        /// Only an InvalidAuthorizationToken status triggers the interactive flow: get a ticket,
        /// show the login form modally, exchange the ticket for a token, store it and fetch account
        /// info again. Other statuses fall through, and account_ is taken from the response as is.
        /// </summary>
        public void Login()
        {
            var accountInfoResponse = manager_.GetAccountInfo();
            if (accountInfoResponse.Status == GetAccountInfoStatus.InvalidAuthorizationToken)
            {
                string ticket;
                GetTicketStatus getTicketStatus = manager_.GetTicket(out ticket);
                if (getTicketStatus != GetTicketStatus.Success)
                {
                    throw new ApiException("Login.GetTicket", getTicketStatus.ToString());
                }

                using LoginForm lf = new LoginForm(ticket);
                lf.ShowDialog();
                
                string authtoken;
                BoxSync.Core.Primitives.User user;

                GetAuthenticationTokenStatus authStatus = manager_.GetAuthenticationToken(ticket, out authtoken, out user);
                if (authStatus != GetAuthenticationTokenStatus.Success)
                {
                    throw new ApiException("Login.GetAuthenticationToken", authStatus.ToString());
                }

                Token = authtoken;
                Program.WriteLogLine("token received");

                accountInfoResponse = manager_.GetAccountInfo();
            }

            account_ = accountInfoResponse.User;
        }

        /// <summary>
        /// Clears the stored token and the cached account, then runs Login again.
        /// </summary>
        public void Logout()
        {
            manager_.Logout();
            Token = "";
            account_ = null;

            Login();
        }

        /// <summary>
        /// Keys are entry names compared case-insensitively, so two children whose names differ
        /// only by case make ToDictionary throw ArgumentException. SyncFolderAsync catches this and
        /// counts it as an error for that folder.
        /// </summary>
        private Dictionary<string, BoxEntry> SetToDictionary(HashSet<BoxEntry> entries)
        {
            return entries.ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lambdas cannot capture out parameters, so the retried call writes into locals that are
        /// copied out afterwards.
        /// </summary>
        private BoxEntry GetAllEntries(long folderId, string folderPath, out int entriesCount)
        {
            BoxEntry rootEntry = null;
            int entries = 0;
            Program.CodeWithRetries(() => GetAllEntriesImpl(out rootEntry, folderId, folderPath, out entries), retriesCount_);
            entriesCount = entries;

            return rootEntry;
        }

        /// <summary>
        /// The root entry is placed at folderPath (name plus parent directory), so remote children
        /// get paths laid over the local folder and can be matched with local ones. Failures are
        /// logged and rethrown, so each attempt that fails is logged before the retry wrapper sees
        /// it.
        /// </summary>
        private void GetAllEntriesImpl(out BoxEntry rootEntry, long folderId, string folderPath, out int entriesCount)
        {
            try
            {
                rootEntry = new BoxEntry(folderId, ObjectType.folder, 0, Path.GetFileName(folderPath), "", Path.GetDirectoryName(folderPath));

                var response = manager_.GetFolderStructure(folderId, RetrieveFolderStructureOptions.ReturnFilesAndFolders);
                if (response.Status != GetAccountTreeStatus.Success)
                {
                    throw new ApiException("GetAllEntries.GetRootFolderStructure", response.Status.ToString());
                }

                entriesCount = 0;
                ParseFolder(folderPath, rootEntry, response.Folder, ref entriesCount);
            }
            catch (Exception e)
            {
                Program.WriteLogLine("\r\n>>>GetAllEntries. Error: {0}\r\n{1}\r\n", e.Message, folderPath);

                throw;
            }
        }

        /// <summary>
        /// Folders come before files, and recursion only enters folders that survived the exclusion
        /// check, so an excluded folder's whole subtree is skipped. entriesCount accumulates kept
        /// entries at every depth.
        /// </summary>
        public void ParseFolder(string rootFolder, BoxEntry parentEntry, BoxSync.Core.Primitives.Folder folder, ref int entriesCount)
        {
            foreach (var childFolder in folder.Folders)
            {
                BoxEntry boxEntry = AddChildEntry(rootFolder, parentEntry, new BoxEntry(childFolder, parentEntry.FullPath), ref entriesCount);
                if (boxEntry != null)
                {
                    ParseFolder(rootFolder, boxEntry, childFolder, ref entriesCount);
                }
            }

            foreach (var file in folder.Files)
            {
                AddChildEntry(rootFolder, parentEntry, new BoxEntry(file, parentEntry.FullPath), ref entriesCount);
            }
        }

        /// <summary>
        /// Returns null for excluded entries; callers use this to decide whether to descend.
        /// </summary>
        private BoxEntry AddChildEntry(string rootFolder, BoxEntry parentEntry, BoxEntry child, ref int entriesCount)
        {
            if (!IsFileExcluded(rootFolder, child.FullPath))
            {
                ++entriesCount;
                parentEntry.Children.Add(child);
                return child;
            }

            return null;
        }

        static void InterruptionPoint()
        {
            InterruptionPointsManager.InterruptionPoint();
        }

        /// <summary>
        /// The local root gets id 0; only its children carry meaningful data.
        /// </summary>
        public BoxEntry GetAllEntriesFromFs(string folderPath, out int entriesCount)
        {
            InterruptionPoint();

            BoxEntry rootEntry = new BoxEntry(0, ObjectType.folder, 0, Path.GetFileName(folderPath), "", Path.GetDirectoryName(folderPath));

            entriesCount = 0;
            ParseFsFolder(folderPath, rootEntry, ref entriesCount);

            return rootEntry;
        }

        /// <summary>
        /// The three catch levels keep one failure from stopping the others. A failed file listing
        /// still lets subfolders be walked, and a failure on the folder itself skips only that
        /// folder. Each error is logged and walking continues.
        /// </summary>
        public void ParseFsFolder(string rootFolder, BoxEntry parentEntry, ref int entriesCount)
        {
            InterruptionPoint();

            try
            {
                // The folder is taken over before it is listed, and each file before it is added.
                FileOps.OwnTheFile(parentEntry.FullPath);

                try
                {
                    var files = Directory.GetFiles(parentEntry.FullPath);
                    foreach (var file in files)
                    {
                        FileOps.OwnTheFile(file);
                        AddChildEntry(rootFolder, parentEntry, new FileInfo(file), ref entriesCount);

                        InterruptionPoint();
                    }
                }
                catch (Exception e)
                {
                    Program.WriteLogLine("Failed to process FS entry. Error: {0}", e.Message);
                }

                try
                {
                    var dirs = Directory.GetDirectories(parentEntry.FullPath);
                    foreach (var dir in dirs)
                    {
                        BoxEntry childDir = AddChildEntry(rootFolder, parentEntry, new DirectoryInfo(dir), ref entriesCount);

                        InterruptionPoint();

                        if (childDir != null)
                        {
                            ParseFsFolder(rootFolder, childDir, ref entriesCount);
                        }
                    }
                }
                catch (Exception e)
                {
                    Program.WriteLogLine("Failed to process FS entry. Error: {0}", e.Message);
                }
            }
            catch (Exception e)
            {
                Program.WriteLogLine("Failed to process FS entry. Error: {0}", e.Message);
            }
        }

        /// <summary>
        /// A failure while building the entry is logged and yields null. The count may already have
        /// been incremented by then.
        /// </summary>
        private BoxEntry AddChildEntry(string rootFolder, BoxEntry parentEntry, FileSystemInfo fsi, ref int entriesCount)
        {
            BoxEntry entry = null;

            try
            {
                if (!IsFileExcluded(rootFolder, fsi.FullName))
                {
                    ++entriesCount;

                    entry = new BoxEntry(fsi);

                    parentEntry.Children.Add(entry);
                }
            }
            catch (Exception e)
            {
                Program.WriteLogLine("Failed to process FS entry. Error: {0}", e.Message);
            }

            return entry;
        }

        /// <summary>
        /// Matching is by substring anywhere in the path relative to the root, case-sensitive. For
        /// example, root "C:\Sync" and file "C:\Sync\System Volume Information\x" give "\System
        /// Volume Information\x", which is excluded.
        /// </summary>
        private bool IsFileExcluded(string rootPath, string filePath)
        {
            string[] excludedPaths = { "System Volume Information" };

            string relativePath = GetRelativePath(rootPath, filePath);
            foreach (var path in excludedPaths)
            {
                if (relativePath.Contains(path))
                {
                    return true;
                }
            }

            return IsHiveFileExcluded(relativePath);
        }

        /// <summary>
        /// The prefix test ignores case; a path outside rootPath is returned whole, so the
        /// exclusion checks then run against the full path.
        /// </summary>
        private string GetRelativePath(string rootPath, string filePath)
        {
            string relativePath = filePath;
            if (filePath.StartsWith(rootPath, StringComparison.InvariantCultureIgnoreCase))
            {
                relativePath = filePath.Substring(rootPath.Length);
            }

            return relativePath;
        }

        /// <summary>
        /// Applies only when the ExcludeHiveFiles setting is on.
        /// </summary>
        private bool IsHiveFileExcluded(string relativePath)
        {
            // The pattern takes the platform's separator, as the relative path does.
            return User.Default.ExcludeHiveFiles && relativePath.Contains(@"Windows\System32\config\noma\".Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Entry point of a sync run. Progress is indefinite while both trees are listed, then
        /// bounded by the local plus remote entry counts. WaitForIdle blocks until every queued
        /// SyncFolderAsync, including those queued by other pool items, has finished, and only then
        /// is the last-update time stored. Any exception is logged and counted once; the
        /// interruption point is reset on both paths.
        /// </summary>
        public void SyncFolder(string rootPath, long parentFolderId)
        {
            try
            {
                InterruptionPointsManager.ResetInterruptionPoint();
                ErrorsCount = 0;
                
                Program.SetInfiniteProgress(true);
                
                if (!Directory.Exists(rootPath))
                {
                    Directory.CreateDirectory(rootPath);
                }

                int entriesLocalCount = 0;
                int entriesWebCount = 0;

                Program.WriteLogLine("Retrieving local files list...");
                
                BoxEntry localRootEntry = GetAllEntriesFromFs(rootPath, out entriesLocalCount);

                Program.WriteLogLine("Retrieving remote files list...");
                
                BoxEntry remoteRootEntry = GetAllEntries(parentFolderId, rootPath, out entriesWebCount);
                InterruptionPoint();

                Program.SetInfiniteProgress(false);
                Program.SetMaxProgressValue(entriesLocalCount + entriesWebCount);
                
                Program.WriteLogLine("Processing files lists...");

                SyncFolderAsync(rootPath, localRootEntry, remoteRootEntry);
                threadPool_.WaitForIdle();

                SetLastUpdate(rootPath, remoteRootEntry);
            }
            catch (Exception e)
            {
                Program.WriteLogLine("\r\n>>>SyncFolder. Error: {0}\r\n{1}\r\n", e.Message, rootPath);

                Interlocked.Increment(ref ErrorsCount);
            }

            InterruptionPointsManager.ResetInterruptionPoint();
        }

        /// <summary>
        /// Handles one folder level. remoteOnlyEntries is a deferred Except query, so it is
        /// evaluated only when counted and again when synced, after the local pass.
        /// </summary>
        private void SyncFolderAsync(string rootPath, BoxEntry parentFolderOnFs, BoxEntry remoteParentFolder)
        {
            try
            {
                InterruptionPoint();

                Dictionary<string, BoxEntry> remoteEntries = SetToDictionary(remoteParentFolder.Children);
                
                var remoteOnlyEntries = CalcRemoteOnlyEntries(parentFolderOnFs, remoteParentFolder);

                // Remote entries found here are acted on through their local counterpart. They are
                // not in remoteOnlyEntries, so their progress is credited by the next call.
                SyncLocalEntries(parentFolderOnFs, remoteEntries, rootPath, remoteParentFolder);
                
                AdvanceProgressOnDuplicateEntriesCount(remoteEntries, remoteOnlyEntries);

                SyncRemoteOnlyEntries(remoteOnlyEntries, rootPath, remoteParentFolder);
            }
            catch (Exception e)
            {
                Program.WriteLogLine("\r\n>>>SyncFolder. Error: {0}\r\n{1}\r\n", e.Message, parentFolderOnFs.FullPath);

                Interlocked.Increment(ref ErrorsCount);
            }
        }

        /// <summary>
        /// Each local child is paired with the remote child of the same name, ignoring case, or
        /// with null when none exists.
        /// </summary>
        private void SyncLocalEntries(BoxEntry parentFolderOnFs, Dictionary<string, BoxEntry> remoteEntries, string rootPath, BoxEntry remoteParentFolder)
        {
            if (parentFolderOnFs != null)
            {
                foreach (BoxEntry entryOnFs in parentFolderOnFs.Children)
                {
                    BoxEntry remoteEntry = null;
                    if (!remoteEntries.TryGetValue(entryOnFs.Name, out remoteEntry))
                    {
                        remoteEntry = null;
                    }

                    ExpectedAction action = EvaluateAction(rootPath, remoteEntry, entryOnFs);

                    ExecuteSyncAction(action, rootPath, remoteEntry, remoteParentFolder, entryOnFs);
                }
            }
        }

        private void SyncRemoteOnlyEntries(IEnumerable<BoxEntry> remoteOnlyEntries, string rootPath, BoxEntry remoteParentFolder)
        {
            foreach (var remoteEntry in remoteOnlyEntries)
            {
                ExpectedAction action = EvaluateAction(rootPath, remoteEntry, null);
                ExecuteSyncAction(action, rootPath, remoteEntry, remoteParentFolder, null);
            }
        }

        /// <summary>
        /// Remote children with no local match under BoxEntryEqualityComparer(false); all remote
        /// children when the local side is missing.
        /// </summary>
        private IEnumerable<BoxEntry> CalcRemoteOnlyEntries(BoxEntry parentFolderOnFs, BoxEntry remoteParentFolder)
        {
            if (remoteParentFolder == null)
            {
                return Enumerable.Empty<BoxEntry>();
            }
            if (parentFolderOnFs == null)
            {
                return remoteParentFolder.Children;
            }

            return remoteParentFolder.Children.Except(parentFolderOnFs.Children, new BoxEntryEqualityComparer(false));
        }

        /// <summary>
        /// Matched remote entries were counted in the remote total but never get their own
        /// ExecuteSyncAction, so their share is added here. Example: 5 remote children, 2
        /// remote-only, adds 3.
        /// </summary>
        private void AdvanceProgressOnDuplicateEntriesCount(Dictionary<string, BoxEntry> remoteEntries, IEnumerable<BoxEntry> remoteOnlyEntries)
        {
            Program.IncrementProgress(remoteEntries.Count - remoteOnlyEntries.Count());
        }

        /// <summary>
        /// Precondition: account_ is set, which Login guarantees. With no local entry, a registry
        /// record without UpdatedOnBox means the item was never synced, so it is downloaded;
        /// otherwise it was deleted locally and is deleted on Box. With no remote entry, a record
        /// of an earlier download means it was deleted on Box, so it is deleted locally; otherwise
        /// it is new and uploaded.
        /// </summary>
        private ExpectedAction EvaluateAction(string rootDir, BoxEntry remoteEntry, BoxEntry localEntry)
        {
            RegistryData data = new RegistryData(account_.Email, rootDir, remoteEntry);

            if (localEntry == null)
            {
                if (data.UpdatedOnBox == null)
                {
                    return ExpectedAction.Download;
                }

                return ExpectedAction.DeleteRemotely;
            }
            if (remoteEntry == null)
            {
                RegistryData clientData = new RegistryData(account_.Email, rootDir, localEntry);
                if (clientData.WasFileDownloadedEarlier())
                {
                    return ExpectedAction.DeleteLocally;
                }
                return ExpectedAction.Upload;
            }
            
            // Local wins a conflict. For files this branch differs from the next one only by the
            // log line, because a locally modified entry is uploaded either way.
            if (localEntry.IsFile && 
                data.IsFileModifiedOnBox() &&
                data.IsFileModifiedLocally(localEntry))
            {
                Program.WriteLogLine("Conflict, file was modified locally and remotely...\r\nPreffer local file: {0}", localEntry.FullPath);
                return ExpectedAction.Upload;
            }

            if (data.IsFileModifiedLocally(localEntry))
            {
                return ExpectedAction.Upload;
            }
            if (data.IsFileModifiedOnBox())
            {
                return ExpectedAction.Download;
            }

            return ExpectedAction.DoNothing;
        }

        /// <summary>
        /// The registry record is keyed by the remote entry when present, else the local one.
        /// Deletes stop recursion since the subtree is gone. Each handled entry adds 1 to progress,
        /// matching one unit of the max set in SyncFolder.
        /// </summary>
        private void ExecuteSyncAction(ExpectedAction action, string rootPath, BoxEntry remoteEntry, 
                                       BoxEntry remoteParentFolder, BoxEntry entryOnFs)
        {
            InterruptionPoint();

            bool syncChildren = true;

            RegistryData registryData = new RegistryData(account_.Email, rootPath, remoteEntry == null ? entryOnFs : remoteEntry);

            switch (action)
            {
                case ExpectedAction.Download:
                    DownloadEntry(remoteEntry);
                    if (entryOnFs == null)
                    {
                        // A freshly downloaded folder needs a local counterpart so its children
                        // can be paired in the recursive step.
                        entryOnFs = new BoxEntry(remoteEntry.SystemInfo());
                    }

                    registryData.WriteToRegistry();
                    break;
                case ExpectedAction.Upload:
                    // remoteEntry is passed by ref so a newly uploaded item gets a BoxEntry
                    // carrying its new id. That entry then serves as the remote parent when its
                    // children are uploaded.
                    UploadEntry(ref remoteEntry, remoteParentFolder, entryOnFs);
                    registryData.WriteToRegistry();
                    break;
                case ExpectedAction.DeleteLocally:
                    syncChildren = false;
                    DeleteEntryFromFs(entryOnFs);
                    registryData.Delete();
                    break;
                case ExpectedAction.DeleteRemotely:
                    syncChildren = false;
                    DeleteEntryFromBox(remoteEntry);
                    registryData.Delete();
                    break;
                case ExpectedAction.DoNothing:
                    break;
            }

            Program.IncrementProgress(1);

            if (syncChildren)
            {
                DoSyncFolderAsync(entryOnFs, remoteEntry, rootPath);
            }
        }

        /// <summary>
        /// Runs when either side is a folder. Queuing instead of recursing lets sibling folders
        /// sync in parallel on the pool.
        /// </summary>
        private void DoSyncFolderAsync(BoxEntry entryOnFs, BoxEntry remoteEntry, string rootPath)
        {
            if (IsFolder(entryOnFs) || IsFolder(remoteEntry))
            {
                InterruptionPoint();
                
                threadPool_.QueueWorkItem<string, BoxEntry, BoxEntry>(SyncFolderAsync, rootPath, entryOnFs, remoteEntry);
            }
        }

        private static bool IsFolder(BoxEntry entry)
        {
            return (entry != null && entry.IsFolder);
        }

        private void DeleteEntryFromFs(BoxEntry deletedEntry)
        {
            LogEntryAction("Deleting", deletedEntry);
            
            Program.CodeWithRetries(() => deletedEntry.DeleteFromFs(), retriesCount_);
        }

        /// <summary>
        /// A non-success status is turned into an exception so the retry wrapper sees it as a
        /// failure.
        /// </summary>
        private void DeleteEntryFromBox(BoxEntry deletedEntry)
        {
            LogEntryAction("Deleting Box", deletedEntry);

            Program.CodeWithRetries(() =>
            {
                var status = manager_.DeleteObject(deletedEntry.Id, deletedEntry.Type);
                if (status != DeleteObjectStatus.Success)
                {
                    throw new ApiException("DeleteObject", deletedEntry.FullPath, status.ToString());
                }
            }, retriesCount_);
        }

        /// <summary>
        /// Stamps the root's record with local time after the whole run has finished.
        /// </summary>
        private void SetLastUpdate(string rootPath, BoxEntry remoteParentFolder)
        {
            RegistryData data = new RegistryData(account_.Email, rootPath, remoteParentFolder);
            data.LastUpdate = DateTime.Now;
        }

        /// <summary>
        /// Only folder and file types are handled; the description sync runs after either one.
        /// </summary>
        private void DownloadEntry(BoxEntry remoteEntry)
        {
            switch (remoteEntry.Type)
            {
                case ObjectType.folder:
                    CreateDirectoryOnFs(remoteEntry);
                    break;
                case ObjectType.file:
                    DownloadFile(remoteEntry);
                    break;
            }

            SetAttribsDescription(remoteEntry);
        }

        /// <summary>
        /// Logs only when the directory is actually created; attributes are applied in both cases.
        /// </summary>
        private void CreateDirectoryOnFs(BoxEntry entry)
        {
            if (!entry.DoesPhysicallyExist())
            {
                Directory.CreateDirectory(entry.FullPath);
                LogEntryAction("Downloading", entry);
            }
            ApplyFileAttributes(entry);
        }

        private void DownloadFile(BoxEntry entry)
        {
            // The transfer is skipped when the local file exists and has the same data; attributes
            // are still applied.
            bool isLocalFileValid = entry.DoesPhysicallyExist() && entry.HasSamePhysicalData();
            if (!isLocalFileValid)
            {
                LogEntryAction("Downloading", entry);

                downloader_.DownloadFile(entry, retriesCount_);
            }
            ApplyFileAttributes(entry);
        }

        private void ApplyFileAttributes(BoxEntry entry)
        {
            Program.CodeWithRetries(() => entry.ApplyAttributes(), retriesCount_);
        }

        /// <summary>
        /// An existing folder on Box is not recreated. Its description is updated only when its
        /// attributes differ. New folders and all files get their description set inside
        /// CreateFolderImpl and UploadFileImpl, so isAttributesValid is set true for them to avoid
        /// a second update.
        /// </summary>
        private void UploadEntry(ref BoxEntry remoteEntry, BoxEntry remoteParentFolder, BoxEntry entryOnFs)
        {
            bool isAttributesValid = false;
            bool isEntryOnBox = false;
            
            if (remoteEntry != null)
            {
                isEntryOnBox = true;
                isAttributesValid = remoteEntry.HasSameAttributes(entryOnFs);
                // Reuses the Box id so later calls address the existing object.
                entryOnFs.Id = remoteEntry.Id;
            }
            else
            {
                remoteEntry = new BoxEntry();
            }

            switch (entryOnFs.Type)
            {
                case ObjectType.folder:
                    if (!isEntryOnBox)
                    {
                        isAttributesValid = true;
                        CreateFolderOnBox(entryOnFs, remoteEntry, remoteParentFolder.Id);
                    }
                    break;
                case ObjectType.file:
                    isAttributesValid = true;
                    UploadFile(entryOnFs, remoteEntry, remoteParentFolder.Id);
                    break;
            }

            if (!isAttributesValid)
            {
                SetAttribsDescription(entryOnFs);
            }
        }

        /// <summary>
        /// Any type other than folder is logged as a file.
        /// </summary>
        private void LogEntryAction(string action, BoxEntry entry)
        {
            string entryType = null;

            if (ObjectType.folder == entry.Type)
            {
                entryType = "folder";
            }
            else
            {
                entryType = "file";
            }

            Program.WriteLogLine("{0} {1} \"{2}\"", action, entryType, entry.FullPath);
        }

        private void CreateFolderOnBox(BoxEntry entry, BoxEntry remoteEntry, long parentFolderId)
        {
            Program.CodeWithRetries(() => CreateFolderImpl(entry, remoteEntry, parentFolderId), retriesCount_);
        }

        private void CreateFolderImpl(BoxEntry entry, BoxEntry remoteEntry, long parentFolderId)
        {
            try
            {
                LogEntryAction("Uploading", entry);
                var response = manager_.CreateFolder(entry.Name, parentFolderId, false);
                // FolderExists counts as success: the returned folder's id is adopted, and both
                // entries get local-time created and updated stamps.
                if (response.Status == CreateFolderStatus.Success || response.Status == CreateFolderStatus.FolderExists)
                {
                    entry.Id = remoteEntry.Id = response.Folder.ID;
                    entry.CreatedOnBox = remoteEntry.CreatedOnBox = DateTime.Now;
                    entry.UpdatedOnBox = remoteEntry.UpdatedOnBox = DateTime.Now;
                }
                else
                {
                    throw new ApiException("CreateFolder", entry.FullPath, response.Status.ToString());
                }
                

                SetAttribsDescription(entry);
            }
            catch (Exception e)
            {
                // Logged and rethrown so each failed attempt is recorded before the retry wrapper
                // decides.
                Program.WriteLogLine("\r\n>>>CreateFolder. Error: {0}\r\n{1}\r\n", e.Message, entry.FullPath);

                throw;
            }
        }

        private void UploadFile(BoxEntry entry, BoxEntry remoteEntry, long folderId)
        {
            Program.CodeWithRetries(() => UploadFileImpl(entry, remoteEntry, folderId), retriesCount_);
        }

        private void UploadFileImpl(BoxEntry entry, BoxEntry remoteEntry, long folderId)
        {
            try
            {
                LogEntryAction("Uploading", entry);

                var response = manager_.AddFile(entry.FullPath, folderId);
                if (response.Status != UploadFileStatus.Success)
                {
                    throw new ApiException("UploadFile", entry.FullPath, response.Status.ToString());
                }

                // One file is uploaded per call, so the first key of the status map is that file.
                // Its id and timestamps are copied to both entries, and the remote entry takes the
                // local attributes.
                BoxSync.Core.Primitives.File file = response.UploadedFileStatus.First().Key;
                remoteEntry.Id = entry.Id = file.ID;
                remoteEntry.CreatedOnBox = entry.CreatedOnBox = file.Created;
                remoteEntry.UpdatedOnBox = entry.UpdatedOnBox = file.Updated;
                remoteEntry.Info = entry.Info;

                SetAttribsDescription(entry);
            }
            catch (Exception e)
            {
                Program.WriteLogLine("\r\n>>>UploadFile. Error: {0}\r\n{1}\r\n", e.Message, entry.FullPath);

                throw;
            }
        }

        private void SetAttribsDescription(BoxEntry entry)
        {
            Program.CodeWithRetries(() => SetAttribsDescriptionImpl(entry), retriesCount_);
        }

        /// <summary>
        /// The Box description holds the serialized Info. The call is skipped when the cached
        /// description already matches, and the cache is updated only after a successful call, so a
        /// retry sends it again.
        /// </summary>
        private void SetAttribsDescriptionImpl(BoxEntry entry)
        {
            try
            {
                if (entry.Info.ToString() == entry.DescriptionOnBox)
                {
                    return;
                }

                var status = manager_.SetDescription(entry.Id, entry.Type, entry.Info.ToString());
                if (status != SetDescriptionStatus.Success)
                {
                    throw new ApiException("SetDescription", entry.FullPath, status.ToString());
                }

                entry.DescriptionOnBox = entry.Info.ToString();
            }
            catch (Exception e)
            {
                Program.WriteLogLine("\r\n>>>SetAttribsDescription. Error: {0}\r\n", e.Message);

                throw;
            }
        }

        /// <summary>
        /// isDone records that the directory move completed. If the registry update after it fails,
        /// the folder is moved back before the exception is rethrown. The progress indicator is
        /// reset on every path.
        /// </summary>
        public void MoveCheckout(string oldPath, string newPath)
        {
            Program.SetInfiniteProgress(true);

            bool isDone = false;
            try
            {
                Program.WriteLogLine("Moving box files...");
                
                FileOps.MoveDirectory(oldPath, newPath);
                isDone = true;

                // Uses the Account property, which fetches the account if it is not cached.
                RegistryData data = new RegistryData(Account.Email, oldPath);
                data.ChangeCheckoutPath(newPath);

                Program.WriteLogLine("Complete.");
            }
            catch (Exception e)
            {
                Program.WriteLogLine("\r\n>>>Failed to move checkout folder. Error: {0}\r\n", e.Message);

                if (isDone)
                {
                    FileOps.MoveDirectory(newPath, oldPath);
                }

                throw;
            }
            finally
            {
                Program.SetInfiniteProgress(false);
            }
        }
    }
}
