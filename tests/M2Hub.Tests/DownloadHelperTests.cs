using System.IO;
using System.Text;
using Ionic.Zip;
using Xunit;

namespace M2Hub.Tests
{
    public class DownloadHelperTests
    {
        // The 工具 button of a project: DownDefTools checks the tool folder's 版本号.txt against
        // the one served at Util.dUrl.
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

        // The 客户端 button: StartUpdataClient downloads the client when JudgeUpdataClient > 0,
        // then WriteUpdataClient records the served version in tools.
        [Fact]
        public void ClientUpdateCheckAndVersionWrite()
        {
            using (var env = new TestEnv())
            {
                env.Serve("rj/热血江湖客户端/版本号.txt", "7\r\n");
                env.Write("6", "tools", "客户端", "版本号.txt");

                Assert.Equal(1, DownloadHelper.JudgeUpdataClient());

                env.Write("", "tools", "客户端", "client_rj.exe");
                Assert.Equal(2, DownloadHelper.JudgeUpdataClient());

                DownloadHelper.WriteUpdataClient();
                Assert.Equal("7\r\n", env.Read("tools", "客户端", "版本号.txt"));
                Assert.Equal(0, DownloadHelper.JudgeUpdataClient());
            }
        }

        // 更新数据库: JudgeUpdataLite decides whether grid_uplite is shown.
        [Fact]
        public void DatabaseUpdateCheck()
        {
            using (var env = new TestEnv())
            {
                env.Serve("rj/热血江湖服务端/数据库/版本号.txt", "20");
                // Already announced, so the check does not write upliteVer again.
                FolderPathHelper.SavePath("SelFileLayer", "upliteVer", "20");
                env.Write("19", "tools", "数据库", "版本号.txt");

                Assert.Equal(1, DownloadHelper.JudgeUpdataLite());

                env.Write("", "tools", "数据库", "JMySql.exe");
                Assert.Equal(2, DownloadHelper.JudgeUpdataLite());

                env.Write("20", "tools", "数据库", "版本号.txt");
                Assert.Equal(0, DownloadHelper.JudgeUpdataLite());
            }
        }

        [Fact]
        public void DownloadedPackagesAreUnpackedAndRemoved()
        {
            using (var env = new TestEnv())
            {
                string zipFile = Path.Combine(env.Dir, "pkg.zip");
                using (var zip = new ZipFile(Encoding.UTF8))
                {
                    zip.AddEntry("bin/a.txt", "A");
                    zip.Save(zipFile);
                }
                string outDir = Path.Combine(env.Dir, "out");
                Assert.True(DownloadHelper.DecompressionZip(zipFile, outDir));
                Assert.Equal("A", File.ReadAllText(Path.Combine(outDir, "bin", "a.txt")));
                Assert.False(File.Exists(zipFile));

                using (var zip = new ZipFile(Encoding.UTF8))
                {
                    zip.AddEntry("keep.txt", "A");
                    zip.Save(Path.Combine(outDir, "tool.zip"));
                }
                Assert.True(DownloadHelper.Decompression(outDir, "tool.zip"));
                Assert.Equal("A", File.ReadAllText(Path.Combine(outDir, "keep.txt")));
                Assert.False(File.Exists(Path.Combine(outDir, "tool.zip")));

                string broken = env.Write("not a zip", "broken.zip");
                Assert.False(DownloadHelper.DecompressionZip(broken, outDir));
                Assert.False(DownloadHelper.Decompression(env.Dir, "broken.zip"));
            }
        }
    }
}
