/*
 * Lets the user view and edit the game address and base port stored in GCConfig.ini inside the
 * folder at mirInfo.mirPath. On load it shows the folder name and fills tb_ip and tb_port from the
 * file. Clicking the change control rewrites the file from the two boxes, points GameDir at that
 * folder, and closes the window. Reading and writing both use Encoding.Default and split the text
 * on CRLF, so the rest of the file is kept line for line.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Microsoft.Win32;

namespace M2Hub
{
    /// <summary>
    /// MirConfigLayer.xaml 的交互逻辑
    /// </summary>
    public partial class MirConfigLayer : Window
    {
        #region//属性

        private readonly string FolderName = "MirConfigLayer";
        private SelFileLayer selFileLayer;
        private DevInfo mirInfo;
        private bool isRushList;
        private int useIdNum;
        public string modlistStr;
        private string errorStr;


        #endregion

        #region//颜色
        private System.Windows.Media.SolidColorBrush fBrush1
            = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(0xff, 0x35, 0x38, 0x42));
        private System.Windows.Media.SolidColorBrush fBrush2
           = new System.Windows.Media.SolidColorBrush(
               System.Windows.Media.Color.FromArgb(0xff, 0x5A, 0x5A, 0x64));
      

        #endregion



        /// <summary>
        /// mirInfo must be set here, before the Loaded handler runs, because loading and saving
        /// both build the ini path from mirInfo.mirPath.
        /// </summary>
        public MirConfigLayer(SelFileLayer _selFileLayer, DevInfo _mirInfo)
        {
            InitializeComponent();

            selFileLayer = _selFileLayer;
            mirInfo = _mirInfo;
        }

        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            // The title label shows only the last path segment of mirPath, for example the folder
            // name of the engine directory.
            lb_laye.Content = Path.GetFileName(mirInfo.mirPath);
            InitGCConfig();
        }
        private void ImagePMLBU(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }
        #region//按钮
        /// <summary>
        /// Assumes the sender is a Grid whose first child is a Rectangle; on leave the fill goes
        /// back to the darker brush fBrush1.
        /// </summary>
        private void InMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var grid = sender as System.Windows.Controls.Grid;
            var rectangle = grid.Children[0] as System.Windows.Shapes.Rectangle;
            rectangle.Fill = this.fBrush1;
        }

        /// <summary>
        /// On enter the same Rectangle gets the lighter fBrush2, giving a hover highlight.
        /// </summary>
        private void InMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var grid = sender as System.Windows.Controls.Grid;
            var rectangle = grid.Children[0] as System.Windows.Shapes.Rectangle;
            rectangle.Fill = this.fBrush2;

        }

        #endregion
        #region//标题栏
        /// <summary>
        /// Lets the borderless window be dragged by its title area; DragMove only works while the
        /// left mouse button is down.
        /// </summary>
        private void MainMLBD(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        #endregion
        #region//配置
        /// <summary>
        /// Fills the two text boxes from the existing ini; keys other than GameAddr and BasePort
        /// are ignored here.
        /// </summary>
        private void InitGCConfig()
        {
            string gcPath = Path.Combine(mirInfo.mirPath, @"GCConfig.ini");

            if (File.Exists(gcPath))
            {
                string nowConfig = File.ReadAllText(gcPath, Encoding.Default);
                // Only CRLF counts as a line break, so a file using bare LF comes back as one
                // piece and matches no key.
                string[] ipInfoArr = nowConfig.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                foreach (string str in ipInfoArr)
                {
                    if (str.Contains("="))
                    {
                        string[] dataInfoArr = str.Split('=');
                        // A line such as "A=b=c" splits into three parts and is skipped, and keys
                        // are compared exactly, so "GameAddr = x" with spaces does not match.
                        if (dataInfoArr.Length == 2)
                        {
                            if (dataInfoArr[0] == "GameAddr")
                            {
                                tb_ip.Text = dataInfoArr[1];
                            }
                            else if (dataInfoArr[0] == "BasePort")
                            {
                                tb_port.Text = dataInfoArr[1];
                            }
                        }
                    }

                }
            }
            else
            {
                // When the file is missing, the boxes keep whatever the XAML gave them.
                MessageBox.Show("未找到" + gcPath + "\r\n请先启动一次引擎!", "错误");
            }

        }


        /// <summary>
        /// Rebuilds the ini text line by line, replacing the values of GameDir, GameAddr and
        /// BasePort and copying every other line unchanged.
        /// </summary>
        private void ChangeListClick(object sender, MouseButtonEventArgs e)
        {
            string gcPath = Path.Combine(mirInfo.mirPath, @"GCConfig.ini");

            if (!File.Exists(gcPath))
            {
                MessageBox.Show("未找到" + gcPath + "\r\n请先启动一次引擎!", "错误");
                return;
            }
            string writeStr = "";
            string nowConfig = File.ReadAllText(gcPath, Encoding.Default);
            string[] ipInfoArr = nowConfig.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (string str in ipInfoArr)
            {
                if (str.Contains("="))
                {
                    string[] dataInfoArr = str.Split('=');
                    if (dataInfoArr.Length == 2)
                    {
                        // Only keys already present are rewritten; a file without GameAddr, for
                        // example, gets no GameAddr line added.
                        if (dataInfoArr[0] == "GameDir")
                        {
                            writeStr += "GameDir=" + mirInfo.mirPath + "\r\n";
                            continue;
                        }
                        else if (dataInfoArr[0] == "GameAddr")
                        {
                            // The box text is written as typed.
                            writeStr += "GameAddr=" + this.tb_ip.Text + "\r\n";
                            continue;
                        }
                        else if (dataInfoArr[0] == "BasePort")
                        {
                            writeStr += "BasePort=" + this.tb_port.Text + "\r\n";
                            continue;
                        }
                    }
                }
                // Lines without "=", lines with extra "=" parts and all other keys are copied
                // unchanged.
                writeStr += str + "\r\n";

            }
            // The last piece of the split had no line break after it in the file.
            writeStr = writeStr.Substring(0, writeStr.Length - 2);
            // FileMode.Create truncates the existing file, so the whole file is replaced by
            // writeStr.
            FileStream fs1 = new FileStream(gcPath, FileMode.Create);
            StreamWriter sw1 = new StreamWriter(fs1, Encoding.Default);
            sw1.Write(writeStr);
            sw1.Close();
            fs1.Close();

            // The window closes only after a successful write; the early return above leaves it
            // open.
            Close();
        }





        #endregion


    }
}
