/*
 * Plain data holder of three public string fields: version, build and resVer.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Net.Http.Headers;

namespace M2Hub
{
    public class PcVersion
    {
        public string version;
        public string build;
        public string resVer;
    }
}
