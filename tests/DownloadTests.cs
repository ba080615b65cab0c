using System.IO;
using Xunit;

namespace DotNetLibZenbetra.Tests
{
    public class DownloadTests
    {
        [Fact]
        public void GetDataFromUrlReturnsTheBodyOrTheError()
        {
            using (var server = new CameraServer())
                Assert.Equal(CameraServer.Text, DLL.DotNetLibZenbetra.GetDataFromURL($"http://127.0.0.1:{server.Port}/data.txt"));
            string error = DLL.DotNetLibZenbetra.GetDataFromURL($"http://127.0.0.1:{SmtpTestServer.FreePort()}/data.txt");
            Assert.Equal(error, File.ReadAllText("_err_dotnetlib.log"));
            Assert.Contains("Connection refused", error);
        }

        [Fact]
        public void SaveDataFromUrlSavesTheSnapshotIntoANewOrOldFile()
        {
            // Without a user name no credentials are set. With one, Mono's HttpClientHandler
            // fails inside its own Digest code (see the README), so the camera's Digest
            // challenge can't be answered here.
            string file = Path.Combine(Run.Dir("snapshot"), "new folder", "snapshot.jpg");
            using (var server = new CameraServer())
            {
                string url = $"http://127.0.0.1:{server.Port}/open.jpg";
                Assert.Equal("OK", DLL.DotNetLibZenbetra.SaveDataFromURL(url, file, "", ""));
                Assert.Equal(server.Snapshot, File.ReadAllBytes(file));

                File.WriteAllText(file, "old");
                Assert.Equal("OK", DLL.DotNetLibZenbetra.SaveDataFromURL(url, file, "", ""));
                Assert.Equal(server.Snapshot, File.ReadAllBytes(file));
            }
            File.Delete(file);
            Assert.Contains("Connection refused", DLL.DotNetLibZenbetra.SaveDataFromURL($"http://127.0.0.1:{SmtpTestServer.FreePort()}/open.jpg", file, CameraServer.User, CameraServer.Password));
            Assert.False(File.Exists(file));
        }
    }
}
