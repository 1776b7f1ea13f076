/*
 * Wraps the tool's HTTP calls to two backends: a signed user API for logging in by password or by
 * phone and SMS code, and a GM tools API, authorized by the x-token header, for listing, adding,
 * renaming and deleting projects and for saving server lists and resource URLs. Each public call
 * is async void and sends one request on a fresh HttpClient. It counts the reply as a success only
 * when the raw body contains the text "code":200, and on failure pulls the msg field out with a
 * regex. Results are pushed into the shared SelFileLayer, a callback or a ModelListLayer rather
 * than returned. The token is the shared state: the login calls set it and write the login data to
 * UserPath/data_cache.json, the GM calls refuse to run without it, and a reply whose msg equals
 * noTokenStr clears it through OpenLoginLayer.
 */
using M2Hub;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace M2Hub
{
    /// <summary>
    /// Bound to one SelFileLayer at construction; every method that gets a reply reads or updates
    /// that layer, so callers must create this after the layer exists.
    /// </summary>
    public class GetUrlMes
    {
        /// <summary>
        /// Set only by the constructor; every method that reaches a reply dereferences it, so it
        /// must not be null.
        /// </summary>
        private SelFileLayer selFileLayer;
        /// <summary>
        /// Null or empty means not logged in: each GM call checks it with IsNullOrEmpty before
        /// sending anything, and the login calls fill it from the server reply.
        /// </summary>
        public string token;
        /// <summary>
        /// appid is both sent as a header and written into the signed text, while appkey only
        /// enters the signed text as its final "key=" line and is never sent on its own.
        /// </summary>
        const string appid = "YOUR_APP_ID";
        const string appkey = "YOUR_APP_KEY";


        const string url_mapi = "https://mapi-test.example/mapi/v1/user/";
        /// <summary>
        /// The path part of each signed URL must match the path line that its method writes into
        /// the signature text, or the server computes a different signature.
        /// </summary>
        const string url_login = "https://mapi-test.example/mapi/v1/user/gmLogin";

        const string url_phoneAccount = "https://mapi-test.example/mapi/v1/user/phoneAccount";
        const string url_sendSms = "https://mapi-test.example/mapi/v1/user/sendSms";
        const string url_phoneLogin = "https://mapi-test.example/mapi/v1/user/phoneLogin";




        /// <summary>
        /// The GM endpoints below are joined onto this base at compile time, so changing the base
        /// moves all seven.
        /// </summary>
        const string url_gm = "https://japi-test.example/mgn_gm_api";
        const string url_list = url_gm + "/gm/tools/server/project/list";
        const string url_add = url_gm + "/gm/tools/server/project/add";//新增
        const string url_update = url_gm + "/gm/tools/server/project/update";//名称修改
        const string url_del = url_gm + "/gm/tools/server/project/del";//删除
        const string url_tool = url_gm + "/gm/tools/server/project/tool/list";
        const string url_save = url_gm + "/gm/tools/server/project/tool/save";
        const string url_res = url_gm + "/gm/tools/server/project/tool/data/save";//修改资源

        /// <summary>
        /// Compared exactly against the unescaped msg of a failed GM reply; a match logs the user
        /// out through OpenLoginLayer instead of showing a message.
        /// </summary>
        string noTokenStr = "没有gm权限";
        public GetUrlMes(SelFileLayer _selFileLayer)
        {
            selFileLayer = _selFileLayer;
        }
        /// <summary>
        /// Only replaces the in-memory token; the login methods write the cache file separately.
        /// </summary>
        public void SetToken(string _token)
        {
            token = _token;
        }

        /// <summary>
        /// Clears the token both here and in loginMes, then rewrites the cache file from loginMes
        /// so the next read of the cache also has no token. It shows no window itself; callers
        /// refresh the UI where needed.
        /// </summary>
        private void OpenLoginLayer()
        {
            token = "";
            // The path is built from the current working directory, and FileMode.Create truncates
            // an existing file but does not create the UserPath folder, so that folder must
            // already exist.
            string UserPath = System.IO.Path.Combine(Environment.CurrentDirectory, "UserPath");
            string filePath = System.IO.Path.Combine(UserPath, "data_cache.json");

            // loginMes must be non-null here, since its token is cleared before serializing.
            selFileLayer.loginMes.token = "";
            string str = JsonConvert.SerializeObject(selFileLayer.loginMes, Newtonsoft.Json.Formatting.Indented);

            FileStream fs = new FileStream(filePath, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine(str);
            sw.Close();
            fs.Close();
        }


        /// <summary>
        /// The body of the response. When the request fails (no network, timeout) it is a message
        /// saying so, which each caller shows on its failure branch.
        /// </summary>
        private static async Task<string> ReadResponse(Task<HttpResponseMessage> request)
        {
            // The await sits inside the try, so both a failed send and a failed body read land in
            // the catch. The returned text then never contains "code":200, and because it has no
            // msg field the callers show the whole text.
            try
            {
                HttpResponseMessage response = await request;
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                return "网络未连接!\r\n" + ex.Message;
            }
        }

        private string DecodeUnicode(string unicodeString)
        {
            // 分割字符串为Unicode编码的十六进制形式
            string[] unicodeValues = unicodeString.Split(new char[] { '\\', 'u' }, StringSplitOptions.RemoveEmptyEntries);

            // 将Unicode编码转换为字节数组
            byte[] byteArray = new byte[unicodeValues.Length];
            for (int i = 0; i < unicodeValues.Length; i++)
            {
                byteArray[i] = byte.Parse(unicodeValues[i], System.Globalization.NumberStyles.HexNumber);
            }

            // 使用UTF-8编码将字节数组解码为字符串
            return System.Text.Encoding.UTF8.GetString(byteArray);
        }
        /// <summary>
        /// Fetches the project list and, unless there is no token, always ends by calling
        /// ReadProjectList: with a dictionary keyed by projectId on success, or with null on any
        /// failure, so the list view is rebuilt either way.
        /// </summary>
        public async void GetProList()
        {
            if (string.IsNullOrEmpty(token))
            {
                MessageBox.Show("未登陆", "错误");
                return;
            }

            string responseBody = "";

            // Unlike the other calls this uses GetStringAsync, which throws on a non-success
            // status; the catch leaves responseBody empty, and the empty-body branch below turns
            // that into a network message and a logout.
            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("User-Agent", "MyCustomUserAgent/1.0");
                httpClient.DefaultRequestHeaders.Add("x-token", token);

                // 发送请求并获取响应
                responseBody = await httpClient.GetStringAsync(url_list);

                httpClient.Dispose();
            }
            catch (System.Exception ex)
            {


            }

            // This is a plain substring test on the raw text, including the comma.
            // {"code":200,"msg":"ok"} passes, but {"msg":"ok","code":200} fails, because nothing
            // follows the 200.
            if (!responseBody.Contains("\"code\":200,"))
            {
                Regex reg = new Regex("msg\\\":\\\"(.+?)\\\"", RegexOptions.IgnoreCase);
                Match m = reg.Match(responseBody);
                string msg = m.Groups[1].Value;
                msg = Regex.Unescape(msg);

                if (msg == noTokenStr)
                {
                    OpenLoginLayer();
                    selFileLayer.ReadProjectList(null);
                    return;
                }
                else
                {
                    // An empty body comes from the exception path above. It is treated as a lost
                    // connection: the user is logged out and the list is cleared.
                    if (string.IsNullOrEmpty(responseBody))
                    {
                        MessageBox.Show("网络未连接!" + responseBody, "失败");
                        OpenLoginLayer();
                        selFileLayer.ReadProjectList(null);

                        return;
                    }
                    if (!string.IsNullOrEmpty(msg))
                    {
                        MessageBox.Show(msg, "失败");
                    }
                    else
                    {
                        MessageBox.Show(responseBody, "失败");

                    }
                    selFileLayer.ReadProjectList(null);

                }

            }
            else
            {
                ProJsonRes jsonRes = JsonConvert.DeserializeObject<ProJsonRes>(responseBody);

                List<ProJsonList> jsonList = jsonRes.data;
                // The indexer assignment means a repeated projectId keeps the last item instead of
                // throwing.
                Dictionary<int, ProJsonList> tempDic = new Dictionary<int, ProJsonList>();
                foreach (ProJsonList item in jsonList)
                {
                    tempDic[item.projectId] = item;
                }
                selFileLayer.ReadProjectList(tempDic);
            }

        }


        /// <summary>
        /// Posts a new project's name and suffix. On success it hands the created project from data
        /// to UrlProFunc, which may be null; on noTokenStr it logs out without a message.
        /// </summary>
        public async void AddProlist(string projectName, string urlSuffix, UrlProDel UrlProFunc)
        {
            if (string.IsNullOrEmpty(token))
            {
                MessageBox.Show("未登陆", "错误");
                return;
            }


            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "MyCustomUserAgent/1.0");
            httpClient.DefaultRequestHeaders.Add("x-token", token);

            // The anonymous type's property names become the JSON keys projectName and urlSuffix,
            // so renaming the parameters changes the request.
            string jsonContent = JsonConvert.SerializeObject(new { projectName, urlSuffix });
            StringContent content1 = new StringContent(jsonContent);
            content1.Headers.ContentType =
                new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            string responseBody = await ReadResponse(httpClient.PostAsync(url_add, content1));

            httpClient.Dispose();
            if (!responseBody.Contains("\"code\":200,"))
            {
                Regex reg = new Regex("msg\\\":\\\"(.+?)\\\"", RegexOptions.IgnoreCase);
                Match m = reg.Match(responseBody);
                string msg = m.Groups[1].Value;
                msg = Regex.Unescape(msg);

                if (msg == noTokenStr)
                {
                    OpenLoginLayer();
                    return;
                }
                else
                    if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg, "失败");

                }
                else
                {
                    MessageBox.Show(responseBody, "失败");

                }
            }
            else
            {

                ProAddRes jsonRes = JsonConvert.DeserializeObject<ProAddRes>(responseBody);

                ProJsonList protmp = jsonRes.data;


                if (UrlProFunc != null)
                {
                    UrlProFunc(protmp);
                }

            }

        }

        /// <summary>
        /// Deletes a project on the server. Only after success does it remove the project from
        /// projectDic and from the list view, save the project file, and blank the three saved
        /// paths for that project.
        /// </summary>
        public async void DelProlist(DevInfo devInfo)
        {
            if (string.IsNullOrEmpty(token))
            {
                MessageBox.Show("未登陆", "错误");
                return;
            }


            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "MyCustomUserAgent/1.0");
            httpClient.DefaultRequestHeaders.Add("x-token", token);



            // The id is sent as a quoted JSON string, and the doubled braces escape Format's
            // placeholders: projectId 15 gives {"projectId":"15"}.
            string jsonContent = string.Format("{{\"projectId\":\"{0}\"}}", devInfo.projectId);
            StringContent content1 = new StringContent(jsonContent);
            content1.Headers.ContentType =
                new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            string responseBody = await ReadResponse(httpClient.PostAsync(url_del, content1));

            httpClient.Dispose();
            if (!responseBody.Contains("\"code\":200,"))
            {
                Regex reg = new Regex("msg\\\":\\\"(.+?)\\\"", RegexOptions.IgnoreCase);
                Match m = reg.Match(responseBody);
                string msg = m.Groups[1].Value;
                msg = Regex.Unescape(msg);

                if (msg == noTokenStr)
                {
                    OpenLoginLayer();
                    return;
                }
                else
                    if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg, "失败");

                }
                else
                {
                    MessageBox.Show(responseBody, "失败");

                }
            }
            else
            {

                selFileLayer.projectDic.Remove(devInfo.projectId);

                // Matches by reference, so only the Grid whose Tag is this same DevInfo object is
                // removed. The break is needed because removing from Items while the foreach runs
                // would break the enumeration.
                foreach (Grid item in selFileLayer.lv_pro.Items)
                {
                    DevInfo tmpDevInfo = item.Tag as DevInfo;
                    if (tmpDevInfo == devInfo)
                    {
                        selFileLayer.lv_pro.Items.Remove(item);
                        break;
                    }
                }


                selFileLayer.SaveProJson();
                // Empty strings are stored for res, server and assets under the key "ChangeGmRes_"
                // plus the project id.
                Util.SaveFolderPath("ChangeGmRes_" + devInfo.projectId, "res", "");
                Util.SaveFolderPath("ChangeGmRes_" + devInfo.projectId, "server", "");
                Util.SaveFolderPath("ChangeGmRes_" + devInfo.projectId, "assets", "");


            }

        }

        /// <summary>
        /// Sends the name already in devInfo.projectName, so the caller must set it before calling.
        /// The label changes only after the server accepts.
        /// </summary>
        public async void UpdateProlist(DevInfo devInfo, Label label)
        {
            if (string.IsNullOrEmpty(token))
            {
                MessageBox.Show("未登陆", "错误");
                return;
            }


            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "MyCustomUserAgent/1.0");
            httpClient.DefaultRequestHeaders.Add("x-token", token);
            // projectId is sent as a string here as well, while projectName keeps its property
            // name as the key.
            string jsonContent = JsonConvert.SerializeObject(new { projectId = devInfo.projectId.ToString(), devInfo.projectName });
            StringContent content1 = new StringContent(jsonContent);
            content1.Headers.ContentType =
                new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            string responseBody = await ReadResponse(httpClient.PostAsync(url_update, content1));
            httpClient.Dispose();
            if (!responseBody.Contains("\"code\":200,"))
            {
                Regex reg = new Regex("msg\\\":\\\"(.+?)\\\"", RegexOptions.IgnoreCase);
                Match m = reg.Match(responseBody);
                string msg = m.Groups[1].Value;
                msg = Regex.Unescape(msg);

                if (msg == noTokenStr)
                {
                    OpenLoginLayer();
                    return;
                }
                else
                    if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg, "失败");

                }
                else
                {
                    MessageBox.Show(responseBody, "失败");

                }
            }
            else
            {
                // A WPF Label treats a single underscore as an access-key marker, so each one is
                // doubled: a_b becomes a__b and shows as a_b.
                label.Content = devInfo.projectName.Replace("_", "__");
            }

        }




        /// <summary>
        /// 登陆
        /// </summary>
        public async void LoginResult(string username, string password)
        {
            // The signature text is built from the method, the path, the four header name=value
            // lines, the exact JSON body and key=appkey, joined by newlines, then hashed with
            // Util.GetMd5Str and sent as the sign header. The nonce, timestamp and body must be
            // the same values that are sent, which is why each is computed once and reused.
            string nonce = Util.GenerateRandomString(12);

            string jsonContent = JsonConvert.SerializeObject(new { username, password });
            string timestamp = Util.GetDateNum();

            //原始HTTP请求方法,请求URI，签名算法，appid，随机数，时间戳，请求体内容，app_key
            string requestStr = "POST\n";
            // Must match the path of url_login.
            requestStr += "/mapi/v1/user/gmLogin\n";
            requestStr += "x-996sdk-algo=MD5\n";
            requestStr += "x-996sdk-appid=" + appid + "\n";
            requestStr += "x-996sdk-nonce=" + nonce + "\n";
            requestStr += "x-996sdk-timestamp=" + timestamp + "\n";
            requestStr += jsonContent + "\n";
            requestStr += "key=" + appkey;
            string requestMd5 = Util.GetMd5Str(requestStr);

            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "MyCustomUserAgent/1.0");
            httpClient.DefaultRequestHeaders.Add("x-996sdk-algo", "MD5");
            httpClient.DefaultRequestHeaders.Add("x-996sdk-appid", appid);
            httpClient.DefaultRequestHeaders.Add("x-996sdk-nonce", nonce);
            httpClient.DefaultRequestHeaders.Add("x-996sdk-timestamp", timestamp);
            httpClient.DefaultRequestHeaders.Add("x-996sdk-sign", requestMd5);
            StringContent content1 = new StringContent(jsonContent);
            content1.Headers.ContentType =
                new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            // No x-token header is sent here; the signature headers authorize the call.
            string responseBody = await ReadResponse(httpClient.PostAsync(url_login, content1));
            httpClient.Dispose();
            // Runs before the result is checked, so the login button image is hidden on both
            // success and failure.
            selFileLayer.HideImgBtnLogin();


            // Login failures never compare with noTokenStr; they only show the message or the raw
            // body.
            if (!responseBody.Contains("\"code\":200,"))
            {
                Regex reg = new Regex("msg\\\":\\\"(.+?)\\\"", RegexOptions.IgnoreCase);
                Match m = reg.Match(responseBody);
                string msg = m.Groups[1].Value;
                msg = Regex.Unescape(msg);

                if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg, "失败");

                }
                else
                {
                    MessageBox.Show(responseBody, "失败");

                }
            }
            else
            {
                // Anything thrown while reading the token or writing the cache is caught here, and
                // the steps after the try still run.
                try
                {
                    PosRes posData = JsonConvert.DeserializeObject<PosRes>(responseBody);
                    selFileLayer.loginMes = posData.data;


                    SetToken(selFileLayer.loginMes.token);

                    //修改玩家信息
                    string UserPath = System.IO.Path.Combine(Environment.CurrentDirectory, "UserPath");
                    string filePath = System.IO.Path.Combine(UserPath, "data_cache.json");

                    string str = JsonConvert.SerializeObject(selFileLayer.loginMes, Newtonsoft.Json.Formatting.Indented);

                    FileStream fs = new FileStream(filePath, FileMode.Create);
                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(str);
                    sw.Close();
                    fs.Close();
                }
                catch (Exception ex)
                {


                }

                // The user name is stored under selFileLayer.FolderName, while the phone login
                // stores the phone under the fixed key "SelFileLayer".
                Util.SaveFolderPath(selFileLayer.FolderName, "username", username);

                selFileLayer.ShowLoginName();
                selFileLayer.grid_login.Visibility = Visibility.Hidden;

                // GetProList is async void and is not awaited, so DisposeTimer and SaveLoginVer
                // run before the project list arrives.
                GetProList();


                selFileLayer.DisposeTimer();

                selFileLayer.SaveLoginVer();

            }


        }

        /// <summary>
        /// Asks which accounts belong to the phone number. On success the list goes to
        /// UrlResPhoneAccount; when isLogin is true it also starts the code timer and requests an
        /// SMS.
        /// </summary>
        public async void LoginPhoneAccount(string phone, bool isLogin)
        {

            string nonce = Util.GenerateRandomString(12);

            string jsonContent = JsonConvert.SerializeObject(new { phone });
            string timestamp = Util.GetDateNum();

            //原始HTTP请求方法,请求URI，签名算法，appid，随机数，时间戳，请求体内容，app_key
            string requestStr = "POST\n";
            requestStr += "/mapi/v1/user/phoneAccount\n";
            requestStr += "x-996sdk-algo=MD5\n";
            requestStr += "x-996sdk-appid=" + appid + "\n";
            requestStr += "x-996sdk-nonce=" + nonce + "\n";
            requestStr += "x-996sdk-timestamp=" + timestamp + "\n";
            requestStr += jsonContent + "\n";
            requestStr += "key=" + appkey;
            string requestMd5 = Util.GetMd5Str(requestStr);

            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "MyCustomUserAgent/1.0");
            httpClient.DefaultRequestHeaders.Add("x-996sdk-algo", "MD5");
            httpClient.DefaultRequestHeaders.Add("x-996sdk-appid", appid);
            httpClient.DefaultRequestHeaders.Add("x-996sdk-nonce", nonce);
            httpClient.DefaultRequestHeaders.Add("x-996sdk-timestamp", timestamp);
            httpClient.DefaultRequestHeaders.Add("x-996sdk-sign", requestMd5);
            StringContent content1 = new StringContent(jsonContent);
            content1.Headers.ContentType =
                new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            string responseBody = await ReadResponse(httpClient.PostAsync(url_phoneAccount, content1));
            httpClient.Dispose();
            // Fire-and-forget: lastPhoneId is cleared about two seconds later, whatever this reply
            // turns out to be.
            InitLastPhoneId();




            if (!responseBody.Contains("\"code\":200,"))
            {
                Regex reg = new Regex("msg\\\":\\\"(.+?)\\\"", RegexOptions.IgnoreCase);
                Match m = reg.Match(responseBody);
                string msg = m.Groups[1].Value;
                msg = Regex.Unescape(msg);

                if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg, "失败");

                }
                else
                {
                    MessageBox.Show(responseBody, "失败");

                }

                // Called only on failure; the success path does not call it.
                selFileLayer.InitYzLayer();

            }
            else
            {
                try
                {
                    PhoneAccount posData = JsonConvert.DeserializeObject<PhoneAccount>(responseBody);

                    // An empty account list stops here, so no SMS is sent. A null list throws, and
                    // the catch below drops that without a message.
                    if (posData.data.Count == 0)
                    {
                        MessageBox.Show("该手机未注册过账号!", "提示");
                        return;
                    }

                    selFileLayer.UrlResPhoneAccount(posData.data);

                    if (isLogin)
                    {
                        selFileLayer.StartYzTimer();
                        LoginSendSms(phone);
                    }

                }
                catch (Exception ex)
                {


                }

            }



        }

        /// <summary>
        /// Waits 2000 ms and then clears lastPhoneId. When started from the UI thread, the code
        /// after the await resumes on that thread, so the layer field is set there.
        /// </summary>
        async void InitLastPhoneId()
        {
            await Task.Delay(2000);
            selFileLayer.lastPhoneId = "";
        }



        /// <summary>
        /// Requests an SMS code for the phone. Only a failure is reported; a success changes
        /// nothing here.
        /// </summary>
        public async void LoginSendSms(string phone)
        {
            string nonce = Util.GenerateRandomString(12);

            string jsonContent = JsonConvert.SerializeObject(new { phone });
            string timestamp = Util.GetDateNum();

            //原始HTTP请求方法,请求URI，签名算法，appid，随机数，时间戳，请求体内容，app_key
            string requestStr = "POST\n";
            requestStr += "/mapi/v1/user/sendSms\n";
            requestStr += "x-996sdk-algo=MD5\n";
            requestStr += "x-996sdk-appid=" + appid + "\n";
            requestStr += "x-996sdk-nonce=" + nonce + "\n";
            requestStr += "x-996sdk-timestamp=" + timestamp + "\n";
            requestStr += jsonContent + "\n";
            requestStr += "key=" + appkey;
            string requestMd5 = Util.GetMd5Str(requestStr);

            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "MyCustomUserAgent/1.0");
            httpClient.DefaultRequestHeaders.Add("x-996sdk-algo", "MD5");
            httpClient.DefaultRequestHeaders.Add("x-996sdk-appid", appid);
            httpClient.DefaultRequestHeaders.Add("x-996sdk-nonce", nonce);
            httpClient.DefaultRequestHeaders.Add("x-996sdk-timestamp", timestamp);
            httpClient.DefaultRequestHeaders.Add("x-996sdk-sign", requestMd5);
            StringContent content1 = new StringContent(jsonContent);
            content1.Headers.ContentType =
                new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            string responseBody = await ReadResponse(httpClient.PostAsync(url_sendSms, content1));
            httpClient.Dispose();

            if (!responseBody.Contains("\"code\":200,"))
            {
                Regex reg = new Regex("msg\\\":\\\"(.+?)\\\"", RegexOptions.IgnoreCase);
                Match m = reg.Match(responseBody);
                string msg = m.Groups[1].Value;
                msg = Regex.Unescape(msg);

                if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg, "失败");

                }
                else
                {
                    MessageBox.Show(responseBody, "失败");

                }
            }

        }

        /// <summary>
        /// 登陆
        /// </summary>
        public async void LoginPhoneResult(string phone, string code, string account)
        {
            // Signed like LoginResult, with phone, code and account as the body. On success it
            // keeps the same steps: store the token, write the cache, hide the login grid and load
            // projects.
            string nonce = Util.GenerateRandomString(12);

            string jsonContent = JsonConvert.SerializeObject(new { phone, code, account });
            string timestamp = Util.GetDateNum();

            //原始HTTP请求方法,请求URI，签名算法，appid，随机数，时间戳，请求体内容，app_key
            string requestStr = "POST\n";
            requestStr += "/mapi/v1/user/phoneLogin\n";
            requestStr += "x-996sdk-algo=MD5\n";
            requestStr += "x-996sdk-appid=" + appid + "\n";
            requestStr += "x-996sdk-nonce=" + nonce + "\n";
            requestStr += "x-996sdk-timestamp=" + timestamp + "\n";
            requestStr += jsonContent + "\n";
            requestStr += "key=" + appkey;
            string requestMd5 = Util.GetMd5Str(requestStr);

            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "MyCustomUserAgent/1.0");
            httpClient.DefaultRequestHeaders.Add("x-996sdk-algo", "MD5");
            httpClient.DefaultRequestHeaders.Add("x-996sdk-appid", appid);
            httpClient.DefaultRequestHeaders.Add("x-996sdk-nonce", nonce);
            httpClient.DefaultRequestHeaders.Add("x-996sdk-timestamp", timestamp);
            httpClient.DefaultRequestHeaders.Add("x-996sdk-sign", requestMd5);
            StringContent content1 = new StringContent(jsonContent);
            content1.Headers.ContentType =
                new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            string responseBody = await ReadResponse(httpClient.PostAsync(url_phoneLogin, content1));
            httpClient.Dispose();

            // Runs before the result check, on success and failure alike.
            selFileLayer.HideImgPhLogin();




            if (!responseBody.Contains("\"code\":200,"))
            {
                Regex reg = new Regex("msg\\\":\\\"(.+?)\\\"", RegexOptions.IgnoreCase);
                Match m = reg.Match(responseBody);
                string msg = m.Groups[1].Value;
                msg = Regex.Unescape(msg);

                if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg, "失败");

                }
                else
                {
                    MessageBox.Show(responseBody, "失败");

                }
            }
            else
            {
                try
                {
                    PosRes posData = JsonConvert.DeserializeObject<PosRes>(responseBody);
                    selFileLayer.loginMes = posData.data;


                    SetToken(selFileLayer.loginMes.token);

                    //修改玩家信息
                    string UserPath = System.IO.Path.Combine(Environment.CurrentDirectory, "UserPath");
                    string filePath = System.IO.Path.Combine(UserPath, "data_cache.json");

                    string str = JsonConvert.SerializeObject(selFileLayer.loginMes, Newtonsoft.Json.Formatting.Indented);

                    FileStream fs = new FileStream(filePath, FileMode.Create);
                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(str);
                    sw.Close();
                    fs.Close();
                }
                catch (Exception ex)
                {


                }

                // The phone is stored under the fixed key "SelFileLayer", not under FolderName as
                // LoginResult does.
                Util.SaveFolderPath("SelFileLayer", "phone", phone);
                selFileLayer.ShowLoginName();
                selFileLayer.grid_login.Visibility = Visibility.Hidden;

                GetProList();


                selFileLayer.DisposeTimer();

                selFileLayer.SaveLoginVer();
            }

        }




        /// <summary>
        /// Fetches one project's server list and passes the parsed list to UrlSeverFunc, which may
        /// be null; on failure the callback is not called.
        /// </summary>
        public async void GetSeverList(DevInfo devInfo, UrlSeverDel UrlSeverFunc)
        {
            if (string.IsNullOrEmpty(token))
            {
                MessageBox.Show("未登陆", "错误");
                return;
            }

            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "MyCustomUserAgent/1.0");
            httpClient.DefaultRequestHeaders.Add("x-token", token);



            // The id is appended as a query string, for example ?projectId=15.
            string responseBody = await ReadResponse(httpClient.GetAsync(url_tool + "?projectId=" + devInfo.projectId));



            httpClient.Dispose();
            if (!responseBody.Contains("\"code\":200,"))
            {
                Regex reg = new Regex("msg\\\":\\\"(.+?)\\\"", RegexOptions.IgnoreCase);
                Match m = reg.Match(responseBody);
                string msg = m.Groups[1].Value;
                msg = Regex.Unescape(msg);

                // The return makes this the same as the else-if form used in the other calls.
                if (msg == noTokenStr)
                {
                    OpenLoginLayer();
                    return;
                }

                if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg, "失败");

                }
                else
                {
                    MessageBox.Show(responseBody, "失败");

                }
            }
            else
            {
                SeverList jsonRes = JsonConvert.DeserializeObject<SeverList>(responseBody);
                List<SeverListInfo> serverData = jsonRes.data;


                if (UrlSeverFunc != null)
                {
                    UrlSeverFunc(serverData);
                }


            }

        }

        /// <summary>
        /// Posts the whole server list for a project in one body. On success it calls
        /// RushServerGrid. On failure it shows the message and calls modelListLayer.GetSeverList,
        /// except on noTokenStr, which only logs out.
        /// </summary>
        public async void UpdateSeverList(ModelListLayer modelListLayer, int projectId, List<SeverListInfo> severListInfoList)
        {
            if (string.IsNullOrEmpty(token))
            {
                MessageBox.Show("未登陆", "错误");
                return;
            }

            SeverBody jsonData = new SeverBody();
            jsonData.projectId = projectId;
            jsonData.toolList = severListInfoList;

            // Formatting.None gives compact JSON. Every SeverListInfo field is written, including
            // the default ip, port and suffix.
            string jsonContent = JsonConvert.SerializeObject(jsonData, Formatting.None);
            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "MyCustomUserAgent/1.0");
            httpClient.DefaultRequestHeaders.Add("x-token", token);

            StringContent content1 = new StringContent(jsonContent);
            content1.Headers.ContentType =
                new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            string responseBody = await ReadResponse(httpClient.PostAsync(url_save, content1));

            httpClient.Dispose();
            if (!responseBody.Contains("\"code\":200,"))
            {
                Regex reg = new Regex("msg\\\":\\\"(.+?)\\\"", RegexOptions.IgnoreCase);
                Match m = reg.Match(responseBody);
                string msg = m.Groups[1].Value;
                msg = Regex.Unescape(msg);

                if (msg == noTokenStr)
                {
                    OpenLoginLayer();
                    return;
                }
                else
                    if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg, "失败");

                }
                else
                {
                    MessageBox.Show(responseBody, "失败");

                }

                modelListLayer.GetSeverList();
            }
            else
            {
                modelListLayer.RushServerGrid();
            }




        }

        /// <summary>
        /// Unlike the other GM calls, a missing token also runs OpenLoginLayer. The three values
        /// are saved locally under FolderName only after the server accepts them.
        /// </summary>
        public async void UpdateGmResUrl(int projectId, string FolderName, string res, string server, string assets)
        {
            if (string.IsNullOrEmpty(token))
            {
                MessageBox.Show("未登陆", "错误");
                OpenLoginLayer();
                return;
            }


            // The constructor fills version values and URLs for res and assets and wraps server in
            // a single ModData entry.
            GmResServerData jsonData = new GmResServerData(projectId, res, server, assets);



            string jsonContent = JsonConvert.SerializeObject(jsonData, Formatting.None);
            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "MyCustomUserAgent/1.0");
            httpClient.DefaultRequestHeaders.Add("x-token", token);

            StringContent content1 = new StringContent(jsonContent);
            content1.Headers.ContentType =
                new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            string responseBody = await ReadResponse(httpClient.PostAsync(url_res, content1));

            httpClient.Dispose();
            if (!responseBody.Contains("\"code\":200,"))
            {
                Regex reg = new Regex("msg\\\":\\\"(.+?)\\\"", RegexOptions.IgnoreCase);
                Match m = reg.Match(responseBody);
                string msg = m.Groups[1].Value;
                msg = Regex.Unescape(msg);

                if (msg == noTokenStr)
                {
                    OpenLoginLayer();
                    return;
                }

                else
                    if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg, "失败");

                }
                else
                {
                    MessageBox.Show(responseBody, "失败");

                }

            }
            else
            {
                MessageBox.Show("修改完成", "提示");

                Util.SaveFolderPath(FolderName, "res", res);
                Util.SaveFolderPath(FolderName, "server", server);
                Util.SaveFolderPath(FolderName, "assets", assets);
            }

        }



    }

    /// <summary>
    /// 登陆返回数据结构
    /// </summary>
    public class PosRes 
    {
        /// <summary>
        /// code is a string here while ProJsonRes uses int; Json.NET accepts a JSON number for
        /// either.
        /// </summary>
        public string code;
        public PosData data;
        public string msg;
    }

    /// <summary>
    /// The login calls copy token into GetUrlMes.token and write the whole object to
    /// data_cache.json.
    /// </summary>
    public class PosData
    {
        public string token;
        public int uid;
        public string username;
    }




    //projet
    public class ProJsonRes
    {
        public int code;
        public string msg;
        public List<ProJsonList> data;
    }

    public class ProAddRes
    {
        public int code;
        public string msg;
        public ProJsonList data;
    }
    public class ProJsonList
    {
        public int projectId;
        public string projectName;
        /// <summary>
        /// Declared as object, so Json.NET keeps whatever JSON shape arrives without mapping it to
        /// a type.
        /// </summary>
        public object env;
    }




    //severList
    public class SeverList
    {
        public int code;
        public string msg;
        public List<SeverListInfo> data;
    }
    /// <summary>
    /// Json.NET sets only the fields present in the JSON, so the initializers below stay in place
    /// when the server omits a field.
    /// </summary>
    public class SeverListInfo
    {
        public int id;//服务器标识id（非必填）
        public int serverId;//服务器id
        public string serverName;//服务器名称
        public string serverIp = "127.0.0.1";//服务器ip
        public int serverPort = 7000;//服务器端口
        public string urlSuffix = "7.1.1";//服务器地址版本
        public string wpcClientUrl;//聊天服路径（非必填）
        public string remark;//备注（非必填）

        /// <summary>
        /// MemberwiseClone gives a shallow copy; since every field is an int or a string, editing
        /// the copy does not change the original.
        /// </summary>
        public SeverListInfo Clone()
        {
            return MemberwiseClone() as SeverListInfo;
        }
    }

    /// <summary>
    /// The body of the server-list save; projectId and toolList are the JSON keys sent.
    /// </summary>
    public class SeverBody
    {
        public int projectId;
        public List<SeverListInfo> toolList;
    }



    //区分手机账号返回数据结构
    public class PhoneAccount
    {
        public string code;
        public List<PhoneAccountData> data;
        public string msg;

    }
    /// <summary>
    /// One account on a phone number, as returned by the phone account lookup.
    /// </summary>
    public class PhoneAccountData
    {
        public string account;
        public string account_name;
    }


    /// <summary>
    /// The request body for the resource save. Field names become JSON keys, and the srvListData
    /// keys are set in the constructor.
    /// </summary>
    public class GmResServerData
    {
        public int projectId;
        public Dictionary<string, string> srvListData;
        public List<ModData> modData;

        public GmResServerData(int _projectId, string res, string server, string assets)
        {

            projectId = _projectId;
            srvListData = new Dictionary<string, string>();
            // Each version key gets its own call to Util.GetDateTime, and the URL keys store the
            // raw values passed in.
            srvListData["gmResVer"] = Util.GetDateTime();
            srvListData["gmResURL_win"] = res;

            srvListData["gmAssetsResVer"] = Util.GetDateTime();
            srvListData["gmAssetsResURL_win"] = assets;


            // Always holds exactly one entry, built from the server value.
            modData = new List<ModData>();
            ModData md = new ModData(server);
            modData.Add(md);

        }



    }
}
