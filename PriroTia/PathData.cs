/*
 * Holds one level of a directory stack: a full path that may be reassigned, paired with a relative
 * link URL fixed at construction, as returned by the root-path lookups in the tests.
 */
namespace PriroTia
{
    //目录栈中的一个目录
    public class PathData
    {
        public PathData(string fullPath, string url)
        {
            this.fullPath = fullPath;
            this.url = url;
        }

        string fullPath;
        /// <summary>
        /// 完整的路径
        /// </summary>
        public string FullPath
        {
            get { return fullPath; }
            set { fullPath = value; }
        }

        string url;
        /// <summary>
        /// 相对链接地址
        /// </summary>
        public string Url
        {
            get { return url; }
        }
    }
}
