using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace M2Hub.Tests
{
    public class DataTests
    {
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
    }
}
