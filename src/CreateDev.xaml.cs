/*
 * Drives a window that creates or edits a project. It prepares a server folder and a client
 * folder, downloads and unpacks packages when they are missing, and saves the result into the
 * project list. CreatePro validates the form and caches paths. SaveSeverId then either registers a
 * new project remotely or goes straight on, and DownLoadRes steps through downIndex. Each
 * asynchronous download re-enters DownLoadRes with the next index from its completion handler.
 * devInfo is shared state filled along the way and finally stored in selFileLayer.projectDic.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace M2Hub
{
    /// <summary>
    /// CreateDev.xaml 的交互逻辑
    /// </summary>
    public partial class CreateDev : Window
    {
        /// <summary>
        /// Key handed to Util.GetFolderPath on load to prefill the server folder box.
        /// </summary>
        private string FolderName = "CreateDev";

        /// <summary>
        /// Project being built or edited; null on entry means create mode. In create mode it is
        /// replaced by a new DevInfo once login is confirmed, and every pipeline step writes its
        /// paths and version fields into it.
        /// </summary>
        private DevInfo devInfo;
        /// <summary>
        /// Set in CreatePro from the text boxes, with trailing backslashes removed. Later steps
        /// read these instead of the controls, except LoadMirClient, which still reads tb_mir and
        /// cb_version.
        /// </summary>
        private string mirPath;
        private string devPath;
        private string proName;
        /// <summary>
        /// Local cache folders under the working directory's tools folder. Downloaded zips are
        /// saved there and unpacked into these subfolders before being copied into the project
        /// folders.
        /// </summary>
        private string toolsPath;
        private string devToolsPath;
        private SelFileLayer selFileLayer;
        private string mirToolsPath;
        private string liteSQLPath;
        private string baseName;
        /// <summary>
        /// Version entry chosen in cb_version. When the key is absent from mirInfoDic, only
        /// mir_name is filled, taken from the default entry.
        /// </summary>
        private VersionInfo selVersion;
        private string selItemStr;
        /// <summary>
        /// Lua mode chosen in cb_lua; it decides which script files CopyMirFile deletes.
        /// </summary>
        private bool isLua;

        /// <summary>
        /// Current step of DownLoadRes: 0 is the server folder, 1 the client folder, 2 a
        /// pass-through, and 3 save and close. Download completion handlers advance it, so it must
        /// be set before DownLoadRes is re-entered.
        /// </summary>
        private int downIndex;
        /// <summary>
        /// True when the window opened without a DevInfo. It selects remote registration in
        /// SaveSeverId, and adding rather than refreshing the list item in step 3.
        /// </summary>
        private bool isCreateState;

        /// <summary>
        /// Passed on to RushProItem when an existing project is saved.
        /// </summary>
        private System.Windows.Controls.Grid grid;

        /// <summary>
        /// Subscribed to UrlProRes in the constructor and passed to AddProlist as the callback, so
        /// the server reply resumes the pipeline.
        /// </summary>
        public event UrlProDel UrlProFunc;

        public CreateDev(SelFileLayer _selFileLayer, DevInfo _devInfo, System.Windows.Controls.Grid _grid)
        {
            InitializeComponent();
            UrlProFunc += new UrlProDel(this.UrlProRes);
            selFileLayer = _selFileLayer;
            devInfo = _devInfo;
            grid = _grid;
        }

        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            // Prefills the remembered folder; in edit mode it is overwritten below if the
            // project's server folder still exists.
            tb_mir.Text = Util.GetFolderPath(FolderName, "inPath");
            cb_lua.ToolTip = "如果是Lua端请勾选，防止出现Lua代码不生效。";
            // Fills cb_version before the edit branch, so the saved version selected below is not
            // replaced by the first entry.
            CbSelectionChanged(null, null);
            
            if (devInfo == null)
            {
                isCreateState = true;
                Title = "新建项目";
                btn_create.Content = "创建";
                return;
            }
            isCreateState = false;
            Title = "项目配置";
            btn_create.Content = "修改";
            tb_name.Text = devInfo.projectName;
            tb_name.IsEnabled = false;
            
            if (Directory.Exists(devInfo.mirPath))
            {
                tb_mir.Text = devInfo.mirPath;
                string p2 = System.IO.Path.Combine(devInfo.mirPath, "Mir200\\Envir\\Market_Def\\QFunction-0.txt");
                // CopyMirFile deletes QFunction-0.txt in Lua mode, so its absence marks an
                // existing Lua server. Version and Lua mode are then locked because that server is
                // already built.
                cb_lua.IsChecked = !System.IO.File.Exists(p2);
                cb_version.SelectedItem = devInfo.mir_vshow;
                cb_version.IsEnabled = false;
                cb_lua.IsEnabled = false;
            }
            else
            {
                // Clears a stale server path on the record; the box keeps the remembered folder
                // for the user to confirm or change.
                devInfo.mirPath = "";
            }
            if (Directory.Exists(devInfo.devPath))
            {
                tb_dev.Text = devInfo.devPath;
            } else {
                devInfo.devPath = "";
            }
        }

        //打开按钮
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };

            // Only an OK result replaces the server folder text; cancelling keeps the current
            // value.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tb_mir.Text = dialog.SelectedPath;
            }
        }

        //打开按钮
        private void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tb_dev.Text = dialog.SelectedPath;
            }
        }

        //设置流程界面状态
        public void SetProcedureState(bool state)
        {
            // Progress is reset on both entry and exit, so each run starts at 0%. True hides the
            // create button while the pipeline runs and shows the status label and progress bar.
            pb_down.Value = 0;
            LabelProgress.Content = "0%";
            if (state)
            {
                btn_create.Visibility = Visibility.Hidden;
                lab_show.Visibility = Visibility.Visible;
                pb_down.Visibility = Visibility.Visible;
                LabelProgress.Visibility = Visibility.Visible;
            }
            else
            {
                btn_create.Visibility = Visibility.Visible;
                lab_show.Visibility = Visibility.Hidden;
                pb_down.Visibility = Visibility.Hidden;
                LabelProgress.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Handler of the create or modify button: validates the form, caches every path the
        /// pipeline needs, picks the version entry and hands off to SaveSeverId.
        /// </summary>
        private void CreatePro(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(tb_name.Text))
            {
                MessageBox.Show("项目名字为空", "提示");
                return;
            }
            // Either folder may be left empty; an empty one is skipped later because GetDirState
            // returns 0 for it.
            if (string.IsNullOrEmpty(tb_mir.Text) && String.IsNullOrEmpty(tb_dev.Text))
            {
                MessageBox.Show("至少填写一个目录", "提示");
                return;
            }
            if (!string.IsNullOrEmpty(tb_mir.Text) && !String.IsNullOrEmpty(tb_dev.Text) && tb_mir.Text == tb_dev.Text)
            {
                MessageBox.Show("填写目录不能相同", "提示");
                return;
            }
            // Trailing backslashes are removed, so D:\Mir\ becomes D:\Mir. This path is later
            // written into Config.Json and devInfo.
            mirPath = tb_mir.Text.TrimEnd('\\');
            devPath = tb_dev.Text.TrimEnd('\\');
            proName = tb_name.Text;
            toolsPath = System.IO.Path.Combine(System.Environment.CurrentDirectory, "tools");
            devToolsPath = System.IO.Path.Combine(toolsPath, "客户端");
            lab_show.Content = "正在生成引擎请等待...";
            liteSQLPath = System.IO.Path.Combine(toolsPath, "数据库");
            baseName = "基础端";
            selItemStr = cb_version.SelectedItem.ToString();
            isLua = cb_lua.IsChecked == true;
            // Unknown keys fall back to a VersionInfo carrying only the default mir_name, which is
            // still enough to locate the engine cache folder.
            if (selFileLayer.mirInfoDic.TryGetValue(selItemStr, out VersionInfo value))
            {
                selVersion = value;
            }
            else
            {
                selVersion = new VersionInfo();
                selVersion.mir_name = selFileLayer.defVersionInfo.mir_name;
            }
            // Per-version engine cache: tools, then the server subfolder, then the version's
            // mir_name.
            mirToolsPath = System.IO.Path.Combine(toolsPath, "服务端",selVersion.mir_name);
            SetProcedureState(true);
            SaveSeverId();

        }

        //保存服务器记录
        private void UrlProRes(ProJsonList proJsonList)
        {
            // Callback from AddProlist in create mode. It copies the server-assigned env, id and
            // name into the new DevInfo, whose projectId later keys projectDic, then starts the
            // pipeline at step 0.
            devInfo.env = proJsonList.env.ToString();
            devInfo.projectId = proJsonList.projectId;
            devInfo.projectName = proJsonList.projectName;
            downIndex = 0;
            DownLoadRes();
        }

        //保存服务器记录
        private async void SaveSeverId()
        {
            // A uid of 0 means nobody is logged in: nothing is registered and the pipeline does
            // not start.
            if (selFileLayer.loginMes.uid == 0)
            {
                MessageBox.Show("未登陆", "错误");
                return;
            }
            // A new project is registered remotely first, and the pipeline resumes in UrlProRes
            // when the callback fires. Edits reuse the existing devInfo and start directly.
            if (isCreateState)
            {
                devInfo = new DevInfo();
                selFileLayer.getUrlMes.AddProlist(proName, this.selVersion.v_dev, UrlProFunc);
                return;
            }
            downIndex = 0;
            DownLoadRes();
        }

        //获取目录状态
        private int GetDirState(string path, string exeName)
        {
            // Returns 0 when no folder is given, 1 when the folder lacks the executable and must
            // be filled, and 2 when the executable is present and the folder is used as is. For
            // example, an existing folder without GameCenter.exe gives 1.
            if (string.IsNullOrWhiteSpace(path))
            {
                return 0;
            }
            if (Directory.Exists(path))
            {
                string p1 = System.IO.Path.Combine(path, exeName);
                if (!System.IO.File.Exists(p1))
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            // A missing folder goes through Util.CheckDir and is treated like an empty one, so it
            // gets filled too.
            Util.CheckDir(path);
            return 1;
        }

        /// <summary>
        /// Step machine of the pipeline. Synchronous branches bump downIndex and recurse at once.
        /// Branches that start a download return, and the download chain resumes them by setting
        /// the next index and calling back in.
        /// </summary>
        private void DownLoadRes()
        {
            if (downIndex == 0)
            {
                // State 1 starts the base, engine and database chain, which ends in CopyMirFile
                // and step 1. State 2 only records the existing server, and state 0 drops the
                // server path.
                int mirExeState = GetDirState(mirPath, "GameCenter.exe");
                if (mirExeState == 0)
                {
                    devInfo.mirPath = "";
                }
                else if (mirExeState == 1)
                {
                    DownBaseClient();
                    return;
                }
                else if (mirExeState == 2)
                {
                    LoadMirClient();
                }
                downIndex = 1;
                DownLoadRes();
                return;
            }
            if (downIndex == 1)
            {
                // Same rules for the client folder, keyed on client_rj.exe; its download chain
                // ends in CopyDevFile and step 2.
                int devExeState = GetDirState(devPath, "client_rj.exe");
                if (devExeState == 0)
                {
                    devInfo.devPath = "";
                }
                else if (devExeState == 1)
                {
                    DownDevClient();
                    return;
                }
                else if (devExeState == 2)
                {
                    LoadDevClient();
                }
                downIndex = 2;
                DownLoadRes();
                return;
            }
            if (downIndex == 2)
            {
                // Step 2 does no work and passes straight to saving.
                downIndex = 3;
                DownLoadRes();
                return;
            }
            if (downIndex == 3)
            {
                // The indexer assignment adds a new project or overwrites the entry with the same
                // projectId, and the whole list is then persisted.
                selFileLayer.projectDic[devInfo.projectId] = devInfo;
                selFileLayer.SaveProJson();
                if (isCreateState)
                {
                    selFileLayer.AddProItem(devInfo);
                    // The new item is appended last, so the view scrolls to the final element.
                    selFileLayer.lv_pro.ScrollIntoView(selFileLayer.lv_pro.Items[selFileLayer.lv_pro.Items.Count - 1]);
                    selFileLayer.CheckGridUplite();
                } else
                {
                    selFileLayer.RushProItem(devInfo, grid);
                }
                Close();
            }
        }

        private void CopyMirFile()
        {
            // Builds the server folder. The base package is copied only when Mir200 is missing,
            // and the version engine is always copied over it afterwards.
            lab_show.Content = "拷贝引擎";
            Util.CheckDir(mirPath);
            string mir200Path = System.IO.Path.Combine(mirPath, "Mir200");
            if (!Directory.Exists(mir200Path))
            {
                string basePath = System.IO.Path.Combine(System.Environment.CurrentDirectory, "tools/"+ baseName);
                Util.CopyDirectory(basePath, mirPath);
            }
            Util.CopyDirectory(mirToolsPath, mirPath);
            // Config.Json is rewritten after copying so that its Base Dir names this folder.
            ChangeConfig(mirPath);
            // Lua mode removes the text script entry files and the Lua function lists; non-Lua
            // mode removes only QFunction-0.lua. MainLoaded later checks for QFunction-0.txt to
            // tell the two modes apart.
            if (isLua)
            {
                string p1 = System.IO.Path.Combine(mirPath, "Mir200\\Envir\\Market_Def\\QFunction-0.txt");
                string p2 = System.IO.Path.Combine(mirPath, "Mir200\\Envir\\MapQuest_def\\QManage.txt");
                string p3 = System.IO.Path.Combine(mirPath, "Mir200\\Envir\\Market_Def\\LuaFunc-0.lua");
                string p4 = System.IO.Path.Combine(mirPath, "Mir200\\Envir\\Market_Def\\LuaCond-0.lua");
                string p5 = System.IO.Path.Combine(mirPath, "Mir200\\Envir\\Market_Def\\LuaCondList.txt");
                string p6 = System.IO.Path.Combine(mirPath, "Mir200\\Envir\\Market_Def\\LuaFuncList.txt");

                if (System.IO.File.Exists(p1))
                {
                    System.IO.File.Delete(p1);
                }
                if (System.IO.File.Exists(p2))
                {
                    System.IO.File.Delete(p2);
                }
                if (System.IO.File.Exists(p3))
                {
                    System.IO.File.Delete(p3);
                }
                if (System.IO.File.Exists(p4))
                {
                    System.IO.File.Delete(p4);
                }
                if (System.IO.File.Exists(p5))
                {
                    System.IO.File.Delete(p5);
                }
                if (System.IO.File.Exists(p6))
                {
                    System.IO.File.Delete(p6);
                }
            }else
            {
                string p1 = System.IO.Path.Combine(mirPath, "Mir200\\Envir\\Market_Def\\QFunction-0.lua");
                if (System.IO.File.Exists(p1))
                {
                    System.IO.File.Delete(p1);
                }
            }
            devInfo.mirPath = mirPath;
            // Version fields come from the selected entry, or from defVersionInfo when the key is
            // not in mirInfoDic.
            if (selFileLayer.mirInfoDic.TryGetValue(selItemStr, out VersionInfo value))
            {
                devInfo.mir_version = value.mir_version;
                devInfo.mir_vname = value.mir_name;
                devInfo.mir_vshow = value.v_mir;
            }
            else
            {
                devInfo.mir_version = selFileLayer.defVersionInfo.mir_version;
                devInfo.mir_vname = selFileLayer.defVersionInfo.mir_name;
                devInfo.mir_vshow = selFileLayer.defVersionInfo.v_mir;
            }
        }

        private void CopyDevFile()
        {
            // Copies the cached client into the project folder, records the path and lets
            // selFileLayer.ChangeConfig adjust the client configuration for this project.
            lab_show.Content = "拷贝客户端";
            Util.CheckDir(devPath);
            Util.CopyDirectory(devToolsPath, devPath);
            devInfo.devPath = devPath;
            selFileLayer.ChangeConfig(devInfo,devPath);
        }

        //下载热血江湖服务器基础端
        private void DownBaseClient()
        {
            // First link of the server chain. It compares the remote version text with
            // mir_version.txt in the base cache, and skips to DownClient when they match and
            // DBServer was already unpacked.
            lab_show.Content = "下载基础端请等待...";
            string temp_path = System.IO.Path.Combine(System.Environment.CurrentDirectory, "tools/"+ baseName);
            string url = Util.rjUrl + "热血江湖服务端/"+baseName+"/";
            string verUrl = url + "版本号.txt";
            string UpdataVersion = DownloadHelper.GetUpdataVersion(verUrl);
            if (!String.IsNullOrEmpty(UpdataVersion))
            {
                string localVersionPath = System.IO.Path.Combine(temp_path, "mir_version.txt");
                string downPath = System.IO.Path.Combine(temp_path, "DBServer");
                if (File.Exists(localVersionPath) && Directory.Exists(downPath))
                {
                    string localVersion = File.ReadAllText(localVersionPath, Encoding.UTF8).Replace("\r\n", "");
                    if (UpdataVersion == localVersion)
                    {
                        DownClient();
                        return;
                    }
                }
            }
            else
            {
                // An empty version string is treated as no network; the progress view is closed
                // and the pipeline stops.
                MessageBox.Show("无法连接网络!", "错误");
                SetProcedureState(false);
                return;
            }

            string fileName = baseName + ".zip";
            string zipUrl = url + "基础端.zip";
            string zipFile = System.IO.Path.Combine(this.toolsPath, fileName);
            // The download runs asynchronously; on success DownBaseZip continues with DownClient.
            this.DownBaseZip(zipUrl, zipFile, temp_path);

            //更新版本号
            string txtUrl = System.IO.Path.Combine(temp_path, "mir_version.txt");
            // Written as UTF-8 without a byte order mark. WriteLine appends CRLF, which the
            // readers strip with Replace before comparing.
            FileStream fileStream = new FileStream(txtUrl, FileMode.Create);
            StreamWriter sw = new StreamWriter(fileStream, new UTF8Encoding(false));
            sw.WriteLine(UpdataVersion);
            sw.Close();
            fileStream.Close();
        }
        private void DownClient()
        {
            // Second link: reuses the cached engine when its mir_version.txt equals
            // selVersion.mir_version. Otherwise it downloads the mir_name zip into tools and
            // unpacks it into mirToolsPath.
            lab_show.Content = "下载引擎请等待...";
            Util.CheckDir(mirToolsPath);
            string localVersionPath = System.IO.Path.Combine(mirToolsPath, "mir_version.txt");
            if (File.Exists(localVersionPath))
            {
                string localVersion = File.ReadAllText(localVersionPath, Encoding.UTF8).Replace("\r\n", "");
                if (selVersion.mir_version == localVersion)
                {
                    DownLiteSQL();
                    return;
                }
            }
            string fileName = this.selVersion.mir_name + ".zip";
            string zipUrl = Util.rjUrl + "热血江湖服务端/" + fileName;
            string zipFile = System.IO.Path.Combine(this.toolsPath, fileName);
            DownZip(zipUrl, zipFile, mirToolsPath);
        }

        /// <summary>
        /// Engine download. It saves the zip, unpacks it on a BackgroundWorker so the window stays
        /// responsive, and writes the version marker only after a successful unpack before moving
        /// on to DownLiteSQL. Any failure shows a message and closes the progress view, which ends
        /// the pipeline.
        /// </summary>
        private void DownZip(string zipUrl, string zipFile, string temp_path)
        {
            Util.CheckDir(temp_path);
            WebClient webClient = new WebClient();
            webClient.DownloadFileCompleted += delegate (object sender, AsyncCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    MessageBox.Show(zipUrl + "下载失败!", "错误");
                    SetProcedureState(false);
                    return;
                }
                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                bw.WorkerSupportsCancellation = true;
                bw.DoWork += delegate (object s, DoWorkEventArgs args)
                {
                    // DecompressionZip returns a bool; false is reported as an unpack failure in
                    // the completion handler.
                    args.Result = DownloadHelper.DecompressionZip(zipFile, temp_path);
                };
                bw.RunWorkerCompleted += delegate (object x, RunWorkerCompletedEventArgs args)
                {
                    if (!(bool)args.Result)
                    {
                        MessageBox.Show(zipFile + "解压失败!", "错误");
                        SetProcedureState(false);
                        return;
                    }
                    string localVersionPath = System.IO.Path.Combine(mirToolsPath, "mir_version.txt");
                    FileStream fileStream = new FileStream(localVersionPath, FileMode.Create);
                    StreamWriter sw = new StreamWriter(fileStream, new UTF8Encoding(false));
                    sw.WriteLine(this.selVersion.mir_version);
                    sw.Close();
                    fileStream.Close();
                    DownLiteSQL();
                };
                if (!bw.IsBusy)
                {
                    bw.RunWorkerAsync();
                }              
            };
            webClient.DownloadProgressChanged += delegate (Object sender, DownloadProgressChangedEventArgs e)
            {
                pb_down.Minimum = 0;
                pb_down.Maximum = (int)e.TotalBytesToReceive;
                pb_down.Value = (int)e.BytesReceived;
                // Value and Maximum are doubles and the result is truncated, so 2,500,000 of
                // 10,000,000 bytes gives 25.
                int percentage = (int)(pb_down.Value * 100 / pb_down.Maximum);
                LabelProgress.Content =  percentage.ToString() + "%";
                return ;
            };
            // Util.GetDateStr() is appended to the request URI only; the file is saved under the
            // plain zipFile path.
            webClient.DownloadFileAsync(new Uri(zipUrl + Util.GetDateStr()), zipFile);
        }

        /// <summary>
        /// Same download and unpack pattern as DownZip, used for the base package. It writes no
        /// marker itself and continues with DownClient.
        /// </summary>
        private void DownBaseZip(string zipUrl, string zipFile, string temp_path)
        {
            Util.CheckDir(temp_path);
            WebClient webClient = new WebClient();
            webClient.DownloadFileCompleted += delegate (object sender, AsyncCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    MessageBox.Show(zipUrl + "下载失败!", "错误");
                    SetProcedureState(false);
                    return;
                }
                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                bw.WorkerSupportsCancellation = true;
                bw.DoWork += delegate (object s, DoWorkEventArgs args)
                {
                    args.Result = DownloadHelper.DecompressionZip(zipFile, temp_path);
                };
                bw.RunWorkerCompleted += delegate (object x, RunWorkerCompletedEventArgs args)
                {
                    if (!(bool)args.Result)
                    {
                        MessageBox.Show(zipFile + "解压失败!", "错误");
                        SetProcedureState(false);
                        return;
                    }
                    DownClient();
                };
                if (!bw.IsBusy)
                {
                    bw.RunWorkerAsync();
                }
            };
            webClient.DownloadProgressChanged += delegate (Object sender, DownloadProgressChangedEventArgs e)
            {
                pb_down.Minimum = 0;
                pb_down.Maximum = (int)e.TotalBytesToReceive;
                pb_down.Value = (int)e.BytesReceived;
                int percentage = (int)(pb_down.Value * 100 / pb_down.Maximum);
                LabelProgress.Content = percentage.ToString() + "%";
                return;
            };
            webClient.DownloadFileAsync(new Uri(zipUrl + Util.GetDateStr()), zipFile);
        }

        /// <summary>
        /// Third link: the database tools count as present when JMySql.exe exists. In that case the
        /// server folder is built and the pipeline moves to step 1; otherwise the database package
        /// is fetched first.
        /// </summary>
        private void DownLiteSQL()
        {
            string sqlEXEPath = System.IO.Path.Combine(liteSQLPath, "JMySql.exe");
            if (System.IO.File.Exists(sqlEXEPath))
            {
                CopyMirFile();
                downIndex = 1;
                DownLoadRes();
                return;
            }
            lab_show.Content = "下载数据库请等待...";
            string zipUrl = Util.rjUrl + "热血江湖服务端/数据库/数据库.zip";
            string zipFile = System.IO.Path.Combine(toolsPath, "数据库.zip");
            DownLiteSQL(zipUrl, zipFile, liteSQLPath);
        }

        /// <summary>
        /// Database download overload. After unpacking, it copies the Temp version file over the
        /// tools version file when that file exists, or downloads the remote version text when it
        /// does not. It then builds the server folder and advances to step 1.
        /// </summary>
        private void DownLiteSQL(string zipUrl, string zipFile, string temp_path)
        {
            Util.CheckDir(temp_path);
            WebClient webClient = new WebClient();
            webClient.DownloadFileCompleted += delegate (object sender, AsyncCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    MessageBox.Show(zipUrl + "下载失败!", "错误");
                    SetProcedureState(false);
                    return;
                }
                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                bw.WorkerSupportsCancellation = true;
                bw.DoWork += delegate (object s, DoWorkEventArgs args)
                {
                    args.Result = DownloadHelper.DecompressionZip(zipFile, temp_path);
                };
                bw.RunWorkerCompleted += delegate (object x, RunWorkerCompletedEventArgs args)
                {
                    if (!(bool)args.Result)
                    {
                        MessageBox.Show(zipFile + "解压失败!", "错误");
                        SetProcedureState(false);
                        return;
                    }
                    string tempVersionPath = System.IO.Path.Combine(System.Environment.CurrentDirectory, "Temp/数据库版本号.txt");
                    string sqlVersionPath = System.IO.Path.Combine(System.Environment.CurrentDirectory, "tools\\数据库\\版本号.txt");
                    if (System.IO.File.Exists(sqlVersionPath))
                    {
                        System.IO.File.Copy(tempVersionPath, sqlVersionPath, true);
                    }
                    else
                    {
                        string lVer = Util.rjUrl + "热血江湖服务端/数据库/版本号.txt";
                        DownloadHelper.DownLoadVersion(lVer, sqlVersionPath);
                    }
                    CopyMirFile();
                    downIndex = 1;
                    DownLoadRes();
                };
                if (!bw.IsBusy)
                {
                    bw.RunWorkerAsync();
                }
            };
            webClient.DownloadProgressChanged += delegate (Object sender, DownloadProgressChangedEventArgs e)
            {
                pb_down.Minimum = 0;
                pb_down.Maximum = (int)e.TotalBytesToReceive;
                pb_down.Value = (int)e.BytesReceived;
                int percentage = (int)(pb_down.Value * 100 / pb_down.Maximum);
                LabelProgress.Content = percentage.ToString() + "%";
                return;
            };
            webClient.DownloadFileAsync(new Uri(zipUrl + Util.GetDateStr()), zipFile);
        }

        /// <summary>
        /// Edits Config.Json line by line rather than parsing it as JSON. It remembers the most
        /// recent object key seen and replaces any line holding "Dir": while that key is Base. When
        /// the file is missing, nothing is changed.
        /// </summary>
        private void ChangeConfig(string mirserverPath)
        {
            string confPath = System.IO.Path.Combine(mirserverPath, "Config.Json");
            if (!File.Exists(confPath))
            {
                return;
            }
            string newStr = "";
            // The file is read and written with Encoding.Default, so it keeps the same code page
            // on both sides.
            string str = File.ReadAllText(confPath, Encoding.Default);
            string[] linStr1 = str.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string jsonKey = "";
            foreach (var item in linStr1)
            {
                // Matches lines that open an object, such as "Base": {, and captures Base; lines
                // without a match keep the previous key.
                string re1 = @"\""(.+?)\"": {";
                Match matches = new Regex(re1, RegexOptions.IgnoreCase).Match(item);
                string v1 = matches.Groups[1].Value.Trim();
                if (!String.IsNullOrEmpty(v1))
                {
                    jsonKey = v1;
                }

                if (jsonKey == "Base" && item.Contains("\"Dir\":"))
                {
                    // Backslashes are doubled for JSON, so D:\Mir becomes D:\\Mir, and the line is
                    // rebuilt with two tabs of indentation.
                    newStr += "\t\t\"Dir\": \"" + mirserverPath.Replace("\\", "\\\\") + "\"\r\n";
                }
                else
                {
                    newStr += item + "\r\n";
                }
            }
            FileStream fileStream = new FileStream(confPath, FileMode.Create);
            StreamWriter sw = new StreamWriter(fileStream, Encoding.Default);
            // Every line already ends in CRLF, and WriteLine adds one more at the end of the file.
            sw.WriteLine(newStr);
            sw.Close();
            fileStream.Close();
        }

        private void DownDevClient()
        {
            // A JudgeUpdataClient result above zero means the client cache must be refreshed.
            // Otherwise the cached client is copied and the pipeline moves to step 2.
            int devup = DownloadHelper.JudgeUpdataClient();
            if (devup > 0)
            {
                lab_show.Content = "下载客户端请等待...";
                string zipUrl = Util.rjUrl + "热血江湖客户端/热血江湖工具服.zip";
                string zipFile = System.IO.Path.Combine(toolsPath, "客户端/996M2_debug.zip");
                DownDevZip(zipUrl, zipFile, devToolsPath);
                return;
            }
            CopyDevFile();
            downIndex = 2;
            DownLoadRes();
        }

        /// <summary>
        /// Client download. After a successful unpack, WriteUpdataClient records the update, the
        /// client folder is filled and the pipeline moves to step 2.
        /// </summary>
        private void DownDevZip(string zipUrl, string zipFile, string temp_path)
        {
            Util.CheckDir(temp_path);
            WebClient webClient = new WebClient();
            webClient.DownloadFileCompleted += delegate (object sender, AsyncCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    MessageBox.Show(zipUrl + "下载失败!", "错误");
                    SetProcedureState(false);
                    return;
                }
                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                bw.WorkerSupportsCancellation = true;
                bw.DoWork += delegate (object s, DoWorkEventArgs args)
                {
                    args.Result = DownloadHelper.DecompressionZip(zipFile, temp_path);
                };
                bw.RunWorkerCompleted += delegate (object x, RunWorkerCompletedEventArgs args)
                {
                    if (!(bool)args.Result)
                    {
                        MessageBox.Show(zipFile + "解压失败!", "错误");
                        SetProcedureState(false);
                        return;
                    }
                    DownloadHelper.WriteUpdataClient();
                    CopyDevFile();
                    downIndex = 2;
                    DownLoadRes();
                };
                if (!bw.IsBusy)
                {
                    bw.RunWorkerAsync();
                }
            };
            webClient.DownloadProgressChanged += delegate (Object sender, DownloadProgressChangedEventArgs e)
            {
                pb_down.Minimum = 0;
                pb_down.Maximum = (int)e.TotalBytesToReceive;
                pb_down.Value = (int)e.BytesReceived;
                int percentage = (int)(pb_down.Value * 100 / pb_down.Maximum);
                LabelProgress.Content = percentage.ToString() + "%";
                return;
            };
            webClient.DownloadFileAsync(new Uri(zipUrl + Util.GetDateStr()), zipFile);
        }

        /// <summary>
        /// Used when the server folder already holds GameCenter.exe, so nothing is copied and only
        /// the record is filled. The version number comes from the folder's own mir_version.txt, or
        /// stays empty when that file is absent. The name and display version come from the
        /// selected entry or the defaults.
        /// </summary>
        private void LoadMirClient()
        {
            string mir_version = "";
            string mir_verPath = System.IO.Path.Combine(tb_mir.Text, "mir_version.txt");
            if (File.Exists(mir_verPath))
            {
                mir_version = File.ReadAllText(mir_verPath, Encoding.UTF8).Replace("\r\n", "");
            }
            devInfo.mirPath = mirPath;
            string selText = cb_version.SelectedItem.ToString();
            if (selFileLayer.mirInfoDic.TryGetValue(selText, out VersionInfo value))
            {
                devInfo.mir_version = mir_version;
                devInfo.mir_vname = value.mir_name;
                devInfo.mir_vshow = value.v_mir;
            }
            else
            {
                devInfo.mir_version = mir_version;
                devInfo.mir_vname = selFileLayer.defVersionInfo.mir_name;
                devInfo.mir_vshow = selFileLayer.defVersionInfo.v_mir;
            }
        }

        /// <summary>
        /// Existing client folder with client_rj.exe: only its path is recorded.
        /// </summary>
        private void LoadDevClient()
        {
            devInfo.devPath = devPath;
        }

        //资源复选框切换
        private void CbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Does nothing before the window is loaded. After that, it lists every mirInfoDic key
            // and selects the first, so a saved version must be selected after this call.
            if (!IsLoaded)
            {
                return;
            }
            List<string> result = new List<string>();
            foreach (var item in selFileLayer.mirInfoDic)
            {
                result.Add(item.Key);
            }
            cb_version.ItemsSource = result;
            cb_version.SelectedIndex = 0;
        }
    }
}
