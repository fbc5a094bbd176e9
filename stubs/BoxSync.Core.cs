// Stand-in for the BoxSync.Core client library together with the Box.Net service (API 1.0) behind
// it: every call works on a local store folder, $BOXNET_STORE, or <temp>/boxnet-store when unset.
// A file's content is kept at <store>/<id>; the tree, tickets and tokens in small text files beside.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using BoxSync.Core.Primitives;
using BoxSync.Core.Statuses;
using File = BoxSync.Core.Primitives.File;

namespace BoxSync.Core.Primitives
{
    public class User
    {
        public string Email { get; set; }
    }

    public class Folder
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<Folder> Folders { get; } = new List<Folder>();
        public List<File> Files { get; } = new List<File>();
    }

    public class File
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public long Size { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }
}

namespace BoxSync.Core.Statuses
{
    public enum GetAccountInfoStatus { Success, InvalidAuthorizationToken }
    public enum GetTicketStatus { Success }
    public enum GetAuthenticationTokenStatus { Success, InvalidTicket }
    public enum GetAccountTreeStatus { Success, InvalidAuthorizationToken, FolderNotFound }
    public enum CreateFolderStatus { Success, FolderExists, Failed }
    public enum UploadFileStatus { Success, Failed }
    public enum SetDescriptionStatus { Success, Failed }
    public enum DeleteObjectStatus { Success, Failed }
}

namespace BoxSync.Core
{
    public enum ObjectType { folder, file }

    public enum RetrieveFolderStructureOptions { ReturnFilesAndFolders }

    public class GetAccountInfoResponse
    {
        public GetAccountInfoStatus Status { get; set; }
        public User User { get; set; }
    }

    public class GetFolderStructureResponse
    {
        public GetAccountTreeStatus Status { get; set; }
        public Folder Folder { get; set; }
    }

    public class CreateFolderResponse
    {
        public CreateFolderStatus Status { get; set; }
        public Folder Folder { get; set; }
    }

    public class UploadFileResponse
    {
        public UploadFileStatus Status { get; set; }
        public Dictionary<File, UploadFileStatus> UploadedFileStatus { get; set; }
    }

    public class BoxManager
    {
        /// <summary>
        /// One record of the tree file, a line of tab-separated fields.
        /// </summary>
        private class Node
        {
            public long Id, Parent, Size;
            public ObjectType Type;
            public string Name, Description;
            public DateTime Created, Updated;
        }

        private static readonly object storeLock_ = new object();
        private readonly string store_;
        private string token_;

        /// <summary>
        /// The API key, service address and proxy are ignored in this stub, which reads and writes
        /// the local store folder; the real BoxManager uses them to send its calls to the Box.Net
        /// service.
        /// </summary>
        public BoxManager(string apiKey, string serviceUrl, IWebProxy proxy, string token)
        {
            token_ = token;
            store_ = Environment.GetEnvironmentVariable("BOXNET_STORE");
            if (String.IsNullOrEmpty(store_))
            {
                store_ = Path.Combine(Path.GetTempPath(), "boxnet-store");
            }
            Directory.CreateDirectory(store_);
        }

        public GetAccountInfoResponse GetAccountInfo()
        {
            lock (storeLock_)
            {
                return IsTokenValid()
                    ? new GetAccountInfoResponse { Status = GetAccountInfoStatus.Success, User = Account() }
                    : new GetAccountInfoResponse { Status = GetAccountInfoStatus.InvalidAuthorizationToken };
            }
        }

        /// <summary>
        /// Always succeeds without asking any service; the ticket is only appended to tickets.txt
        /// in the store.
        /// </summary>
        public GetTicketStatus GetTicket(out string ticket)
        {
            ticket = Guid.NewGuid().ToString("N");
            lock (storeLock_)
            {
                System.IO.File.AppendAllText(StorePath("tickets.txt"), ticket + "\n");
            }
            return GetTicketStatus.Success;
        }

        /// <summary>
        /// Sign-in is not rebuilt: every ticket that the store issued counts as authorized, once.
        /// </summary>
        public GetAuthenticationTokenStatus GetAuthenticationToken(string ticket, out string token, out User user)
        {
            token = null;
            user = null;
            lock (storeLock_)
            {
                if (!RemoveLine("tickets.txt", ticket))
                {
                    return GetAuthenticationTokenStatus.InvalidTicket;
                }
                token = token_ = Guid.NewGuid().ToString("N");
                System.IO.File.AppendAllText(StorePath("tokens.txt"), token + "\n");
                user = Account();
                return GetAuthenticationTokenStatus.Success;
            }
        }

        public void Logout()
        {
            lock (storeLock_)
            {
                RemoveLine("tokens.txt", token_);
            }
        }

        public GetFolderStructureResponse GetFolderStructure(long folderId, RetrieveFolderStructureOptions options)
        {
            lock (storeLock_)
            {
                if (!IsTokenValid())
                {
                    return new GetFolderStructureResponse { Status = GetAccountTreeStatus.InvalidAuthorizationToken };
                }
                List<Node> tree = LoadTree();
                Node folder = Find(tree, folderId, ObjectType.folder);
                if (folder == null)
                {
                    return new GetFolderStructureResponse { Status = GetAccountTreeStatus.FolderNotFound };
                }
                return new GetFolderStructureResponse { Status = GetAccountTreeStatus.Success, Folder = ToFolder(tree, folder) };
            }
        }

        public CreateFolderResponse CreateFolder(string name, long parentId, bool share)
        {
            lock (storeLock_)
            {
                List<Node> tree = LoadTree();
                if (!IsTokenValid() || Find(tree, parentId, ObjectType.folder) == null)
                {
                    return new CreateFolderResponse { Status = CreateFolderStatus.Failed };
                }
                Node folder = FindChild(tree, parentId, name, ObjectType.folder);
                if (folder != null)
                {
                    return new CreateFolderResponse { Status = CreateFolderStatus.FolderExists, Folder = ToFolder(tree, folder) };
                }
                folder = AddNode(tree, parentId, ObjectType.folder, name);
                SaveTree(tree);
                return new CreateFolderResponse { Status = CreateFolderStatus.Success, Folder = ToFolder(tree, folder) };
            }
        }

        /// <summary>
        /// A file of the same name in the folder is replaced: it keeps its id and gets a new
        /// Updated time.
        /// </summary>
        public UploadFileResponse AddFile(string path, long folderId)
        {
            lock (storeLock_)
            {
                List<Node> tree = LoadTree();
                if (!IsTokenValid() || Find(tree, folderId, ObjectType.folder) == null || !System.IO.File.Exists(path))
                {
                    return new UploadFileResponse { Status = UploadFileStatus.Failed };
                }
                string name = Path.GetFileName(path);
                Node file = FindChild(tree, folderId, name, ObjectType.file) ?? AddNode(tree, folderId, ObjectType.file, name);
                System.IO.File.Copy(path, StorePath(file.Id.ToString()), true);
                file.Size = new FileInfo(path).Length;
                file.Updated = DateTime.UtcNow;
                SaveTree(tree);
                var uploaded = new Dictionary<File, UploadFileStatus> { { ToFile(file), UploadFileStatus.Success } };
                return new UploadFileResponse { Status = UploadFileStatus.Success, UploadedFileStatus = uploaded };
            }
        }

        public SetDescriptionStatus SetDescription(long id, ObjectType type, string description)
        {
            lock (storeLock_)
            {
                List<Node> tree = LoadTree();
                Node node = Find(tree, id, type);
                if (!IsTokenValid() || node == null)
                {
                    return SetDescriptionStatus.Failed;
                }
                node.Description = description;
                SaveTree(tree);
                return SetDescriptionStatus.Success;
            }
        }

        /// <summary>
        /// Removes the object, a folder with everything below it. The root folder stays.
        /// </summary>
        public DeleteObjectStatus DeleteObject(long id, ObjectType type)
        {
            lock (storeLock_)
            {
                List<Node> tree = LoadTree();
                Node node = Find(tree, id, type);
                if (!IsTokenValid() || node == null || id == 0)
                {
                    return DeleteObjectStatus.Failed;
                }
                var doomed = new HashSet<long> { id };
                int count;
                do
                {
                    count = doomed.Count;
                    doomed.UnionWith(tree.Where(n => doomed.Contains(n.Parent)).Select(n => n.Id));
                } while (count != doomed.Count);
                foreach (Node gone in tree.Where(n => doomed.Contains(n.Id) && n.Type == ObjectType.file))
                {
                    System.IO.File.Delete(StorePath(gone.Id.ToString()));
                }
                tree.RemoveAll(n => doomed.Contains(n.Id));
                SaveTree(tree);
                return DeleteObjectStatus.Success;
            }
        }

        private string StorePath(string name)
        {
            return Path.Combine(store_, name);
        }

        /// <summary>
        /// Every account here is the current OS user at localhost, whereas the service returns the
        /// signed-in Box.Net account's own email.
        /// </summary>
        private static User Account()
        {
            return new User { Email = Environment.UserName + "@localhost" };
        }

        private bool IsTokenValid()
        {
            return !String.IsNullOrEmpty(token_) && ReadLines("tokens.txt").Contains(token_);
        }

        private List<string> ReadLines(string name)
        {
            string path = StorePath(name);
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllLines(path).ToList() : new List<string>();
        }

        private bool RemoveLine(string name, string line)
        {
            List<string> lines = ReadLines(name);
            if (String.IsNullOrEmpty(line) || !lines.Remove(line))
            {
                return false;
            }
            System.IO.File.WriteAllLines(StorePath(name), lines);
            return true;
        }

        /// <summary>
        /// Folder 0, the account's root, always exists and is not written to the file.
        /// </summary>
        private List<Node> LoadTree()
        {
            var tree = new List<Node> { new Node { Id = 0, Parent = -1, Type = ObjectType.folder, Name = "", Description = "" } };
            foreach (string line in ReadLines("tree.txt"))
            {
                string[] f = line.Split('\t');
                tree.Add(new Node
                {
                    Id = long.Parse(f[0]),
                    Parent = long.Parse(f[1]),
                    Type = (ObjectType)Enum.Parse(typeof(ObjectType), f[2]),
                    Name = Uri.UnescapeDataString(f[3]),
                    Description = Uri.UnescapeDataString(f[4]),
                    Created = new DateTime(long.Parse(f[5]), DateTimeKind.Utc),
                    Updated = new DateTime(long.Parse(f[6]), DateTimeKind.Utc),
                    Size = long.Parse(f[7])
                });
            }
            return tree;
        }

        private void SaveTree(List<Node> tree)
        {
            System.IO.File.WriteAllLines(StorePath("tree.txt"), tree.Where(n => n.Id != 0).Select(n => String.Join("\t",
                n.Id, n.Parent, n.Type, Uri.EscapeDataString(n.Name), Uri.EscapeDataString(n.Description ?? ""),
                n.Created.Ticks, n.Updated.Ticks, n.Size.ToString(CultureInfo.InvariantCulture))));
        }

        private static Node Find(List<Node> tree, long id, ObjectType type)
        {
            return tree.FirstOrDefault(n => n.Id == id && n.Type == type);
        }

        private static Node FindChild(List<Node> tree, long parentId, string name, ObjectType type)
        {
            return tree.FirstOrDefault(n => n.Parent == parentId && n.Type == type && String.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static Node AddNode(List<Node> tree, long parentId, ObjectType type, string name)
        {
            DateTime now = DateTime.UtcNow;
            var node = new Node { Id = tree.Max(n => n.Id) + 1, Parent = parentId, Type = type, Name = name, Description = "", Created = now, Updated = now };
            tree.Add(node);
            return node;
        }

        private static Folder ToFolder(List<Node> tree, Node node)
        {
            var folder = new Folder { ID = node.Id, Name = node.Name, Description = node.Description };
            foreach (Node child in tree.Where(n => n.Parent == node.Id))
            {
                if (child.Type == ObjectType.folder)
                {
                    folder.Folders.Add(ToFolder(tree, child));
                }
                else
                {
                    folder.Files.Add(ToFile(child));
                }
            }
            return folder;
        }

        private static File ToFile(Node node)
        {
            return new File { ID = node.Id, Name = node.Name, Description = node.Description, Size = node.Size, Created = node.Created, Updated = node.Updated };
        }
    }
}
