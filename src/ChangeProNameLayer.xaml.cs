/*
 * Dialog that shows the device's project name, lets the user edit it, writes the new name into the
 * shared DevInfo and has selFileLayer.getUrlMes update the project list.
 */
using System.Windows;
using System.Windows.Controls;

namespace M2Hub
{
    /// <summary>
    /// ChangeProNameLayer.xaml 的交互逻辑
    /// </summary>
    public partial class ChangeProNameLayer : Window
    {
        private string FolderName = "ChangeProNameLayer";

        private SelFileLayer selFileLayer;
        private DevInfo devInfo;
        private System.Windows.Controls.Label label;
        public ChangeProNameLayer(SelFileLayer _selFileLayer, DevInfo _devInfo, System.Windows.Controls.Label _label)
        {
            InitializeComponent();
            selFileLayer = _selFileLayer;
            devInfo = _devInfo;
            label = _label;
        }

        private void MainLoaded(object sender, RoutedEventArgs e)
        {

            tb_dev.Text = devInfo.projectName;
        }

        //更改名称
        private void ChangeNameClick(object sender, RoutedEventArgs e)
        {
            // If ShowGridLogin() returns true, nothing is changed and the dialog stays open.
            if (selFileLayer.ShowGridLogin()) {
                return;
            }
            if (string.IsNullOrWhiteSpace(tb_dev.Text)) {
                MessageBox.Show("请输出新的客户端名", "提示");
                return;
            }
            // The name is set on devInfo before UpdateProlist, because that call receives the same
            // object and so sees the new name.
            devInfo.projectName = tb_dev.Text;
            selFileLayer.getUrlMes.UpdateProlist(devInfo, label);
            Close();
        }
    }
}
