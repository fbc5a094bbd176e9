/*
 * Runs the client's sync, checkout move, option parsing, retry and FileInfoEx code against the
 * local store of the BoxSync.Core stub. Each test gets a new BoxClientTests instance. Its
 * constructor points BOXNET_STORE at a fresh random folder, aims DownloadUrl at that store's
 * content files, and signs in once for a token that every client in the test shares. Checkout
 * builds local folders. Sync runs a client over the account root and requires a run with no
 * errors. The two-sided tests run several clients over separate folders as separate computers
 * would.
 */
using System;
using System.IO;
using System.Linq;
using Box.Client;
using BoxSync.Core;
using Microsoft.Win32;
using Xunit;

// Mono's settings provider is not safe when two test classes load User.Default at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The client's jobs through its own classes, on the BoxSync.Core stand-in's store.
    /// </summary>
    public class BoxClientTests
    {
        /// <summary>
        /// Random for each instance, so tests never share a store or checkout folders.
        /// </summary>
        private readonly string root_ = Path.Combine(Path.GetTempPath(), "boxtests-" + Path.GetRandomFileName());
        private readonly string token_;

        public BoxClientTests()
        {
            string store = Path.Combine(root_, "store");
            // Must be set before any BoxManager is created, because the stub reads it in its
            // constructor.
            Environment.SetEnvironmentVariable("BOXNET_STORE", store);
            Box.Client.User.Default["DownloadUrl"] = "file://" + store + "/{1}";
            // An empty token is enough here, since the ticket exchange below does not check one.
            var manager = new BoxManager("", "", null, "");
            string ticket;
            BoxSync.Core.Primitives.User user;
            manager.GetTicket(out ticket);
            // The stub accepts any ticket it issued, so the ticket is redeemed at once. The
            // returned token goes into tokens.txt and stays valid for every later manager built
            // with it.
            manager.GetAuthenticationToken(ticket, out token_, out user);
        }

        /// <summary>
        /// Writes each file with its own relative path as its content and creates parent folders as
        /// needed; "d/y.txt" gets that text under dir/d. The folder itself is created last, so a
        /// call with no files still gives an empty checkout.
        /// </summary>
        private string Checkout(string name, params string[] files)
        {
            string dir = Path.Combine(root_, name);
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
                File.WriteAllText(Path.Combine(dir, file), file);
            }
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void Sync(BoxClient client, string dir)
        {
            // Folder id 0 is the account root in the stub's tree.
            client.SyncFolder(dir, 0);
            Assert.Equal(0, client.ErrorsCount);
        }

        [Fact]
        public void SyncCarriesNewFilesAndDeletionsBothWays()
        {
            var clientA = new BoxClient(token_);
            var clientB = new BoxClient(token_);
            string a = Checkout("a", "x.txt", Path.Combine("d", "y.txt"));
            string b = Checkout("b");

            // a uploads its files first, and then the empty b downloads them.
            Sync(clientA, a);
            Sync(clientB, b);
            Assert.Equal("x.txt", File.ReadAllText(Path.Combine(b, "x.txt")));
            Assert.Equal(Path.Combine("d", "y.txt"), File.ReadAllText(Path.Combine(b, "d", "y.txt")));

            // Both sides change before either syncs: b removes x.txt and adds z.txt, and a removes
            // folder d.
            File.Delete(Path.Combine(b, "x.txt"));
            File.WriteAllText(Path.Combine(b, "z.txt"), "z");
            Directory.Delete(Path.Combine(a, "d"), true);
            // b goes first so its deletion and its upload reach Box. a then takes both and sends
            // its own deletion of d, and b's second run brings that deletion back.
            Sync(clientB, b);
            Sync(clientA, a);
            Sync(clientB, b);

            Assert.False(File.Exists(Path.Combine(a, "x.txt")));
            Assert.Equal("z", File.ReadAllText(Path.Combine(a, "z.txt")));
            Assert.False(Directory.Exists(Path.Combine(b, "d")));

            // Edits go one way and then the other, so both upload and download of a newer local
            // copy are checked.
            File.WriteAllText(Path.Combine(a, "z.txt"), "changed in a");
            Sync(clientA, a);
            Sync(clientB, b);
            Assert.Equal("changed in a", File.ReadAllText(Path.Combine(b, "z.txt")));

            File.WriteAllText(Path.Combine(b, "z.txt"), "changed in b");
            Sync(clientB, b);
            Sync(clientA, a);
            Assert.Equal("changed in b", File.ReadAllText(Path.Combine(a, "z.txt")));
        }

        /// <summary>
        /// Signs the token out, as the user's other computer would, as the sync deletes a remote file.
        /// </summary>
        private class SignOutOnDelete : StringWriter
        {
            private readonly string token_;

            public SignOutOnDelete(string token)
            {
                token_ = token;
            }

            /// <summary>
            /// Only WriteLine(string) is overridden and it writes nothing, so the client's console
            /// lines are dropped; other writes land in the StringWriter buffer. The test relies on
            /// the client writing this line before it sends the delete.
            /// </summary>
            public override void WriteLine(string value)
            {
                if (value.StartsWith("Deleting Box"))
                {
                    // Logout removes the token from the store's tokens.txt, so every later call
                    // with that token, from any manager, fails its token check.
                    new BoxManager("", "", null, token_).Logout();
                }
            }
        }

        [Fact]
        public void SyncCountsARefusedRemoteDeletionAndKeepsItsRecord()
        {
            var client = new BoxClient(token_);
            string a = Checkout("a", "x.txt");
            Sync(client, a);
            File.Delete(Path.Combine(a, "x.txt"));

            // Console.Out is swapped for this run and restored in finally, so a failing sync
            // cannot leave later tests writing into this writer.
            TextWriter console = Console.Out;
            Console.SetOut(new SignOutOnDelete(token_));
            try
            {
                client.SyncFolder(a, 0);
            }
            finally
            {
                Console.SetOut(console);
            }

            // The refused deletion counts as exactly one error, and the record that x.txt was
            // downloaded earlier is kept.
            Assert.Equal(1, client.ErrorsCount);
            var entry = new BoxEntry(0, ObjectType.file, 0, "x.txt", "", a);
            Assert.True(new RegistryData(client.Account.Email, a, entry).WasFileDownloadedEarlier());
        }

        [Fact]
        public void SyncKeepsTheLocalCopyOfAFileChangedOnBothSides()
        {
            var clientA = new BoxClient(token_);
            var clientB = new BoxClient(token_);
            string a = Checkout("a", "z.txt");
            string b = Checkout("b");
            Sync(clientA, a);
            Sync(clientB, b);

            // b's edit reaches Box first, and a's later sync then finds the file changed on both
            // sides.
            File.WriteAllText(Path.Combine(b, "z.txt"), "changed in b");
            File.WriteAllText(Path.Combine(a, "z.txt"), "changed in a");
            Sync(clientB, b);
            Sync(clientA, a);
            string c = Checkout("c");
            // A fresh checkout c shows what Box holds after both runs. Its text being a's shows
            // that a kept its local copy and uploaded it over b's.
            Sync(new BoxClient(token_), c);

            Assert.Equal("changed in a", File.ReadAllText(Path.Combine(a, "z.txt")));
            Assert.Equal("changed in a", File.ReadAllText(Path.Combine(c, "z.txt")));
        }

        [Fact]
        public void SyncLeavesOutSystemVolumeInformationAndHiveFiles()
        {
            string svi = "System Volume Information";
            string hive = Path.Combine("Windows", "System32", "config", "noma", "SAM");
            string a = Checkout("a", "k.txt", Path.Combine(svi, "f.txt"), Path.Combine("sub", svi, "g.txt"), hive);
            string c = Checkout("c");
            // User.Default is a single shared instance, so the flag is reset in finally to keep it
            // from leaking into other tests.
            Box.Client.User.Default.ExcludeHiveFiles = true;
            try
            {
                Sync(new BoxClient(token_), a);
                Sync(new BoxClient(token_), c);
            }
            finally
            {
                Box.Client.User.Default.ExcludeHiveFiles = false;
            }

            Assert.True(File.Exists(Path.Combine(c, "k.txt")));
            // The folders above the hive file still sync; only the file itself is left out.
            Assert.True(Directory.Exists(Path.Combine(c, "Windows", "System32", "config", "noma")));
            // The search matches the name at any depth, covering both the top-level folder and the
            // one under sub.
            Assert.Empty(Directory.GetFileSystemEntries(c, svi, SearchOption.AllDirectories));
            Assert.False(File.Exists(Path.Combine(c, hive)));
        }

        [Fact]
        public void MoveCheckoutMovesTheFilesAndTheirSyncRecords()
        {
            var client = new BoxClient(token_);
            string a = Checkout("a", "x.txt");
            string moved = Path.Combine(root_, "moved");
            Sync(client, a);

            client.MoveCheckout(a, moved);

            Assert.False(Directory.Exists(a));
            // Sync records sit in the current user's registry, grouped by account email and then
            // by checkout path with its leading slash removed. The key for the old path a must be
            // gone after the move.
            string checkouts = Path.Combine(@"Software\GalroRen\Box.Client\Checkout", client.Account.Email);
            Assert.Null(Registry.CurrentUser.OpenSubKey(checkouts + "\\" + a.TrimStart('/')));
            // Built from the moved file on disk, so the record lookup uses its new parent path.
            var entry = new BoxEntry(new FileInfo(Path.Combine(moved, "x.txt")));
            Assert.True(new RegistryData(client.Account.Email, moved, entry).WasFileDownloadedEarlier());
        }

        [Fact]
        public void FolderPickerButtonTakesTheFocusFromAnEmptyFolderBox()
        {
            // using var disposes the form when the test ends.
            using var gui = new ClientGui("", token_);
            gui.Show();
            var path = gui.Controls["path_"];
            var browse = gui.Controls["browseForPath_"];
            // Focus starts in the path box, so the next call has to take it from that box.
            path.Focus();

            browse.Focus();

            Assert.True(browse.Focused);
        }
    }

    public class ClientPartsTests
    {
        [Fact]
        public void OptionsTakeEverySwitch()
        {
            // -p takes the root folder and --token the token; the other two switches take no
            // value.
            Options options = Options.ParseArguments(new[] { "-p", "/tmp/box", "--token", "T", "--block_gui", "--sync" });

            Assert.Equal("/tmp/box", options.RootDir);
            Assert.Equal("T", options.AuthToken);
            Assert.True(options.DisableGui);
            Assert.True(options.Sync);
            // With no arguments, Sync defaults to false.
            Assert.False(Options.ParseArguments(new string[0]).Sync);
        }

        [Fact]
        public void CodeWithRetriesRunsAtMostTheCountAndRethrowsTheLastFailure()
        {
            int calls = 0;
            // The action always throws, so it is called three times and the last exception reaches
            // the caller.
            Assert.Throws<InvalidOperationException>(() => Program.CodeWithRetries(() => { ++calls; throw new InvalidOperationException(); }, 3));
            Assert.Equal(3, calls);

            calls = 0;
            // The action fails once and then succeeds, so it is called twice and nothing is
            // thrown.
            Program.CodeWithRetries(() => { if (++calls < 2) throw new IOException(); }, 3);
            Assert.Equal(2, calls);
        }

        [Fact]
        public void FileInfoExStringFormReadsBack()
        {
            var info = new FileInfoEx();
            info.Attributes = FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive;
            info.CreationTimeUtc = new DateTime(2001, 2, 3, 4, 5, 6, DateTimeKind.Utc);
            info.LastAccessTimeUtc = new DateTime(2002, 2, 3, 4, 5, 6, DateTimeKind.Utc);
            info.LastWriteTimeUtc = new DateTime(2003, 2, 3, 4, 5, 6, DateTimeKind.Utc);
            info.FileSize = 42;

            // A round trip through the text form, the same form BoxEntry parses from a remote
            // entry's description.
            var back = new FileInfoEx(info.ToString(), 42);

            Assert.Equal(info, back);
            // The access time is checked on its own as well as through whole-object equality.
            Assert.Equal(info.LastAccessTimeUtc, back.LastAccessTimeUtc);
        }
    }
}
