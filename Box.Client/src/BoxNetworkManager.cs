using System.Net;

namespace Box.Client
{
    /// <summary>
    /// Downloads file contents from the address in the DownloadUrl setting.
    /// </summary>
    class BoxNetworkManager
    {
        public string Token { get; set; }

        public void DownloadFile(BoxEntry entry, int retriesCount)
        {
            string url = string.Format(User.Default.DownloadUrl, Token, entry.Id);
            Program.CodeWithRetries(() =>
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, entry.FullPath);
                }
            }, retriesCount);
        }
    }
}
