/*
 * Browses a remote file-sharing server's folder listings, caches them in a local database
 * (AppConfig, UserPath and PathAndFile tables) or in text files, and scrapes the file, download
 * and login pages. LoadFileListCacheByDb first turns the url into a server-relative href and tries
 * ReadFilesFromDb. If that finds nothing, it loops: RequestUrl fetches the folder page,
 * ParseAjaxUrl builds a paged query, RequestUrl returns JSON, and ParseFileInfo appends
 * NetFileInfo entries. WriteFilesToDb then stores the result, and MultiNfi2Lvis fills the
 * ListView. Static state is shared by every caller: _cookie holds the session cookie from the
 * latest Set-Cookie, _cookie2 holds the fixed cookies plus prefer_isp, LoginCookies and
 * strLoginCookies serve logged-in requests, and CurrentHttpWebRequest points at the request in
 * flight. _cookie2 only gains prefer_isp once LoadConfig has run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using Winista.Text.HtmlParser;
using Winista.Text.HtmlParser.Tags;
using Winista.Text.HtmlParser.Lex;
using Winista.Text.HtmlParser.Filters;
using System.Windows.Forms;
using Winista.Text.HtmlParser.Nodes;
using Winista.Text.HtmlParser.Util;
using System.Drawing;
using System.Web;
using System.Data;
using Json;
using System.Web.Security;
using System.Management;
using System.Text.RegularExpressions;
using System.IO;

namespace PriroTia
{
    /// <summary>
    /// Every member is static, so one set of cookies, settings and progress listeners is shared by
    /// the whole process.
    /// </summary>
    public class BLL
    {
        /// <summary>
        /// Relative hrefs get this prefix, and absolute urls have it cut off to form the keys
        /// stored in UserPath.Url.
        /// </summary>
        public const string BaseServerUrl = "http://down.ctfile.com";     
        public const string RegUrl = "http://prirotia.example/qqlist.html";
        /// <summary>
        /// Relative to the working directory; LoadFileListCacheByFile creates it when missing.
        /// </summary>
        public const string CacheDir = "./cache/";
        /// <summary>
        /// Starts and ends with "; " so it can follow another cookie string directly and LoadConfig
        /// can append prefer_isp after it.
        /// </summary>
        public const string BaseCookieDownload = "; bdshare_firstime=1417707433625; Hm_lvt_74590c71164d9fba556697bee04ad65c=1417707434; oth_session=916707; ";
        public const string RegFileName = "license";
        public const string VipCookieFileName = "vip-online";
        /// <summary>
        /// Row cap for the keyword search's "select top" and the total reported to LoadingEvent
        /// during a search; LoadConfig may override it.
        /// </summary>
        public static int MaxSearchCount = 20000;
        /// <summary>
        /// Largest iTotalRecords a listing may report before LoadFileListCacheByDb aborts.
        /// </summary>
        public static int MaxItemCount = 50000;
        /// <summary>
        /// LoadConfig assigns this backing field directly, so loading a font does not write it back
        /// to AppConfig.
        /// </summary>
        static Font _SysFont;
        static string _LastRootPath;
        public static string Username;
        public static string Password;
        public static bool IsRememberPass; //是否记住访问者的登录密码
        /// <summary>
        /// Carries the logged-in session for login, account state and login captcha requests;
        /// ReadCookieFormFile and Logout replace it with a new container.
        /// </summary>
        public static CookieContainer LoginCookies = new CookieContainer();
        /// <summary>
        /// The same login cookies as "name=value; name=value" text; persisted in base64 by
        /// WriteCookieToFile and prefixed to the file-page request in ParseVerifyImageUrl.
        /// </summary>
        public static String strLoginCookies;
        public static string UserInfo;
        /// <summary>
        /// Overwritten by each requestUrl and DownloadImage call, so it always refers to the most
        /// recently created request.
        /// </summary>
        public static HttpWebRequest CurrentHttpWebRequest; //当前的请求

        public static Font SysFont
        {
            get { return BLL._SysFont; }
            // Every assignment persists the font as "family#size", e.g. Arial at 9 pt becomes
            // "Arial#9", which LoadConfig later splits on '#'.
            set
            {
                _SysFont = value;
                string str = _SysFont.FontFamily.Name + "#" + _SysFont.Size;
                BLL.WriteConfig("SysFont", str);
            }
        }

        public static string LastRootPath
        {
            get { return BLL._LastRootPath; }
            // Every assignment also writes AppConfig, including the assignment LoadConfig makes
            // while reading the same value.
            set
            {
                _LastRootPath = value;
                BLL.WriteConfig("LastRootPath", value);
            }
        }

        /// <summary>
        /// The first argument is true for start, end and database progress and false for network
        /// pages; for network pages the last argument carries the page number. The return value is
        /// only checked per network page in LoadFileListCacheByDb, where false cancels.
        /// </summary>
        public delegate bool LoadingFileProgressInfo(bool init, int currentCount, int totalCount, int retryTime);
        public static event LoadingFileProgressInfo LoadingEvent;
        static Encoding encoding = Encoding.UTF8;
        /// <summary>
        /// Text before the first "; " of the latest Set-Cookie header; stays null until some
        /// response sets a cookie.
        /// </summary>
        static string _cookie;
        /// <summary>
        /// Starts as BaseCookieDownload; LoadConfig appends the prefer_isp pair.
        /// </summary>
        static string _cookie2 = BaseCookieDownload;


        /// <summary>
        /// Read from AppConfig and used only to build _cookie2.
        /// </summary>
        static string prefer_isp;
        /// <summary>
        /// Rows with empty values are skipped so the field keeps its default, and unknown keys fall
        /// through the switch. For the numeric keys, int.TryParse writes 0 into the field when the
        /// text is not a number.
        /// </summary>
        public static void LoadConfig()
        {
            string sql = "SELECT [key], [value] FROM [AppConfig]";
            IDataReader reader = DataAccess.ExcuteDataReader(sql);

            while (reader.Read())
            {
                string key = reader["key"] as string;
                string value = reader["value"] as string;
                if (string.IsNullOrEmpty(value))
                    continue;
                switch (key)
                {
                    case "LastRootPath":
                        // Goes through the property, so the value is written back to AppConfig
                        // too.
                        BLL.LastRootPath = value;
                        break;
                    case "MaxItemCount":
                        int.TryParse(value, out BLL.MaxItemCount);
                        break;
                    case "MaxSearchCount":
                        int.TryParse(value, out BLL.MaxSearchCount);
                        break;
                    case "SysFont":
                        // "Arial#9" yields family "Arial" at size 9; text without exactly one '#'
                        // leaves the font unset.
                        string[] strs = value.Split('#');
                        if (strs.Length == 2)
                            BLL._SysFont = new Font(strs[0], float.Parse(strs[1]));
                        break;
                    case "prefer_isp":
                        BLL.prefer_isp = value;
                        break;
                    case "Username":
                        BLL.Username = value;
                        break;
                    case "Password":
                        BLL.Password = value; 
                        break;
                    case "IsRememberPass":
                        BLL.IsRememberPass = value=="1";
                        break;
                    default:
                        break;
                }
            }
            reader.Close();
            // Rebuilt after the loop; with no stored prefer_isp the pair becomes "prefer_isp=; ".
            _cookie2 = BaseCookieDownload + "prefer_isp=" + BLL.prefer_isp + "; ";
        }
      
        /// <summary>
        /// Upsert: update first, and insert only when no row matched. The "?" parameters are
        /// positional, so their order must follow the SQL: value then key in the update, key then
        /// value in the insert.
        /// </summary>
        public static void WriteConfig(string key, string value)
        {
            string sql = "UPDATE [AppConfig] set [value]=? where key=?";
            int rows = DataAccess.ExcuteRowCount(sql,
                DataAccess.CreateParameter("@value", value),
                DataAccess.CreateParameter("@key", key)
                );
            if (rows == 0)
            {
                sql = "insert into [AppConfig] ([key],[value]) values (?,?)";
                DataAccess.ExcuteRowCount(sql,
                    DataAccess.CreateParameter("@key", key),
                    DataAccess.CreateParameter("@value", value)
                    );
            }
        }


        /// <summary>
        /// Computed once per process: hard disk id, CPU id and a fixed suffix are SHA1-hashed, and
        /// 20 of the 40 hex characters are kept, starting at offset 5.
        /// </summary>
        public static string LocalMachineId
        {
            get
            {
                if (_localMachineId == null)
                {
                    HardwareInfo hi = new HardwareInfo();
                    string str = hi.GetHardDiskID() + "," + hi.GetCpuID() + ",hardkey13";
                    str = GetSHA1(str);
                    str = str.Substring(5, 20);
                    _localMachineId = str;
                }
                return _localMachineId;
            }
        }

        static String _localMachineId;

        public static bool VerifySnString(string sn)
        {
            // Wraps the machine id in fixed text, hashes it and cuts it exactly like
            // LocalMachineId. The comparison is exact and case-sensitive against uppercase hex.
            string str = "KSjfeI-123:29," + LocalMachineId + ",SKF92*KSJF";
            str = GetSHA1(str);
            str = str.Substring(5, 20);
            return str == sn;
        }

        //读取文件中的sn
        public static bool CheckRegFile()
        {
            bool b = false;
            try
            {
                if (File.Exists(RegFileName))
                {
                    string tm = File.ReadAllText(RegFileName);
                    b = VerifySnString(tm);
                }
            }
            catch { }
            return b;
        }

        //写cookie
        public static void WriteCookieToFile()
        {
            try
            {
                File.WriteAllText(VipCookieFileName, Convert.ToBase64String(encoding.GetBytes(strLoginCookies)), encoding);
            }
            catch { }
        }
        /// <summary>
        /// Reverses WriteCookieToFile and refills both the container and the string form; an
        /// unreadable or non-base64 file is ignored and both keep their old values.
        /// </summary>
        public static void ReadCookieFormFile()
        {
            try
            {
                if (File.Exists(VipCookieFileName))
                {
                    string value = File.ReadAllText(VipCookieFileName);
                    value = encoding.GetString(Convert.FromBase64String(value));
                    LoginCookies = parseCookie(value, ".ctfile.com");
                    strLoginCookies = value;
                }
            }
            catch { }
        }


        /// <summary>
        /// Returns the SHA1 digest as 40 uppercase hex characters, which is why callers can take
        /// Substring(5, 20).
        /// </summary>
        public static string GetSHA1(string password)
        {
            string str = FormsAuthentication.HashPasswordForStoringInConfigFile(password, "SHA1");
            return str;
        }



        /// <summary>
        /// 加载本地缓存文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fullPath"></param>
        /// <param name="useCache"></param>
        /// <param name="netFiles"></param>
        public static void LoadFileListCacheByDb(string url, string fullPath, bool useCache, ListView listView1, out List<NetFileInfo> netFiles)
        {
            if (string.IsNullOrEmpty(url))
            {
                url = BaseServerUrl;
            }
            if (!url.StartsWith("http://"))
            {
                url = BaseServerUrl + url;
            }
            string href = url;
            if (url.Length > BaseServerUrl.Length)
            {
                href = url.Substring(BaseServerUrl.Length);
            }
            if (LoadingEvent != null)
            {
                LoadingEvent(true, 0, 0, 0);
            }
            // When useCache is false, or ReadFilesFromDb returns null because the path is unknown,
            // the listing is fetched from the network.
            netFiles = useCache ? ReadFilesFromDb(href, fullPath) : null;
            if (listView1 != null)
                listView1.Items.Clear();
            if (netFiles == null)
            {
                if (LoadingEvent != null)
                {
                    LoadingEvent(false, 0, 0, 1);
                }
                netFiles = new List<NetFileInfo>();
                int page = 1;
                int totalRecords = 0;
                int fileCount = 0;
                // Each page re-downloads the folder page to rediscover the ajax link. The loop
                // runs while the count of file rows, which excludes folders, is below the reported
                // total.
                do
                {
                    //第一次请求，主页内嵌的ajax查询的链接
                    string tempHtml = RequestUrl(url, _cookie);
                    //生成访问ajax的地址
                    string ajaxUrl = ParseAjaxUrl(tempHtml, page);
                    //ajax请求返回json数据
                    string html = RequestUrl(ajaxUrl, _cookie);
                    fileCount += ParseFileInfo(netFiles, html, out totalRecords);
                    if (LoadingEvent != null)
                    {
                        bool b = LoadingEvent(false, fileCount, totalRecords, page);
                        if (!b)
                        {
                            // Cancelling from a listener surfaces as this exception, so the caller
                            // must catch it; nothing is written to the database in that case.
                            throw new IndexOutOfRangeException("您取消了操作。");
                        }
                    }
                    page++;
                    // Checked after the first page has been parsed, so an oversized folder costs
                    // one request before failing.
                    if (totalRecords > MaxItemCount)
                    {
                        throw new IndexOutOfRangeException("该页数据量太大（" + totalRecords + "）已经超过了最大值（" + MaxItemCount + ").");
                    }
                } while (fileCount < totalRecords);
                if (LoadingEvent != null)
                {
                    LoadingEvent(true, -1, -1, 0);
                }
                // Only network results are written; results read from the cache are not rewritten.
                WriteFilesToDb(href, fullPath, netFiles);
            }
            if (listView1 != null)
                listView1.Items.AddRange(MultiNfi2Lvis(netFiles));
        }
        
        /// <summary>
        /// File-cache variant: each page is stored as its own text file under CacheDir. listView1
        /// must be non-null, and paging stops once more than 20000 files are counted, a fixed limit
        /// independent of MaxItemCount.
        /// </summary>
        public static void LoadFileListCacheByFile(string url, bool useCache, ListView listView1)
        {
            if (string.IsNullOrEmpty(url))
            {
                url = BaseServerUrl;
            }
            if (!url.StartsWith("http://"))
            {
                url = BaseServerUrl + url;
            }
            listView1.Items.Clear();
            List<NetFileInfo> netFiles = new List<NetFileInfo>();
            int page = 1;
            int totalRecords = 0;
            int fileCount = 0;
            if (!Directory.Exists(CacheDir))
            {
                Directory.CreateDirectory(CacheDir);
            }
            do
            {
                string cacheName = BuildCacheFileName(url, page);
                string html = null;
                // A missing page file triggers a network fetch for that page only; fetched pages
                // are always saved, even when useCache is false.
                if (useCache && File.Exists(cacheName))
                {
                    html = File.ReadAllText(cacheName, Encoding.UTF8);
                }
                else
                {
                    //第一次请求，主页内嵌的ajax查询的链接
                    string tempHtml = RequestUrl(url, _cookie);
                    //生成访问ajax的地址
                    string ajaxUrl = ParseAjaxUrl(tempHtml, page);
                    //ajax请求返回json数据
                    html = RequestUrl(ajaxUrl, _cookie);
                    File.WriteAllText(cacheName, html, Encoding.UTF8);
                }
                fileCount += ParseFileInfo(netFiles, html, out totalRecords);
                page++;
                if (fileCount > 20000)
                {
                    break;
                }
            } while (fileCount < totalRecords);     
            listView1.Items.AddRange(MultiNfi2Lvis(netFiles));
        }

        /// <summary>
        /// base + "/u/12" gives "./cache/_u_12.txt" for page 1 and "./cache/_u_12_p3.txt" for page
        /// 3; a url no longer than the base maps to "./cache/none.txt".
        /// </summary>
        public static string BuildCacheFileName(string url, int page)
        {
            string cacheName;
            if (url.Length > BaseServerUrl.Length)
            {
                cacheName = url.Substring(BaseServerUrl.Length);
                cacheName = cacheName.Replace('/', '_');
                if (page > 1)
                {
                    cacheName = CacheDir + cacheName + "_p" + page + ".txt";
                }
                else
                {
                    cacheName = CacheDir + cacheName + ".txt";
                }
            }
            else
            {
                cacheName = CacheDir + "none.txt";
            }
            return cacheName;
        }

        /// <summary>
        /// 通过指定url获得网页内容
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string RequestUrl(string url, string cookie, bool isGet = true, string postData = null)
        {
            // Starts at redirect depth 0 and sends cookies as a raw header rather than through a
            // container.
            return requestUrl(url, cookie, isGet, postData, 0);
        }
        /// <summary>
        /// Treats each char as one byte and decodes the bytes as UTF-8, so a Location header whose
        /// UTF-8 bytes arrived as single characters is rebuilt. A char above 255 makes
        /// Convert.ToByte throw.
        /// </summary>
        static string dealAsciiString(string str)
        {
            byte[] bs = new byte[str.Length];
            for (int i = 0; i < bs.Length; i++)
            {
                bs[i] = Convert.ToByte(str[i]);
            }
            return Encoding.GetEncoding("utf-8").GetString(bs);
        }

        //静态变量，usercookie
        private static string requestUrl(string url, string cookie, bool isGet, string postData, int level)
        {
            return requestUrl(url, null, cookie, isGet, postData, level);
        }
        /// <summary>
        /// Redirects are followed by hand: each hop re-sends the same method, post data and
        /// cookies. A redirect received at depth 21 throws, so at most 22 requests are made.
        /// </summary>
        private static string requestUrl(string url, CookieContainer cookies, string cookie, bool isGet, string postData, int level)
        {
            MyUri myUri = new MyUri(url);
            myUri.DealCnHost();//处理域名中的中文部分
            url = myUri.ToString();
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            CurrentHttpWebRequest = httpWebRequest;
            httpWebRequest.ReadWriteTimeout = 5000;
            httpWebRequest.ServicePoint.Expect100Continue = false;
            httpWebRequest.AllowAutoRedirect = false;//需要处理跳转的url
            httpWebRequest.KeepAlive = false;

            httpWebRequest.Headers["Accept-Language"] = "zh-CN";
            // A container takes precedence; the raw cookie header is used only when no container
            // is given.
            if (cookies == null)
            {
                httpWebRequest.Headers["Cookie"] = cookie;
            }
            else
            {
                httpWebRequest.CookieContainer = cookies;
            }
            httpWebRequest.Referer = url;
            httpWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; GTB7.5; SLCC2; .NET CLR 2.0.50727; InfoPath.2; .NET CLR 3.5.30729; .NET CLR 3.0.30729; .NET4.0C; .NET4.0E)";
            httpWebRequest.Method = isGet ? "GET" : "POST";
            // The body is written with Encoding.Default, the system ANSI code page; LoginAccount
            // url-encodes its fields, so its body stays ASCII.
            if (!isGet)
            {
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                Stream reqStream = httpWebRequest.GetRequestStream();

                StreamWriter sw = new StreamWriter(reqStream, Encoding.Default);
                sw.Write(postData);
                sw.Close();
                reqStream.Close();
            }

            // A 4xx or 5xx status makes GetResponse throw a WebException, which propagates to the
            // caller.
            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            string newUrl = httpWebResponse.GetResponseHeader("location");
            // Set-Cookie headers on redirect responses are not read into _cookie; only the final
            // response updates it.
            if (!string.IsNullOrEmpty(newUrl))
            {
                //处理跳转url中的utf8编码
                newUrl = dealAsciiString(newUrl);
                newUrl = myUri.GetNewUrl(newUrl);

                httpWebResponse.Close();
                httpWebRequest.Abort();
                if (level > 20)
                {
                    throw new Exception("跳转次数太多：" + newUrl);
                }
                return requestUrl(newUrl, cookies, cookie, isGet, postData, level + 1);
            }
            else
            {
                Stream stream = httpWebResponse.GetResponseStream();
                string html;

                StreamReader sr = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                html = sr.ReadToEnd();
                sr.Close();

                stream.Close();
                httpWebResponse.Close();
                httpWebRequest.Abort();

                // Headers stay readable after Close. A final response without Set-Cookie leaves
                // the previous _cookie in place.
                if (!string.IsNullOrEmpty(httpWebResponse.Headers["Set-Cookie"]))
                {
                    _cookie = DealCookie(httpWebResponse.Headers["Set-Cookie"]);
                }
                return html;
            }
        }
        /// <summary>
        /// Keeps only the text before the first "; ", e.g. "sid=abc; path=/" gives "sid=abc". Null
        /// or empty input gives "".
        /// </summary>
        public static string DealCookie(string value)
        {
            if (value == null)
                value = string.Empty;

            string cookie = string.Empty;

            string[] pairs = value.Split(new string[] { "; " }, StringSplitOptions.RemoveEmptyEntries);
            if (pairs.Length > 0)
            {
                //第一个才是session
                cookie = pairs[0];
            }
            return cookie;
        }

        /// <summary>
        /// "a=1; b=2" yields two cookies. Splitting on the first '=' only keeps values that contain
        /// '=' intact, and pairs the Cookie constructor rejects are skipped silently.
        /// </summary>
        static CookieContainer parseCookie(string cookie, string domain)
        {
            CookieContainer cc = new CookieContainer();
            string[] pairs = cookie.Split(new string[] { "; " }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string one in pairs)
            {
                string[] nameValue = one.Split(new char[] { '=' }, 2);
                if (nameValue.Length == 2)
                {
                    try
                    {
                        Cookie c = new Cookie(nameValue[0], nameValue[1]);
                        if (!string.IsNullOrEmpty(domain))
                            c.Domain = domain;
                        cc.Add(c);
                    }
                    catch
                    {
                    }
                }
            }
            return cc;
        }

        /// <summary>
        /// Inverse of parseCookie: "a=1; b=2" with no trailing separator; an empty collection gives
        /// "".
        /// </summary>
        private static string CookieColl2String(CookieCollection cc)
        {
            string str = string.Empty;
            for (int i = 0; i < cc.Count; i++)
            {
                Cookie c = cc[i];
                str += c.Name + "=" + c.Value;
                if (i < cc.Count - 1)
                {
                    str += "; ";
                }
            }
            return str;
        }
        //解析html中的ajax请求地址
        public static string ParseAjaxUrl(string html, int page)
        {
            // Takes the text from the first "/iajax_guest.php" up to the next quote and appends
            // paging parameters at 100 rows per page. Page 3 gives sEcho=3, iDisplayStart=200 and
            // iDisplayLength=100. If the key is not found, or found at position 0, only the base
            // and the parameters remain.
            if (page <= 0)
                page = 1;
            const string key = "/iajax_guest.php";
            int index = html.IndexOf(key);
            string url = string.Empty;
            if (index > 0)
            {
                int e = html.IndexOf("\"", index);
                if (e > 0)
                {
                    url = html.Substring(index, e - index);
                }
            }
            int ajaxRowCountEachPage = 100;
            url = BLL.BaseServerUrl + url + "&sEcho=" + page
              + "&iColumns=4&sColumns=&iDisplayStart=" + ((page - 1) * ajaxRowCountEachPage) + "&iDisplayLength=" + ajaxRowCountEachPage
              + "&mDataProp_0=0&mDataProp_1=1&mDataProp_2=2&mDataProp_3=3&sSearch=&bRegex=false&sSearch_0=&bRegex_0=false&bSearchable_0=true&sSearch_1=&bRegex_1=false&bSearchable_1=true&sSearch_2=&bRegex_2=false&bSearchable_2=true&sSearch_3=&bRegex_3=false&bSearchable_3=true&iSortCol_0=3&sSortDir_0=desc&iSortingCols=1&bSortable_0=false&bSortable_1=true&bSortable_2=true&bSortable_3=true&_=1417524293492";
            return url;
        }

        public static List<NetFileInfo> SearchFilesFromDb(string keyword)
        {
            // Apostrophes are removed because the keyword is placed inside a quoted SQL literal.
            // Lowercasing both sides through LCase makes the InStr match case-insensitive.
            keyword = keyword.Replace("'", "");
            keyword = keyword.Trim();
            keyword = keyword.ToLower();
            List<NetFileInfo> netFiles = new List<NetFileInfo>();
            int count = 0;
            string sql = "select top " + BLL.MaxSearchCount + " t1.FileName, t1.Url, t1.StrSize, t1.StrModify, t2.Url as Url2, t2.FullPath "
                + " from  PathAndFile t1 left join UserPath t2 on t1.PathId=t2.id " +
                "where InStr(1,LCase(t1.FileName),'" + keyword + "',0)<>0 order by t1.id desc";
            IDataReader reader = DataAccess.ExcuteDataReader(sql);
            // Results come newest first by id. FullPath becomes "parentUrl; parentFullPath", and
            // progress is reported every 200 rows against MaxSearchCount.
            while (reader.Read())
            {
                count++;
                NetFileInfo netFile = new NetFileInfo(reader["FileName"] as string, reader["Url"] as string, reader["StrSize"] as string, reader["StrModify"] as string);
                netFile.FullPath = reader["Url2"] + "; " + reader["FullPath"];
                netFile.ParentUrl = reader["Url2"] as string;
                netFiles.Add(netFile);
                if (count % 200 == 0 && LoadingEvent != null)
                {
                    LoadingEvent(true, count, BLL.MaxSearchCount, 0);
                }
            }
            reader.Close();
            return netFiles;
        }

        static List<NetFileInfo> ReadFilesFromDb(string href, string fullPath)
        {
            List<NetFileInfo> netFiles = null;
            // An href of "搜索abc" searches for "abc"; the bare prefix searches with an empty
            // keyword.
            if (href.StartsWith("搜索"))
            {
                string keyword = string.Empty;
                if (href.Length > 2)
                {
                    keyword = href.Substring(2);
                }
                netFiles = SearchFilesFromDb(keyword);
            }
            else
            {
                object pathId = DataAccess.ExecuteScalar("select id from UserPath where Url=?", DataAccess.CreateParameter("@url", href));
                // Returns null only when the path has no UserPath row, which tells
                // LoadFileListCacheByDb to fetch from the network.
                if (pathId != null)
                {
                    // A display path starting with "~" replaces the stored FullPath of this
                    // folder.
                    if (fullPath.StartsWith("~"))
                    {
                        DataAccess.ExecuteScalar("update [UserPath] set [FullPath]='" + fullPath.Replace("'", "''") + "' where [id]=" + pathId);
                    }
                    int totalCount = (int)DataAccess.ExecuteScalar("select count(*) from PathAndFile where PathId=" + pathId);
                    int dealCount = 0;
                    netFiles = new List<NetFileInfo>();
                    // The join is on the entry's own Url, so an entry is marked IsCachedDir when
                    // it is itself a folder with a cached UserPath row.
                    IDataReader reader = DataAccess.ExcuteDataReader("select t1.id, t1.FileName, t1.Url, t1.StrSize, t1.StrModify, t1.[Size], t2.Url as Url2, t2.FullPath "
                         + " from  PathAndFile t1 left join UserPath t2 on t1.Url=t2.Url where PathId=" + pathId + " order by t1.id");
                    while (reader.Read())
                    {
                        dealCount++;
                        NetFileInfo netFile = new NetFileInfo(reader["FileName"] as string, reader["Url"] as string, reader["StrSize"] as string, reader["StrModify"] as string);
                        netFile.Id = reader.GetInt32(0);
                        netFile.IsCachedDir = !(reader["Url2"] is DBNull);
                        netFile.FullPath = string.Empty;
                        netFiles.Add(netFile);
                        // Progress every 500 rows, then a final report of total/total after the
                        // reader closes.
                        if (dealCount % 500 == 0 && LoadingEvent != null)
                        {
                            LoadingEvent(true, dealCount, totalCount, 0);
                        }
                    }
                    reader.Close();
                    if (LoadingEvent != null)
                    {
                        LoadingEvent(true, totalCount, totalCount, 0);
                    }
                }
            }
            return netFiles;
        }

        /// <summary>
        /// QueryRootPath returns the requested url first and the root last. Pushing from the end
        /// leaves the requested url on top of the stack.
        /// </summary>
        public static Stack<PathData> GotoPathStack(string url)
        {
            Stack<PathData> pds = new Stack<PathData>();
            List<PathData> tempPds = QueryRootPath(url);
            for (int i = tempPds.Count - 1; i >= 0; i--)
            {
                PathData pd = tempPds[i];
                pds.Push(pd);
            }
            return pds;
        }

        public static string FindRootPath(string url)
        {
            string href = url;
            // "/u/12/34" gives "/u/12"; when the last '/' is at index 2 or earlier, the url is
            // returned unchanged.
            int index = url.LastIndexOf('/');
            if (index > 2)
            {
                href = url.Substring(0, index);
            }
            else
            {
                href = url;
            }            
            return href;
        }
        /// <summary>
        /// Walks upward: each url is looked up in PathAndFile for its name and PathId, then
        /// UserPath gives the parent's url. It stops on an empty url, a url with no row, or a url
        /// whose last '/' is at index 2, which is added as root "~".
        /// </summary>
        public static List<PathData> QueryRootPath(string url)
        {
            List<PathData> pathDatas = new List<PathData>();
            int index = 0;
            do
            {
                if (string.IsNullOrEmpty(url))
                {
                    break;
                }
                index = url.LastIndexOf('/');
                if (index == 2)
                {
                    pathDatas.Add(new PathData("~", url));
                    break;
                }
                string sql = "select top 1 PathId, FileName from PathAndFile where Url=?";
                object parentId = null;
                string fullPath = null;
                IDataReader reader = DataAccess.ExcuteDataReader(sql, DataAccess.CreateParameter("@url", url));
                if (reader.Read())
                {
                    parentId = reader[0];
                    fullPath = reader[1] as string;
                }
                reader.Close();
                PathData pd = new PathData(fullPath, url);
                pathDatas.Add(pd);
                if (parentId != null)
                {
                    string sql2 = "select Url from UserPath where id=" + parentId;
                    string url2 = DataAccess.ExecuteScalar(sql2) as string;
                    url = url2;
                }
                else
                {
                    break;
                }
            } while (index > 2);
            //修改fullpath
            string fp = string.Empty;
            // Rebuilds each FullPath cumulatively from the root: entries [b, a, ~] become "~/a/b",
            // "~/a" and "~".
            for (int i = pathDatas.Count - 1; i >= 0; i--)
            {
                PathData pd = pathDatas[i];
                if (i < pathDatas.Count - 1)
                {
                    fp += "/" + pd.FullPath;
                }
                else
                {
                    fp += pd.FullPath;
                }
                pd.FullPath = fp;
            }
            return pathDatas;
        }

        /// <summary>
        /// 写入文件目录缓存到数据库
        /// </summary>
        /// <param name="href"></param>
        /// <param name="fullPath"></param>
        /// <param name="netFiles"></param>
        static void WriteFilesToDb(string href, string fullPath, List<NetFileInfo> netFiles)
        {
            string selectSql = "select id from UserPath where Url=?";
            object pathId = DataAccess.ExecuteScalar(selectSql, DataAccess.CreateParameter("@url", href));
            string sql;
            if (pathId == null)
            {
                sql = "insert into UserPath(Url, FullPath) values (?, ?)";
                IDataParameter p1 = DataAccess.CreateParameter("@p1", href);
                IDataParameter p2 = DataAccess.CreateParameter("@p2", fullPath);
                DataAccess.ExcuteRowCount(sql, p1, p2);
                pathId = DataAccess.ExecuteScalar(selectSql, DataAccess.CreateParameter("@url", href));
            }
            DataAccess.ExcuteRowCount("delete from PathAndFile where PathId=" + pathId);
            if (0 == netFiles.Count)
            {
                return;
            }
            //写入文件时的最大id
            object beforeMaxFileId = DataAccess.ExecuteScalar("select max(id) from PathAndFile");
            // One connection and one command are reused for every row, with the five positional
            // parameters changed in place per file.
            sql = "insert into PathAndFile(PathId,FileName,[Url],StrSize,StrModify) values (?, ?, ?, ?, ?)";
            IDataParameter p11 = DataAccess.CreateParameter("@p1", pathId);
            IDataParameter p22 = DataAccess.CreateParameter("@p2", string.Empty);
            IDataParameter p33 = DataAccess.CreateParameter("@p3", string.Empty);
            IDataParameter p44 = DataAccess.CreateParameter("@p4", string.Empty);
            IDataParameter p55 = DataAccess.CreateParameter("@p5", string.Empty);
            IDbConnection conn = DataAccess.createConn();
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            conn.Open();
            cmd.Parameters.Add(p11);
            cmd.Parameters.Add(p22);
            cmd.Parameters.Add(p33);
            cmd.Parameters.Add(p44);
            cmd.Parameters.Add(p55);
            foreach (NetFileInfo nfi in netFiles)
            {
                p22.Value = nfi.FileName;
                p33.Value = nfi.LinkUrl;
                p44.Value = nfi.FileStrSize;
                p55.Value = nfi.UpdateStrDate;
                cmd.ExecuteNonQuery();
            }
            conn.Close();
            //更新netFiles的值
            //写入文件时的最小id
            object afterMinFileId = DataAccess.ExecuteScalar("select min(id) from PathAndFile" + (beforeMaxFileId is DBNull ? "" : " where id>" + beforeMaxFileId));
            object afterMaxFileId = DataAccess.ExecuteScalar("select max(id) from PathAndFile");
            int insertedCount = (int)afterMaxFileId - (int)afterMinFileId + 1;
            if (insertedCount == netFiles.Count)
            {
                int minFileId = (int)afterMinFileId;
                foreach (NetFileInfo nfi in netFiles)
                {
                    nfi.Id = minFileId;
                    minFileId++;
                }
            }
        }

        //<summary>
        //将服务器返回的json数据交给listview控件显示
        //</summary>
        public static void Test_ParseFileInfo(string fileName)
        {
            string json = File.ReadAllText(fileName, Encoding.UTF8);
            int iTotalRecords;
            List<NetFileInfo> netFiles = new List<NetFileInfo>();
            ParseFileInfo(netFiles, json, out iTotalRecords);
        }
        /// <summary>
        /// Expects iTotalRecords and an aaData array whose rows are addressed "0", "1", and so on.
        /// Column "1" holds an anchor, "2" the size text and "3" the date text. Every row is
        /// appended, but only files are counted in the return value.
        /// </summary>
        public static int ParseFileInfo(List<NetFileInfo> netFiles, string json, out int iTotalRecords)
        {
            JSONObject js = JSONParser.Parse(json);
            iTotalRecords = int.Parse(js["iTotalRecords"].ToString());
            JSONObject aaData = js["aaData"];
            int fileCount = 0;
            for (int i = 0; i < aaData.Length; i++)
            {
                JSONObject o = aaData[i.ToString()];
                string href = o["1"].ToString();
                string linkUrl;
                string strSize = o["2"].ToString();
                string strModify = o["3"].ToString();
                // Decodes "&amp;" before parsing so query strings in the anchor's href keep their
                // '&'.
                href = href.Replace("&amp;", "&");
                string fileName = BLL.ParseFileName(href, out linkUrl);
                NetFileInfo netFile = new NetFileInfo(fileName, linkUrl, strSize, strModify);
                netFiles.Add(netFile);
                if (netFile.IsFile)
                {
                    fileCount++;
                }
            }
            return fileCount;
        }
        /// <summary>
        /// Columns are name, size, date, extension and full path; Tag holds the NetFileInfo so
        /// selection handlers can get the entry back.
        /// </summary>
        static ListViewItem Nfi2Lvi(NetFileInfo netfile)
        {
            ListViewItem item = new ListViewItem();
            item.ImageIndex = netfile.ImageIndex;
            item.Text = netfile.FileName;
            item.ToolTipText = netfile.FileName;
            item.Tag = netfile;
            item.SubItems.Add(netfile.FileStrSize);
            item.SubItems.Add(netfile.UpdateStrDate);
            item.SubItems.Add(netfile.FileExtName);
            item.SubItems.Add(netfile.FullPath);
            return item;
        }

        public static ListViewItem[] MultiNfi2Lvis(List<NetFileInfo> netfiles)
        {
            int count = netfiles.Count;
            var arr = new ListViewItem[count];
            for (var i = 0; i < count; i++)
                arr[i] = Nfi2Lvi(netfiles[i]);
            return arr;
        }

        static int ReloadFromJson(string json, ListView listView1, out int iTotalRecords)
        {
            json = json.Replace("\\/", "/");
            json = json.Replace("\\u", "\\\\u");
            JSONObject js = JSONParser.Parse(json);
            iTotalRecords = int.Parse(js["iTotalRecords"].ToString());
            JSONObject aaData = js["aaData"];
            List<ListViewItem> items = new List<ListViewItem>();
            int fileCount = 0;
            for (int i = 0; i < aaData.Length; i++)
            {
                JSONObject o = aaData[i.ToString()];
                ListViewItem item = new ListViewItem();
                string href = o["1"].ToString();
                string linkUrl;
                string strSize = o["2"].ToString();
                string strModify = o["3"].ToString();
                href = Regex.Unescape(href);
                href = href.Replace("&amp;", "&");
                string fileName = BLL.ParseFileName(href, out linkUrl);
                string fileExtName = "";
                // Same folder test and icon table as NetFileInfo.ImageIndex; only non-folders are
                // counted in the return value.
                if (linkUrl.StartsWith("/u/"))
                {
                    item.ImageIndex = 0;
                    fileExtName = "文件夹";
                }
                else
                {
                    fileCount++;
                    int index = fileName.LastIndexOf('.');
                    if (index >= 0)
                    {
                        fileExtName = fileName.Substring(index);
                        fileExtName = fileExtName.ToLower();
                    }
                    switch (fileExtName)
                    {
                        case ".rar":
                        case ".zip":
                        case ".7z":
                            item.ImageIndex = 1;
                            break;
                        case ".doc":
                        case ".docx":
                        case ".rtf":
                            item.ImageIndex = 3;
                            break;
                        case ".pdf":
                            item.ImageIndex = 4;
                            break;
                        case ".wmv":
                        case ".mkv":
                        case ".flv":
                        case ".avi":
                        case ".rmvb":
                        case ".rm":
                        case ".mp4":
                        case ".mov":
                        case ".dat":
                            item.ImageIndex = 5;
                            break;
                        case ".gif":
                        case ".bmp":
                        case ".jpg":
                        case ".jpeg":
                        case ".ico":
                            item.ImageIndex = 6;
                            break;
                        case ".v":
                            item.ImageIndex = 7;
                            break;
                        case ".xls":
                        case ".xlsx":
                            item.ImageIndex = 8;
                            break;
                        case ".txt":
                        case ".log":
                            item.ImageIndex = 9;
                            break;
                        case ".mp3":
                        case ".wav":
                        case ".wma":
                            item.ImageIndex = 10;
                            break;
                        case ".ppt":
                        case ".pptx":
                            item.ImageIndex = 11;
                            break;
                        case ".apple":
                        case ".dmg":
                            item.ImageIndex = 12;
                            break;
                        case ".exe":
                        case ".bat":
                        case ".iso":
                            item.ImageIndex = 13;
                            break;
                        case ".apk":
                            item.ImageIndex = 14;
                            break;
                        case ".torrent":
                            item.ImageIndex = 15;
                            break;
                        default:
                            item.ImageIndex = 2;
                            break;
                    }
                }
                strSize = Regex.Unescape(strSize);
                strModify = Regex.Unescape(strModify);
                item.Text = fileName;
                item.ToolTipText = fileName;
                item.Tag = linkUrl;
                item.SubItems.Add(strSize);
                item.SubItems.Add(strModify);
                item.SubItems.Add(fileExtName);
                items.Add(item);
            }
            listView1.Items.AddRange(items.ToArray());
            return fileCount;
        }

        /// <summary>
        /// 通过文件列表的html获取文件名
        /// </summary>
        /// <param name="html"></param>
        /// <param name="href">获得<a>里的href</param>
        /// <returns></returns>
        public static string ParseFileName(string html, out string href)
        {
            Lexer lexer;
            Parser parser;
            NodeFilter filter;
            NodeList nodeList;
            string fn = string.Empty;
            href = string.Empty;
            lexer = new Lexer(html);
            parser = new Parser(lexer);
            filter = new NodeClassFilter(typeof(ATag));
            nodeList = parser.Parse(filter);
            for (int i = 0; i < nodeList.Count; i++)
            {
                INode inode = nodeList[i];
                fn = inode.ToPlainTextString();
                ATag tag = (ATag)inode;
                href = tag.GetAttribute("href");
            }
            return fn;
        }

        /// <summary>
        ///  解析出图片，软件详细描述，fileid
        /// </summary>
        /// <param name="url"></param>
        /// <param name="softInfo">软件详细描述，高速下载地址里有用到。</param>
        /// <param name="fileId"></param>
        /// <param name="errMsg">获得不到验证码时的提示信息（如：20分钟只能免费下载1个文件）</param>
        /// <param name="normalDownloadUrl">正常下载地址</param>
        /// <param name="thunderDl">thunder地址</param>
        /// <param name="vipDownloadUrls">vip地址列表</param>
        /// <returns></returns>
        public static string ParseVerifyImageUrl(string url, bool isRequestAd, out string softInfo, out string fileId, out string errMsg, out string normalDownloadUrl, out string thunderDl, out string userInfo, out List<string> vipDownloadUrls)
        {
            // Sends login cookies, a unique_id taken from the url segment after "/i/", and
            // _cookie2. A null strLoginCookies concatenates as empty, and _cookie2 begins with ";
            // " so the pairs stay separated.
            string cookies = BLL.strLoginCookies;
            string unique_id = FindStr(url, "/i/", "/");
            if (!string.IsNullOrEmpty(unique_id))
            {
                cookies += "; unique_id=" + unique_id;
            }
            // One page request feeds every out value below through FindStr; a missing marker
            // yields an empty string.
            string html = RequestUrl(url, cookies + _cookie2);
            string verifyImageUrl = FindStr(html, "document.write(\"<img id='vfcode' src='", "'");
            softInfo = FindStr(html, "<meta name=\"description\" content=\"", "\"");
            fileId = FindStr(html, "<input type=\"hidden\" id=\"file_id\" name=\"file_id\" value=\"", "\"");
            errMsg = FindStr(html, "<div class=\"well well-lg\">", "</div>");
            errMsg = errMsg.Replace("\t", "");
            errMsg = errMsg.Replace("<br />", "");
            errMsg = errMsg.Trim();

            // 匹配免费地址
            normalDownloadUrl = FindStr(html, "<a class=\"local\" href=\"", "\"");
            // The local link is base64 in the page; an empty string decodes to empty, while
            // non-base64 text throws FormatException.
            normalDownloadUrl = Encoding.UTF8.GetString(Convert.FromBase64String(normalDownloadUrl));

            // 匹配迅雷地址
            thunderDl = FindStr(html, "<a class=\"thunder\" href=\"", "\"");


            if (isRequestAd)
            {
                RequestUrl(BaseServerUrl + "/advview2013.php?ad_pos=0", _cookie + _cookie2);
            }
            if (!string.IsNullOrEmpty(verifyImageUrl))
            {
                Random r = new Random();
                int rInt = r.Next(100000000);
                //目前的url是：http://function.ctfile.com/include/view_item.php?file_id=13981536&tt=0.259337828960926
                //需要真正的地址：http://function.ctfile.com/include/view_item.php?file_id=13981536&tt=0.959337828960926
                verifyImageUrl = verifyImageUrl.Replace("\",Math.random(),\"", "0." + rInt);
                verifyImageUrl = BLL.BaseServerUrl + verifyImageUrl;
            }
            userInfo = FindStr(html, "<span id=\"user_info\">", "</span>");
            userInfo = FindStr(userInfo, "<small>", "</small>");
            // Also stored in the static UserInfo; a missing account block becomes the
            // not-logged-in text.
            if (string.IsNullOrEmpty(userInfo))
                userInfo = "未登录帐号";
            UserInfo = userInfo;
            string t = FindStr(html, "<div class=\"download-box download-simple-box \">", "</div>");
            // Collects every href inside the download box, up to the first "</div>" after its
            // opening.
            vipDownloadUrls = FindStrs(t, "<a href=\"", "\"");
            return verifyImageUrl;
        }
        public static Image DownloadImage(string url)
        {
            return DownloadImage(url, null);
        }
        /// <summary>
        /// Unlike requestUrl, redirects are left to the default handling. Without a container, the
        /// cookie header is _cookie + _cookie2, and a Set-Cookie in the reply updates _cookie.
        /// </summary>
        public static Image DownloadImage(string url, CookieContainer cookies)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.ReadWriteTimeout = 5000;
            httpWebRequest.KeepAlive = false;//哪怕后面使用abort一般也会出ioerror异常
            httpWebRequest.ServicePoint.Expect100Continue = false;
            BLL.CurrentHttpWebRequest = httpWebRequest;
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers["Accept-Language"] = "zh-CN";
            httpWebRequest.Referer = url;
            httpWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; GTB7.5; SLCC2; .NET CLR 2.0.50727; InfoPath.2; .NET CLR 3.5.30729; .NET CLR 3.0.30729; .NET4.0C; .NET4.0E)";
            if (cookies == null)
            {
                httpWebRequest.Headers["Cookie"] = _cookie + _cookie2;
            }
            else
            {
                httpWebRequest.CookieContainer = cookies;
            }

            Stream stream;
            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            stream = httpWebResponse.GetResponseStream();
            Image image = Image.FromStream(stream);
            stream.Close();
            httpWebResponse.Close();//我发现httpWebRequest.Abort合并这个方法作用更优，关闭连接更快。
            httpWebRequest.Abort();
            if (!string.IsNullOrEmpty(httpWebResponse.Headers["Set-Cookie"]))
            {
                _cookie = DealCookie(httpWebResponse.Headers["Set-Cookie"]);
            }
            return image;
        }


        /// <summary>
        /// 寻找source中startTag和EndTag之间的字符。并输出。
        /// </summary>
        /// <param name="html"></param>
        /// <param name="tagStr"></param>
        /// <returns></returns>
        public static string FindStr(string source, string startTag, string EndTag)
        {
            string s = string.Empty;
            int i = source.IndexOf(startTag);
            if (i >= 0)
            {
                int e = i + startTag.Length;
                int j = source.IndexOf(EndTag, e);
                if (j > 0)
                {
                    s = source.Substring(e, j - e);
                }
            }
            return s;
        }

        /// <summary>
        /// Searches from startIndex and returns null when not found. On success startIndex moves
        /// past the end tag; on failure it moves to source.Length so loops stop.
        /// </summary>
        public static string FindStr(string source, ref int startIndex, string startTag, string EndTag)
        {
            string s = null;
            int i = source.IndexOf(startTag, startIndex);
            startIndex = source.Length;
            if (i >= 0)
            {
                int e = i + startTag.Length;
                int j = source.IndexOf(EndTag, e);
                if (j > 0)
                {
                    startIndex = j + EndTag.Length;
                    s = source.Substring(e, j - e);
                }
            }
            return s;
        }

        /// <summary>
        /// Repeats the ref form until it finds nothing or stops advancing, e.g. two href="x" and
        /// href="y" anchors give ["x", "y"].
        /// </summary>
        public static List<string> FindStrs(string source, string startTag, string EndTag)
        {
            List<string> strs = new List<string>();
            int startIndex = 0;
            while (startIndex < source.Length)
            {
                int tempStart = startIndex;
                string s = FindStr(source, ref startIndex, startTag, EndTag);
                if (tempStart == startIndex || s == null)
                {
                    break;
                }
                strs.Add(s);
            }
            return strs;
        }

        /// <summary>
        /// 解析文件下载地址
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="verifyCode">验证码</param>
        /// <param name="normalDownloadUrl">正常下载</param>
        /// <param name="thunderDl">thunder下载</param>
        public static void ParseFileDlUrl(string fileId, string verifyCode, out string normalDownloadUrl, out string thunderDl)
        {
            // The verify code is inserted without url-encoding, so it is sent as typed, together
            // with the session cookie.
            string postData = "file_id=" + fileId + "&randcode=" + verifyCode;
            string cookies = _cookie + _cookie2;
            string regainContent = RequestUrl(BaseServerUrl + "/guest_loginV2.php", cookies, false, postData);

            // Uses the same base64 local link as the file page; each fallback block below runs
            // only when its value came back empty.
            normalDownloadUrl = FindStr(regainContent, "<a class=\"local\" href=\"", "\"");
            normalDownloadUrl = Encoding.UTF8.GetString(Convert.FromBase64String(normalDownloadUrl));
            thunderDl = FindStr(regainContent, "thunderHref=\"", "\"");
            string serverListArea;
            if (string.IsNullOrEmpty(normalDownloadUrl))
            {
                serverListArea = FindStr(regainContent, "<div id=\"free_downlinks\"", "</div>");
                normalDownloadUrl = FindStr(serverListArea, "<a href=\"", "\"");
            }
            if (string.IsNullOrEmpty(thunderDl))
            {
                serverListArea = FindStr(regainContent, "id=\"free_down_link\"", "</div>");
                thunderDl = FindStr(serverListArea, "<a href=\"", "\"");
            }
        }

        public static string GetLoginState(out string leftMoney, out string userGroup, out string oneFileSize, out string leftDate)
        {
            leftMoney = string.Empty;
            userGroup = string.Empty;
            oneFileSize = string.Empty;
            leftDate = string.Empty;
            string url = BaseServerUrl + "/index.php";
            // Uses the LoginCookies container so cookies set by the server are kept for later
            // calls.
            string html = requestUrl(url, LoginCookies, null, true, null, 0);
            string data = FindStr(html, "<a href=\"http://home.ctfile.com\"", "</li>");
            data = FindStr(data, ">", "</a>");
            // The account link text appears only when logged in; when it is absent every out value
            // stays empty and "" is returned.
            if (!string.IsNullOrEmpty(data))
            {
                url = "http://home.ctfile.com/iajax.php?item=profile&action=account_detail ";
                html = requestUrl(url, LoginCookies, null, true, null, 0);
                // The green labels are mapped by position to balance, group, size limit and
                // expiry; missing labels leave those values empty.
                List<string> strs = FindStrs(html, "<span class=\"label label-success\">", "</span>");
                if (strs.Count > 0)
                    leftMoney = strs[0];
                if (strs.Count > 1)
                    userGroup = strs[1];
                if (strs.Count > 2)
                    oneFileSize = strs[2];
                if (strs.Count > 3)
                    leftDate = strs[3];
            }
            return data;
        }

        /// <summary>
        /// Fetching the captcha through LoginCookies keeps the session cookie it sets, so
        /// LoginAccount's post matches this image.
        /// </summary>
        public static Image GetLoginVerifyCode()
        {
            string url = BaseServerUrl + "/randcodeV2_login.php?r=000";
            Image image = DownloadImage(url, LoginCookies);
            return image;
        }
        public static string Logout()
        {
            BLL.LoginCookies = new CookieContainer();
            BLL.strLoginCookies = string.Empty;
            BLL.UserInfo = string.Empty;
            // Writes base64 of an empty string, so a later ReadCookieFormFile restores no cookies.
            BLL.WriteCookieToFile();
            return "已清理登录信息。";
        }

        //返回请求页面所返回的html
        public static string LoginAccount(string username, string password, string vcode, bool isremember)
        {
            // Fields are url-encoded as UTF-8, and the post goes through LoginCookies so the
            // captcha session is reused.
            string url = BaseServerUrl + "/index.php";
            string postData = "item=account&action=login&task=login&ref=&username=" + HttpUtility.UrlEncode(username, encoding)
                + "&password=" + HttpUtility.UrlEncode(password, encoding)
                + "&randcodeV2=" + HttpUtility.UrlEncode(vcode, encoding);
            string backhtml = requestUrl(url, LoginCookies, null, false, postData, 0);
            //更新登录配置
            if (isremember)
            {
                BLL.Username = username;
                BLL.Password = password;
                BLL.WriteConfig("Username", Username);
                BLL.WriteConfig("Password", Password);
            }
            else
            {
                BLL.WriteConfig("Username", string.Empty);
                BLL.WriteConfig("Password", string.Empty);
            }
            BLL.IsRememberPass = isremember;
            BLL.WriteConfig("IsRememberPass", BLL.IsRememberPass ? "1" : "0");
            //登录页面返回成功
            requestUrl(url, LoginCookies, null, true, null, 0);
            BLL.strLoginCookies = CookieColl2String(BLL.LoginCookies.GetCookies(new Uri(BLL.BaseServerUrl)));
            BLL.WriteCookieToFile();
            return backhtml;
        }

    }
}
