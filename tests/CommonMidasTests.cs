using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Keysight.BenchVue.Common.Services.MidasServices;
using MidasServer;
using Xunit;

namespace Keysight.BenchVue.Tests
{
    public class CommonMidasTests
    {
        [Fact]
        public void MidasUploadReachesTheServerAndAWrongPasswordIsRefused()
        {
            string url = MIDASServices.ProdServerUrl;
            using (var server = new MidasStandInServer(url.Substring(0, url.LastIndexOf('/') + 1), "user@example.com", "secret"))
            {
                // The one-time release-information download asks the Windows internet check first,
                // so the file is put where that download leaves it.
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Keysight", "BenchVue", "MIDAS");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "verinfo.json"), new WebClient().DownloadString(url));
                Assert.True(MIDASServices.IsProdServerReady());

                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
                File.WriteAllText(file, "1,2,3");
                // After a refused login no user is signed in, so the upload that follows must fail
                // as well.
                Assert.False(MIDASServices.Login("user@example.com", "wrong", false).Result);
                Assert.False(MIDASServices.UploadFile(file, "run 1", new string[0], new List<string>()).Result);

                Assert.True(MIDASServices.Login("user@example.com", "secret", false).Result);
                Assert.True(MIDASServices.UploadFile(file, "run 1", new[] { "bench" }, new List<string>()).Result);
                // The server keys each upload by the file's name alone, without its directory.
                Assert.Equal("1,2,3", Encoding.ASCII.GetString(server.Uploads[Path.GetFileName(file)]));
                Assert.Equal("run 1", server.LastDescription);
                Assert.Equal(new[] { "bench" }, server.LastTags);
                // The login was not to be remembered, so what a next session loads is no signed-in user.
                Assert.False(MIDASServices.isUserLoginSucess());
                MIDASServices.LogOut();
                File.Delete(file);
            }
        }
    }
}
