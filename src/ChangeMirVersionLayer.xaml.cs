/*
 * Switches a project's server files to another version chosen from selFileLayer.mirInfoDic. A
 * click runs SetProcedureState(true), then ChangeMirVersion, then UpdateNewMir. UpdateNewMir stops
 * if the executable or either help file in the project folder is held open, then either reuses a
 * cached copy under tools in the working directory or downloads and unpacks the version's zip
 * through DownZip. CopyMirPro then copies the cached tree over the project folder, records the new
 * version on the project entry, saves the project list and updates a label in the caller's grid.
 * Every failure path calls SetProcedureState(false) to bring back the button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace M2Hub
{
    public partial class ChangeMirVersionLayer : Window
    {
        private readonly string FolderName = "ChangeMirVersionLayer";

        private SelFileLayer selFileLayer;
        private DevInfo devInfo;
        private string selVersion;
        private VersionInfo versionInfo;

        private Grid grid;
        public ChangeMirVersionLayer(
            SelFileLayer _selFileLayer,
            DevInfo _devInfo,
            Grid _grid)
        {
            InitializeComponent();
            selFileLayer = _selFileLayer;
            devInfo = _devInfo;
            grid = _grid;

        }

        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            // If the project folder is missing, the combo box is left without items.
            if (!Directory.Exists(devInfo.mirPath))
            {
                return;
            }

            List<string> list = new List<string>();
            foreach (var item in selFileLayer.mirInfoDic)
            {
                list.Add(item.Key);
            }

            cb_version.ItemsSource = list;
            // The version the project currently shows is preselected, so clicking without changing
            // it just closes the window.
            cb_version.SelectedItem = devInfo.mir_vshow;
        }

        private void ChangeNameClick(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(devInfo.mirPath))
            {
                return;
            }

            var sel_version = cb_version.SelectedItem.ToString();

            if (devInfo.mir_vshow == sel_version)
            {
                this.Close();
                return;
            }

            SetProcedureState(true);
            ChangeMirVersion();
        }

        /// <summary>
        /// This swaps the create button for lab_show, the progress bar and its percentage label
        /// while work runs, and swaps them back afterwards; both directions reset the bar to 0 and
        /// the text to "0%".
        /// </summary>
        private void SetProcedureState(bool state)
        {
            pb_down.Value = 0.0D;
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

        private void ChangeMirVersion()
        {
            selVersion = cb_version.SelectedItem.ToString();
            UpdateNewMir();
        }

        /// <summary>
        /// The file counts as occupied if it cannot be opened for writing with FileShare.None. A
        /// missing file counts as free, and any exception on open, whether a sharing violation or
        /// denied access, counts as occupied.
        /// </summary>
        private bool IsOccupied(string filePath)
        {
            if (!File.Exists(filePath))
                return false;

            bool isOccupied = true;
            FileStream stream = null;

            try
            {
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Write, FileShare.None);

                isOccupied = false;
            }
            catch (Exception)
            {
                if (stream != null)
                    stream.Close();
            }

            if (stream != null)
                stream.Close();

            return isOccupied;
        }

        /// <summary>
        /// This method never awaits, so it runs on the UI thread until the file checks finish and
        /// the work passes to DownZip or CopyMirPro.
        /// </summary>
        private async void UpdateNewMir()
        {
            string exePath = Path.Combine(devInfo.mirPath, "GameCenter.exe");
            if (IsOccupied(exePath))
            {
                MessageBox.Show("文件占用\r\n请关闭" + exePath, "提示");
                SetProcedureState(false);
                return;
            }

            string chmPath = Path.Combine(devInfo.mirPath, "996M2引擎帮助文档.chm");
            if (IsOccupied(chmPath))
            {
                MessageBox.Show("文件占用\r\n请关闭" + chmPath, "提示");
                SetProcedureState(false);
                return;
            }

            string newchmPath = Path.Combine(devInfo.mirPath, "新996M2引擎帮助文档.chm");
            if (IsOccupied(newchmPath))
            {
                MessageBox.Show("文件占用\r\n请关闭" + newchmPath, "提示");
                SetProcedureState(false);
                return;
            }

            // versionInfo is stored in a field so the later DownZip and CopyMirPro callbacks can
            // read it.
            if (selFileLayer.mirInfoDic.TryGetValue(selVersion, out VersionInfo _versionInfo))
            {
                versionInfo = _versionInfo;
            }

            if (versionInfo == null)
            {
                MessageBox.Show("未找到版本号", "错误");
                SetProcedureState(false);
                return;
            }

            // Each version is cached in a folder named by mir_name, with mir_version.txt recording
            // which version was unpacked there; matching text reuses the cache, and a mismatch or
            // a missing file triggers a fresh download.
            var dirPath = Path.Combine(Environment.CurrentDirectory, "tools\\服务端");
            var temp_path = Path.Combine(dirPath, versionInfo.mir_name);
            var temp_file = Path.Combine(temp_path, "mir_version.txt");
            if (File.Exists(temp_file))
            {
                // Line breaks are removed because the marker is written with WriteLine, which
                // appends one.
                var localVersion = File.ReadAllText(temp_file, System.Text.Encoding.Default).Replace("\r\n", "");
                if (versionInfo.mir_version == localVersion)
                {
                    // No download happens on this path, so the bar is shown full.
                    this.pb_down.Minimum = 0.0D;
                    pb_down.Maximum = 100.0D;
                    pb_down.Value = 100.0D;
                    CopyMirPro(temp_path);
                }
                else
                {
                    var serverzip = Util.rjUrl + "热血江湖服务端/" + versionInfo.mir_name + ".zip";
                    var localzip = versionInfo.mir_name + ".zip";
                    var zipPath = Path.Combine(dirPath, localzip);
                    DownZip(serverzip, zipPath, temp_path);
                }
            }
            else
            {
                var serverzip = Util.rjUrl + "热血江湖服务端/" + versionInfo.mir_name + ".zip";
                var localzip = versionInfo.mir_name + ".zip";
                var zipPath = Path.Combine(dirPath, localzip);
                DownZip(serverzip, zipPath, temp_path);
            }
        }

        /// <summary>
        /// The zip is saved beside the cache folder and unpacked on a BackgroundWorker.
        /// mir_version.txt is only written after a successful unpack, so a failed extraction never
        /// leaves a matching marker, and the next attempt downloads again.
        /// </summary>
        private void DownZip(
            string zipUrl,
            string zipFile,
            string temp_path)
        {
            Util.CheckDir(temp_path);
            var wc1 = new WebClient();
            wc1.DownloadFileCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    MessageBox.Show(zipUrl + "下载失败!", "错误");
                    SetProcedureState(false);
                    return;
                }

                var bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                bw.WorkerSupportsCancellation = true;
                bw.DoWork += (s, arg) => { arg.Result = DownloadHelper.DecompressionZip(zipFile, temp_path); };
                bw.RunWorkerCompleted += (x, arg) =>
                {
                    // Result holds the bool returned by DecompressionZip; false means the
                    // extraction failed.
                    if (!(bool)arg.Result)
                    {
                        MessageBox.Show(zipFile + "解压失败!", "错误");
                        SetProcedureState(false);
                        return;
                    }
                    var temp_file = Path.Combine(temp_path, "mir_version.txt");
                    FileStream fileStream = new FileStream(temp_file, FileMode.Create);
                    // The marker is written without a byte-order mark, holding just the version
                    // and a line break.
                    StreamWriter strWriter = new StreamWriter(fileStream, new System.Text.UTF8Encoding(false));
                    strWriter.WriteLine(versionInfo.mir_version);
                    strWriter.Close();
                    fileStream.Close();
                    CopyMirPro(temp_path);
                };

                if (!bw.IsBusy)
                {
                    bw.RunWorkerAsync();
                }
            };

            wc1.DownloadProgressChanged += (sender, e) =>
            {
                this.pb_down.Minimum = 0.0D;
                // The bar's range is the total byte count, so 524288 of 2097152 bytes gives 0.25
                // and the label reads "25%".
                pb_down.Maximum = (int)e.TotalBytesToReceive;
                pb_down.Value = (int)e.BytesReceived;
                var percentage = (int)(pb_down.Value * 100.0D / pb_down.Maximum);
                LabelProgress.Content = percentage.ToString() + "%";
            };

            wc1.DownloadFileAsync(new Uri(zipUrl + Util.GetDateStr()), zipFile);
        }

        /// <summary>
        /// Awaiting the short delay lets the caller return and the window repaint before the
        /// synchronous copy loop occupies the UI thread.
        /// </summary>
        private async void CopyMirPro(string temp_path)
        {
            await Task.Delay(10);
            try
            {
                string[] files = Directory.GetFiles(temp_path, "*.*", SearchOption.AllDirectories);
                foreach (var item in files)
                {
                    var dest = item.Replace(temp_path, devInfo.mirPath);
                    Util.CheckDir(Path.GetDirectoryName(dest));
                    File.Copy(item, dest, true);
                }

                // The project's entry gets the new version fields and SaveProJson persists the
                // list; if the id is absent, the list is still saved, unchanged.
                if (selFileLayer.projectDic.TryGetValue(devInfo.projectId, out DevInfo _devInfo))
                {
                    _devInfo.mir_vshow = versionInfo.v_mir;
                    _devInfo.mir_version = versionInfo.mir_version;
                    _devInfo.mir_vname = versionInfo.mir_name;
                }

                selFileLayer.SaveProJson();
            }
            catch(Exception e)
            {
                // Any copy or save error shows the full exception text and brings back the button
                // without closing the window.
                MessageBox.Show(e.ToString(), "错误");
                SetProcedureState(false);
                return;
            }

            SetProcedureState(false);
            MessageBox.Show("修改完成", "成功");

            // This depends on the caller's layout: the seventh child of grid must be a Grid whose
            // second child is the Label showing the version.
            Grid grid2 = grid.Children[6] as Grid;
            Label versionLineLabel = grid2.Children[1] as Label;
            versionLineLabel.Content = devInfo.mir_vshow;

            Close();
        }
    }
}
