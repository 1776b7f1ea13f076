/*
 * Dialog for editing three folder paths (res, server and assets) for one project, prefilled from
 * values stored under a key built from the project id. On confirm, each path gets backslashes
 * turned into forward slashes and trailing slashes stripped. A single slash is appended to any
 * path that is not empty. All three then go to UpdateGmResUrl on selFileLayer.getUrlMes together
 * with the key, and the window closes. The other handlers provide hover colours, closing and
 * dragging for the window.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace M2Hub
{
    public partial class ChangeGmRes : Window
    {
        private readonly string FolderName = "ChangeGmRes";
        private SolidColorBrush fBrush1 = new SolidColorBrush(Color.FromArgb(255, 53, 56, 66));
        private SolidColorBrush fBrush2 = new SolidColorBrush(Color.FromArgb(255, 90, 90, 100));

        private SelFileLayer selFileLayer;
        private DevInfo devInfo;

        public ChangeGmRes(
            SelFileLayer _selFileLayer,
            DevInfo _devInfo)
        {
            InitializeComponent();

            selFileLayer = _selFileLayer;
            devInfo = _devInfo;

            // The constructor runs after the field initializer, so this value replaces the
            // default; for example, project id 7 gives "ChangeGmRes_7", so each project keeps its
            // own stored paths.
            FolderName = "ChangeGmRes_" + devInfo.projectId;
        }


        private void MainLoaded(object sender, RoutedEventArgs e)
        {

            tb_res.Text = Util.GetFolderPath(FolderName, "res");
            tb_server.Text = Util.GetFolderPath(FolderName, "server");
            tb_assets.Text = Util.GetFolderPath(FolderName, "assets");
        }

        private void Helpclick(object sender, EventArgs e)
        {
            Util.OpenUrl("http://engine-doc.example/web/#/132/171827");
        }


        private void ChangeListClick(object sender, MouseButtonEventArgs e)
        {
            // The path is normalised so it ends in exactly one slash: "C:\a\res\" becomes
            // "C:/a/res" here and "C:/a/res/" below, while an empty box stays empty rather than
            // becoming "/".
            string resUrl = tb_res.Text.Replace("\\", "/").TrimEnd('/');
            string serverUrl = tb_server.Text.Replace("\\", "/").TrimEnd('/');
            string assetsUrl = tb_assets.Text.Replace("\\", "/").TrimEnd('/');

            if (!string.IsNullOrEmpty(resUrl))
            {
                resUrl += "/";
            }

            if (!string.IsNullOrEmpty(serverUrl))
            {
                serverUrl += "/";
            }

            if (!string.IsNullOrEmpty(assetsUrl))
            {
                assetsUrl += "/";
            }

            selFileLayer.getUrlMes.UpdateGmResUrl(devInfo.projectId, FolderName, resUrl, serverUrl, assetsUrl);
            this.Close();
        }

        private void ImagePMLBU(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }


        private void InMouseLeave(object sender, MouseEventArgs e)
        {
            var _grid = sender as Grid;
            // This assumes the hovered Grid's first child is the Rectangle to recolour; entering
            // sets fBrush2 and leaving restores fBrush1.
            var item = _grid.Children[0] as Rectangle;
            item.Fill = fBrush1;
        }

        private void InMouseEnter(object sender, MouseEventArgs e)
        {
            var _grid = sender as Grid;
            var item = _grid.Children[0] as Rectangle;
            item.Fill = fBrush2;
        }

        private void MainMLBD(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
