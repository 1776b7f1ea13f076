/*
 * Shows a project's list of server entries as editable rows for name, client version, IP and port,
 * and lets the user add, delete or save them. On load it serializes the hidden row template
 * gridServerItemClone and asks selFileLayer.getUrlMes to fetch the list, passing UrlSeverFunc as
 * the callback. The callback stores the list in severListInfoList and builds one row per entry
 * from the template. Saving, adding and deleting all change the SeverListInfo objects in that
 * list, and SendChangeListArr passes the list to UpdateSeverList. A short status message fades in
 * and out under the control of timerGetTime2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.Windows.Shapes;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;

using System.ComponentModel;

namespace M2Hub
{
    /// <summary>
    /// ModelListLayer.xaml 的交互逻辑
    /// </summary>
    public partial class ModelListLayer : Window
    {
        #region//属性
        private readonly string FolderName = "ModelListLayer";
        private SelFileLayer selFileLayer;
        private DevInfo devInfo;
        /// <summary>
        /// Set while a refresh is in progress so repeated refresh clicks are ignored; cleared one
        /// second after the list arrives.
        /// </summary>
        private bool isRushList;
        public string modlistStr;
        /// <summary>
        /// XAML text of the row template, captured at load and parsed again for every row, so each
        /// row is an independent copy.
        /// </summary>
        private string xamlGridServerItemClone;
        private string errorStr;

        /// <summary>
        /// Each row's Tag holds one of these objects, and saving matches rows to entries by
        /// position.
        /// </summary>
        private List<SeverListInfo> severListInfoList;//获取下来的区服信息

        System.Windows.Forms.Timer timerGetTime2;

        /// <summary>
        /// Starts as a copy of selFileLayer.devVersionList; versions found on entries but missing
        /// from that list are appended so the combo boxes can still show them.
        /// </summary>
        private List<string> showVersionList;//服里支持的客户端版本

        #endregion

        #region//颜色
        private System.Windows.Media.SolidColorBrush fBrush1
            = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(0xff, 0x35, 0x38, 0x42));
        private System.Windows.Media.SolidColorBrush fBrush2
           = new System.Windows.Media.SolidColorBrush(
               System.Windows.Media.Color.FromArgb(0xff, 0x5A, 0x5A, 0x64));


        #endregion
        #region//事件
        /// <summary>
        /// RushSeverList is subscribed in the constructor, and the event itself is handed to the
        /// fetch as its completion callback.
        /// </summary>
        public event UrlSeverDel UrlSeverFunc;

        #endregion

        /// <summary>
        /// The version list is copied into a new List, so versions appended later do not change
        /// selFileLayer.devVersionList.
        /// </summary>
        public ModelListLayer(SelFileLayer _selFileLayer, DevInfo _devInfo)
        {
            InitializeComponent();
            UrlSeverFunc += RushSeverList;

            selFileLayer = _selFileLayer;
            devInfo = _devInfo;
            this.showVersionList = new List<string>();
            foreach (var item in selFileLayer.devVersionList)
            {
                showVersionList.Add(item);
            }

        }

        /// <summary>
        /// The timer is created before anything can call ShowMessageLable. The template is saved
        /// before the fetch starts because AddServerGrid parses it for every row.
        /// </summary>
        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            InitShowTimer();

            xamlGridServerItemClone = XamlWriter.Save(this.gridServerItemClone);



            GetSeverList();

            lb_laye.Content = System.IO.Path.GetFileName(devInfo.projectName);
        }

        /// <summary>
        /// Stops and disposes the message timer so it cannot tick after the window has closed.
        /// </summary>
        private void MainClosing(object sender, CancelEventArgs e)
        {
            timerGetTime2.Stop();
            timerGetTime2.Dispose();
        }
        private void InitShowTimer()
        {
            this.timerGetTime2 = new System.Windows.Forms.Timer();
            this.timerGetTime2.Tick += new EventHandler(HandleTime2);
            // The message stays fully shown about 1.5 seconds after it appears, then fades out
            // over 0.3 seconds.
            this.timerGetTime2.Interval = 1500;
        }
        public void HandleTime2(Object myObject, EventArgs myEventArgs)
        {
            // Stopping at the first tick makes the timer one-shot for each message.
            this.timerGetTime2.Stop();
            DoubleAnimation da = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.3)));
            da.Completed += new EventHandler(AnimationHeightCompleted);
            this.mesShow.BeginAnimation(UIElement.OpacityProperty, da);

        }

        private void AnimationHeightCompleted(object sender, EventArgs e)
        {
            // Collapsing after the fade removes the invisible message from layout and hit testing.
            this.mesShow.Visibility = Visibility.Collapsed;


        }

        /// <summary>
        /// Shows text in the message bar with a 0.3 second fade-in.
        /// </summary>
        private void ShowMessageLable(string str)
        {
            this.MessageLable.Content = str;

            this.mesShow.Opacity = 0;
            this.mesShow.Visibility = Visibility.Visible;
            DoubleAnimation da = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            this.mesShow.BeginAnimation(UIElement.OpacityProperty, da);

            // Stop followed by Start restarts the countdown, so a new message shown while another
            // is visible gets the full display time.
            timerGetTime2.Stop();
            timerGetTime2.Start();

        }
        private void ImagePMLBU(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        #region//按钮
        private void InMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var grid = sender as System.Windows.Controls.Grid;
            var rectangle = grid.Children[0] as System.Windows.Shapes.Rectangle;
            rectangle.Fill = this.fBrush1;
        }

        private void InMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var grid = sender as System.Windows.Controls.Grid;
            var rectangle = grid.Children[0] as System.Windows.Shapes.Rectangle;
            rectangle.Fill = this.fBrush2;

        }

        #endregion

        #region//区服相关
        /// <summary>
        /// A click during an active refresh does nothing. The flag is cleared by
        /// ChangeIsRushListState, not here, once the callback has run.
        /// </summary>
        private void RushListClick(object sender, MouseButtonEventArgs e)
        {
            if (isRushList)
            {
                return;
            }
            this.isRushList = true;

            GetSeverList();


        }

        public void GetSeverList()
        {
            this.lv_sel2.Items.Clear();

            // The rows are cleared first, so the list appears empty until the callback rebuilds
            // it.
            this.selFileLayer.getUrlMes.GetSeverList(devInfo, UrlSeverFunc);
        }
        /// <summary>
        /// Callback from the fetch: it keeps the list for later edits, draws the rows, and then
        /// starts the delayed unlock of the refresh button.
        /// </summary>
        private void RushSeverList(List<SeverListInfo> _severListInfoList)
        {
            severListInfoList = _severListInfoList;
            RushServerGrid(severListInfoList);
            ChangeIsRushListState();

        }

        /// <summary>
        /// async void: the one-second delay keeps refresh locked briefly after each rebuild, and
        /// the flag is reset on the UI context once the delay ends.
        /// </summary>
        private async void ChangeIsRushListState()
        {
            await Task.Delay(1000);
            isRushList = false;
        }

        /// <summary>
        /// Redraws the rows from the stored list and announces the change as finished.
        /// </summary>
        public void RushServerGrid()
        {
            RushServerGrid(severListInfoList);
            ShowMessageLable("修改完成");
        }
        private void RushServerGrid(List<SeverListInfo> serverDataList)
        {


            this.lv_sel2.Items.Clear();
            foreach (var serverDataObj in serverDataList)
            {
                AddServerGrid(serverDataObj);

            }
        }

        /// <summary>
        /// The template's children are used by fixed index: 1 name TextBox, 3 version ComboBox, 5
        /// IP TextBox, 7 port TextBox, 8 menu button Grid, 9 help Image. CbVersionChange and
        /// ChangeListClick use the same indices, so changing the template layout means updating all
        /// three.
        /// </summary>
        private void AddServerGrid(SeverListInfo serverDataObj)
        {

            System.Windows.Controls.Grid serverGrid = XamlReader.Parse(this.xamlGridServerItemClone) as System.Windows.Controls.Grid;

            serverGrid.Margin = new System.Windows.Thickness(0, 0, 0, 0);
            serverGrid.Visibility = System.Windows.Visibility.Visible;
            serverGrid.Tag = serverDataObj;
            lv_sel2.Items.Add(serverGrid);
            var textBoxName = serverGrid.Children[1] as System.Windows.Controls.TextBox;
            var cbVersion = serverGrid.Children[3] as System.Windows.Controls.ComboBox;
            var textBoxIP = serverGrid.Children[5] as System.Windows.Controls.TextBox;
            var textBoxPORT = serverGrid.Children[7] as System.Windows.Controls.TextBox;
            var imgHelp = serverGrid.Children[9] as System.Windows.Controls.Image;



            textBoxName.Text = serverDataObj.serverName;
            textBoxIP.Text = serverDataObj.serverIp;
            textBoxPORT.Text = serverDataObj.serverPort.ToString();

            //服里没有,就显示过时

            if (!selFileLayer.devVersionList.Contains(serverDataObj.urlSuffix))
            {
                if (!showVersionList.Contains(serverDataObj.urlSuffix))
                {
                    showVersionList.Add(serverDataObj.urlSuffix);
                }
                imgHelp.Visibility = System.Windows.Visibility.Visible;

                // A very long show duration keeps the warning tooltip open for as long as the
                // pointer rests on the icon.
                ToolTipService.SetShowDuration(imgHelp, 1000000);
                imgHelp.ToolTip = "版本号已过时, 请更换其他客户端版本!";
            }

            cbVersion.ItemsSource = showVersionList;
            cbVersion.SelectedValue = serverDataObj.urlSuffix;
            // If the entry's version is not in the list, nothing is selected (index -1) and the
            // first version is chosen instead. The change handler is attached only after this, so
            // the initial selection does not trigger the outdated-version warning.
            if (showVersionList.Count > 0)
            {
                if (cbVersion.SelectedIndex == -1)
                {
                    cbVersion.SelectedIndex = 0;
                }
                cbVersion.SelectionChanged += CbVersionChange;
            }

            var gridClick = serverGrid.Children[8] as System.Windows.Controls.Grid;

            gridClick.Tag = serverGrid;

            gridClick.MouseLeftButtonUp += new MouseButtonEventHandler(GridDianClick);
            gridClick.MouseLeave += new System.Windows.Input.MouseEventHandler(InMouseLeave2);
            gridClick.MouseEnter += new System.Windows.Input.MouseEventHandler(InMouseEnter2);


            AddModelContextMenu(serverGrid);
        }

        /// <summary>
        /// Rejects choosing a version that is not in devVersionList. Setting index 0 raises
        /// SelectionChanged again, so the first item goes through the same check; a valid choice
        /// hides the row's warning icon.
        /// </summary>
        private void CbVersionChange(object sender, SelectionChangedEventArgs e)
        {
            var cobox = sender as ComboBox;
            var parentGrid = cobox.Parent as Grid;
            var imgHelp = parentGrid.Children[9] as System.Windows.Controls.Image;
            var versionStr = cobox.SelectedValue.ToString();
            if (!selFileLayer.devVersionList.Contains(versionStr))
            {
                MessageBox.Show("版本号已过时, 请联系客服或更换其他客户端版本!");
                cobox.SelectedIndex = 0;
                return;
            }

            imgHelp.Visibility = System.Windows.Visibility.Collapsed;
        }

		/// <summary>
		/// 增加右键菜单---删除区服
		/// </summary>
		/// <param name="parent"></param>
		private void AddModelContextMenu(Grid parent)
        {

            // The menu item's Tag holds the same SeverListInfo as the row, which is how
            // ModelDelClick finds the entry to remove.
            ContextMenu cm = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Header = "删除区服";
            mi.Tag = parent.Tag;
            mi.Click += new RoutedEventHandler(ModelDelClick);
            cm.Items.Add(mi);


            parent.ContextMenu = cm;


        }

        /// <summary>
        /// A left click on the row's button opens that row's context menu, following the button's
        /// Tag back to the row Grid.
        /// </summary>
        private void GridDianClick(object sender, MouseButtonEventArgs e)
        {

            var gridClick = sender as Grid;

            var gridServerItem = gridClick.Tag as Grid;

            gridServerItem.ContextMenu.IsOpen = true;



        }

        /// <summary>
        /// Unlike the window buttons, these row buttons show and hide their first-child Rectangle
        /// instead of changing its color.
        /// </summary>
        private void InMouseLeave2(object sender, MouseEventArgs e)
        {
            var grid = sender as System.Windows.Controls.Grid;
            var rectangle = grid.Children[0] as System.Windows.Shapes.Rectangle;
            rectangle.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void InMouseEnter2(object sender, MouseEventArgs e)
        {
            var grid = sender as System.Windows.Controls.Grid;
            var rectangle = grid.Children[0] as System.Windows.Shapes.Rectangle;
            rectangle.Visibility = System.Windows.Visibility.Visible;

        }

        /// <summary>
        /// Copies each row back into the entry at the same position, relying on the rows having
        /// been built in list order.
        /// </summary>
        private void ChangeListClick(object sender, MouseButtonEventArgs e)
        {

            if (severListInfoList.Count == 0)
            {
                MessageBox.Show("未找到列表!", "错误");
                return;
            }
            int i = 0;
            foreach (System.Windows.Controls.Grid item in this.lv_sel2.Items)
            {
                // Any extra rows beyond the list length are not saved.
                if (i >= severListInfoList.Count)
                {
                    return;
                }
                var severListInfo = severListInfoList[i];
                var textBoxName = item.Children[1] as System.Windows.Controls.TextBox;
                var cbVersion = item.Children[3] as System.Windows.Controls.ComboBox;
                var textBoxIP = item.Children[5] as System.Windows.Controls.TextBox;
                var textBoxPORT = item.Children[7] as System.Windows.Controls.TextBox;

                // An empty IP or port box keeps the entry's previous value.
                if (!string.IsNullOrEmpty(textBoxIP.Text))
                {
                    severListInfo.serverIp = textBoxIP.Text;
                }
                if (!string.IsNullOrEmpty(textBoxPORT.Text))
                {
                    // A port that is not a whole number in 1–65535 aborts the save without
                    // sending. Rows before it have already been copied into their entries in
                    // memory.
                    if (!int.TryParse(textBoxPORT.Text, out int port) || port < 1 || port > 65535)
                    {
                        MessageBox.Show("端口错误: " + textBoxPORT.Text, "错误");
                        return;
                    }
                    severListInfo.serverPort = port;
                }

                var versionStr = cbVersion.SelectedValue.ToString();
                if (!string.IsNullOrEmpty(versionStr))
                {
                    severListInfo.urlSuffix = versionStr;
                }
                // The name is always copied, even when the box is empty.
                severListInfo.serverName = textBoxName.Text;



                i++;
            }

            // Any entry still without a version gets the default v_dev version before sending.
            foreach (var item in severListInfoList)
            {
                if (string.IsNullOrEmpty(item.urlSuffix))
                {
                    item.urlSuffix = selFileLayer.defVersionInfo.v_dev;
                }
            }

           

            SendChangeListArr();
        }

        /// <summary>
        /// Deletion is refused when only one row is shown. Only the in-memory list changes here
        /// before it is sent; the rows on screen are not rebuilt by this method.
        /// </summary>
        private void ModelDelClick(object sender, RoutedEventArgs e)
        {
            if (this.lv_sel2.Items.Count == 1)
            {
                MessageBox.Show("列表不能为空!");
                return;
            }
            var menuItem = sender as MenuItem;
            var serverData = menuItem.Tag as SeverListInfo;

            if (MessageBox.Show("是否删除区服" + serverData.serverName + "?", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            severListInfoList.Remove(serverData);

            SendChangeListArr();
        }

        /// <summary>
        /// New entries are capped at 10 rows, counting the rows currently shown.
        /// </summary>
        private void AddListClick(object sender, MouseButtonEventArgs e)
        {
            if (this.lv_sel2.Items.Count >= 10)
            {
                MessageBox.Show("列表最多支持10个!");
                return;
            }

            // The new id is one past the highest id or serverId in use, e.g. ids 1, 2 and 4 give
            // id 5 and the name 工具测试5服.
            int newId = severListInfoList.Count == 0 ? 1 : severListInfoList.Max(item => Math.Max(item.id, item.serverId)) + 1;

            SeverListInfo severListInfo = null;
            // A new entry starts as a Clone of the first entry, or a fresh SeverListInfo when the
            // list is empty, and then gets its own name and both ids.
            if (severListInfoList.Count == 0)
            {
                severListInfo = new SeverListInfo();
            }
            else
            {
                severListInfo = severListInfoList[0].Clone();
            }
            severListInfo.serverName = string.Format("工具测试{0}服", newId);
            severListInfo.id = newId;
            severListInfo.serverId = newId;

            severListInfoList.Add(severListInfo);

            SendChangeListArr();
        }

        /// <summary>
        /// Sends the whole current list for the project and passes this window along with it;
        /// nothing here waits for the result.
        /// </summary>
        private async void SendChangeListArr()
        {
            selFileLayer.getUrlMes.UpdateSeverList(this,devInfo.projectId, severListInfoList);
        }

        #endregion

        #region//标题栏
        /// <summary>
        /// Lets the borderless window be dragged by its title area while the left button is held.
        /// </summary>
        private void MainMLBD(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        #endregion


    }
}
