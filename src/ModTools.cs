/*
 * Builds a structure holding a list with one SubMod, whose dictionary maps "gmResURL_win" to the
 * given server and "gmResVer" to Util.GetDateTime().
 */
using System.Collections.Generic;

namespace M2Hub
{
    public class ModData
    {
        public List<SubMod> subMod;
        public ModData(string server)
        {
            subMod = new List<SubMod>();
            SubMod serverData = new SubMod(server);
            subMod.Add(serverData);
        }
    }

    public class SubMod
    {
        public Dictionary<string, string> serverGroup;
        public SubMod(string server)
        {
            serverGroup = new Dictionary<string, string>();
            serverGroup["gmResURL_win"] = server;
            serverGroup["gmResVer"] = Util.GetDateTime();
        }
    }
}
