// Stand-in for the ctfile.com site (down.ctfile.com and home.ctfile.com), which can't be reached here.
// A small HTTP server that the client reaches as its proxy (http_proxy=http://127.0.0.1:PORT). It shares
// a local folder as /u/1: folder pages, the listing JSON, file pages, verify images, download links and a
// sign-in with one account. The account details and the ad are plain stand-ins.
// Usage: CtfileSite.exe PORT FOLDER USERNAME PASSWORD [CODE]  (the verify code is random when none is given)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace CtfileSite
{
    public class Site
    {
        const string Base = "http://down.ctfile.com";
        HttpListener listener = new HttpListener();
        string username;
        string password;
        string code;
        Random random = new Random();
        //目录 id 为下标（0 为根目录），文件 id 为下标加 1
        List<string> dirs = new List<string>();
        List<string> files = new List<string>();
        //session id -> 验证码与登录的用户名
        Dictionary<string, string[]> sessions = new Dictionary<string, string[]>();

        public Site(int port, string folder, string username, string password, string code)
        {
            this.username = username;
            this.password = password;
            this.code = code;
            listener.Prefixes.Add("http://*:" + port + "/");
            Scan(Path.GetFullPath(folder));
        }

        static void Main(string[] args)
        {
            new Site(int.Parse(args[0]), args[1], args[2], args[3], args.Length > 4 ? args[4] : null).Start();
            Console.WriteLine("ctfile.com stand-in on port " + args[0] + ", sharing " + args[1] + " as /u/1");
            Thread.Sleep(Timeout.Infinite);
        }

        void Scan(string dir)
        {
            dirs.Add(dir);
            foreach (string sub in Sorted(Directory.GetDirectories(dir)))
                Scan(sub);
            files.AddRange(Sorted(Directory.GetFiles(dir)));
        }

        static string[] Sorted(string[] paths)
        {
            Array.Sort(paths, StringComparer.Ordinal);
            return paths;
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(delegate()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try
                    {
                        ctx = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Handle(ctx);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            HttpListenerResponse res = ctx.Response;
            byte[] body;
            try
            {
                string form = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
                body = Route(req.Url.AbsolutePath, req.QueryString, HttpUtility.ParseQueryString(form), req.HttpMethod == "POST", req.Url.Query, req.Headers["Cookie"], res);
            }
            catch (Exception e)
            {
                res.StatusCode = 500;
                body = Encoding.UTF8.GetBytes(e.ToString());
            }
            if (body == null)
            {
                res.StatusCode = 404;
                body = new byte[0];
            }
            res.ContentLength64 = body.Length;
            res.OutputStream.Write(body, 0, body.Length);
            res.Close();
        }

        byte[] Route(string path, NameValueCollection query, NameValueCollection form, bool isPost, string rawQuery, string cookie, HttpListenerResponse res)
        {
            Match m = Regex.Match(cookie ?? "", "PHPSESSID=([^;\\s]+)");
            string[] session = m.Success && sessions.ContainsKey(m.Groups[1].Value) ? sessions[m.Groups[1].Value] : null;
            string user = session == null ? null : session[1];
            res.ContentType = "text/html; charset=utf-8";
            Match folder = Regex.Match(path, "^/u/1(/(\\d+))?$");
            if (folder.Success)
            {
                string id = folder.Groups[2].Success ? folder.Groups[2].Value : "0";
                return Page("<script type=\"text/javascript\">var ajax_url = \"/iajax_guest.php?item=file_act&action=file_list&folder_id=" + id + "&uid=1\";</script>");
            }
            if (path == "/iajax_guest.php")
                return Listing(int.Parse(query["folder_id"]), int.Parse(query["iDisplayStart"]), int.Parse(query["iDisplayLength"]));
            Match file = Regex.Match(path, "^/(fs|downfile)/(\\d+)$");
            int fileId = file.Success ? int.Parse(file.Groups[2].Value) : int.Parse(form["file_id"] ?? query["file_id"] ?? "0");
            string filePath = fileId > 0 && fileId <= files.Count ? files[fileId - 1] : null;
            if (file.Success && filePath == null)
                return null;
            if (file.Success && file.Groups[1].Value == "downfile")
            {
                res.ContentType = "application/octet-stream";
                return File.ReadAllBytes(filePath);
            }
            if (file.Success)
            {
                string html = "<meta name=\"description\" content=\"" + HttpUtility.HtmlEncode(Path.GetFileName(filePath) + " " + Size(new FileInfo(filePath).Length)) + "\" />\n"
                    + "<div class=\"well well-lg\">\t请输入验证码后下载。<br />\t</div>\n"
                    + "<script type=\"text/javascript\">document.write(\"<img id='vfcode' src='/randcode.php?file_id=" + fileId + "&r=\",Math.random(),\"' />\");</script>\n"
                    + "<input type=\"hidden\" id=\"file_id\" name=\"file_id\" value=\"" + fileId + "\" />\n"
                    + "<a class=\"local\" href=\"" + (user == null ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(Link(fileId)))) + "\">普通下载</a>\n"
                    + "<a class=\"thunder\" href=\"" + (user == null ? "" : Thunder(fileId)) + "\">迅雷下载</a>\n";
                if (user != null)
                {
                    html += "<span id=\"user_info\">您好 <small>" + HttpUtility.HtmlEncode(user) + "</small></span>\n"
                        + "<div class=\"download-box download-simple-box \"><a href=\"" + Link(fileId) + "\">VIP下载</a> <a href=\"" + Thunder(fileId) + "\">VIP迅雷下载</a></div>\n";
                }
                return Page(html);
            }
            switch (path)
            {
                case "/randcode.php":
                case "/randcodeV2_login.php":
                    if (session == null)
                    {
                        string sid = Guid.NewGuid().ToString("N");
                        session = new string[2];
                        sessions[sid] = session;
                        res.AppendHeader("Set-Cookie", "PHPSESSID=" + sid + "; path=/; domain=.ctfile.com");
                    }
                    session[0] = code ?? random.Next(1000, 10000).ToString();
                    res.ContentType = "image/png";
                    return Draw(session[0]);
                case "/guest_loginV2.php":
                    if (session != null && filePath != null && string.Equals(form["randcode"], session[0], StringComparison.OrdinalIgnoreCase))
                    {
                        return Page("<div id=\"free_downlinks\"><a class=\"local\" href=\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Link(fileId))) + "\">普通下载</a>"
                            + " <a href=\"javascript:;\" thunderHref=\"" + Thunder(fileId) + "\">迅雷下载</a></div>");
                    }
                    return Page("<div class=\"well well-lg\">验证码错误。</div>");
                case "/":
                case "/index.php":
                    if (isPost && rawQuery.Length == 0)
                    {
                        if (session != null && form["username"] == username && form["password"] == password
                            && string.Equals(form["randcodeV2"], session[0], StringComparison.OrdinalIgnoreCase))
                        {
                            session[1] = username;
                            res.StatusCode = 302;
                            res.AppendHeader("Location", "index.php?ref=login");
                            return new byte[0];
                        }
                        return Page("<div class=\"well well-lg\">用户名、密码或验证码错误。</div>");
                    }
                    return Page(user == null ? "<ul><li><a href=\"/index.php\">登录</a></li></ul>"
                        : "<ul><li><a href=\"http://home.ctfile.com\">" + HttpUtility.HtmlEncode(user) + "</a></li></ul>");
                case "/iajax.php":
                    if (user == null)
                        return Page("");
                    return Page("<span class=\"label label-success\">0.00</span><span class=\"label label-success\">普通会员</span>"
                        + "<span class=\"label label-success\">2 GB</span><span class=\"label label-success\">2099-12-31</span>");
                case "/advview2013.php":
                    return new byte[0];
            }
            return null;
        }

        //目录中的子目录和文件，从 start 开始的 length 条，iTotalRecords 为文件数
        byte[] Listing(int folderId, int start, int length)
        {
            string dir = dirs[folderId];
            List<string> rows = new List<string>();
            int fileCount = 0;
            foreach (string sub in Sorted(Directory.GetDirectories(dir)))
                rows.Add(Row("/u/1/" + dirs.IndexOf(sub), sub, "-", Directory.GetLastWriteTime(sub)));
            foreach (string f in Sorted(Directory.GetFiles(dir)))
            {
                FileInfo fi = new FileInfo(f);
                rows.Add(Row("/fs/" + (files.IndexOf(f) + 1), f, Size(fi.Length), fi.LastWriteTime));
                fileCount++;
            }
            StringBuilder sb = new StringBuilder("{\"sEcho\":1,\"iTotalRecords\":" + fileCount + ",\"iTotalDisplayRecords\":" + fileCount + ",\"aaData\":[");
            for (int i = start; i < rows.Count && i < start + length; i++)
                sb.Append(i > start ? "," : "").Append(rows[i]);
            return Encoding.UTF8.GetBytes(sb.Append("]}").ToString());
        }

        static string Row(string href, string path, string size, DateTime date)
        {
            string a = "<a href=\"" + href + "\">" + HttpUtility.HtmlEncode(Path.GetFileName(path)) + "</a>";
            return "[\"\"," + Json(a) + "," + Json(size) + "," + Json(date.ToString("yyyy-MM-dd HH:mm")) + "]";
        }

        static string Json(string s)
        {
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        static string Size(long bytes)
        {
            if (bytes < 1024)
                return bytes + " B";
            if (bytes < 1024 * 1024)
                return (bytes / 1024.0).ToString("0.0") + " KB";
            return (bytes / 1024.0 / 1024.0).ToString("0.0") + " MB";
        }

        static string Link(int fileId)
        {
            return Base + "/downfile/" + fileId;
        }

        static string Thunder(int fileId)
        {
            return "thunder://" + Convert.ToBase64String(Encoding.UTF8.GetBytes("AA" + Link(fileId) + "ZZ"));
        }

        static byte[] Page(string body)
        {
            return Encoding.UTF8.GetBytes("<html><head><title>ctfile</title></head><body>\n" + body + "\n</body></html>");
        }

        static byte[] Draw(string text)
        {
            using (Bitmap bmp = new Bitmap(16 + 14 * text.Length, 30))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 14))
            {
                g.Clear(Color.White);
                g.DrawString(text, font, Brushes.Black, 4, 4);
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
