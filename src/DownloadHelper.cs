/*
 * Checks tool, client and database versions against a remote server, downloads and unpacks the
 * client when needed, and copies it into a target folder before starting it. Each version check
 * reads a local version text file, downloads the server copy into the Temp folder and compares the
 * two with "\r\n" removed. StartUpdataClient either goes straight to CopyClient or starts the
 * asynchronous chain in DownDevZip. That chain is download, extract on a BackgroundWorker,
 * WriteUpdataClient, then CopyClient. CopyClient kills running client processes, checks file
 * locks, copies only when versions differ or the target has none, and always starts the client.
 */
using M2Hub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using Ionic.Zip;
/// <summary>
/// 下载更新包
/// </summary>
public class DownloadHelper
{
    /// <summary>  
    /// 解压zip文件到当前目录
    /// </summary>  
    /// <param name="strZipPath">zip文件路径</param>  
    /// <param name="zipName">解压文件路径</param>  
    /// <returns></returns>  
    public static bool Decompression(string strZipPath, string zipName)
    {
        // 目标文件路径
        string zipFile = Path.Combine(strZipPath, zipName);
        if (string.IsNullOrEmpty(strZipPath))
        {
            throw new ArgumentNullException(strZipPath);
        }
        try
        {
            // Entry names are decoded with Encoding.Default and existing files are overwritten
            // without prompting. The zip is deleted only after ExtractAll returns, so a failed
            // extraction leaves the archive in place.
            using (ZipFile zip = new ZipFile(zipFile, System.Text.Encoding.Default))
            {
                zip.ExtractAll(strZipPath, ExtractExistingFileAction.OverwriteSilently);//解压zip 
            }
            //解压完成后删除文件
            File.Delete(zipFile);
            return true;
        }
        catch (Exception)
        {
            // Any exception becomes false, including one from File.Delete after a successful
            // extraction, so callers cannot tell which step failed.
            return false;
        }
    }


    /// <summary>
    /// 解压zip文件到zip文件所在目录
    /// </summary>
    /// <param name="zipFile"></param>
    /// <param name="zipPath"></param>
    /// <returns></returns>
    public static bool DecompressionZip(string zipFile, string zipPath)
    {
        try
        {
            // Same steps as Decompression, except the archive path and the target folder are given
            // separately. DownDevZip runs this on a background worker and treats false as an
            // extraction failure.
            using (ZipFile zip = new ZipFile(zipFile, System.Text.Encoding.Default))
            {
                zip.ExtractAll(zipPath, ExtractExistingFileAction.OverwriteSilently);//解压zip 
            }
            //解压完成后删除文件
            File.Delete(zipFile);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// 下载版本号
    /// </summary>
    /// <param name="url"></param>
    /// <param name="txtPath"></param>
    /// <returns></returns>
    public static bool DownVersion(string url, string txtPath)
    {
        try
        {
            // Downloads to txtPath with the URL used exactly as given, unlike DownLoadVersion,
            // which appends a suffix. Any network or file error yields false.
            using (WebClient wc = new WebClient())
            {
                wc.DownloadFile(new Uri(url), txtPath);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// 判断是否需要更新
    /// </summary>
    /// <param name="exeName"></param>
    /// <returns>  0-不需要更新，1-需要初始化数据，2-需要更客户端更新，3-需要更新服务端</returns>
    public static int JudgeUpdataExe(string exeName, string txtPath = "")
    {
        //本地版本号
        string currPath = Path.Combine(Environment.CurrentDirectory, "tools/" + exeName, "版本号.txt");

        // A non-empty txtPath replaces the default local version file under tools/<exeName>.
        if (!string.IsNullOrEmpty(txtPath))
        {
            currPath = txtPath;
        }

        if (!File.Exists(currPath))
        {
            // A missing local version file is reported as 1, the same code used when the tool has
            // not been set up.
            return 1;
        }

        //下载版本号
        string tempPath = Path.Combine(Environment.CurrentDirectory, "Temp");
        Util.CheckDir(tempPath);
        //临时版本号
        string tempVersion = Path.Combine(tempPath, exeName + ".txt");
        //更新的版本号
        string updatePath = Util.dUrl + exeName + "/版本号.txt";
        // If the download fails, this block is skipped and the method returns 0, so an unreachable
        // server reads as no update needed.
        if (DownLoadVersion(updatePath, tempVersion))
        {
            if (!File.Exists(tempVersion))
            {
                return 1;
            }
            string tempStr = File.ReadAllText(tempVersion, Encoding.UTF8);
            // Only the "\r\n" pair is stripped. "1.2\r\n" and "1.2" therefore compare equal and
            // give 0, while "1.2\n" and "1.2" differ and give 2.
            tempStr = tempStr.Replace("\r\n", "");
            string currStr = File.ReadAllText(currPath, Encoding.UTF8);
            currStr = currStr.Replace("\r\n", "");
            if (tempStr != currStr)
            {
                return 2;
            }
        }
        return 0;
    }

    /// <summary>
    /// 获取服务端版本
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public static string GetUpdataVersion(string url)
    {
        //下载版本号
        string tempPath = Path.Combine(Environment.CurrentDirectory, "Temp");
        Util.CheckDir(tempPath);
        //临时版本号
        string tempVersion = Path.Combine(tempPath, "mir_version.txt");

        // Returns the server text with "\r\n" removed, or an empty string when the download fails
        // or leaves no file. The file always goes to Temp/mir_version.txt, overwriting any earlier
        // copy.
        if (DownLoadVersion(url, tempVersion))
        {
            if (!File.Exists(tempVersion))
            {
                return "";
            }
            string tempStr = File.ReadAllText(tempVersion, Encoding.UTF8);
            tempStr = tempStr.Replace("\r\n", "");
            return tempStr;
        }
        return "";

    }

    /// <summary>
    /// 下载版本号
    /// </summary>
    /// <param name="url"></param>
    /// <param name="txtPath"></param>
    /// <returns></returns>
    public static bool DownLoadVersion(string url, string txtPath)
    {
        try
        {
            using (WebClient wc = new WebClient())
            {
                // Util.GetDateStr() is appended directly onto the URL with no separator. All
                // failures are folded into false.
                wc.DownloadFile(new Uri(url + Util.GetDateStr()), txtPath);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }



    /// <summary>
    /// 下载版本号
    /// </summary>
    /// <param name="path"></param>
    public static void DownVersionTxt(string path, string versionName)
    {
        string localPath = Path.Combine(path, "版本号.txt");
        string updatePath = Util.dUrl + versionName;
        // The bool result is ignored, so the caller gets no sign of a failed download.
        DownLoadVersion(updatePath, localPath);
    }



    public static string DownLoadVersion(string targetPath)
    {
        string tempPath = Path.Combine(Environment.CurrentDirectory, "Temp");
        Util.CheckDir(tempPath);
        // Builds dUrl + targetPath + the version file name + GetDateStr(). The download goes to
        // one fixed file in Temp, which every call of this overload overwrites.
        string updatePath = Util.dUrl + targetPath + "/版本号.txt" + Util.GetDateStr();
        try
        {
            string toFile = Path.Combine(tempPath, "版本号.txt");
            using (WebClient wc = new WebClient())
            {
                wc.DownloadFile(new Uri(updatePath), toFile);
            }
            string version = File.ReadAllText(toFile, Encoding.UTF8);
            return version.Replace("\r\n", "");
        }
        catch (Exception)
        {
            // A download or read failure returns string.Empty instead of throwing, so callers
            // cannot tell a failure from an empty version file.
            return string.Empty;
        }
    }




    /// <summary>
    /// 判断数据库文件是否需要更新
    /// </summary>
    /// <returns>  0-不需要更新，1-需要初始化数据，2-需要更客户端更新，3-需要更新服务端</returns>
    public static int JudgeUpdataLite()
    {
        // Return codes: 1 when the executable or the local version file is missing, 2 when the
        // versions differ, and 0 otherwise, including when the server file cannot be fetched.
        string exePath = Path.Combine(Environment.CurrentDirectory, "tools\\数据库\\JMySql.exe");
        if (!File.Exists(exePath))
        {
            return 1;
        }

        //检测客户端是否需要升级
        string currPath = Path.Combine(Environment.CurrentDirectory, "tools\\数据库\\版本号.txt");
        if (!File.Exists(currPath))
        {
            return 1;
        }

        //下载版本号
        string tempPath = Path.Combine(Environment.CurrentDirectory, "Temp");
        Util.CheckDir(tempPath);
        //临时版本号
        string tempVersion = Path.Combine(tempPath, "数据库版本号.txt");
        //数据库版本
        string rxMysqlUrl = Util.rjUrl + "热血江湖服务端/数据库/版本号.txt";      
        if (DownLoadVersion(rxMysqlUrl, tempVersion))
        {
            if (!File.Exists(tempVersion))
            {
                return 1;
            }
            string tempStr = File.ReadAllText(tempVersion, Encoding.UTF8);
            tempStr = tempStr.Replace("\r\n", "");

            string currStr = File.ReadAllText(currPath, Encoding.UTF8);
            currStr = currStr.Replace("\r\n", "");
            //版本号被修改了，正常的是UI上需要显示的
            if (tempStr != currStr)
            {
                // upliteVer holds the last server version recorded here. Only a server version not
                // seen before rewrites it and sets upliteShow to "1". Repeated checks against the
                // same version still return 2 but leave both settings untouched.
                string upliteVer = Util.GetFolderPath("SelFileLayer", "upliteVer");
                //新版本未提示过就升级提示
                if (tempStr != upliteVer)
                {
                    Util.SaveFolderPath("SelFileLayer", "upliteVer", tempStr);
                    Util.SaveFolderPath("SelFileLayer", "upliteShow", "1");
                }
                return 2;
            }
        }
        return 0;
    }



    /// <summary>
    /// 判断客户端文件是否需要更新
    /// </summary>
    /// <returns>  0-不需要更新，1-需要初始化数据，2-需要更客户端更新，3-需要更新服务端</returns>
    public static int JudgeUpdataClient()
    {
        string exePath = Path.Combine(Environment.CurrentDirectory, "tools\\客户端\\client_rj.exe");
        if (!File.Exists(exePath))
        {
            return 1;
        }

        //检测客户端是否需要升级
        string currPath = Path.Combine(Environment.CurrentDirectory, "tools\\客户端\\版本号.txt");
        if (!File.Exists(currPath))
        {
            return 1;
        }

        string tempPath = Path.Combine(Environment.CurrentDirectory, "Temp");
        Util.CheckDir(tempPath);
        //临时版本号
        string tempVersion = Path.Combine(tempPath, "客户端版本号.txt");
        //下载版本号
        string rxClientUrl = Util.rjUrl + "热血江湖客户端/版本号.txt";
        // The server version is kept in Temp. Once the new client has been unpacked,
        // WriteUpdataClient copies it into tools.
        if (DownLoadVersion(rxClientUrl, tempVersion))
        {
            if (!File.Exists(tempVersion))
            {
                return 1;
            }
            //服务器上的版本
            string tempStr = File.ReadAllText(tempVersion, Encoding.UTF8);
            tempStr = tempStr.Replace("\r\n", "");

            string currStr = File.ReadAllText(currPath, Encoding.UTF8);
            currStr = currStr.Replace("\r\n", "");
            if (tempStr != currStr)
            {
                return 2;
            }
        }
        return 0;
    }


    /// <summary>
    /// 用Temp目录下的版本号覆盖tools下的版本号，没有则重新下载
    /// </summary>
    public static void WriteUpdataClient()
    {
        string tempPath = Path.Combine(Environment.CurrentDirectory, "Temp");
        Util.CheckDir(tempPath);
        //下载版本号(判断临时文件夹下的版本)
        string tempPathVer = Path.Combine(tempPath, "客户端版本号.txt");
        string toolPathVer = Path.Combine(Environment.CurrentDirectory, "tools\\客户端\\版本号.txt");
        if (File.Exists(tempPathVer))
        {            
            // DownDevZip calls this only after extraction has succeeded, so overwriting the local
            // version here makes the next JudgeUpdataClient return 0. If no temp file exists, the
            // version is downloaded straight into tools instead.
            File.Copy(tempPathVer, toolPathVer, true);            
        }
        else
        {
            string rjVersionUrl = Util.rjUrl + "热血江湖客户端/版本号.txt";
            DownLoadVersion(rjVersionUrl, toolPathVer);
        }
    }



    /// <summary>
    /// 启动更新客户端
    /// </summary>
    public static void StartUpdataClient(SelFileLayer selFileLayer, DevInfo devInfo)
    {
        //1先判断是否有更新
        int updateState = JudgeUpdataClient();
        // Any non-zero state triggers a full download, both 1 (not installed) and 2 (outdated).
        // The zip is saved into the client folder under tools and extracted there before
        // CopyClient runs.
        if (updateState > 0)
        {
            //下载客户端
            string rjClientUrl = Util.rjUrl + "热血江湖客户端/热血江湖工具服.zip";    
            //更新客户端和数据库
            string exePath = Path.Combine(Environment.CurrentDirectory, "tools");
            string client_path = Path.Combine(exePath, "客户端");
            string DownClient = Path.Combine(exePath, "客户端/996M2_debug.zip");
            DownDevZip(rjClientUrl, DownClient, client_path, selFileLayer, devInfo);
        }
        else
        {
            // Reached when the tools copy is current or the server could not be reached; only the
            // copy into devInfo.devPath is checked.
            CopyClient(selFileLayer, devInfo);            
        }
    }

    /// <summary>
    /// 拷贝客户端
    /// </summary>
    private static void CopyClient(SelFileLayer selFileLayer, DevInfo devInfo)
    {
        //判断包文件里的版本
        CloseExe();
        // CloseExe runs first so that a running client can release its executable and DLL before
        // the lock test below.
        string devVersion = Path.Combine(devInfo.devPath, "版本号.txt");
        string rxVersion = Path.Combine(Environment.CurrentDirectory, "tools/" + "客户端/版本号.txt");
        string exePath = Path.Combine(devInfo.devPath, "client_rj.exe");
        string dllPath = Path.Combine(devInfo.devPath, "msvcp140.dll");
        bool isOccupied = IsOccupied(exePath) || IsOccupied(dllPath);


        // Copies when the target has no version file at all, or when both version files exist and
        // differ. If either file is locked, or tools has no version file, nothing is copied.
        if (!isOccupied && !File.Exists(devVersion))
        {
            string client_path = Path.Combine(Environment.CurrentDirectory, "tools\\客户端");
            try
            {
                Util.CopyDirectory(client_path, devInfo.devPath);
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("无法更新客户端, 请关闭客户端后重新启动!\r\n无版本号\r\n{0}", e), "提示");
            }

        } else if (!isOccupied && File.Exists(rxVersion))
        {
            string devStr = File.ReadAllText(devVersion, Encoding.UTF8).Replace("\r\n", "");
            string rxestr = File.ReadAllText(rxVersion, Encoding.UTF8).Replace("\r\n", "");
            if (devStr != rxestr)
            {
                string client_path = Path.Combine(Environment.CurrentDirectory, "tools\\客户端");
                try
                {
                    Util.CopyDirectory(client_path, devInfo.devPath);
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("无法更新客户端, 请关闭客户端后重新启动!\r\n{0}", e), "提示");
                }
                
            }            
        }
        // The client is started regardless of the outcome above, including after a skipped or
        // failed copy.
        selFileLayer.StartClient(devInfo);
    }

    /// <summary>
    /// 关闭客户端
    /// </summary>
    private static void CloseExe()
    {
        bool isKilled = false;
        try
        {
            Process[] p = System.Diagnostics.Process.GetProcesses();
            int len = p.Length;
            for (int i = 0; i <= len - 1; i++)
            {
                Console.WriteLine(p[i].ProcessName);
                // Matches the exact process name, so every running instance is killed. An
                // exception from any process ends the loop and is only written to the console.
                if (p[i].ProcessName == "client_rj")
                {
                    p[i].Kill();
                    isKilled = true;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
        if(isKilled)
        {
            // The pause happens only after a kill, giving terminated processes time to release
            // file handles before IsOccupied probes them.
            Thread.Sleep(500);
        }        
    }


    /// <summary>
    /// 判断文件是否被其他程序使用
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    private static bool IsOccupied(string filePath)
    {
        if(!File.Exists(filePath))
        {
            return false;
        }
        bool isOccupied = true;
        FileStream stream = null;
        try
        {
            // Opening for write with FileShare.None fails if any other handle is open. It also
            // fails for a read-only file or when access is denied, and every such failure reports
            // true.
            stream = new FileStream(filePath, FileMode.Open, FileAccess.Write, FileShare.None);
            isOccupied = false;
        }
        catch (Exception)
        { //文件被占用
            if (stream != null)
            {stream.Close();}
        }
        if (stream != null)
        {
            stream.Close();
        }
        return isOccupied;
    }

    /// <summary>
    /// 更新数据服务端
    /// </summary>
    /// <param name="zipUrl"></param>
    /// <param name="zipFile"></param>
    /// <param name="temp_path"></param>
    /// <param name="selFileLayer"></param>
    /// <param name="devInfo"></param>
    private static void DownDevZip(string zipUrl, string zipFile, string temp_path, SelFileLayer selFileLayer, DevInfo devInfo)
    {
        Util.CheckDir(temp_path);
        WebClient wc = new WebClient();
        // The steps run in order: download completes, extraction runs on a BackgroundWorker, then
        // RunWorkerCompleted writes the version file and copies and starts the client. Any failure
        // stops the chain with a message box.
        wc.DownloadFileCompleted += new AsyncCompletedEventHandler(delegate (object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("客户端下载失败!\r\n{0}", e.Error.Message), "提示");
                return;
            }
            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;     

            //在UI线程中开启一个新线程   
            bw.DoWork += (s, args) =>
            {
                // Extraction deletes zipFile on success. The bool becomes args.Result, which
                // RunWorkerCompleted checks.
                args.Result = DecompressionZip(zipFile, temp_path);
            };
            //当后台任务完成后在UI线程中触发该事件
            bw.RunWorkerCompleted += (x, args) =>
            {
                if (!(bool)args.Result)
                {
                    MessageBox.Show("客户端解压失败!", "提示");
                    return;
                }
                WriteUpdataClient();
                CopyClient(selFileLayer, devInfo);
            };       

            if (!bw.IsBusy)
            {
                bw.RunWorkerAsync();
            }
        });
        void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
        }
        wc.DownloadProgressChanged += DownloadProgressChanged;
        // The same date suffix as DownLoadVersion is appended. The call returns immediately, and
        // all further work happens in the completion handler.
        wc.DownloadFileAsync(new Uri(zipUrl + Util.GetDateStr()), zipFile);
    }
}
