/*
 * Holds one listing entry, file or folder, built from server JSON or database rows and shown
 * through BLL's ListView helpers. The constructor fixes IsFile from the "/u/" link prefix and
 * derives the lowercase extension, which ImageIndex maps to an icon. BLL fills Id, IsCachedDir,
 * FullPath and ParentUrl afterwards, depending on where the entry came from.
 */
namespace PriroTia
{
    public class NetFileInfo
    {
        /// <summary>
        /// fileName and href must be non-null. "Movie.MP4" with "/i/9" gives a file with ".mp4";
        /// any "/u/" link gives "文件夹" regardless of name, and a name without '.' gives "".
        /// </summary>
        public NetFileInfo(string fileName, string href, string strSize, string strUpdate)
        {
            this.fileName = fileName;
            this.href = href;
            this.strSize = strSize;
            this.strUpdate = strUpdate;
            this.isFile = !href.StartsWith("/u/");
            int index = fileName.LastIndexOf('.');
            this.fileExtName = !isFile ? "文件夹" : index >= 0 ? fileName.Substring(index).ToLower() : "";
        }

        /// <summary>
        /// Stays -1 until ReadFilesFromDb reads it or WriteFilesToDb can match inserted ids to
        /// entries.
        /// </summary>
        int id = -1; //数据库中的id
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Set by ReadFilesFromDb when this entry's url has its own UserPath row, meaning its
        /// listing is already stored.
        /// </summary>
        bool isCachedDir=false; ////是否是本地已经缓存的目录 不需要下载
        public bool IsCachedDir
        {
            get { return isCachedDir; }
            set { isCachedDir = value; }
        }
        //是否被读取文件列表标志为已读
        bool isReadInDb = false;
        public bool IsReadInDb
        {
            get { return isReadInDb; }
            set { isReadInDb = value; }
        }
        string fileName;
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        /// <summary>
        /// Fixed at construction; assigning LinkUrl later does not change it.
        /// </summary>
        bool isFile;
        /// <summary>
        /// 是文件 或是文件夹
        /// </summary>
        public bool IsFile
        {
            get
            {
                return isFile;
            }
        }
        /// <summary>
        /// 相对链接地址
        /// </summary>
        string href;
        /// <summary>
        /// 完整的链接地址
        /// </summary>
        public string LinkUrl
        {
            get
            {
                return href;
            }
            set { href = value; }
        }
        /// <summary>
        /// 更新时间
        /// </summary>
        string strUpdate;
        public string UpdateStrDate
        {
            get { return strUpdate; }
            set { strUpdate = value; }
        }

        string strSize;
        public string FileStrSize
        {
            get { return strSize; }
            set
            {
                strSize = value;
            }
        }
        double fileSize;
        /// <summary>
        /// 大小（M)
        /// </summary>
        public double FileSize
        {
            get { return fileSize; }
        }

        /// <summary>
        /// Assigning a new value also changes ImageIndex, which reads this field.
        /// </summary>
        string fileExtName;
        public string FileExtName { get { return fileExtName; } set { fileExtName = value; } }
        /// <summary>
        /// Date text and size text joined by ';'.
        /// </summary>
        public string Rmark
        {
            get
            {
                return UpdateStrDate + ";" + FileStrSize;
            }
        }

        public int ImageIndex
        {
            get
            {
                // Unknown extensions and "" fall back to 2; folders map to 0. Matches are exact,
                // relying on the constructor's lowercasing.
                int ii = 2;
                switch (fileExtName)
                {
                    case "文件夹":
                        ii = 0;
                        break;
                    case ".rar":
                    case ".zip":
                    case ".7z":
                        ii = 1;
                        break;
                    case ".doc":
                    case ".docx":
                    case ".rtf":
                        ii = 3;
                        break;
                    case ".pdf":
                        ii = 4;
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
                        ii = 5;
                        break;
                    case ".gif":
                    case ".bmp":
                    case ".jpg":
                    case ".jpeg":
                    case ".ico":
                        ii = 6;
                        break;
                    case ".v":
                        ii = 7;
                        break;
                    case ".xls":
                    case ".xlsx":
                        ii = 8;
                        break;
                    case ".txt":
                    case ".log":
                        ii = 9;
                        break;
                    case ".mp3":
                    case ".wav":
                    case ".wma":
                        ii = 10;
                        break;
                    case ".ppt":
                    case ".pptx":
                        ii = 11;
                        break;
                    case ".apple":
                    case ".dmg":
                        ii = 12;
                        break;
                    case ".exe":
                    case ".bat":
                    case ".iso":
                        ii = 13;
                        break;
                    case ".apk":
                        ii = 14;
                        break;
                    case ".torrent":
                        ii = 15;
                        break;
                }
                return ii;
            }
        }

        string fullPathRelateID;
        /// <summary>
        /// 从根目录到当前节点的完整路径(路径和id)并以分号分开
        /// </summary>
        public string FullPathRelateID
        {
            get { return fullPathRelateID; }
            set { fullPathRelateID = value; }
        }

        /// <summary>
        /// Search results set it to "parentUrl; parentFullPath", and ReadFilesFromDb sets "". It is
        /// shown as the last ListView column.
        /// </summary>
        string fullPath;
        /// <summary>
        /// 完整的路径
        /// </summary>
        public string FullPath
        {
            get { return fullPath; }
            set { fullPath = value; }
        }

        /// <summary>
        /// Set only by SearchFilesFromDb, to the url of the folder containing the entry.
        /// </summary>
        private string parentUrl;
        /// <summary>
        /// 相对链接地址
        /// </summary>
        public string ParentUrl
        {
            get { return parentUrl; }
            set { parentUrl = value; }
        }
    }
}
