using System.Collections.Generic;

namespace M2Hub
{
    public delegate void UrlProDel(ProJsonList proJsonList);
    public delegate void UrlSeverDel(List<SeverListInfo> severListInfoList);

    //项目 (UserPath/devInfo.json)
    public class DevInfo
    {
        public int projectId;
        public string projectName = "";
        public string env = "";//服务器返回的env(json文本)
        public string devPath = "";//客户端目录
        public string mirPath = "";//服务端目录
        public string mir_vname = "";
        public string mir_version = "";
        public string mir_vshow = "";

        public DevInfo()
        {
        }

        public DevInfo(ProJsonList proJsonList)
        {
            projectId = proJsonList.projectId;
            projectName = proJsonList.projectName;
            env = proJsonList.env.ToString();
        }
    }

    //版本.txt 的一行
    public class VersionInfo
    {
        public string v_mir = "";
        public string v_dev = "";
        public string mir_name = "";
        public string mir_version = "";
        public string uptime = "";
    }

    //旧的 UserPath/mirserverList.json
    public class MirInfo
    {
        public int projectId = -1;//-1 没有项目
        public string mirPath;
        public string mir_name;
        public string mir_version;
        public string v_mir;
    }

    //旧的 UserPath/projectDic.json
    public class ProInfo
    {
        public string devPath;
    }

    //版本库.txt 的一行
    public class ResVersionInfo
    {
        public string url;
        public string version;

        public ResVersionInfo(string _url, string _version)
        {
            url = _url;
            version = _version;
        }
    }
}
