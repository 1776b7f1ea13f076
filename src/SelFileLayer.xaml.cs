/*
 * Manages the main window's list of projects, where each project pairs a client folder and a
 * server folder, and launches, updates and configures them. MainLoaded saves template controls as
 * XAML strings, and every row, tab, card and tool tile is a XamlReader.Parse clone of one, reached
 * later by fixed child indexes. Project data flows from devInfo.json, legacy files or the server
 * list into projectDic, then into lv_pro rows whose Tag holds the DevInfo that menus read back.
 * Downloads go through WebClient, unzip on a BackgroundWorker and finish on the UI thread; most
 * project actions first pass ShowGridLogin, which needs a token on getUrlMes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Net;
using System.Windows.Navigation;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Net.Http;
using System.Text;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using System.Security.Cryptography;
using Path = System.IO.Path;

namespace M2Hub
{
    public partial class SelFileLayer : Window
    {
        # region 窗体生成
        // 下载列表items
        string xamlGridItem;
        /// <summary>
        /// Each xaml* string holds the serialized markup of one template control, captured in
        /// MainLoaded; parsing it again yields an independent copy with the same child order, so
        /// these stay null until the window has loaded and nothing may be cloned before then.
        /// </summary>
        string xamlDownItem;
        string xamlDownGrid;
        string xamlTbShow;
        // 版本库items
        string xamlBBItem;
        string xamlBBGrid;
        // 工具items
        string xamlToolsClone;
        string xamlLvDown;
        string xamlCanvasSel;
        /// <summary>
        /// Created in MainLoaded with this window; its token field is the only login state checked
        /// here, an empty token sends ShowGridLogin to the login panel, and LoginOutClick clears
        /// it.
        /// </summary>
        public GetUrlMes getUrlMes;
        /// <summary>
        /// The UserPath folder under the current directory; it holds data_cache.json, the cached
        /// login that ShowLoginLayer reads, and env.json, which ChangeConfig writes before a client
        /// starts.
        /// </summary>
        string previewPath;
        /// <summary>
        /// The working directory captured at load; devInfo.json, the legacy json files and
        /// tools\CreateSF.exe are all resolved against it, so a later change of the current
        /// directory does not move them.
        /// </summary>
        string root_path;
        /// <summary>
        /// Only one project-config window is kept: MenuOpenConfigClick, CreateProClick and
        /// SetProClick close the previous one before storing the new one here.
        /// </summary>
        Window createLayer;
        /// <summary>
        /// Same single-instance rule as createLayer, used by ChangeProNameClick for the rename
        /// window.
        /// </summary>
        Window changeProNameLayer;
        public SelFileLayer()
        {
            InitializeComponent();
            // The window title carries the application assembly's version, read at run time rather
            // than stored.
            this.Title = "quasaRio Ver " + System.Windows.Application.ResourceAssembly.GetName().Version.ToString();
        }
        /// <summary>
        /// Section name passed to Util.GetFolderPath and Util.SaveFolderPath for every setting this
        /// window keeps: acType, cbPaw, Password, username, phone, upliteShow and the login_ver_
        /// keys.
        /// </summary>
        public readonly string FolderName = "SelFileLayer";
        /// <summary>
        /// myBrush1 and sBrush1 mark the selected navigation item and myBrush2 and sBrush2 the
        /// others; WebPMLBD compares a Stroke with sBrush1 by reference, so selection must be set
        /// with these same instances, not equal new brushes.
        /// </summary>
        SolidColorBrush myBrush1 = new SolidColorBrush(Color.FromArgb(0xFF, 48, 49, 60));
        SolidColorBrush myBrush2 = new SolidColorBrush(Color.FromArgb(0xFF, 27, 29, 39));
        SolidColorBrush sBrush1 = new SolidColorBrush(Color.FromArgb(0xFF, 0, 0, 0));
        SolidColorBrush sBrush2 = new SolidColorBrush(Color.FromArgb(0xFF, 18, 20, 28));
        /// <summary>
        /// fBrush1 is the normal fill and fBrush2 the hover fill for buttons handled by
        /// InMouseLeave and InMouseEnter; OpenLogoutClick also uses fBrush2 to keep the account
        /// button lit while its popup is open.
        /// </summary>
        SolidColorBrush fBrush1 = new SolidColorBrush(Color.FromArgb(0xFF, 53, 56, 66));
        SolidColorBrush fBrush2 = new SolidColorBrush(Color.FromArgb(0xFF, 90, 90, 100));
        SolidColorBrush setBrush = new SolidColorBrush(Color.FromArgb(0xFF, 28, 30, 33));
        SolidColorBrush selBrush1 = new SolidColorBrush(Color.FromArgb(0xFF, 23, 25, 33)); //231921
        SolidColorBrush TextBlockColor = new SolidColorBrush(Color.FromArgb(0xFF, 200, 200, 200));
        /// <summary>
        /// The order matters here: templates are saved first because every builder parses them,
        /// AddProFunc is subscribed before any project registration can reply, and getUrlMes exists
        /// before LoadVersionInfo reaches ShowLoginLayer, which uses it.
        /// </summary>
        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            // XamlWriter.Save records the templates' current property values, so anything changed
            // on them before this point becomes part of every clone.
            xamlGridItem = XamlWriter.Save(gridItem);
            xamlDownItem = XamlWriter.Save(gridDownItem);
            xamlDownGrid = XamlWriter.Save(grid_down);
            xamlTbShow = XamlWriter.Save(tb_show);
            xamlBBGrid = XamlWriter.Save(grid_bb);
            xamlBBItem = XamlWriter.Save(gridBBItem);
            xamlToolsClone = XamlWriter.Save(toolsClone);
            xamlLvDown = XamlWriter.Save(lv_down);
            xamlCanvasSel = XamlWriter.Save(canvasSel);
            // Subscribed once here; each reply from a server-side project creation reaches
            // AddDefProRes, which adds the row and starts the next registration.
            AddProFunc += AddDefProRes;
            getUrlMes = new GetUrlMes(this);
            // previewPath and root_path are fixed from the current directory at this moment.
            previewPath = Path.Combine(Environment.CurrentDirectory, "UserPath");
            Util.CheckDir(previewPath);
            root_path = Environment.CurrentDirectory;
            // 初始化列表
            lv_pro.Items.Clear();
            // loadType 0 makes LoadVersionInfo call ShowLoginLayer once the version list is
            // parsed; because the method is async void, control returns at its first await, so
            // LoadDevVersion and the re-login check below start before the list arrives.
            LoadVersionInfo(0);
            LoadDevVersion();
            // 重新登录的版本号
            LoadRestartLogin();
        }
        #endregion

        #region 按钮连接
        /// <summary>
        /// 打开注册页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckRegistrClick(object sender, EventArgs e)
        {
            // Passing an address string to Process.Start lets the shell open it in the default
            // browser.
            Process.Start("https://register.example/register");
        }
        private void HelpClick(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://engine-doc.example/web/#/132/103011");
        }
        /// <summary>
        /// 刷新所有引擎版本
        /// </summary>
        private void RushMirVersion()
        {
            // cbItems is filled by LoadVersionInfo with the known version keys; when it is empty
            // no version list was parsed, so there is nothing to compare the rows against and they
            // are left as they are.
            if (this.cbItems.Count == 0)
            {
                return;
            }
            // Every row in lv_pro is a Grid whose Tag is its DevInfo, set in AddProItem;
            // InitGridVersion re-evaluates the outdated-engine marker for each one.
            foreach (Grid grid_item in this.lv_pro.Items)
            {
                DevInfo devInfo = grid_item.Tag as DevInfo;
                InitGridVersion(grid_item, devInfo);
            }
        }
        /// <summary>
        /// 更新登录名显示
        /// </summary>
        public void ShowLoginName()
        {
            // lb_logout_z shows only the first character of the user name; an empty name leaves it
            // as it was.
            lb_logout_name.Content = loginMes.username;
            if(loginMes.username.Length > 0)
            {
                lb_logout_z.Content = loginMes.username[0];
            }
        }
        /// <summary>
        /// 关闭时释放网页控件并退出进程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainClosing(object sender, CancelEventArgs e)
        {
            // The web view is disposed before Environment.Exit(0) ends the whole process, so
            // closing this window also ends every other window and any download still running.
            if (this.webView != null)
            {
                this.webView.Dispose();
                this.webView = null;
            }
            Environment.Exit(0);
        }
        #endregion

        #region 基本数据
        /// <summary>
        /// Restores a cached login: a readable cache with a token sets the token and asks the
        /// server for the project list, and a cache without a token builds the list from local
        /// files only. With no cache file nothing is loaded, and the list stays empty until a login
        /// succeeds.
        /// </summary>
        private void ShowLoginLayer()
        {
            // 判断登陆过没
            string data_path = System.IO.Path.Combine(previewPath, "data_cache.json");
            if (File.Exists(data_path))
            {
                try
                {
                    // Closed before the catch below deletes a file that cannot be read.
                    using (StreamReader streamReader = File.OpenText(data_path))
                    {
                        // A cache holding the JSON literal null deserializes to null;
                        // ShowLoginName then throws, and the catch below deletes the file, so a
                        // broken cache fails only once.
                        this.loginMes = JsonConvert.DeserializeObject<PosData>(streamReader.ReadToEnd());
                    }
                    // 显示用户名
                    ShowLoginName();
                    // A cached user name without a token still shows the name, but ReadProjectList
                    // gets null and works offline from devInfo.json.
                    if (!string.IsNullOrEmpty(this.loginMes.token))
                    {
                        this.getUrlMes.SetToken(this.loginMes.token);
                        this.getUrlMes.GetProList();
                    }
                    else
                    {
                        ReadProjectList(null);
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading or using the cache removes it, so the next start
                    // does not hit the same bad file.
                    File.Delete(data_path);
                }
            }
        }
        public Dictionary<int, DevInfo> projectDic;
        /// <summary>
        /// 刷新项目列表
        /// </summary>
        /// <returns></returns>
        public void ReadProjectList(Dictionary<int, ProJsonList> proJsonDic)
        {
            // Rebuilds lv_pro from scratch. With a null argument the rows come straight from
            // devInfo.json; with the server list (keyed by project id) local entries are kept only
            // when the server knows them, and they take its id, name and env. Server projects that
            // are not local are added, carrying over paths from legacy data when present.
            lv_pro.Items.Clear();
            this.projectDic = new Dictionary<int, DevInfo>();
            Util.CheckDir(Path.Combine(this.root_path, "UserPath"));
            // devInfo.json maps project id to DevInfo and is written by SaveProJson; its
            // enumeration order is the display order.
            string proPath = Path.Combine(this.root_path, "UserPath", "devInfo.json");
            Dictionary<int, DevInfo> new_projectDic = new Dictionary<int, DevInfo>();
            if (File.Exists(proPath))
            {
                StreamReader streamReader = File.OpenText(proPath);
                string json = streamReader.ReadToEnd();
                new_projectDic = JsonConvert.DeserializeObject<Dictionary<int, DevInfo>>(json);
                streamReader.Dispose();
                streamReader.Close();
            }
            else
            {
                // 查询旧的json
                CheckOldJson();
                // The file is missing, so CheckOldJson has looked for legacy data; newAddList then
                // holds legacy server folders that belong to no project and still exist.
                if (this.newAddList.Count > 0)
                {
                    // 登陆
                    if (proJsonDic == null)
                    {
                        // Registering legacy servers needs the server, so without a project list
                        // (not logged in) the login panel is shown and the list stays empty.
                        ShowGridLogin();
                        return;
                    }
                    // Starts the registration chain: AddNewMirPro sends one folder, AddDefProRes
                    // handles the reply and calls it again until newAddList is empty.
                    AddNewMirPro();
                }
            }
            if (proJsonDic == null)
            {
                this.projectDic = new_projectDic;
            }
            else
            {
                // Records which local keys were seen, so the second loop only creates entries for
                // server projects with no local record.
                Dictionary<int, bool> dic = new Dictionary<int, bool>();
                foreach (var item in new_projectDic)
                {
                    DevInfo devInfo = item.Value;
                    ProJsonList proJson;
                    if (proJsonDic.TryGetValue(item.Key, out proJson))
                    {
                        devInfo.projectId = proJson.projectId;
                        devInfo.projectName = proJson.projectName;
                        devInfo.env = proJson.env.ToString();
                        this.projectDic[devInfo.projectId] = devInfo;
                    }
                    dic[item.Key] = true;
                }
                foreach (var item in proJsonDic)
                {
                    if (!dic.ContainsKey(item.Key))
                    {
                        this.projectDic[item.Key] = new DevInfo(item.Value);
                        DevInfo devInfo;
                        // oldProjectDic is filled by CheckOldJson from legacy files, keyed by the
                        // old project id, so a project recreated on the server gets back its
                        // client path and engine details.
                        if (this.oldProjectDic.TryGetValue(item.Key, out devInfo))
                        {
                            DevInfo new_devInfo = this.projectDic[item.Key];
                            new_devInfo.devPath = devInfo.devPath;
                            new_devInfo.mirPath = devInfo.mirPath;
                            new_devInfo.mir_vname = devInfo.mir_vname;
                            new_devInfo.mir_version = devInfo.mir_version;
                            new_devInfo.mir_vshow = devInfo.mir_vshow;
                        }
                    }
                }
                // Taken before the loop below appends to newAddList, so a new chain starts only
                // when no legacy registration is already queued; if one is running, the appended
                // folders are picked up by that chain.
                bool startAddNewMir = this.newAddList.Count == 0 && this.addProjectDic.Count != 0;
                foreach (var item in this.addProjectDic)
                {
                    // Legacy servers tied to a project id the server does not know are queued to
                    // be registered as new projects.
                    if (!proJsonDic.ContainsKey(item.Key))
                    {
                        this.newAddList.Add(item.Value);
                    }
                }
                if (startAddNewMir)
                {
                    AddNewMirPro();
                }
            }
            // Rows are created in projectDic enumeration order, which the move handlers rely on
            // when they reorder both.
            foreach (var item in this.projectDic)
            {
                AddProItem(item.Value);
            }
            CheckGridUplite();
        }
        public void CheckGridUplite()
        {
            // Only with at least one project row does the database-update banner follow
            // DownloadHelper.JudgeUpdataLite; with no rows the banner keeps its current state.
            if(lv_pro.Items.Count > 0)
            {
                if (DownloadHelper.JudgeUpdataLite() > 0)
                {
                    grid_uplite.Visibility = Visibility.Visible;
                }
                else
                {
                    grid_uplite.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// 保存项目配置
        /// </summary>
        public void SaveProJson()
        {
            // FileMode.Create truncates the file, so the whole projectDic replaces the file in its
            // current enumeration order; the int keys become JSON property names that
            // ReadProjectList parses back into ints.
            string proPath = Path.Combine(this.root_path, "UserPath", "devInfo.json");
            string json = JsonConvert.SerializeObject(this.projectDic, Formatting.Indented);
            FileStream fileStream = new FileStream(proPath, FileMode.Create);
            StreamWriter sw = new StreamWriter(fileStream);
            sw.WriteLine(json);
            sw.Close();
            fileStream.Close();
        }
        /// <summary>
        /// 添加项目列表
        /// </summary>
        public void AddProItem(DevInfo devInfo)
        {
            // Clones the row template. Its child indexes are fixed: [1] folder area, [2] name
            // label, [3] menu button, [4] client/server/tools buttons, [5] settings button and [6]
            // engine version panel; every Init* method depends on that layout.
            Grid gridItem = XamlReader.Parse(xamlGridItem) as Grid;
            gridItem.Margin = new Thickness(10, 0, 0, 0);
            gridItem.Visibility = Visibility.Visible;
            gridItem.Tag = devInfo;
            // InitItemSize gives the new row the current list width minus 45, since rows added
            // after the last SizeChanged would otherwise keep the template width.
            InitItemSize(gridItem);
            this.lv_pro.Items.Add(gridItem);
            Label labelShowPro = gridItem.Children[2] as Label;
            // A single underscore in Label content marks an access key and is hidden, so each one
            // is doubled to show literally; the same replacement appears wherever paths or names
            // go into labels and menu headers.
            labelShowPro.Content = devInfo.projectName.Replace("_", "__");
            // 各个按钮的点击
            Grid grid_dianClick = gridItem.Children[3] as Grid;
            // Left-clicking the menu button opens the same context menu that AddProContextMenu
            // attaches to it.
            grid_dianClick.Tag = gridItem;
            grid_dianClick.MouseLeftButtonUp += GridDianClick;
            grid_dianClick.MouseLeave += InMouseLeave2;
            grid_dianClick.MouseEnter += InMouseEnter2;
            InitGridOpenDir(gridItem, devInfo);
            InitGridMesLayer(gridItem, devInfo);
            InitGridVersion(gridItem, devInfo);
            AddProContextMenu(gridItem);
        }
        public void RushProItem(DevInfo devInfo, Grid grid)
        {
            // Refreshes an existing row after its DevInfo changed; unlike AddProItem it leaves the
            // name label and the width alone.
            InitGridOpenDir(grid, devInfo);
            InitGridMesLayer(grid, devInfo);
            InitGridVersion(grid, devInfo);
            AddProContextMenu(grid);
        }
        /// <summary>
        /// 左上角布局初始化
        /// </summary>
        private void InitGridOpenDir(Grid grid, DevInfo devInfo)
        {
            // Builds the folder-area menu: the rename entry is always present, and the server and
            // client folder entries appear only if those folders exist when the menu is built.
            Grid gridOpenDir = grid.Children[1] as Grid;
            // RushProItem runs this again on the same row: -= keeps a single click handler.
            gridOpenDir.MouseLeftButtonUp -= GridOpenDirClick;
            gridOpenDir.MouseLeftButtonUp += GridOpenDirClick;
            ContextMenu contextMenu = new ContextMenu();
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "修改项目名";
            menuItem.Tag = grid;
            menuItem.Click += ChangeProNameClick;
            contextMenu.Items.Add(menuItem);
            if (Directory.Exists(devInfo.mirPath))
            {
                MenuItem menuItem_mirpath = new MenuItem();
                menuItem_mirpath.Header = "服务端:" + devInfo.mirPath.Replace("_", "__");
                // The handler reads devInfo.mirPath when clicked, so it opens the current path
                // even if the header still shows an older one until the row is refreshed.
                menuItem_mirpath.Click += (sender, e) =>
                {
                    // 打开目录
                    Util.OpenSelPath(devInfo.mirPath);
                };
                contextMenu.Items.Add(menuItem_mirpath);
            }
            if (Directory.Exists(devInfo.devPath))
            {
                MenuItem menuItem_devpath = new MenuItem();
                menuItem_devpath.Header = "客户端:" + devInfo.devPath.Replace("_", "__");
                menuItem_devpath.Click += (sender, e) =>
                {
                    // 打开目录
                    Util.OpenSelPath(devInfo.devPath);
                };
                contextMenu.Items.Add(menuItem_devpath);
            }
            if (contextMenu.Items.Count > 0)
            {
                gridOpenDir.ContextMenu = contextMenu;
            }
        }
        /// <summary>
        /// 右上角3个入口
        /// </summary>
        private void InitGridMesLayer(Grid grid, DevInfo devInfo)
        {
            // Shows the client, server and tools buttons right to left. Thickness is a struct, so
            // each visible button receives a copy of the running margin, which then moves 70
            // further left: with all three visible the right margins are 60, 130 and 200, and with
            // only the server visible it is 60.
            Grid grid_mir = grid.Children[6] as Grid;
            Label labelShowMir = grid_mir.Children[0] as Label;
            Label labelVMir = grid_mir.Children[1] as Label;
            labelVMir.Content = devInfo.mir_vshow.Replace("_", "__");
            // This only matters when the server folder is missing; the server check below sets the
            // label's visibility either way.
            if (string.IsNullOrEmpty(devInfo.mir_vname))
            {
                labelShowMir.Visibility = Visibility.Collapsed;
            }
            Grid grid_clientLayer = grid.Children[4] as Grid;
            Thickness thickness_clientLayer = new Thickness(0, 15, 60, 0);
            bool showVersionInfo = false;
            Grid grid_client = grid_clientLayer.Children[0] as Grid;
            if (Directory.Exists(devInfo.devPath))
            {
                grid_client.Visibility = Visibility.Visible;
                grid_client.Tag = devInfo;
                // Removing the handler before adding it keeps a single launch handler when
                // RushProItem rebuilds the same row.
                grid_client.MouseLeftButtonUp -= Grid_MouseLeftButtonUp;
                grid_client.MouseLeftButtonUp += Grid_MouseLeftButtonUp;
                grid_client.MouseLeave += InMouseLeave;
                grid_client.MouseEnter += InMouseEnter;
                grid_client.Margin = thickness_clientLayer;
                thickness_clientLayer.Right += 70;
                showVersionInfo = true;
                AddDevContextMenu(grid_client, devInfo);
            }
            else
            {
                grid_client.Visibility = Visibility.Collapsed;
            }
            Grid grid_mirserver = grid_clientLayer.Children[1] as Grid;
            if (Directory.Exists(devInfo.mirPath))
            {
                grid_mirserver.Visibility = Visibility.Visible;
                grid_mirserver.Tag = devInfo;
                grid_mirserver.MouseLeftButtonUp -= StartM2Click;
                grid_mirserver.MouseLeftButtonUp += StartM2Click;
                grid_mirserver.MouseLeave += InMouseLeave;
                grid_mirserver.MouseEnter += InMouseEnter;
                grid_mirserver.Margin = thickness_clientLayer;
                thickness_clientLayer.Right += 70;
                showVersionInfo = true;
                labelShowMir.Visibility = Visibility.Visible;
                labelVMir.Visibility = Visibility.Visible;
                AddMirContextMenu(grid_mirserver, devInfo);
            }
            else
            {
                grid_mirserver.Visibility = Visibility.Collapsed;
                labelShowMir.Visibility = Visibility.Collapsed;
                labelVMir.Visibility = Visibility.Collapsed;
            }
            Grid grid_Tools = grid_clientLayer.Children[2] as Grid;
            // The tools button depends on the client button because the tools live in a folder
            // under devPath.
            if (grid_client.Visibility == Visibility.Visible)
            {
                grid_Tools.Visibility = Visibility.Visible;
                grid_Tools.Tag = devInfo;
                grid_Tools.MouseLeftButtonUp -= GridOpenTool;
                grid_Tools.MouseLeftButtonUp += GridOpenTool;
                grid_Tools.MouseLeave += InMouseLeave;
                grid_Tools.MouseEnter += InMouseEnter;
                grid_Tools.Margin = thickness_clientLayer;
                thickness_clientLayer.Right += 70;
                AddToolContextMenu(grid_Tools, devInfo);
            }
            else
            {
                grid_Tools.Visibility = Visibility.Collapsed;
            }
            Grid grid_set = grid.Children[5] as Grid;
            // The settings button appears only when neither folder exists, which is the case for a
            // project that has not been set up yet; SetProClick gets the row through its Tag.
            if (!showVersionInfo)
            {
                grid_set.Visibility = Visibility.Visible;
                grid_set.Tag = grid;
                grid_set.MouseLeftButtonUp -= SetProClick;
                grid_set.MouseLeftButtonUp += SetProClick;
                grid_set.MouseLeave += InMouseLeave;
                grid_set.MouseEnter += InMouseEnter;
            }
            else
            {
                grid_set.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 客户端菜单
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="devInfo"></param>
        private void AddDevContextMenu(Grid parent, DevInfo devInfo)
        {
            // Assigning ContextMenu replaces any earlier menu, so refreshing a row does not stack
            // menus; the handler uses the captured devInfo, not the item's Tag.
            ContextMenu contextMenu = new ContextMenu();
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "打开客户端目录";
            menuItem.Tag = parent.Tag;
            menuItem.Click += (sender, e) =>
            {
                Util.OpenSelPath(devInfo.devPath);
            };
            contextMenu.Items.Add(menuItem);
            parent.ContextMenu = contextMenu;
        }
        /// <summary>
        /// 服务端菜单
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="devInfo"></param>
        private void AddMirContextMenu(Grid parent, DevInfo devInfo)
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "打开引擎目录";
            menuItem.Tag = parent.Tag;
            menuItem.Click += (sender, e) =>
            {
                Util.OpenSelPath(devInfo.mirPath);
            };
            contextMenu.Items.Add(menuItem);
            parent.ContextMenu = contextMenu;
        }
        /// <summary>
        /// 工具菜单
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="devInfo"></param>
        private void AddToolContextMenu(Grid parent, DevInfo devInfo)
        {
            // The tools folder is a fixed subfolder of devPath, the same one DownDefTools
            // downloads into, so until the first download this entry only shows a notice.
            ContextMenu contextMenu = new ContextMenu();
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "打开工具目录";
            menuItem.Tag = parent.Tag;
            menuItem.Click += (sender, e) =>
            {
                var toolsPath = Path.Combine(devInfo.devPath, "热血江湖工具");
                if (!Directory.Exists(toolsPath))
                {
                    MessageBox.Show("工具未下载", "提示");
                    return;
                }
                Util.OpenSelPath(toolsPath);
            };
            contextMenu.Items.Add(menuItem);
            parent.ContextMenu = contextMenu;
        }
        /// <summary>
        /// 项目菜单(右键菜单)
        /// </summary>
        /// <param name="parent"></param>
        private void AddProContextMenu(Grid parent)
        {
            // Attaches two menus: the full action menu goes on the menu button (child 3), and the
            // row itself gets the ordering menu. WPF opens the menu of the nearest element that
            // has one, so right-clicking the button shows the action menu and right-clicking
            // elsewhere on the row shows the ordering menu.
            Grid grid_all = parent.Children[3] as Grid;
            DevInfo devInfo = parent.Tag as DevInfo;
            ContextMenu contextMenu_main = new ContextMenu();
            MenuItem menuItem_open = new MenuItem();
            menuItem_open.Header = "项目配置";
            menuItem_open.Foreground = new SolidColorBrush(Color.FromRgb(60, 159, 0));
            menuItem_open.Tag = parent;
            menuItem_open.Click += MenuOpenConfigClick;
            contextMenu_main.Items.Add(menuItem_open);
            // Server-list and download-address entries need an existing client folder; the
            // download-address entry also requires a login first.
            if (Directory.Exists(devInfo.devPath))
            {
                MenuItem menuItem_item = new MenuItem();
                menuItem_item.Header = "区服列表";
                menuItem_item.Tag = parent.Tag;
                menuItem_item.Click += Set_MouseLeftButtonUp;
                contextMenu_main.Items.Add(menuItem_item);
                MenuItem menuItem_clientResources = new MenuItem();
                menuItem_clientResources.Header = "修改资源下载地址";
                menuItem_clientResources.Tag = parent.Tag;
                menuItem_clientResources.Click += (sender, e) =>
                {
                    if (ShowGridLogin())
                    {
                        return;
                    }
                    ChangeGmRes changeGmRes = new ChangeGmRes(this, devInfo);
                    changeGmRes.Show();
                    SetWindowOwner(changeGmRes);
                };
                contextMenu_main.Items.Add(menuItem_clientResources);
            }
            if (Directory.Exists(devInfo.mirPath))
            {
                MenuItem menuItem_updata = new MenuItem();
                menuItem_updata.Header = "原地更新引擎";
                // The engine panel's Tag is set here so that UpdateMirClick, which only receives
                // the panel, can read the DevInfo from it.
                Grid grid_mir = parent.Children[6] as Grid;
                grid_mir.Tag = devInfo;
                menuItem_updata.Tag = grid_mir;
                menuItem_updata.Click += UpdateMirClick;
                contextMenu_main.Items.Add(menuItem_updata);
                MenuItem menuItem_updataVersion = new MenuItem();
                menuItem_updataVersion.Header = "更换引擎版本";
                menuItem_updataVersion.Foreground = new SolidColorBrush(Color.FromRgb(168, 76, 0));
                // The version-switch entry carries the whole row, because ChangeMirVersionClick
                // reads the DevInfo from the row's Tag.
                menuItem_updataVersion.Tag = parent;
                menuItem_updataVersion.Click += ChangeMirVersionClick;
                contextMenu_main.Items.Add(menuItem_updataVersion);
                MenuItem menuItem_mirConfig = new MenuItem();
                menuItem_mirConfig.Header = "修改IP端口";
                menuItem_mirConfig.Tag = parent.Tag;
                menuItem_mirConfig.Click += (sender, e) =>
                {
                    MirConfigLayer mirConfigLayer = new MirConfigLayer(this, devInfo);
                    mirConfigLayer.Show();
                    SetWindowOwner(mirConfigLayer);
                };
                contextMenu_main.Items.Add(menuItem_mirConfig);
            }
            MenuItem menuItem_remove = new MenuItem();
            menuItem_remove.Header = "移除项目";
            // Remove entries carry the DevInfo itself, which is what MenuRemoveDirClick expects.
            menuItem_remove.Tag = parent.Tag;
            menuItem_remove.Foreground = new SolidColorBrush(Color.FromRgb(200, 0, 0));
            menuItem_remove.Click += MenuRemoveDirClick;
            contextMenu_main.Items.Add(menuItem_remove);
            grid_all.ContextMenu = contextMenu_main;

            // 初始化各项目排序的菜单
            ContextMenu contextMenu_edit = new ContextMenu();
            MenuItem menuItem_open1 = new MenuItem();
            menuItem_open1.Header = "项目配置";
            menuItem_open1.Foreground = new SolidColorBrush(Color.FromRgb(60, 159, 0));
            menuItem_open1.Tag = parent;
            menuItem_open1.Click += MenuOpenConfigClick;
            contextMenu_edit.Items.Add(menuItem_open1);
            MenuItem menuItem_msup = new MenuItem();
            menuItem_msup.Header = "移动置顶";
            menuItem_msup.Tag = parent;
            menuItem_msup.Click += MoveClickSUp;
            contextMenu_edit.Items.Add(menuItem_msup);
            MenuItem menuItem_mup = new MenuItem();
            menuItem_mup.Header = "移动向上";
            menuItem_mup.Tag = parent;
            menuItem_mup.Click += MoveClickUp;
            contextMenu_edit.Items.Add(menuItem_mup);
            MenuItem menuItem_mdown = new MenuItem();
            menuItem_mdown.Header = "移动向下";
            menuItem_mdown.Tag = parent;
            menuItem_mdown.Click += MoveClickDowm;
            contextMenu_edit.Items.Add(menuItem_mdown);
            MenuItem menuItem_msdown = new MenuItem();
            menuItem_msdown.Header = "移动置底";
            menuItem_msdown.Tag = parent;
            menuItem_msdown.Click += MoveClickSDowm;
            contextMenu_edit.Items.Add(menuItem_msdown);
            MenuItem menuItem_remove2 = new MenuItem();
            menuItem_remove2.Header = "移除项目";
            menuItem_remove2.Tag = parent.Tag;
            menuItem_remove2.Foreground = new SolidColorBrush(Color.FromRgb(200, 0, 0));
            menuItem_remove2.Click += MenuRemoveDirClick;
            contextMenu_edit.Items.Add(menuItem_remove2);
            parent.ContextMenu = contextMenu_edit;
        }
        /// <summary>
        /// 初始化引擎版本显示
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="devInfo"></param>
        private void InitGridVersion(Grid grid, DevInfo devInfo)
        {
            // Shows the outdated marker when the local mir_version differs from the version list's
            // entry for mir_vshow. With no matching entry the target is "1": a row at version "3"
            // whose list entry says "4" is flagged, and while no list is loaded every row not at
            // "1" is flagged.
            Grid grid_mir = grid.Children[6] as Grid;
            Grid grid_img = grid_mir.Children[2] as Grid;
            grid_img.Visibility = Visibility.Collapsed;
            // Rows without a version key or without a server folder keep the marker hidden.
            if (string.IsNullOrEmpty(devInfo.mir_vshow))
            {
                return;
            }
            if (!Directory.Exists(devInfo.mirPath))
            {
                return;
            }
            grid_mir.Tag = devInfo;
            string mirVersion = "1";
            VersionInfo versionInfo;
            if (this.mirInfoDic.TryGetValue(devInfo.mir_vshow, out versionInfo))
            {
                mirVersion = versionInfo.mir_version;
            }
            if (devInfo.mir_version != mirVersion)
            {
                Label label_mir_uptime = grid_mir.Children[4] as Label;
                label_mir_uptime.Visibility = Visibility.Collapsed;
                ContextMenu contextMenu_img = new ContextMenu();
                MenuItem menuItem_updataG2 = new MenuItem();
                grid_img.Visibility = Visibility.Visible;
                string mir_vname = devInfo.mir_vname;
                Match m = new Regex(@"([\d\.]+)", RegexOptions.IgnoreCase).Match(mir_vname);
                var versionNumber = m.Groups[1].Value;
                if (!string.IsNullOrEmpty(versionNumber))
                {
                    mir_vname = versionNumber;
                }
                // The header includes the list's update time only when an entry was found;
                // otherwise the menu item has no text.
                if (versionInfo != null)
                {
                    menuItem_updataG2.Header = "更新时间：" + versionInfo.uptime + " 点击更新";
                }
                menuItem_updataG2.Tag = grid_mir;
                menuItem_updataG2.Click += UpdateMirClick;
                contextMenu_img.Items.Add(menuItem_updataG2);
                grid_img.ContextMenu = contextMenu_img;
                // A left click on the marker opens the same update menu that a right click would.
                grid_img.PreviewMouseLeftButtonDown += (object sender, MouseButtonEventArgs e) =>
                {
                    // 打开右键菜单
                    grid_img.ContextMenu.IsOpen = true;
                };
            }
        }
        #endregion

        #region 项目菜单
        // 打开项目配置
        private void MenuOpenConfigClick(object sender, RoutedEventArgs e)
        {
            // Handled stops the click from also reaching elements higher in the tree; the menu
            // item's Tag is the row, whose Tag is the DevInfo.
            e.Handled = true;
            MenuItem menuItem = sender as MenuItem;
            Grid grid_main = menuItem.Tag as Grid;
            DevInfo devInfo = grid_main.Tag as DevInfo;
            if (this.createLayer != null)
            {
                this.createLayer.Close();
            }
            // An existing project is passed with its row so the config window can update it;
            // CreateProClick passes nulls to create a new one.
            this.createLayer = new CreateDev(this, devInfo, grid_main);
            this.createLayer.Show();
            SetWindowOwner(this.createLayer);
        }
        /// <summary>
        /// 修改项目名称
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeProNameClick(object sender, RoutedEventArgs e)
        {
            // Renaming requires a login; the name label is passed so the rename window can change
            // the displayed text.
            if (ShowGridLogin())
            {
                return;
            }
            MenuItem menuItem = sender as MenuItem;
            Grid grid_main = menuItem.Tag as Grid;
            DevInfo devInfo = grid_main.Tag as DevInfo;
            Label labelShowPro = grid_main.Children[2] as Label;
            if (this.changeProNameLayer != null)
            {
                this.changeProNameLayer.Close();
            }
            this.changeProNameLayer = new ChangeProNameLayer(this, devInfo, labelShowPro);
            this.changeProNameLayer.Show();
            SetWindowOwner(this.changeProNameLayer);
        }
        /// <summary>
        /// 删除项目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuRemoveDirClick(object sender, RoutedEventArgs e)
        {
            // Removal also removes the project from the account, hence the confirmation;
            // getUrlMes.DelProlist performs it, and this handler does not touch the row.
            if (ShowGridLogin())
            {
                return;
            }
            MessageBoxResult result = MessageBox.Show("是否移除项目?\r\n移除操作会移除该账号内对应项目!", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
            {
                return;
            }
            MenuItem menuItem = sender as MenuItem;
            DevInfo devInfo = menuItem.Tag as DevInfo;
            this.getUrlMes.DelProlist(devInfo);
        }
        #endregion

        #region 点击开启事件
        /// <summary>
        /// The client's config is written first, and ChangeConfig waits for its generator process
        /// to exit, so the files are in place before DownloadHelper.StartUpdataClient runs.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Grid grid_client = sender as Grid;
            DevInfo devInfo = grid_client.Tag as DevInfo;
            // 修改配置文件
            ChangeConfig(devInfo, devInfo.devPath);
            // 启动客户端
            DownloadHelper.StartUpdataClient(this, devInfo);
        }
        /// <summary>
        /// 启动客户端
        /// </summary>
        /// <param name="devInfo"></param>
        public void StartClient(DevInfo devInfo)
        {
            // Starts the client executable in devPath through the shell; if it is missing the user
            // is told the full path instead.
            string exePath = System.IO.Path.Combine(devInfo.devPath, "client_rj.exe");
            if (!System.IO.File.Exists(exePath))
            {
                MessageBox.Show("未找到 " + exePath, "提示");
                return;
            }
            Util.OpenSelPath(exePath);
        }
        /// <summary>
        /// Handled keeps the click from reaching the row; tools are opened or downloaded first by
        /// DownDefTools, using the button's grid as the busy indicator.
        /// </summary>
        private void GridOpenTool(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Grid grid_client = sender as Grid;
            DevInfo devInfo = grid_client.Tag as DevInfo;
            DownDefTools(devInfo, grid_client);
        }
        /// <summary>
        /// 点击 弹出项目菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridDianClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the action menu on a left click; AddProContextMenu always sets this menu, so
            // rows built here always have one.
            Grid grid_dianClick = sender as Grid;
            grid_dianClick.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// 点击 打开目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridOpenDirClick(object sender, MouseButtonEventArgs e)
        {
            // Also opens on a left click, but checks for null because only InitGridOpenDir assigns
            // this menu.
            Grid grid_dianClick = sender as Grid;
            if (grid_dianClick.ContextMenu == null)
            {
                return;
            }
            grid_dianClick.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// 点击 添加项目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateProClick(object sender, MouseButtonEventArgs e)
        {
            // Creating a project needs a login and fewer than 30 rows; the count includes every
            // row in lv_pro.
            if (ShowGridLogin())
            {
                return;
            }
            if (this.lv_pro.Items.Count >= 30)
            {
                MessageBox.Show("新建项目已达最大数量", "提示");
                return;
            }
            if (this.createLayer != null)
            {
                this.createLayer.Close();
            }
            this.createLayer = new CreateDev(this, null, null);
            this.createLayer.Show();
            SetWindowOwner(this.createLayer);
        }
        /// <summary>
        /// 设置项目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetProClick(object sender, MouseButtonEventArgs e)
        {
            // The settings button's Tag is the row (set in InitGridMesLayer), whose Tag is the
            // DevInfo.
            e.Handled = true;
            Grid parent_grid = sender as Grid;
            Grid grid_main = parent_grid.Tag as Grid;
            DevInfo devInfo = grid_main.Tag as DevInfo;
            if (this.createLayer != null)
            {
                this.createLayer.Close();
            }
            this.createLayer = new CreateDev(this, devInfo, grid_main);
            this.createLayer.Show();
            SetWindowOwner(this.createLayer);
        }
        /// <summary>
        /// Starts the database download automatically on a first run only: no project rows, banner
        /// not yet shown, no database executable and an update reported. The short delay lets the
        /// caller finish first, and UpdateLiteClick uses neither of its arguments, so nulls are
        /// passed.
        /// </summary>
        private async void DownSql()
        {
            await Task.Delay(10);
            if(this.lv_pro.Items.Count > 0)
            {
                return;
            }
            if (this.grid_uplite.Visibility == Visibility.Visible)
            {
                return;
            }
            string sqlExePath = System.IO.Path.Combine(Environment.CurrentDirectory, "tools\\数据库\\JMySql.exe");
            if (File.Exists(sqlExePath))
            {
                return;
            }
            if (DownloadHelper.JudgeUpdataLite() > 0)
            {
                grid_uplite.Visibility = Visibility.Visible;
                UpdateLiteClick(null, null);
            }
        }
        /// <summary>
        /// 设置区服列表
        /// </summary>
        private void Set_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // The server-list window needs the client version list from LoadDevVersion; an empty
            // list means the fetch failed or has not finished.
            e.Handled = true;
            if (ShowGridLogin())
            {
                return;
            }
            if (this.devVersionList.Count == 0)
            {
                MessageBox.Show("未找到客户端版本号", "错误");
                return;
            }
            MenuItem menuItem = sender as MenuItem;
            DevInfo devInfo = menuItem.Tag as DevInfo;
            ModelListLayer modelListLayer = new ModelListLayer(this, devInfo);
            modelListLayer.Show();
            SetWindowOwner(modelListLayer);
        }
        #endregion
        #region 服务端更新
        private void UpdateMirClick(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag is the engine panel, whose Tag AddProContextMenu or
            // InitGridVersion set to the DevInfo.
            if (MessageBox.Show("是否更新引擎?", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            MenuItem menuItem = sender as MenuItem;
            Grid grid_mir = menuItem.Tag as Grid;
            UpdateNewMir(grid_mir);
        }
        /// <summary>
        /// 更新服务端
        /// </summary>
        /// <param name="grid_mir"></param>
        private void UpdateNewMir(Grid grid_mir)
        {
            // Missing version fields fall back to defVersionInfo, the first entry of the version
            // list, and so does a key the list does not know. The lookup can then fail only if the
            // default itself is missing, for example an empty VersionInfo when no list was
            // fetched.
            VersionInfo versionInfo;
            DevInfo devInfo = grid_mir.Tag as DevInfo;
            Grid grid_img = grid_mir.Children[2] as Grid;
            ProgressBar progressBar = grid_mir.Children[3] as ProgressBar;
            Label label_uptime = grid_mir.Children[4] as Label;
            // 初始化没有版本时使用默认版本
            if (devInfo.mir_vname == null || string.IsNullOrEmpty(devInfo.mir_vname))
            {
                devInfo.mir_vname = this.defVersionInfo.mir_name;
            }
            if (devInfo.mir_vshow == null || string.IsNullOrEmpty(devInfo.mir_vshow))
            {
                devInfo.mir_vshow = this.defVersionInfo.v_mir;
            }
            if (!this.mirInfoDic.ContainsKey(devInfo.mir_vshow))
            {
                devInfo.mir_vshow = this.defVersionInfo.v_mir;
            }
            if (!this.mirInfoDic.TryGetValue(devInfo.mir_vshow, out versionInfo))
            {
                MessageBox.Show("版本号错误!", "提示");
                return;
            }
            // 判断一下目录是否占用
            string gameCenterExe = System.IO.Path.Combine(devInfo.mirPath, "GameCenter.exe");
            // Each of these files must be closable for writing, because CopyMirPro overwrites the
            // server folder in place.
            if (IsOccupied(gameCenterExe))
            {
                MessageBox.Show("文件占用\r\n请关闭" + gameCenterExe, "提示");
                return;
            }
            string chmPath = System.IO.Path.Combine(devInfo.mirPath, "996M2引擎帮助文档.chm");
            if (IsOccupied(chmPath))
            {
                MessageBox.Show("文件占用\r\n请关闭" + chmPath, "提示");
                return;
            }
            string newChmPath = System.IO.Path.Combine(devInfo.mirPath, "新996M2引擎帮助文档.chm");
            if (IsOccupied(newChmPath))
            {
                MessageBox.Show("文件占用\r\n请关闭" + newChmPath, "提示");
                return;
            }

            // 遮盖
            grid_img.Visibility = Visibility.Collapsed;
            // grid_layout covers the window while the update runs; isUpdateMir stays true until
            // CopyMirPro succeeds or DownZip reports a failure.
            progressBar.Visibility = Visibility.Visible;
            this.grid_layout.Visibility = Visibility.Visible;
            label_uptime.Visibility = Visibility.Visible;
            label_uptime.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 0));
            label_uptime.Content = "更新中...";
            this.isUpdateMir = true;
            // The DevInfo takes the new version details before any download; devInfo.json is
            // rewritten only when SaveProJson runs, which CopyMirPro does after a successful copy.
            devInfo.mir_version = versionInfo.mir_version;
            devInfo.mir_vshow = versionInfo.v_mir;
            devInfo.mir_vname = versionInfo.mir_name;
            string mirServerPath = System.IO.Path.Combine(Environment.CurrentDirectory, "tools\\服务端");
            // Each engine version gets its own cache folder under tools, named by mir_name, so
            // several projects on the same version can share one download.
            string mirServerFile = System.IO.Path.Combine(mirServerPath, devInfo.mir_vname);
            Action startUpdataMir = () =>
            {
                // The package is addressed by the engine name under Util.rjUrl, and the zip goes
                // into the shared cache folder, beside the folder it unpacks into.
                string mirServerUrl = Util.rjUrl + "热血江湖服务端/" + devInfo.mir_vname + ".zip";
                string mirServerZip = devInfo.mir_vname + ".zip";
                string mirServerZipPath = System.IO.Path.Combine(mirServerPath, mirServerZip);
                this.DownZip(mirServerUrl, mirServerZipPath, mirServerFile, progressBar, grid_mir, versionInfo.mir_version);
            };
            string newVersionPath = System.IO.Path.Combine(mirServerFile, "mir_version.txt");
            // mir_version.txt marks a finished extraction; when it matches the version list, the
            // cached files are copied directly and nothing is downloaded.
            if (File.Exists(newVersionPath))
            {
                // DownZip writes the marker with WriteLine, so the trailing CRLF is removed before
                // comparing; for example "12\r\n" becomes "12".
                string versionFirst = File.ReadAllText(newVersionPath, Encoding.Default).Replace("\r\n", "");
                if (versionInfo.mir_version == versionFirst)
                {
                    progressBar.Minimum = 0;
                    progressBar.Maximum = 100;
                    progressBar.Value = 100;
                    this.CopyMirPro(mirServerFile, grid_mir);
                }
                else
                {
                    startUpdataMir();
                }
            }
            else
            {
                startUpdataMir();
            }
        }
        /// <summary>
        /// 粘贴zip包
        /// </summary>
        /// <param name="zipUrl"></param>
        /// <param name="zipFile"></param>
        /// <param name="temp_path"></param>
        /// <param name="progressbar"></param>
        /// <param name="grid"></param>
        private void DownZip(string zipUrl, string zipFile, string temp_path, ProgressBar progressbar, Grid grid, string write_version)
        {
            // Runs in three stages: an asynchronous download with progress, unzipping on a
            // BackgroundWorker, then on the UI thread the version marker is written and CopyMirPro
            // is called. Any failure goes through UpdateFailed, which restores the UI and clears
            // isUpdateMir.
            Util.CheckDir(temp_path);
            void UpdateFailed(string message)
            {
                MessageBox.Show(message, "错误");
                (grid.Children[4] as Label).Content = "更新失败";
                progressbar.Visibility = Visibility.Collapsed;
                this.grid_layout.Visibility = Visibility.Collapsed;
                this.isUpdateMir = false;
            }
            WebClient webClient = new WebClient();
            // WebClient raises these events on the thread that started the download, here the UI
            // thread, so the handlers may update controls directly.
            webClient.DownloadFileCompleted += delegate (object sender, AsyncCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    UpdateFailed(zipUrl + "下载失败!");
                    return;
                }
                // A new worker per download is never busy, so RunWorkerAsync always starts; only
                // the unzip runs off the UI thread.
                BackgroundWorker backgroundWorker1 = new BackgroundWorker();
                backgroundWorker1.WorkerReportsProgress = true;
                backgroundWorker1.WorkerSupportsCancellation = true;
                backgroundWorker1.DoWork += (object s, DoWorkEventArgs args) =>
                {
                    args.Result = DownloadHelper.DecompressionZip(zipFile, temp_path);
                };
                backgroundWorker1.RunWorkerCompleted += (object x, RunWorkerCompletedEventArgs args) =>
                {
                    if (!(bool)args.Result)
                    {
                        UpdateFailed(zipFile + "解压失败!");
                        return;
                    }
                    // The marker is written only after a successful unzip, so a partial extraction
                    // never matches UpdateNewMir's cache check.
                    string versionPathNew = System.IO.Path.Combine(temp_path, "mir_version.txt");
                    FileStream fileStreamNew = new FileStream(versionPathNew, FileMode.Create);
                    StreamWriter swNew = new StreamWriter(fileStreamNew, new UTF8Encoding(false));
                    swNew.WriteLine(write_version);
                    swNew.Close();
                    fileStreamNew.Close();
                    this.CopyMirPro(temp_path, grid);
                };
                if (!backgroundWorker1.IsBusy)
                {
                    backgroundWorker1.RunWorkerAsync();
                }
            };
            webClient.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs e) =>
            {
                progressbar.Minimum = 0;
                // The bar's range is in bytes; the int casts hold sizes up to int.MaxValue, about
                // 2 GB.
                progressbar.Maximum = (int)e.TotalBytesToReceive;
                progressbar.Value = (int)e.BytesReceived;
            };
            webClient.DownloadFileAsync(new Uri(zipUrl + Util.GetDateStr()), zipFile);
        }
        /// <summary>
        /// 覆盖服务端
        /// </summary>
        /// <param name="temp_path"></param>
        /// <param name="grid"></param>
        private async void CopyMirPro(string temp_path, Grid grid)
        {
            // The short await lets the caller return before the copy loop, which then runs on the
            // UI thread because the await resumes there.
            await Task.Delay(10);
            Label label_uptime = grid.Children[4] as Label;
            ProgressBar progressBar = grid.Children[3] as ProgressBar;
            try
            {
                var devInfo = grid.Tag as DevInfo;
                string[] files = Directory.GetFiles(temp_path, "*.*", SearchOption.AllDirectories);
                foreach (string filePath in files)
                {
                    // Maps each cached file to the same relative path under mirPath, for example
                    // <cache>\a\b.dll to <mirPath>\a\b.dll; mir_version.txt is copied too, and
                    // existing files are overwritten.
                    var new_file = filePath.Replace(temp_path, devInfo.mirPath);
                    Util.CheckDir(System.IO.Path.GetDirectoryName(new_file));
                    File.Copy(filePath, new_file, true);
                }
                label_uptime.Foreground = new SolidColorBrush(Color.FromRgb(0, 255, 35));
                label_uptime.Content = "更新完成";
                this.isUpdateMir = false;
                // Saves the version fields that UpdateNewMir set on the DevInfo.
                SaveProJson();
            }
            catch (UnauthorizedAccessException e)
            {
                MessageBox.Show("工具不要在桌面或文档目录内启动\r\n没有足够的权限访问文件：" + e.Message);
            }
            catch (Exception e)
            {
                label_uptime.Foreground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                label_uptime.Content = "更新失败";
                MessageBox.Show(e.ToString(), "错误");
            }
            // Runs after success and after either failure, so the progress bar and overlay are
            // always removed.
            progressBar.Visibility = Visibility.Collapsed;
            this.grid_layout.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 切换引擎版本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeMirVersionClick(object sender, RoutedEventArgs e)
        {
            // Tag is the whole row, so the DevInfo comes from the row's Tag.
            e.Handled = true;
            MenuItem menuItem = sender as MenuItem;
            Grid grid = menuItem.Tag as Grid;
            DevInfo devInfo = grid.Tag as DevInfo;
            if (!Directory.Exists(devInfo.mirPath))
            {
                MessageBox.Show("未找到服务端", "提示");
                return;
            }
            ChangeMirVersionLayer changeMirVersionLayer = new ChangeMirVersionLayer(this, devInfo, grid);
            changeMirVersionLayer.Show();
            SetWindowOwner(changeMirVersionLayer);
        }
        /// <summary>
        /// 打开服务端
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartM2Click(object sender, MouseButtonEventArgs e)
        {
            // Refuses while the database package is still downloading, since that would replace
            // the database files under the running process.
            e.Handled = true;
            if (this.pb_uplite.Visibility == Visibility.Visible)
            {
                MessageBox.Show("正在更新数据库请等待!", "提示");
                return;
            }
            bool existSql = false;
            // 已开JMySql.exe
            Process[] processes = Process.GetProcesses();
            // Checks for a running database process by name; if one exists, both the update prompt
            // and the second launch below are skipped.
            for (int i = 0; i <= processes.Length - 1; i++)
            {
                if (processes[i].ProcessName == "JMySql")
                {
                    existSql = true;
                    break;
                }
            }
            if(!existSql)
            {
                var showUpliteStr = Util.GetFolderPath(FolderName, "upliteShow");
                if (showUpliteStr == "1" && grid_uplite.Visibility == Visibility.Visible)
                {
                    // The flag is cleared before returning, so the recommendation appears once and
                    // the next click launches anyway.
                    Util.SaveFolderPath(FolderName, "upliteShow", "0");
                    MessageBox.Show("有新版本数据库, 推荐更新后再启动!", "提示");
                    return;
                }
            }
            Grid grid_start = sender as Grid;
            DevInfo devInfo = grid_start.Tag as DevInfo;
            // 开启服务端
            string exe = Path.Combine(devInfo.mirPath, "GameCenter.exe");
            if (File.Exists(exe))
            {
                ProcessStartInfo ps = new ProcessStartInfo(exe);//设置运行的命令行文件
                ps.UseShellExecute = true;
                // UseShellExecute with the runas verb asks Windows for elevation; if the user
                // declines, Process.Start throws, and the empty catch ignores it.
                ps.Verb = "runas";
                ps.WorkingDirectory = devInfo.mirPath;
                try
                {
                    //启用新进程
                    if (File.Exists(exe))
                    {
                        Process.Start(ps);
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                MessageBox.Show("未找到 " + exe, "提示");
            }
            // 开启数据库
            if(!existSql)
            {
                // The database runs from the shared tools folder, not from the project, and starts
                // in that folder.
                var sql_Cur = Path.Combine(Environment.CurrentDirectory, "tools\\数据库");
                string exe1 = Path.Combine(sql_Cur, "JMySql.exe");
                if (File.Exists(exe1))
                {
                    ProcessStartInfo ps1 = new ProcessStartInfo(exe1);//设置运行的命令行文件
                    ps1.UseShellExecute = true;
                    ps1.Verb = "runas";
                    ps1.WorkingDirectory = sql_Cur;
                    try
                    {
                        //启用新进程
                        if (File.Exists(exe1))
                        {
                            Process.Start(ps1);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    MessageBox.Show("未找到 " + exe1 + "\r\n请先点击更新数据库", "提示");
                }
            }
        }
        #endregion
        #region 数据
        /// <summary>
        /// Keyed by the first column of the version list (v_mir); rebuilt empty at the start of
        /// every LoadVersionInfo call.
        /// </summary>
        public Dictionary<string, VersionInfo> mirInfoDic;
        public List<string> cbItems;
        /// <summary>
        /// The first valid line of the version list; it is replaced only while null or with an
        /// empty v_mir, so it persists across reloads.
        /// </summary>
        public VersionInfo defVersionInfo;
        public bool isUpdateMir = false;
        public const Int32 OF_READWRITE = 2;
        public const Int32 OF_SHARE_DENY_NONE = 0x40;
        public readonly IntPtr HFILE_ERROR = new IntPtr(-1);
        string version_show;
        /// <summary>
        /// 版本信息
        /// </summary>
        private async void LoadVersionInfo(int loadType)
        {
            // Each non-comment line holds five space- or tab-separated fields: v_mir, v_dev,
            // mir_name, mir_version, uptime. Lines with fewer fields are skipped, and a repeated
            // key keeps its last line. A fetch failure leaves an empty string, so no entries are
            // added.
            this.mirInfoDic = new Dictionary<string, VersionInfo>();
            string verion_url = String.Format("{0}热血江湖服务端/版本.txt", Util.rjUrl) + Util.GetDateStr();
            string responseString = "";
            try
            {
                var httpClient = new HttpClient();
                responseString = await httpClient.GetStringAsync(verion_url);
                httpClient.Dispose();
            }
            catch (Exception)
            {
            }
            // Only CRLF splits lines here, so a list with bare LF line endings would arrive as one
            // line.
            string[] lines = responseString.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in lines)
            {
                if (item.Length >= 2 && item[0] == '/' && item[1] == '/')
                {
                    continue;
                }
                string[] splitByTabOrSpace = item.Split(new[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                if (splitByTabOrSpace.Length >= 5 && !string.IsNullOrWhiteSpace(splitByTabOrSpace[0]))
                {
                    VersionInfo versionInfo = new VersionInfo();
                    versionInfo.v_mir = splitByTabOrSpace[0];
                    versionInfo.v_dev = splitByTabOrSpace[1];
                    versionInfo.mir_name = splitByTabOrSpace[2];
                    versionInfo.mir_version = splitByTabOrSpace[3];
                    // The update time goes into a menu header, where a single underscore would
                    // mark an access key, so each one is doubled; for example "T_1" becomes
                    // "T__1".
                    versionInfo.uptime = splitByTabOrSpace[4].Replace("_", "__");
                    this.mirInfoDic[splitByTabOrSpace[0]] = versionInfo;
                    if (this.defVersionInfo == null || this.defVersionInfo.v_mir == "")
                    {
                        this.defVersionInfo = versionInfo;
                    }
                }
            }
            // Without the list (no network) the default is an empty version until a later load.
            if (this.defVersionInfo == null)
            {
                this.defVersionInfo = new VersionInfo();
            }
            this.cbItems = new List<string>();
            foreach (var item in this.mirInfoDic)
            {
                this.cbItems.Add(item.Key);
            }
            // Type 0 is the first load and continues to the cached login; type 1 comes from
            // selecting the projects tab and refreshes the outdated markers and client versions.
            if (loadType == 0)
            {
                this.ShowLoginLayer();
            }
            else if (loadType == 1)
            {
                // 初始化版本刷新
                RushMirVersion();
                LoadDevVersion();
            }
        }
        public List<string> devVersionList;
        /// <summary>
        /// 列表客户端版本号
        /// </summary>
        private async void LoadDevVersion()
        {
            // Lines are split on CRLF or LF and trimmed; any failure is swallowed and leaves the
            // list empty, which Set_MouseLeftButtonUp reports.
            this.devVersionList = new List<string>();
            string url = Util.rjUrl + "热血江湖客户端/客户端版本号.txt" + Util.GetDateStr();
            try
            {
                var httpClient = new HttpClient();
                var responseString = await httpClient.GetStringAsync(url);
                httpClient.Dispose();
                var lines = responseString.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in lines)
                {
                    if (item.Length >= 2 && item[0] == '/' && item[1] == '/')
                    {
                        continue;
                    }
                    this.devVersionList.Add(item.Trim());
                }

            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 导航切换
        /// <summary>
        /// 点击菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayerSelChanged(object sender, SelectionChangedEventArgs e)
        {
            // Navigation items and the children of grid_all_layer must be in the same order,
            // because the selected index is used to pick the page. Each navigation item has a
            // background Rectangle at [0] and its text Label at [1].
            CloseLoginOutClick(null, null);
            ListView listView = sender as ListView;
            if (listView.SelectedIndex < 0 || listView.SelectedIndex > (listView.Items.Count - 1))
            {
                return;
            }
            Grid grid_item = listView.Items[listView.SelectedIndex] as Grid;
            foreach (Grid item in listView.Items)
            {
                Rectangle rct_backside = item.Children[0] as Rectangle;
                if (item == grid_item)
                {
                    rct_backside.Stroke = sBrush1;
                    rct_backside.Fill = myBrush1;
                    // The page's loader runs again on every selection, so the download, library,
                    // log and help pages are rebuilt each time they are opened.
                    ChangeLayerState(item);
                }
                else
                {
                    rct_backside.Stroke = sBrush2;
                    rct_backside.Fill = myBrush2;
                }
            }
            // 隐藏所有layer
            foreach (Grid item in this.grid_all_layer.Children)
            {
                item.Visibility = Visibility.Collapsed;
            }
            if (listView.SelectedIndex == -1 || listView.SelectedIndex > (grid_all_layer.Children.Count - 1))
            {
                return;
            }
            Grid grid_cut_layer = this.grid_all_layer.Children[listView.SelectedIndex] as Grid;
            grid_cut_layer.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 菜单点击后执行事件
        /// </summary>
        /// <param name="grid"></param>
        private void ChangeLayerState(Grid grid)
        {
            // Dispatches on the navigation label's text, so the label text in the markup must
            // match these strings exactly.
            Label label_show = grid.Children[1] as Label;
            if (label_show.Content.ToString() == "下载")
            {
                LoadDownListView();
            }
            else if (label_show.Content.ToString() == "版本库")
            {
                LoadBBListView();
            }
            else if(label_show.Content.ToString() == "游戏项目")
            {
                LoadVersionInfo(1);
            }
            else if (label_show.Content.ToString() == "工具")
            {
                LoadToolsLayer();
            }
            else if(label_show.Content.ToString() == "说明书")
            {
                LoadExpain();
            }
            else if (label_show.Content.ToString() == "更新日志")
            {
                LoadUpLogListView();
            }
        }
        #endregion
        #region 工具类
        /// <summary>
        /// 判断文件是否占用
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool IsOccupied(string filePath)
        {
            // A missing file counts as free. Otherwise the file is opened for writing with
            // FileShare.None: success means free, and any failure, whether a sharing violation, a
            // read-only file or denied access, counts as occupied.
            if (!File.Exists(filePath))
            {
                return false;
            }
            bool success = true;
            FileStream stream = null;
            try
            {
                //判断文件是否被占用 
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Write, FileShare.None);
                success = false;   //FileAccess.Write 进程写打开文件 FileAccess.Read以只读方式打开文件FileShare.None 谢绝共享当前文件。文件关闭之前，打开该文件的任何请求（由此进程或另一进程发出的请求）都将失败
            }
            catch (Exception)
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            if (stream != null)
            {
                stream.Close();
            }
            return success;
        }
        /// <summary>
        /// 读取网络文本, 未连接时提示并返回空
        /// </summary>
        private static async Task<string> GetNetText(HttpClient httpClient, string url)
        {
            // Any failure shows a message and returns an empty string, so callers split it into no
            // lines and show an empty page.
            try
            {
                return await httpClient.GetStringAsync(url);
            }
            catch (Exception)
            {
                MessageBox.Show("网络未连接!", "失败");
                return "";
            }
        }
        /// <summary>
        ///  设置Window所有者
        /// </summary>                        
        private void SetWindowOwner(Window newWindow)
        {
            // Makes this window the Win32 owner of the new one, so it stays above this window and
            // is minimized with it; this window's own owner is cleared first.
            WindowInteropHelper newWindowHelper = new WindowInteropHelper(newWindow);
            WindowInteropHelper mainWindowHelper = new WindowInteropHelper(this);
            mainWindowHelper.Owner = IntPtr.Zero;
            newWindowHelper.Owner = mainWindowHelper.Handle;
        }
        /// <summary>
        /// 鼠标移入移出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InMouseLeave(object sender, MouseEventArgs e)
        {
            // Hover handlers expect the sender's first child to be the Rectangle whose fill
            // changes.
            Grid grid = sender as Grid;
            Rectangle rec = grid.Children[0] as Rectangle;
            rec.Fill = fBrush1;
        }
        private void InMouseEnter(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            Rectangle rec = grid.Children[0] as Rectangle;
            rec.Fill = fBrush2;
        }
        private void InMouseLeave2(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            Rectangle rec = grid.Children[0] as Rectangle;
            rec.Visibility = Visibility.Collapsed;
        }
        private void InMouseEnter2(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            Rectangle rec = grid.Children[0] as Rectangle;
            rec.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// While the logout popup is shown these do nothing, so the highlight set when the popup
        /// opened stays in place.
        /// </summary>
        private void InMouseLeave4(object sender, MouseEventArgs e)
        {
            if (this.grid_logout.Visibility == Visibility.Visible)
            {
                return;
            }
            Grid grid = sender as Grid;
            Rectangle rec = grid.Children[0] as Rectangle;
            rec.Fill = myBrush2;
        }
        private void InMouseEnter4(object sender, MouseEventArgs e)
        {
            if (this.grid_logout.Visibility == Visibility.Visible)
            {
                return;
            }
            Grid grid = sender as Grid;
            Rectangle rec = grid.Children[0] as Rectangle;
            rec.Fill = myBrush1;
        }
        #endregion
        #region 下载
        /// <summary>
        /// 下载压缩包并显示进度条
        /// </summary>
        /// <param name="zipUrl"></param>
        /// <param name="zipFile"></param>
        /// <param name="exeName"></param>
        /// <param name="grid"></param>
        /// <param name="versionName"></param>
        /// <param name="txtPath"></param>
        private void DownSuitZip(string zipUrl, string zipFile, string exeName, Grid grid, string versionName, string txtPath = "")
        {
            // Child 3 of the tile or button is the download overlay, and its Tag "1" marks a
            // running download; DownDefTools and the tool tiles ignore clicks until it is set back
            // to "0" on success or failure.
            Grid grid_tools = grid.Children[3] as Grid;
            grid_tools.Tag = "1";
            ProgressBar progressBar = grid_tools.Children[0] as ProgressBar;
            // Unpacking uses the target folder plus only the zip's file name, so the zip must sit
            // inside dirPath; both callers place it there.
            string dirPath = System.IO.Path.Combine(Environment.CurrentDirectory, "tools", exeName);
            if (!string.IsNullOrEmpty(txtPath))
            {
                dirPath = txtPath;
            }
            grid_tools.Visibility = Visibility.Visible;
            progressBar.Value = 0;
            WebClient webClient = new WebClient();
            webClient.DownloadFileCompleted += delegate (object sender, AsyncCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    grid_tools.Tag = "0";
                    grid_tools.Visibility = Visibility.Collapsed;
                    return;
                }
                BackgroundWorker backgroundWorker1 = new BackgroundWorker();
                backgroundWorker1.WorkerReportsProgress = true;
                backgroundWorker1.WorkerSupportsCancellation = true;
                backgroundWorker1.DoWork += (object s, DoWorkEventArgs args) =>
                {
                    //  解压下载的文件
                    args.Result = DownloadHelper.Decompression(dirPath, System.IO.Path.GetFileName(zipFile));
                };
                backgroundWorker1.RunWorkerCompleted += (object x, RunWorkerCompletedEventArgs args) =>
                {
                    if (!(bool)args.Result)
                    {
                        MessageBox.Show(zipFile + "解压失败!", "错误");
                        grid_tools.Visibility = Visibility.Collapsed;
                        grid_tools.Tag = "0";
                        return;
                    }
                    // 版本号文件
                    string tempTxt = System.IO.Path.Combine(Environment.CurrentDirectory, "Temp/" + exeName + ".txt");
                    string tarTxt = System.IO.Path.Combine(dirPath, "版本号.txt");
                    if (File.Exists(tarTxt))
                    {
                        // 复制txt
                        File.Copy(tempTxt, tarTxt, true);
                    }
                    else
                    {
                        // 配置中下载
                        DownloadHelper.DownVersionTxt(dirPath, versionName);
                    }
                    // 解除遮盖
                    grid_tools.Visibility = Visibility.Collapsed;
                    grid_tools.Tag = "0";
                    // 启动exe
                    string exePath = System.IO.Path.Combine(dirPath, exeName + ".exe");
                    if (File.Exists(exePath))
                    {
                        Process.Start(exePath);
                    }
                };
                if (!backgroundWorker1.IsBusy)
                {
                    backgroundWorker1.RunWorkerAsync();
                }
            };
            webClient.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs e) =>
            {
                progressBar.Minimum = 0;
                progressBar.Maximum = (int)e.TotalBytesToReceive;
                progressBar.Value = (int)e.BytesReceived;
            };
            webClient.DownloadFileAsync(new Uri(zipUrl), zipFile);
        }
        #endregion
        #region 懒加载
        /// <summary>
        /// 读取下载请求里的
        /// </summary>
        private async void LoadDownListView()
        {
            // Each line holds name, version, address and category; entries are grouped by
            // category, then name, then version. For example "Name v2 <url> Tools" sets
            // downInfoDic["Tools"]["Name"]["v2"] to that address, and a repeated version replaces
            // the earlier address.
            this.grid_lv_down.Children.Clear();
            this.grid_canvas.Children.Clear();
            Dictionary<string, Dictionary<string, Dictionary<string, string>>> downInfoDic = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
            string urlTxt_down = String.Format("{0}热血江湖资源/资源下载列表.txt", Util.rjUrl) + Util.GetDateStr();
            var httpClient = new HttpClient();
            string responseString = await GetNetText(httpClient, urlTxt_down);
            httpClient.Dispose();
            var lines = responseString.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in lines)
            {
                if (item.Length >= 2 && item[0] == '/' && item[1] == '/')
                {
                    continue;
                }
                string[] splitByTabOrSpace = item.Split(new[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                if (splitByTabOrSpace.Length >= 4 && !string.IsNullOrWhiteSpace(splitByTabOrSpace[0]))
                {
                    if (!downInfoDic.ContainsKey(splitByTabOrSpace[3]))
                    {
                        downInfoDic[splitByTabOrSpace[3]] = new Dictionary<string, Dictionary<string, string>>();
                    }
                    Dictionary<string, Dictionary<string, string>> dic1 = downInfoDic[splitByTabOrSpace[3]];
                    if (!dic1.ContainsKey(splitByTabOrSpace[0]))
                    {
                        dic1[splitByTabOrSpace[0]] = new Dictionary<string, string>();
                    }
                    dic1[splitByTabOrSpace[0]][splitByTabOrSpace[1]] = splitByTabOrSpace[2];
                }
            }
            LoadDownLayer(downInfoDic);
        }
        /// <summary>
        /// 列表展示下载
        /// </summary>
        /// <param name="downInfoDic"></param>
        private void LoadDownLayer(Dictionary<string, Dictionary<string, Dictionary<string, string>>> downInfoDic)
        {
            // Creates one tab and one ListView per category, with tabs 141 pixels apart and only
            // the first visible; items fill rows of four, placed at left = (i % 4) * 250 + 20, so
            // item 5 goes in the second row at 270.
            Grid grid_down = null;
            int tabIndex = 0;
            foreach (var item in downInfoDic)
            {
                ListView lv_clone = XamlReader.Parse(xamlLvDown) as ListView;
                lv_clone.Margin = new Thickness(0, 58, 0, 10);
                if (tabIndex == 0)
                {
                    lv_clone.Visibility = Visibility.Visible;
                }
                else
                {
                    lv_clone.Visibility = Visibility.Collapsed;
                }
                this.grid_lv_down.Children.Add(lv_clone);
                // 添加选中
                Canvas canvas_sel = XamlReader.Parse(xamlCanvasSel) as Canvas;
                var left_sel = tabIndex * 141;
                canvas_sel.Margin = new Thickness(left_sel, 6, 0, 0);
                // The tab's Tag is its ListView, so the click handler can switch lists by walking
                // grid_canvas.
                canvas_sel.Tag = lv_clone;
                Label label_grid_theme = canvas_sel.Children[2] as Label;
                label_grid_theme.Content = item.Key;
                if (tabIndex != 0)
                {
                    Rectangle rectangle_sel_back = canvas_sel.Children[0] as Rectangle;
                    rectangle_sel_back.Visibility = Visibility.Collapsed;
                    label_grid_theme.Foreground = new SolidColorBrush(Color.FromRgb(206, 206, 206));
                }
                canvas_sel.PreviewMouseLeftButtonDown += (object sender, MouseButtonEventArgs e) =>
                {
                    Canvas clone_sel = sender as Canvas;
                    foreach (var item0 in this.grid_canvas.Children)
                    {
                        Canvas cs = item0 as Canvas;
                        var rec_sel = cs.Children[0] as Rectangle;
                        var label_sel = cs.Children[2] as Label;
                        var lv_clone_sel = cs.Tag as ListView;
                        if (cs == clone_sel)
                        {
                            label_sel.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                            lv_clone_sel.Visibility = Visibility.Visible;
                            rec_sel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            label_sel.Foreground = new SolidColorBrush(Color.FromRgb(206, 206, 206));
                            lv_clone_sel.Visibility = Visibility.Collapsed;
                            rec_sel.Visibility = Visibility.Collapsed;
                        }
                    }
                };
                canvas_sel.MouseLeave += InMouseCanvasLeave;
                canvas_sel.MouseEnter += InMouseCanvasEnter;
                this.grid_canvas.Children.Add(canvas_sel);
                tabIndex++;
                // The item index restarts for each category, so each tab's list begins with a new
                // row.
                int index1 = 0;
                int countDown = 4;
                foreach (var downInfo in item.Value)
                {
                    if (index1 % countDown == 0)
                    {
                        grid_down = XamlReader.Parse(xamlDownGrid) as Grid;
                        grid_down.Margin = new Thickness(0, 0, 0, 0);
                        grid_down.Visibility = Visibility.Visible;
                        lv_clone.Items.Add(grid_down);
                    }
                    Grid gridDown = XamlReader.Parse(xamlDownItem) as Grid;
                    var left = ((index1 % countDown)) * 250 + 20;
                    gridDown.Margin = new Thickness(left, 20, 0, 0);
                    gridDown.Visibility = Visibility.Visible;
                    gridDown.Tag = downInfo;
                    grid_down.Children.Add(gridDown);
                    Viewbox viewbox = gridDown.Children[1] as Viewbox;
                    Label label_title = viewbox.Child as Label;
                    label_title.Content = downInfo.Key.Replace("_", "__");
                    // ComboBox cb和下拉
                    List<string> list1 = new List<string>();
                    foreach (var item0 in downInfo.Value)
                    {
                        list1.Add(item0.Key);
                    }
                    ComboBox comboBox = gridDown.Children[2] as ComboBox;
                    comboBox.ItemsSource = list1;
                    comboBox.SelectedIndex = 0;
                    // 下载功能
                    Button button = gridDown.Children[3] as Button;
                    // Opens the address of the version chosen in the combo box; each item's combo
                    // box is built from its own versions.
                    button.Click += (object sender, RoutedEventArgs e) =>
                    {
                        if (comboBox.SelectedItem == null)
                        {
                            return;
                        }
                        var versionShow = comboBox.SelectedItem.ToString();
                        string url;
                        if (downInfo.Value.TryGetValue(versionShow, out url))
                        {
                            Process.Start(url + Util.GetDateStr());
                        }
                    };
                    index1++;
                }
            }
        }
        /// <summary>
        /// Child 1 is the hover highlight and child 0 the selected background; the highlight is not
        /// shown over a selected tab.
        /// </summary>
        private void InMouseCanvasLeave(object sender, MouseEventArgs e)
        {
            Canvas grid = sender as Canvas;
            Rectangle rec = grid.Children[1] as Rectangle;
            rec.Visibility = Visibility.Collapsed;
        }
        private void InMouseCanvasEnter(object sender, MouseEventArgs e)
        {
            Canvas grid = sender as Canvas;
            Rectangle rec_back = grid.Children[0] as Rectangle;
            if (rec_back.Visibility == Visibility.Visible)
            {
                return;
            }
            Rectangle rec = grid.Children[1] as Rectangle;
            rec.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 读取更新请求里的
        /// </summary>
        private async void LoadUpLogListView()
        {
            // Each line maps a tab name to a page address. WebView2 is initialized before
            // Common.SetIsLoadResources(true), because LoadUpLogLayer navigates only after that
            // flag is set.
            this.grid_canvas_web.Children.Clear();
            Dictionary<string, string> uplogDic = new Dictionary<string, string>();
            string urlTxt_uplog = String.Format("{0}热血江湖更新日志/配置.txt", Util.rjUrl) + Util.GetDateStr();
            var httpClient = new HttpClient();
            string responseString = await GetNetText(httpClient, urlTxt_uplog);
            httpClient.Dispose();
            var lines = responseString.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in lines)
            {
                if (item.Length >= 2 && item[0] == '/' && item[1] == '/')
                {
                    continue;
                }
                string[] splitByTabOrSpace = item.Split(new[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                if (splitByTabOrSpace.Length >= 2 && !string.IsNullOrWhiteSpace(splitByTabOrSpace[0]))
                {
                    uplogDic[splitByTabOrSpace[0]] = splitByTabOrSpace[1];
                }
            }
            await webView.EnsureCoreWebView2Async();
            Common.SetIsLoadResources(true);
            LoadUpLogLayer(uplogDic);
        }
        /// <summary>
        /// 展示更新日志
        /// </summary>
        /// <param name="uplogDic"></param>
        private void LoadUpLogLayer(Dictionary<string, string> uplogDic)
        {
            // Builds one tab per log page. The first tab is selected by calling its handler after
            // it is added, because the handler finds itself by walking grid_canvas_web.
            int index = 0;
            foreach (var logPath in uplogDic)
            {
                Canvas canvasSelClone = XamlReader.Parse(xamlCanvasSel) as Canvas;
                var left_sel = index * 141;
                canvasSelClone.Margin = new Thickness(left_sel, 6, 0, 0);
                Label label_grid_theme = canvasSelClone.Children[2] as Label;
                label_grid_theme.Content = logPath.Key;
                if (index != 0)
                {
                    Rectangle rectangle_sel_back = canvasSelClone.Children[0] as Rectangle;
                    rectangle_sel_back.Visibility = Visibility.Collapsed;
                    label_grid_theme.Foreground = new SolidColorBrush(Color.FromRgb(206, 206, 206));
                }
                MouseButtonEventHandler selClick = (object sender, MouseButtonEventArgs e) =>
                {
                    foreach (var item0 in this.grid_canvas_web.Children)
                    {
                        Canvas cs = item0 as Canvas;
                        var rec_sel = cs.Children[0] as Rectangle;
                        var label_sel = cs.Children[2] as Label;
                        if (cs == canvasSelClone)
                        {
                            label_sel.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                            rec_sel.Visibility = Visibility.Visible;
                            if (Common.GetIsLoadResources())
                            {
                                string file_path = logPath.Value + Util.GetDateTime();
                                webView.Source = new Uri(file_path);
                            }
                        }
                        else
                        {
                            label_sel.Foreground = new SolidColorBrush(Color.FromRgb(206, 206, 206));
                            rec_sel.Visibility = Visibility.Collapsed;
                        }
                    }
                };
                canvasSelClone.PreviewMouseLeftButtonDown += selClick;
                canvasSelClone.MouseLeave += InMouseCanvasLeave;
                canvasSelClone.MouseEnter += InMouseCanvasEnter;
                this.grid_canvas_web.Children.Add(canvasSelClone);
                if (index == 0)
                {
                    selClick(null, null);
                }
                index++;
            }
        }
        #endregion
        #region 登录信息
        /// <summary>
        /// Replaced by the cached login in ShowLoginLayer; ShowLoginName reads its user name.
        /// </summary>
        public PosData loginMes = new PosData();
        /// <summary>
        /// The login mode and the remember-password choice are saved before the request; the
        /// password is stored encrypted only when the box is checked, and getUrlMes.LoginResult
        /// sends the request.
        /// </summary>
        private void LoginClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tb_account.Text))
            {
                MessageBox.Show("请输入账号!", "提示");
                return;
            }
            if (string.IsNullOrWhiteSpace(tb_paw.Password))
            {
                MessageBox.Show("请输入密码!", "提示");
                return;
            }
            CloseLoginOutClick(null, null);
            ShowImgBtnLogin();
            Util.SaveFolderPath(FolderName, "acType", this.grid_ac.Visibility == Visibility.Visible ? "0" : "1");
            Util.SaveFolderPath(FolderName, "cbPaw", this.cbPaw.IsChecked == true ? "1" : "0");
            this.getUrlMes.LoginResult(this.tb_account.Text, this.tb_paw.Password);
            if (this.cbPaw.IsChecked == true)
            {
                Util.SaveFolderPath(FolderName, "Password", ProtectPassword(tb_paw.Password));
            }
        }
        /// <summary>
        /// 加密记住的密码(当前用户)
        /// </summary>
        private static string ProtectPassword(string password)
        {
            // DPAPI with CurrentUser scope: only the same Windows account can decrypt the result;
            // Base64 turns the bytes into text for the settings store.
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }
        /// <summary>
        /// 解密记住的密码, 旧格式原样返回
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            // Values stored as plain text are returned unchanged: text that is not Base64 fails
            // with FormatException, and valid Base64 that is not a DPAPI blob fails with
            // CryptographicException.
            if (string.IsNullOrEmpty(stored))
            {
                return stored;
            }
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }
        /// <summary>
        /// 登陆按钮显示
        /// </summary>
        public void ShowImgBtnLogin()
        {
            // The loading image must be the second sibling after the button in its parent grid;
            // the same layout is assumed by the three methods below.
            Grid grid_login_ac = btn_ac_login.Parent as Grid;
            this.btn_ac_login.Content = "";
            var index_a = grid_login_ac.Children.IndexOf(btn_ac_login);
            Image img_a = grid_login_ac.Children[index_a + 2] as Image;
            img_a.Visibility = Visibility.Visible;
            this.btn_ac_login.Background = new SolidColorBrush(Color.FromRgb(60, 112, 226));
        }
        public void HideImgBtnLogin()
        {
            Grid grid_login_ac = btn_ac_login.Parent as Grid;
            this.btn_ac_login.Content = "登录";
            var index_a = grid_login_ac.Children.IndexOf(btn_ac_login);
            Image img_a = grid_login_ac.Children[index_a + 2] as Image;
            img_a.Visibility = Visibility.Collapsed;
            this.btn_ac_login.Background = new SolidColorBrush(Color.FromRgb(0, 69, 218));
        }
        public void ShowImgPhLogin()
        {
            Grid grid_login_ac = btn_ph_login.Parent as Grid;
            btn_ph_login.Content = "";
            var index_a = grid_login_ac.Children.IndexOf(btn_ph_login);
            Image img_a = grid_login_ac.Children[index_a + 2] as Image;
            img_a.Visibility = Visibility.Visible;
            this.btn_ph_login.Background = new SolidColorBrush(Color.FromRgb(60, 112, 226));
        }
        public void HideImgPhLogin()
        {
            Grid grid_login_ac = btn_ph_login.Parent as Grid;
            this.btn_ph_login.Content = "登录";
            var index_a = grid_login_ac.Children.IndexOf(btn_ph_login);
            Image img_a = grid_login_ac.Children[index_a + 2] as Image;
            img_a.Visibility = Visibility.Collapsed;
            this.btn_ph_login.Background = new SolidColorBrush(Color.FromRgb(0, 69, 218));
        }
        /// <summary>
        /// 退出登录
        /// </summary>
        public void LoginOutClick(object sender, MouseButtonEventArgs e)
        {
            // A null sender is a forced logout: the remembered password is decrypted back into the
            // box. A user click clears the saved password and deletes data_cache.json, so the next
            // start does not log in automatically. Both clear the token and restore the last login
            // mode.
            this.lv_sel.SelectedIndex = 0;
            this.getUrlMes.token = "";
            if (sender != null)
            {
                this.tb_paw.Password = "";
                Util.SaveFolderPath(FolderName, "Password", "");
                // 删除登录缓存
                string login_path = System.IO.Path.Combine(this.previewPath, "data_cache.json");
                if (File.Exists(login_path))
                {
                    File.Delete(login_path);
                }
            }
            else
            {
                this.tb_paw.Password = UnprotectPassword(Util.GetFolderPath(FolderName, "Password"));
            }
            lb_logout_name.Content = "未登录";
            lb_logout_z.Content = "";
            this.cbPaw.IsChecked = Util.GetFolderPath(FolderName, "cbPaw") == "1";
            this.grid_login.Visibility = Visibility.Visible;
            this.tb_account.Text = Util.GetFolderPath(FolderName, "username");
            HideImgBtnLogin();
            HideImgPhLogin();
            bool phone = Util.GetFolderPath(FolderName, "acType") == "1";
            if (phone)
            {
                PhPMLBD(null, null);
            }
            else
            {
                AcPMLBD(null, null);
            }
        }
        /// <summary>
        /// Used as a guard: it returns true, after showing the login panel, when getUrlMes has no
        /// token, and callers then stop.
        /// </summary>
        public bool ShowGridLogin()
        {
            if (string.IsNullOrEmpty(getUrlMes.token))
            {
                this.LoginOutClick(null, null);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 显示退出菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenLogoutClick(object sender, MouseButtonEventArgs e)
        {
            // Without a token the login panel is shown unless it is already visible; the logout
            // button is hidden while the name label still shows the logged-out text.
            if (string.IsNullOrEmpty(this.getUrlMes.token))
            {
                if (this.grid_login.Visibility != Visibility.Visible)
                {
                    this.LoginOutClick(null, null);
                }
                this.lv_sel.SelectedIndex = 0;
            }
            grid_logout.Visibility = Visibility.Visible;
            rect_logout_ac.Fill = this.fBrush2;
            if (lb_logout_name.Content.ToString() == "未登录")
            {
                grid_btn_logout.Visibility = Visibility.Collapsed;
            }
            else
            {
                grid_btn_logout.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 关闭退出登录菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CloseLoginOutClick(object sender, MouseButtonEventArgs e)
        {
            // Also called from the selection handler and the login paths, which can run before the
            // window has loaded, so it does nothing until then.
            if (!IsLoaded)
            {
                return;
            }
            grid_logout.Visibility = Visibility.Collapsed;
            rect_logout_ac.Fill = this.myBrush2;
        }
        #endregion

        #region 登录操作
        bool EnterGridLogout;
        /// <summary>
        /// 快捷键按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void p_keydown(object sender, KeyEventArgs e)
        {
            // 监视它,是不是回车键
            if (e.Key == Key.Return)
            {
                // Enter submits whichever login form is visible, and nothing happens while the
                // login panel is hidden.
                if (this.grid_login.Visibility == Visibility.Visible)
                {
                    if (this.grid_ac.Visibility == Visibility.Visible)
                    {
                        this.LoginClick(null, null);
                    }
                    else if (this.grid_ph.Visibility == Visibility.Visible)
                    {
                        this.LoginPhoneClick(null, null);
                    }
                }
            }
        }
        /// <summary>
        /// 关闭退出菜单延时
        /// </summary>
        private async void CloseGridLogout()
        {
            // Hides the logout popup after one second unless the pointer has entered it, which
            // GridLogoutMouseEnter records.
            await Task.Delay(1000);
            if (this.EnterGridLogout)
            {
                return;
            }
            grid_logout.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Writes the project's env value to UserPath\env.json as UTF-8 without BOM, then runs
        /// tools\CreateSF.exe hidden with that file, the client's env.json and two fixed tokens as
        /// arguments, and waits for it to exit. Any exception shows a single write failure message.
        /// </summary>
        public void ChangeConfig(DevInfo devInfo, string path)
        {
            string distPath = System.IO.Path.Combine(previewPath, "env.json");
            string sourcePath = System.IO.Path.Combine(path, "env.json");
            try
            {
                FileStream fileStreamNew = new FileStream(distPath, FileMode.Create);
                StreamWriter swNew = new StreamWriter(fileStreamNew, new UTF8Encoding(false));
                swNew.WriteLine(devInfo.env.ToString());
                swNew.Close();
                fileStreamNew.Close();
                // Both paths are passed by ref to Util.setBlank before the argument string is
                // built, so the process gets whatever paths it leaves.
                Util.setBlank(ref distPath);
                Util.setBlank(ref sourcePath);
                // 反射工具去生成
                Process process = new Process();
                process.StartInfo.FileName = Path.Combine(this.root_path, "tools", "CreateSF.exe");
                process.StartInfo.Arguments = distPath + " " + sourcePath + " YOUR_ENCRYPT_KEY YOUR_ENCRYPT_SIGN";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.Start();
                process.WaitForExit(); // 等待程序执行完退出进程  
                process.Close();
            }
            catch (Exception)
            {
                MessageBox.Show(sourcePath + "写入失败!", "错误");
                return;
            }
        }
        private void GridLogoutMouseEnter(object sender, MouseEventArgs e)
        {
            this.EnterGridLogout = true;
        }
        private void GridLogoutMouseLeave(object sender, MouseEventArgs e)
        {
            grid_logout.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Each line maps a title to an address, and each entry becomes a hyperlink in its own
        /// cloned TextBlock; a repeated title keeps its last address.
        /// </summary>
        private async void LoadExpain()
        {
            this.lv_explain.Items.Clear();
            Dictionary<string, string> explainDic = new Dictionary<string, string>();
            string urlTxt_explain = String.Format("{0}热血江湖资源/热血江湖说明书.txt", Util.rjUrl) + Util.GetDateStr();
            var httpClient = new HttpClient();
            string responseString = await GetNetText(httpClient, urlTxt_explain);
            httpClient.Dispose();
            var lines = responseString.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in lines)
            {
                if (item.Length >= 2 && item[0] == '/' && item[1] == '/')
                {
                    continue;
                }
                string[] splitByTabOrSpace = item.Split(new[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                if (splitByTabOrSpace.Length >= 2 && !string.IsNullOrWhiteSpace(splitByTabOrSpace[0]))
                {
                    explainDic[splitByTabOrSpace[0]] = splitByTabOrSpace[1];
                }
            }
            foreach (var item in explainDic)
            {
                TextBlock tb = XamlReader.Parse(xamlTbShow) as TextBlock;
                tb.Margin = new Thickness(0, 0, 0, 0);
                tb.Visibility = Visibility.Visible;
                Run run = new Run(item.Key);
                run.Foreground = new SolidColorBrush(Color.FromRgb(50, 152, 255));
                Hyperlink h1 = new Hyperlink(run);
                h1.NavigateUri = new Uri(item.Value);
                // The link opens through the shell, and Handled stops WPF from trying to navigate
                // inside the window.
                h1.RequestNavigate += (object sender, RequestNavigateEventArgs e) =>
                {
                    Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                    e.Handled = true;
                };
                tb.Inlines.Add(h1);
                lv_explain.Items.Add(tb);
            }
        }
        /// <summary>
        /// Ignored while the progress bar shows a running download; a database executable open by a
        /// running process stops the update, because the unzip would overwrite it.
        /// </summary>
        private void UpdateLiteClick(object sender, MouseButtonEventArgs e)
        {
            if (this.pb_uplite.Visibility == Visibility.Visible)
            {
                return;
            }
            string newMysqlZipUrl = Util.rjUrl + "热血江湖服务端/数据库/数据库.zip";
            string tool_path = Path.Combine(Environment.CurrentDirectory, "tools");
            string newMysqlZip = Path.Combine(tool_path, "数据库.zip");
            string mysqlTempPath = Path.Combine(tool_path, "数据库");
            string exe1 = Path.Combine(mysqlTempPath, "JMySql.exe");
            if (IsOccupied(exe1))
            {
                MessageBox.Show("文件占用\r\n请关闭" + exe1, "提示");
                return;
            }
            this.DownLiteSQL(newMysqlZipUrl, newMysqlZip, mysqlTempPath);
        }
        /// <summary>
        /// 下载小SQL
        /// </summary>
        /// <param name="zipUrl"></param>
        /// <param name="zipFile"></param>
        /// <param name="temp_path"></param>
        private void DownLiteSQL(string zipUrl, string zipFile, string temp_path)
        {
            // Same three stages as DownZip. After unzipping, the Temp copy of the database version
            // file replaces the installed one, or a fresh copy is downloaded when there is none;
            // only then is the update banner hidden.
            pb_uplite.Visibility = Visibility.Visible;
            Util.CheckDir(temp_path);
            WebClient webClient = new WebClient();
            webClient.DownloadFileCompleted += delegate (object sender, AsyncCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    MessageBox.Show(zipUrl + "下载失败!", "错误");
                    pb_uplite.Visibility = Visibility.Collapsed;
                    return;
                }
                BackgroundWorker backgroundWorker1 = new BackgroundWorker();
                backgroundWorker1.WorkerReportsProgress = true;
                backgroundWorker1.WorkerSupportsCancellation = true;
                backgroundWorker1.DoWork += (object s, DoWorkEventArgs args) =>
                {
                    args.Result = DownloadHelper.DecompressionZip(zipFile, temp_path);
                };
                backgroundWorker1.RunWorkerCompleted += (object x, RunWorkerCompletedEventArgs args) =>
                {
                    if (!(bool)args.Result)
                    {
                        MessageBox.Show(zipFile + "解压失败!", "错误");
                        pb_uplite.Visibility = Visibility.Collapsed;
                        return;
                    }
                    // 解压缩完毕
                    // 替换数据txt
                    string newsqlTempPath = Path.Combine(Environment.CurrentDirectory, "Temp");
                    Util.CheckDir(newsqlTempPath);
                    string newsqlVersionPath = Path.Combine(newsqlTempPath, "数据库版本号.txt");
                    string oldsqlVersionPath = Path.Combine(Environment.CurrentDirectory, "tools\\数据库\\版本号.txt");
                    if(File.Exists(newsqlVersionPath))
                    {
                        File.Copy(newsqlVersionPath, oldsqlVersionPath, true);
                    }
                    else
                    {
                        string newsqlVersionUrl = Util.rjUrl + "热血江湖服务端/数据库/版本号.txt";
                        DownloadHelper.DownLoadVersion(newsqlVersionUrl, oldsqlVersionPath);
                    }
                    // 覆盖成功
                    pb_uplite.Visibility = Visibility.Collapsed;
                    grid_uplite.Visibility = Visibility.Collapsed;
                };
                if (!backgroundWorker1.IsBusy)
                {
                    backgroundWorker1.RunWorkerAsync();
                }
            };
            webClient.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs e) =>
            {
                pb_uplite.Minimum = 0;
                pb_uplite.Maximum = (int)e.TotalBytesToReceive;
                pb_uplite.Value = (int)e.BytesReceived;
            };
            webClient.DownloadFileAsync(new Uri(zipUrl + Util.GetDateStr()), zipFile);
        }
        /// <summary>
        /// 打开项目工具，需要时先下载
        /// </summary>
        /// <param name="devInfo"></param>
        private void DownDefTools(DevInfo devInfo, Grid grid)
        {
            // Child 3 is the download overlay, and Tag "1" means a download is running.
            // JudgeUpdataExe returns 1, which also writes the paths file first, or another
            // positive value to download into the project's tools folder; 0 starts the existing
            // executable with elevation.
            Grid grid_tools = grid.Children[3] as Grid;
            if (grid_tools.Tag.ToString() == "1")
            {
                return;
            }
            string toolsPath = Path.Combine(devInfo.devPath, "热血江湖工具");
            string exeName = "热血江湖工具";
            Util.CheckDir(toolsPath);
            // 先判断更新
            string localVersion = Path.Combine(toolsPath, "版本号.txt");
            int index = DownloadHelper.JudgeUpdataExe(exeName, localVersion);
            if (index == 1)
            {
                this.SaveToolsCsv(devInfo, toolsPath);
            }
            if (index > 0)
            {
                string zipUrl = Util.dUrl + "热血江湖工具/热血江湖工具.zip" + Util.GetDateStr();
                string zipFile = Path.Combine(toolsPath, exeName + ".zip");
                this.DownSuitZip(zipUrl, zipFile, exeName, grid, "热血江湖工具/版本号.txt", toolsPath);
            }
            else
            {
                // 启动exe
                string exePath = System.IO.Path.Combine(toolsPath, exeName + ".exe");
                if (File.Exists(exePath))
                {
                    ProcessStartInfo ps = new ProcessStartInfo(exePath);//设置运行的命令行文件
                    ps.UseShellExecute = true;
                    ps.Verb = "runas";
                    ps.WorkingDirectory = toolsPath;
                    try
                    {
                        Process.Start(ps);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    MessageBox.Show("未找到 " + exePath, "提示");
                }
            }
        }
        /// <summary>
        /// 工具上传
        /// </summary>
        private void SaveToolsCsv(DevInfo devInfo, string toolsPath)
        {
            // Adds three rows to the tool's own LastPath.csv: client folder, server folder and an
            // output folder under the tools folder. The hh pattern is the 12-hour field, so
            // 13:05:09 is written as 010509.
            string dirPath = Path.Combine(toolsPath, "dev上传");
            Util.CheckDir(dirPath);
            string lastPath = Path.Combine(toolsPath, "UserPath", "LastPath.csv");
            var lastPathTable = FolderPathHelper.OpenCSVFile(lastPath);
            lastPathTable.Rows.Add(new object[] { "SetPath", "generalDev", devInfo.devPath, DateTime.Now.ToString("yyyyMMdd hhmmss") });
            lastPathTable.Rows.Add(new object[] { "SetPath", "generalMirserver", devInfo.mirPath, DateTime.Now.ToString("yyyyMMdd hhmmss") });
            lastPathTable.Rows.Add(new object[] { "SetPath", "generalOut", dirPath, DateTime.Now.ToString("yyyyMMdd hhmmss") });
            FolderPathHelper.SaveCSV(lastPathTable, lastPath);
        }
        /// <summary>
        /// 显示工具列表
        /// </summary>
        private void LoadToolsLayer()
        {
            // Built only once; later selections of the tools page return here because the tile
            // already exists.
            if (this.grid_tools_layer.Children.Count > 0)
            {
                return;
            }
            AddToolItem("热血江湖工具", "热血江湖工具", "热血江湖工具/热血江湖工具.zip", "热血江湖工具/版本号.txt", 0);
        }
        /// <summary>
        /// Places tiles on a six-column grid: index 7 goes to row 1, column 1. The return value is
        /// the next index, so calls can be chained.
        /// </summary>
        private int AddToolItem(string showName, string exeName, string uriName, string versionName, int index)
        {
            Grid toolItemClone = XamlReader.Parse(xamlToolsClone) as Grid;
            toolItemClone.Margin = new Thickness(45, 60, 0, 0);
            toolItemClone.Visibility = Visibility.Visible;
            var divN = index / 6;
            var resN = index % 6;
            Grid.SetRow(toolItemClone, divN);
            Grid.SetColumn(toolItemClone, resN);
            toolItemClone.MouseLeave += InMouseLeave;
            toolItemClone.MouseEnter += InMouseEnter;
            Label label_cloneShow = toolItemClone.Children[2] as Label;
            label_cloneShow.Content = showName;
            string guiPath = Path.Combine(Environment.CurrentDirectory, "tools", exeName);
            Util.CheckDir(guiPath);
            AddAllToolContextMenu(toolItemClone, guiPath);
            toolItemClone.MouseLeftButtonUp += (object sender, MouseButtonEventArgs e) =>
            {
                Grid grid_btn = sender as Grid;
                Grid grid_tools = grid_btn.Children[3] as Grid;
                if (grid_tools.Tag.ToString() == "1")
                {
                    return;
                }
                // 先判断更新
                int updateIndex = DownloadHelper.JudgeUpdataExe(exeName, "");
                if (updateIndex > 0)
                {
                    string zipUrl = Util.dUrl + uriName + Util.GetDateStr();
                    string zipFile = Path.Combine(guiPath, exeName + ".zip");
                    this.DownSuitZip(zipUrl, zipFile, exeName, grid_btn, versionName);
                }
                else
                {
                    // 启动exe
                    string exePath = System.IO.Path.Combine(guiPath, exeName + ".exe");
                    if (File.Exists(exePath))
                    {
                        ProcessStartInfo ps = new ProcessStartInfo(exePath);//设置运行的命令行文件
                        ps.UseShellExecute = true;
                        ps.Verb = "runas";
                        ps.WorkingDirectory = guiPath;
                        try
                        {
                            //启用新进程
                            Process.Start(ps);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        MessageBox.Show("未找到 " + exePath + "\r\n请先点击更新数据库", "提示");
                    }
                }
            };
            this.grid_tools_layer.Children.Add(toolItemClone);
            return ++index;
        }
        /// <summary>
        /// 工具菜单
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="guiPath"></param>
        private void AddAllToolContextMenu(Grid parent, string guiPath)
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "打开工具目录";
            menuItem.Tag = parent.Tag;
            menuItem.Click += (sender, e) =>
            {
                if (!Directory.Exists(guiPath))
                {
                    MessageBox.Show("工具未下载", "提示");
                    return;
                }
                Util.OpenSelPath(guiPath);
            };
            contextMenu.Items.Add(menuItem);
            parent.ContextMenu = contextMenu;
        }
        /// <summary>
        /// 读取下载请求里的
        /// </summary>
        private async void LoadBBListView()
        {
            // Each line holds name, version and address; the card's button opens the address and
            // its label shows the version, and a repeated name keeps its last line.
            this.lv_bb.Items.Clear();
            Dictionary<string, ResVersionInfo> downInfoDic = new Dictionary<string, ResVersionInfo>();
            string urlTxt_down = String.Format("{0}热血江湖资源/热血江湖版本库.txt", Util.rjUrl) + Util.GetDateStr();
            var httpClient = new HttpClient();
            string responseString = await GetNetText(httpClient, urlTxt_down);
            httpClient.Dispose();
            var lines = responseString.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in lines)
            {
                if (item.Length >= 2 && item[0] == '/' && item[1] == '/')
                {
                    continue;
                }
                string[] splitByTabOrSpace = item.Split(new[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                if (splitByTabOrSpace.Length >= 3 && !string.IsNullOrWhiteSpace(splitByTabOrSpace[0]))
                {
                    downInfoDic[splitByTabOrSpace[0]] = new ResVersionInfo(splitByTabOrSpace[2], splitByTabOrSpace[1]);
                }
            }
            LoadBBLayer(downInfoDic);
        }
        /// <summary>
        /// Places three cards per row, 320 pixels apart. The title font size is 31 minus half the
        /// name's UTF-8 byte count, limited to 12..18: four CJK characters are 12 bytes and give
        /// 25, shown as 18; 30 ASCII characters give 16; 44 bytes give 9, shown as 12.
        /// </summary>
        private void LoadBBLayer(Dictionary<string, ResVersionInfo> downInfoDic)
        {
            int index = 0;
            int countDown = 3;
            Grid grid_down = null;
            foreach (var item in downInfoDic)
            {
                var bbinfo = item.Value;
                if (index % countDown == 0)
                {
                    grid_down = XamlReader.Parse(xamlBBGrid) as Grid;
                    grid_down.Margin = new Thickness(0, 0, 0, 0);
                    grid_down.Visibility = Visibility.Visible;
                    this.lv_bb.Items.Add(grid_down);
                }
                Grid gridDown = XamlReader.Parse(xamlBBItem) as Grid;
                var left = ((index % countDown)) * 320 + 20;
                gridDown.Margin = new Thickness(left, 20, 0, 0);
                gridDown.Visibility = Visibility.Visible;
                grid_down.Children.Add(gridDown);
                Label label_title = gridDown.Children[1] as Label;
                label_title.Content = item.Key.Replace("_", "__");
                byte[] byteArray = Encoding.UTF8.GetBytes(item.Key);
                int fontsize_show = 31 - byteArray.Length / 2;
                if(fontsize_show < 12)
                {
                    fontsize_show = 12;
                }
                if(fontsize_show > 18)
                {
                    fontsize_show = 18;
                }
                label_title.FontSize = fontsize_show;
                // 下载功能
                Button button = gridDown.Children[2] as Button;
                // 转到url
                button.Click += (object sender, RoutedEventArgs e) =>
                {
                    Process.Start(bbinfo.url + Util.GetDateStr());
                };
                // 版本号
                Label label_version = gridDown.Children[3] as Label;
                label_version.Content = bbinfo.version;
                index++;
            }
        }
        #endregion
        #region 手机登录
        /// <summary>
        /// 计时器
        /// </summary>
        public void DisposeTimer()
        {
            // Resets the phone form: a running countdown is stopped and disposed, the account
            // selector returns to the single-account layout, and the code box is cleared.
            if (this.timerGetTime != null)
            {
                InitYzLayer();
                this.timerGetTime.Dispose();
                this.timerGetTime = null;
            }
            ChangePhoneLayer(1);
            this.tb_yzm.Text = "";
        }
        /// <summary>
        /// The account sent is the one mapped from the display name chosen in cbPhId;
        /// UrlResPhoneAccount fills that map from the last phone lookup.
        /// </summary>
        private void LoginPhoneClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tb_id.Text))
            {
                MessageBox.Show("请输入手机号!", "提示");
                return;
            }
            if (string.IsNullOrWhiteSpace(tb_yzm.Text))
            {
                MessageBox.Show("请输入验证码!", "提示");
                return;
            }
            CloseLoginOutClick(null, null);
            ShowImgPhLogin();
            Util.SaveFolderPath(FolderName, "acType", this.grid_ac.Visibility == Visibility.Visible ? "0" : "1");
            string account;
            if (!this.phoneAccountDic.TryGetValue(this.cbPhId.SelectedItem.ToString(), out account))
            {
                MessageBox.Show(string.Format("未找到用户{0}!", this.cbPhId.SelectedItem), "提示");
                return;
            }
            this.getUrlMes.LoginPhoneResult(this.tb_id.Text, this.tb_yzm.Text, account);
        }
        /// <summary>
        /// 文本内容事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbTextChanged(object sender, TextChangedEventArgs e)
        {
            // The placeholder label must be the sibling just before the text box, with its text in
            // Tag; it is emptied while the box has text and restored when the box is cleared.
            TextBox textBox = sender as TextBox;
            Grid gridControl = textBox.Parent as Grid;
            var index = gridControl.Children.IndexOf(textBox);
            Label label = gridControl.Children[index - 1] as Label;
            if (!string.IsNullOrEmpty(textBox.Text))
            {
                label.Content = "";
                return;
            }
            label.Content = label.Tag.ToString();
        }
        /// <summary>
        /// 密码框内容事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tb_paw_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordControl = sender as PasswordBox;
            if (!string.IsNullOrEmpty(passwordControl.Password))
            {
                this.lb_paw.Content = "";
                return;
            }
            this.lb_paw.Content = "请输入密码";
        }
        /// <summary>
        /// 账号密码菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AcPMLBD(object sender, MouseButtonEventArgs e)
        {
            // Switches to the account form; the visible form decides both what Enter submits and
            // the acType value saved at login.
            if (this.grid_ac.Visibility == Visibility.Visible)
            {
                return;
            }
            this.grid_ac.Visibility = Visibility.Visible;
            this.grid_ph.Visibility = Visibility.Collapsed;
            this.rect_ac.Visibility = Visibility.Visible;
            this.rect_ph.Visibility = Visibility.Collapsed;
            lb_head_ac.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            lb_head_ph.Foreground = new SolidColorBrush(Color.FromRgb(112, 112, 112));
        }
        /// <summary>
        /// 手机验证码菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhPMLBD(object sender, MouseButtonEventArgs e)
        {
            // The phone box is filled from the saved number only when it is empty, so a number
            // being typed is kept.
            if (this.grid_ph.Visibility == Visibility.Visible)
            {
                return;
            }
            this.grid_ac.Visibility = Visibility.Collapsed;
            this.grid_ph.Visibility = Visibility.Visible;
            this.rect_ac.Visibility = Visibility.Collapsed;
            this.rect_ph.Visibility = Visibility.Visible;
            lb_head_ac.Foreground = new SolidColorBrush(Color.FromRgb(112, 112, 112));
            lb_head_ph.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            if (string.IsNullOrEmpty(this.tb_id.Text))
            {
                this.tb_id.Text = Util.GetFolderPath(FolderName, "phone");
            }
        }
        /// <summary>
        /// 验证码按钮点击获取验证码号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void YzPMLBD(object sender, MouseButtonEventArgs e)
        {
            // Ignored while a countdown runs; an 11-character number triggers the lookup, and the
            // null sender lets TbIdLostFocus tell getUrlMes that this came from the button.
            if (this.lb_time.Content.ToString() != "获取验证码")
            {
                return;
            }
            if (this.tb_id.Text.Length != 11)
            {
                MessageBox.Show("手机号错误!", "错误");
                return;
            }
            this.TbIdLostFocus(null, null);
        }
        /// <summary>
        /// 验证码按钮变灰
        /// </summary>
        public void StartYzTimer()
        {
            // 启动
            if (this.timerGetTime == null)
            {
                // A WinForms timer raises Tick on the UI thread, so HandleTimeFrame can update
                // labels directly; the timer is created once and reused.
                this.timerGetTime = new System.Windows.Forms.Timer();
                this.timerGetTime.Tick += HandleTimeFrame;
                this.timerGetTime.Interval = 1000;
            }
            rect_time.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            this.showTimeNum = 60;
            this.timerGetTime.Start();
            this.lb_time.Content = "60秒";
            this.lb_time.Foreground = new SolidColorBrush(Color.FromRgb(112, 112, 112));
        }
        /// <summary>
        /// 验证码按钮初始化
        /// </summary>
        public void InitYzLayer()
        {
            // Callers must make sure the timer exists; DisposeTimer checks for null before
            // calling.
            this.timerGetTime.Stop();
            lb_time.Content = "获取验证码";
            this.lb_time.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
        }
        /// <summary>
        /// 验证码倒计时功能
        /// </summary>
        /// <param name="myObject"></param>
        /// <param name="myEventArgs"></param>
        public void HandleTimeFrame(Object myObject, EventArgs myEventArgs)
        {
            // Shows the count, then decrements it: starting from 60, the ticks show 60, 59 … 1,
            // and the 61st tick resets the button.
            if (this.showTimeNum <= 0)
            {
                this.timerGetTime.Stop();
                lb_time.Content = "获取验证码";
                lb_time.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                return;
            }
            lb_time.Content = string.Format("{0}秒", this.showTimeNum);
            this.showTimeNum--;
        }
        /// <summary>
        /// Hover colouring applies only while the button shows its idle text, not during a
        /// countdown.
        /// </summary>
        private void InMouseLeave3(object sender, MouseEventArgs e)
        {
            if (lb_time.Content.ToString() != "获取验证码")
            {
                return;
            }
            rect_time.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        }
        private void InMouseEnter3(object sender, MouseEventArgs e)
        {
            if (lb_time.Content.ToString() != "获取验证码")
            {
                return;
            }
            rect_time.Fill = new SolidColorBrush(Color.FromRgb(232, 240, 254));
        }
        /// <summary>
        /// A number containing spaces is rejected; the same number as the last lookup is ignored so
        /// refocusing does not repeat it; only 11 characters trigger a lookup, and the number is
        /// stored first.
        /// </summary>
        private void TbIdLostFocus(object sender, RoutedEventArgs e)
        {
            if (this.tb_id.Text.Contains(" "))
            {
                MessageBox.Show("手机号格式错误!", "提示");
                return;
            }
            if (this.lastPhoneId == tb_id.Text)
            {
                return;
            }
            if (tb_id.Text.Length == 11)
            {
                this.lastPhoneId = tb_id.Text;
                this.getUrlMes.LoginPhoneAccount(tb_id.Text, sender == null);
            }
        }
        System.Windows.Forms.Timer timerGetTime;
        int showTimeNum = 0;
        Dictionary<string, string> phoneAccountDic = new Dictionary<string, string>();
        public string lastPhoneId;
        /// <summary>
        /// Maps each display name to its account; with duplicate names the list shows both but the
        /// map keeps the last.
        /// </summary>
        public void UrlResPhoneAccount(List<PhoneAccountData> phoneAccountDatas)
        {
            this.phoneAccountDic = new Dictionary<string, string>();
            List<string> list1 = new List<string>();
            foreach (var item in phoneAccountDatas)
            {
                list1.Add(item.account_name);
                this.phoneAccountDic[item.account_name] = item.account;
            }
            cbPhId.ItemsSource = list1;
            // With one account the box is hidden, so that account must already be selected.
            cbPhId.SelectedIndex = 0;
            // 如果只有一个账号
            ChangePhoneLayer(list1.Count);
        }
        /// <summary>
        /// One account hides the selector and moves the code area up to top margin 93; any other
        /// count, including zero, shows the selector with the code area at 120.
        /// </summary>
        private void ChangePhoneLayer(int layerType)
        {
            // 显示Tag页
            if (layerType == 1)
            {
                this.cbPhId.Visibility = Visibility.Collapsed;
                this.grid_layer_yz.Margin = new Thickness(0, 93, 0, 0);
            }
            else
            {
                this.cbPhId.Visibility = Visibility.Visible;
                this.grid_layer_yz.Margin = new Thickness(0, 120, 0, 0);
            }
        }
        #endregion
        #region GM
        /// <summary>
        /// The support page opens only when the item's stroke is sBrush1, the instance
        /// LayerSelChanged gives the selected navigation item.
        /// </summary>
        private void WebPMLBD(object sender, MouseButtonEventArgs e)
        {
            Grid parentGrid = sender as Grid;
            Rectangle rectangle = parentGrid.Children[0] as Rectangle;
            if (rectangle.Stroke == this.sBrush1)
            {
                Process.Start("https://support-bot.example/");
            }
        }
        #endregion
        #region 项目排序
        /// <summary>
        /// 列表调整宽度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LvProSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Rows are 45 pixels narrower than the list and at least 10 wide: a list 800 wide
            // gives rows 755 wide.
            ListView listView = sender as ListView;
            double show_width = listView.ActualWidth - 45;
            if (show_width < 10)
            {
                show_width = 10;
            }
            foreach (var item in listView.Items)
            {
                Grid gridItem = item as Grid;
                gridItem.Width = show_width;
            }
        }
        /// <summary>
        /// Before the first layout ActualWidth is 0, so a row created then gets the 10-pixel
        /// minimum until the next SizeChanged.
        /// </summary>
        private void InitItemSize(Grid gridItem)
        {
            double show_width = lv_pro.ActualWidth - 45;
            if (show_width < 10)
            {
                show_width = 10;
            }
            gridItem.Width = show_width;
        }
        /// <summary>
        /// Moves the row and its DevInfo up one place, rebuilds projectDic in the new order and
        /// saves it. This depends on the row order matching projectDic order, which ReadProjectList
        /// sets up: with [A, B, C], moving C up gives [A, C, B].
        /// </summary>
        private void MoveClickUp(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            Grid grid_main = menuItem.Tag as Grid;
            DevInfo devInfo_clone = grid_main.Tag as DevInfo;
            List<DevInfo> devInfos = new List<DevInfo>();
            foreach (var item in this.projectDic)
            {
                devInfos.Add(item.Value);
            }
            int removeIndex = lv_pro.Items.IndexOf(grid_main);
            if (removeIndex <= 0)
            {
                return;
            }
            lv_pro.Items.Remove(grid_main);
            lv_pro.Items.Insert(removeIndex - 1, grid_main);
            var resRemoveIndex = devInfos.IndexOf(devInfo_clone);
            devInfos.Remove(devInfo_clone);
            devInfos.Insert(resRemoveIndex - 1, devInfo_clone);
            this.projectDic = new Dictionary<int, DevInfo>();
            foreach (var item in devInfos)
            {
                this.projectDic[item.projectId] = item;
            }
            this.SaveProJson();
        }
        /// <summary>
        /// Mirror of MoveClickUp; the last row cannot move down.
        /// </summary>
        private void MoveClickDowm(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            Grid grid_main = menuItem.Tag as Grid;
            DevInfo devInfo_clone = grid_main.Tag as DevInfo;
            List<DevInfo> devInfos = new List<DevInfo>();
            foreach (var item in this.projectDic)
            {
                devInfos.Add(item.Value);
            }
            int removeIndex = lv_pro.Items.IndexOf(grid_main);
            if (removeIndex >= lv_pro.Items.Count - 1)
            {
                return;
            }
            lv_pro.Items.Remove(grid_main);
            lv_pro.Items.Insert(removeIndex + 1, grid_main);
            var resRemoveIndex = devInfos.IndexOf(devInfo_clone);
            devInfos.Remove(devInfo_clone);
            devInfos.Insert(resRemoveIndex + 1, devInfo_clone);
            this.projectDic = new Dictionary<int, DevInfo>();
            foreach (var item in devInfos)
            {
                this.projectDic[item.projectId] = item;
            }
            this.SaveProJson();
        }
        /// <summary>
        /// Moves the row and its entry to index 0, then rebuilds and saves projectDic the same way.
        /// </summary>
        private void MoveClickSUp(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            Grid grid_main = menuItem.Tag as Grid;
            DevInfo devInfo_clone = grid_main.Tag as DevInfo;
            List<DevInfo> devInfos = new List<DevInfo>();
            foreach (var item in this.projectDic)
            {
                devInfos.Add(item.Value);
            }
            int removeIndex = lv_pro.Items.IndexOf(grid_main);
            if (removeIndex <= 0)
            {
                return;
            }
            lv_pro.Items.Remove(grid_main);
            lv_pro.Items.Insert(0, grid_main);
            devInfos.Remove(devInfo_clone);
            devInfos.Insert(0, devInfo_clone);
            this.projectDic = new Dictionary<int, DevInfo>();
            foreach (var item in devInfos)
            {
                this.projectDic[item.projectId] = item;
            }
            this.SaveProJson();
        }
        /// <summary>
        /// Moves the row and its entry to the end; the last row is left where it is.
        /// </summary>
        private void MoveClickSDowm(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            Grid grid_main = menuItem.Tag as Grid;
            DevInfo devInfo_clone = grid_main.Tag as DevInfo;
            List<DevInfo> devInfos = new List<DevInfo>();
            foreach (var item in this.projectDic)
            {
                devInfos.Add(item.Value);
            }
            int removeIndex = lv_pro.Items.IndexOf(grid_main);
            int itemMaxIndex = lv_pro.Items.Count - 1;
            if (removeIndex >= itemMaxIndex)
            {
                return;
            }
            lv_pro.Items.Remove(grid_main);
            lv_pro.Items.Add(grid_main);
            devInfos.Remove(devInfo_clone);
            devInfos.Add(devInfo_clone);
            this.projectDic = new Dictionary<int, DevInfo>();
            foreach (var item in devInfos)
            {
                this.projectDic[item.projectId] = item;
            }
            this.SaveProJson();
        }
        #endregion

        #region 旧数据
        /// <summary>
        /// 检查旧的
        /// </summary>
        private void CheckOldJson()
        {
            // Migrates legacy data only while devInfo.json is absent. Projects are kept when their
            // client folder still exists. Servers tied to a kept project give it their engine
            // details and go into addProjectDic; the rest go into newAddList when their folder
            // exists.
            var new_path = Path.Combine(this.root_path, "UserPath", "devInfo.json");
            if(File.Exists(new_path))
            {
                return;
            }
            string proPath = Path.Combine(this.root_path, "UserPath", "projectDic.json");
            this.oldProjectDic = new Dictionary<int, DevInfo>();
            this.addProjectDic = new Dictionary<int, MirInfo>();
            if (File.Exists(proPath))
            {
                StreamReader streamReader = File.OpenText(proPath);
                string json = streamReader.ReadToEnd();
                Dictionary<int, ProInfo> oldDic = JsonConvert.DeserializeObject<Dictionary<int, ProInfo>>(json);
                streamReader.Dispose();
                streamReader.Close();
                foreach (var item in oldDic)
                {
                    ProInfo proInfo = item.Value;
                    if (Directory.Exists(proInfo.devPath))
                    {
                        DevInfo devInfo = new DevInfo();
                        devInfo.devPath = proInfo.devPath;
                        this.oldProjectDic[item.Key] = devInfo;
                    }
                }
            }
            string mirPath = Path.Combine(this.root_path, "UserPath", "mirserverList.json");
            if (File.Exists(mirPath))
            {
                StreamReader streamReader = File.OpenText(mirPath);
                string json = streamReader.ReadToEnd();
                List<MirInfo> oldMirInfos = JsonConvert.DeserializeObject<List<MirInfo>>(json);
                streamReader.Dispose();
                streamReader.Close();
                Dictionary<string, MirInfo> oldMirDic = new Dictionary<string, MirInfo>();
                foreach(var item in oldMirInfos)
                {
                    // A projectId of -1, or an id whose client folder was dropped, makes the
                    // server standalone.
                    if(item.projectId != -1 && oldProjectDic.ContainsKey(item.projectId))
                    {
                        var devInfo = this.oldProjectDic[item.projectId];
                        devInfo.mirPath = item.mirPath;
                        devInfo.mir_vname = item.mir_name;
                        devInfo.mir_version = item.mir_version;
                        devInfo.mir_vshow = item.v_mir;
                        this.addProjectDic[item.projectId] = item;
                    }
                    else
                    {
                        // Standalone servers are keyed by folder path, so several entries for one
                        // folder collapse into the last.
                        oldMirDic[item.mirPath] = item;
                    }
                }
                this.newAddList = new List<MirInfo>();
                foreach(var item in oldMirDic)
                {
                    if (Directory.Exists(item.Value.mirPath))
                    {
                        this.newAddList.Add(item.Value);
                    }
                }
            }
        }
        List<MirInfo> newAddList = new List<MirInfo>();
        Dictionary<int, DevInfo> oldProjectDic = new Dictionary<int, DevInfo>();
        Dictionary<int, MirInfo> addProjectDic = new Dictionary<int, MirInfo>();
        /// <summary>
        /// Passed to getUrlMes.AddProlist as the reply callback; MainLoaded subscribes AddDefProRes
        /// to it.
        /// </summary>
        public event UrlProDel AddProFunc;
        /// <summary>
        /// The legacy server currently being registered; the chain sends one request at a time, so
        /// one field is enough.
        /// </summary>
        MirInfo addDefInfo = null;
        /// <summary>
        /// 添加新的服务端
        /// </summary>
        private void AddNewMirPro()
        {
            // Takes the last queued legacy server and names the project after a note file in its
            // folder, or else the folder name, plus a fixed suffix. The client version comes from
            // its engine's list entry or the default. With nothing left, projectDic is saved.
            if (this.newAddList.Count == 0)
            {
                this.SaveProJson();
                return;
            }
            this.addDefInfo = this.newAddList[this.newAddList.Count - 1];
            this.newAddList.RemoveAt(this.newAddList.Count - 1);
            string txtPath = Path.Combine(this.addDefInfo.mirPath, "备注名.txt");
            string newName = Path.GetFileName(this.addDefInfo.mirPath);
            if (File.Exists(txtPath))
            {
                string fileName = File.ReadAllText(txtPath, Encoding.UTF8).Trim();
                if(!string.IsNullOrEmpty(fileName))
                {
                    newName = fileName;
                }
            }
            newName += "(原服务端)";
            string devVersion = this.defVersionInfo.v_dev;
            VersionInfo versionInfo;
            if (this.mirInfoDic.TryGetValue(this.addDefInfo.v_mir, out versionInfo))
            {
                devVersion = versionInfo.v_dev;
            }
            this.getUrlMes.AddProlist(newName, devVersion, this.AddProFunc);
        }
        /// <summary>
        /// Builds the DevInfo from the server reply plus the pending legacy server's engine
        /// details, adds its row, then calls AddNewMirPro for the next folder.
        /// </summary>
        private void AddDefProRes(ProJsonList proJsonList)
        {
            DevInfo devInfo = new DevInfo();
            devInfo.env = proJsonList.env.ToString();
            devInfo.projectId = proJsonList.projectId;
            devInfo.projectName = proJsonList.projectName;
            devInfo.mirPath = addDefInfo.mirPath;
            devInfo.mir_vname = addDefInfo.mir_name;
            devInfo.mir_version = addDefInfo.mir_version;
            devInfo.mir_vshow = addDefInfo.v_mir;
            this.projectDic[devInfo.projectId] = devInfo;
            this.AddProItem(devInfo);
            this.AddNewMirPro();
        }
        #endregion

        #region 本地重新登录开关
        // 重新登录开关
        string login_ver;
        /// <summary>
        /// 刷新重新登录版本
        /// </summary>
        private void LoadRestartLogin()
        {
            // The downloaded text is used as a key suffix: while no login_ver_<text> setting
            // exists the login panel is shown, so each new value forces one re-login, and
            // SaveLoginVer records it.
            string path = System.IO.Path.Combine(Environment.CurrentDirectory, "Temp/login_ver.txt");
            string relogin = Util.dUrl + "quasaRio/重新登录版本.txt";
            DownloadHelper.DownLoadVersion(relogin, path);
            if(!File.Exists(path))
            {
                return;
            }
            string text = File.ReadAllText(path, Encoding.UTF8);
            this.login_ver = text.Replace("\r\n", "");
            var logVer = Util.GetFolderPath(FolderName, "login_ver_" + this.login_ver);
            if(string.IsNullOrEmpty(logVer))
            {
                this.ShowGridLogin();
            }
        }
        /// <summary>
        /// 更新重新登录版本
        /// </summary>
        public void SaveLoginVer()
        {
            // Stores "1" under the current key only once, so later calls with the same text do
            // nothing.
            var logVer = Util.GetFolderPath(FolderName, "login_ver_" + this.login_ver);
            if (string.IsNullOrEmpty(logVer))
            {
                Util.SaveFolderPath(FolderName, "login_ver_" + this.login_ver, "1");  
            }
        }
        #endregion
    }
}
