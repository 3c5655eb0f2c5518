/*
 * Carries four strings describing an uploaded image, each kept in a private field behind a plain
 * get/set property with no checks.
 */
namespace BelveVo.Controller
{
    /// <summary>
    /// Has no access modifier, so it is internal to its assembly; each property returns null until
    /// it is set.
    /// </summary>
    class UploadedImageInfo
    {
        private string _serverId;
        public string ServerId
        {
            get { return _serverId; }
            set { _serverId = value; }
        }
        private string _bucket;
        public string Bucket
        {
            get { return _bucket; }
            set { _bucket = value; }
        }
        private string _remoteName;
        public string RemoteName
        {
            get { return _remoteName; }
            set { _remoteName = value; }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
