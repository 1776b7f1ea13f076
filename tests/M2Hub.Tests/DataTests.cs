using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace M2Hub.Tests
{
    public class DataTests
    {
        // GetProList → ReadProjectList → SaveProJson: a project the gm service lists becomes a
        // DevInfo, kept in UserPath/devInfo.json and read back on the next start.
        [Fact]
        public void ProjectListSurvivesDevInfoJson()
        {
            using (var env = new TestEnv())
            {
                string body = "{\"code\":200,\"msg\":\"ok\",\"data\":[{\"projectId\":7,\"projectName\":\"a_b\",\"env\":{\"k\":\"v\"}}]}";
                ProJsonRes res = JsonConvert.DeserializeObject<ProJsonRes>(body);
                var projectDic = new Dictionary<int, DevInfo>();
                projectDic[7] = new DevInfo(res.data[0]);
                projectDic[7].devPath = "D:\\dev";
                projectDic[7].mirPath = "D:\\mir";
                string json = env.Write(JsonConvert.SerializeObject(projectDic, Formatting.Indented), "UserPath", "devInfo.json");

                var read = JsonConvert.DeserializeObject<Dictionary<int, DevInfo>>(File.ReadAllText(json));

                DevInfo devInfo = read[7];
                Assert.Equal(7, devInfo.projectId);
                Assert.Equal("a_b", devInfo.projectName);
                Assert.Equal("D:\\dev", devInfo.devPath);
                Assert.Equal("D:\\mir", devInfo.mirPath);
                Assert.Equal("v", (string)JObject.Parse(devInfo.env)["k"]);
                Assert.Equal("", devInfo.mir_vshow);
            }
        }

        // Login name, phone, remembered flags and the gm addresses all go through LastPath.csv.
        [Fact]
        public void SavedSettingsAreKeptPerUserAndMenu()
        {
            using (var env = new TestEnv())
            {
                FolderPathHelper.SavePath("SelFileLayer", "username", "alice");
                FolderPathHelper.SavePath("ChangeGmRes_7", "res", "http://res/");
                FolderPathHelper.SavePath("CreateDev", "inPath", "D:\\游戏,备份");
                FolderPathHelper.SavePath("SelFileLayer", "username", "bob");

                Assert.Equal("bob", Util.GetFolderPath("SelFileLayer", "username"));
                Assert.Equal("D:\\游戏,备份", FolderPathHelper.GetLastPath("CreateDev", "inPath"));
                Assert.Equal("http://res/", FolderPathHelper.GetLastPath("ChangeGmRes_7", "res"));
                Assert.Equal("", FolderPathHelper.GetLastPath("ChangeGmRes_7", "username"));
                string csv = Path.Combine(env.Dir, "UserPath", "LastPath.csv");
                Assert.Equal(3, FolderPathHelper.OpenCSVFile(csv).Rows.Count);
            }
        }

        // ChangeGmRes → GetUrlMes.UpdateGmResUrl sends this body.
        [Fact]
        public void GmResourceSaveBody()
        {
            var data = new GmResServerData(7, "http://res/", "http://server/", "http://assets/");

            JObject body = JObject.Parse(JsonConvert.SerializeObject(data, Formatting.None));

            Assert.Equal(7, (int)body["projectId"]);
            Assert.Equal("http://res/", (string)body["srvListData"]["gmResURL_win"]);
            Assert.Equal("http://assets/", (string)body["srvListData"]["gmAssetsResURL_win"]);
            Assert.StartsWith("?v=", (string)body["srvListData"]["gmResVer"]);
            Assert.StartsWith("?v=", (string)body["srvListData"]["gmAssetsResVer"]);
            Assert.Equal("http://server/", (string)body["modData"][0]["subMod"][0]["serverGroup"]["gmResURL_win"]);
        }

        [Fact]
        public void LoginSignIsLowerCaseMd5()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Util.GetMd5Str("abc"));
        }

        [Fact]
        public void WipeBlackWritesTransparentPngIntoOutputFolder()
        {
            using (var env = new TestEnv())
            {
                string input = Path.Combine(env.Dir, "in");
                // The folder's name holds the input's extension; only the file's is changed.
                string output = Path.Combine(env.Dir, "out.bmp");
                Directory.CreateDirectory(input);
                using (var bmp = new Bitmap(2, 1))
                {
                    bmp.SetPixel(0, 0, Color.Black);
                    bmp.SetPixel(1, 0, Color.Red);
                    bmp.Save(Path.Combine(input, "a.bmp"), ImageFormat.Bmp);
                }

                Util.WipeBlack(input, output);

                using (var png = new Bitmap(Path.Combine(output, "a.png")))
                {
                    Assert.Equal(0, png.GetPixel(0, 0).A);
                    Assert.Equal(255, png.GetPixel(1, 0).A);
                    Assert.Equal(255, png.GetPixel(1, 0).R);
                }
            }
        }
    }
}
