using System.IO;
using Xunit;

namespace M2Hub.Tests
{
    public class DownloadHelperTests
    {
        [Fact]
        public void ToolUpdateCheckComparesLocalAndServedVersion()
        {
            using (var env = new TestEnv())
            {
                string localVersion = Path.Combine(env.Dir, "dev", "热血江湖工具", "版本号.txt");
                env.Serve("d/热血江湖工具/版本号.txt", "1.0.2\r\n");

                Assert.Equal(1, DownloadHelper.JudgeUpdataExe("热血江湖工具", localVersion));

                env.Write("1.0.1", "dev", "热血江湖工具", "版本号.txt");
                Assert.Equal(2, DownloadHelper.JudgeUpdataExe("热血江湖工具", localVersion));

                env.Write("1.0.2", "dev", "热血江湖工具", "版本号.txt");
                Assert.Equal(0, DownloadHelper.JudgeUpdataExe("热血江湖工具", localVersion));
            }
        }
    }
}
