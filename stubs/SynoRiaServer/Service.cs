// Stand-in for the SynoRia image service: the accounts, images and folders it keeps, and its answer to each request the client makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SynoRiaServer
{
    class User
    {
        public long Id;
        public string Name, Password;
    }

    class Image
    {
        public long Id, UserId, FolderId;   // FolderId 0: the image is at the root
        public string FileName, OriginalName, Date, Hash;
        public bool Public;
        public byte[] Bytes;
    }

    class Folder
    {
        public long Id, UserId;
        public string Title, Gallery;
    }

    /// <summary>
    /// Every answer is computed from the state here. An image is at the root or in one folder;
    /// deleting a folder deletes the images in it. Sizes are reported in KB.
    /// </summary>
    class Service
    {
        // The one storage server; it names the image hosts and comes back with each image and folder.
        private const long ServerNumber = 1;
        private const long SpaceLimitKb = 5L * 1024 * 1024;
        private const string ApiVersion = "1";

        private readonly Wire W;
        private readonly string _appVersion;
        private readonly List<User> _users = new List<User>();
        private readonly List<Image> _images = new List<Image>();
        private readonly List<Folder> _folders = new List<Folder>();
        private long _nextUserId = 1001, _nextImageId = 5001, _nextFolderId = 301;

        public Service(Wire wire, string appVersion)
        {
            W = wire;
            _appVersion = appVersion;
        }

        /// <summary>"name:password"</summary>
        public void AddUser(string spec)
        {
            var parts = spec.Split(new[] { ':' }, 2);
            if (parts.Length < 2 || parts[0].Length == 0) throw new ArgumentException("user must be name:password, got " + spec);
            if (_users.Any(u => string.Equals(u.Name, parts[0], StringComparison.OrdinalIgnoreCase))) throw new ArgumentException("user " + parts[0] + " given twice");
            _users.Add(new User { Id = _nextUserId++, Name = parts[0], Password = parts[1] });
        }

        /// <summary>"user:path[:folder]": the file becomes the user's image, at the root or in the folder.</summary>
        public void Seed(string spec)
        {
            var parts = spec.Split(new[] { ':' }, 3);
            var user = _users.FirstOrDefault(u => string.Equals(u.Name, parts[0], StringComparison.OrdinalIgnoreCase));
            if (user == null || parts.Length < 2) throw new ArgumentException("seed image must be user:path[:folder] of a known user, got " + spec);
            var image = AddImage(user, Path.GetFileName(parts[1]), File.ReadAllBytes(parts[1]), true);
            if (parts.Length == 3)
                image.FolderId = (_folders.FirstOrDefault(f => f.UserId == user.Id && f.Title == parts[2]) ?? AddFolder(user, parts[2])).Id;
        }

        public HttpResponse Handle(HttpRequest r)
        {
            lock (this)
            {
                if (r.Method == "GET") return Download(r);
                var url = Wire.Normalize(r.Url);
                if (url == Wire.Normalize(W["SkyPathSynoRiaURLString"] + W["SkyPathLoginServerURL"])) return Login(r);
                if (url == Wire.Normalize(W["SkyPathSynoRiaURLString"] + W["SkyPathGetLimitRequestURL"])) return AccountInfo(r);
                if (url == Wire.Normalize(W["SkyPathGrabImagesRequestURL"])) return MediaList(r);
                if (url == Wire.Normalize(W["SkyPathUploadImageRequest"])) return Upload(r);
                if (url == Wire.Normalize(W["SkyPathDeleteImageRequestURL"])) return DeleteMedia(r);
                if (url == Wire.Normalize(W["SkyPathFoldersRequestURL"])) return Folders(r);
                return HttpResponse.Text("no such page", 404, "Not Found");
            }
        }

        #region accounts and images

        private HttpResponse Login(HttpRequest r)
        {
            var user = _users.FirstOrDefault(u => string.Equals(u.Name, r[W["SkyPathArgumentUserName"]], StringComparison.OrdinalIgnoreCase)
                                                  && u.Password == r[W["SkyPathArgumentPassword"]]);
            if (user == null) return HttpResponse.Text("Wrong user name or password");
            var response = HttpResponse.Text("OK");
            if (r[W["SkyPathArgumentNoCookie"]] != "1")
            {
                response.SetCookies.Add(W["SkyPathSynoRiaMyImagesKey"] + "=" + user.Id + "; path=/");
                response.SetCookies.Add(W["SkyPathSynoRiaUsernameKey"] + "=" + user.Name + "; path=/");
            }
            return response;
        }

        private HttpResponse AccountInfo(HttpRequest r)
        {
            var user = UserById(r[W["SkyPathSynoRiaServiceUserIDKey"]]);
            // The tray reads count and limit as KB: used space and the account's limit.
            return Json(new JObject
            {
                [W["SkyPathSynoRiaVersionKey"]] = ApiVersion,
                [W["SkyPathSynoRiaStatusKey"]] = user == null ? "0" : "1",
                [W["SkyPathSynoRiaCountKey"]] = user == null ? "0" : UsedKb(user).ToString(),
                [W["SkyPathSynoRiaLimitKey"]] = user == null ? "0" : SpaceLimitKb.ToString(),
            });
        }

        private HttpResponse MediaList(HttpRequest r)
        {
            var user = UserById(r[W["SkyPathSynoRiaServiceUserIDKey"]]);
            var reply = new JObject { [W["SkyPathAppVersionWin"]] = _appVersion };
            if (user == null) return Json(Status(reply, "0"));
            var images = ImagesOf(user).ToList();
            reply[W["SkyPathSynoRiaVersionKey"]] = ApiVersion;
            reply[W["SkyPathSynoRiaBaseUrlKey"]] = BaseUrl(user);
            reply[W["SkyPathSynoRiaCountKey"]] = images.Count.ToString();
            reply[W["SkyPathSynoRiaLimitKey"]] = SpaceLimitKb.ToString();
            reply[W["SkyPathSpaceUsed"]] = UsedKb(user);
            reply[W["SkyPathSpaceLimit"]] = SpaceLimitKb;
            reply[W["SkyPathSynoRiaImagesKey"]] = new JArray(images.Select(MediaJson));
            return Json(Status(reply, "1"));
        }

        private HttpResponse Upload(HttpRequest r)
        {
            var user = UserById(r[W["SkyPathSynoRiaServiceUserIDKey"]]);
            UploadedFile file;
            if (user == null || !r.Files.TryGetValue("fileupload", out file) || string.IsNullOrEmpty(file.FileName))
                return Json(Status(new JObject(), "0"));
            var image = AddImage(user, Path.GetFileName(file.FileName), file.Bytes,
                                 r[W["SkyPathSynoRiaMediaPublicKey"]] == W["SkyPathSynoRiaMediaYes"]);
            return Json(Status(MediaJson(image), "1"));
        }

        private HttpResponse DeleteMedia(HttpRequest r)
        {
            var user = UserById(r[W["SkyPathDeleteImageUserIDKey"]]);
            var image = user == null ? null : ImageByLink(user, r[W["SkyPathSynoRiaDeleteLinkKey"]]);
            if (image == null) return Json(Status(new JObject(), "0"));
            _images.Remove(image);
            return Json(Status(new JObject(), "1"));
        }

        /// <summary>
        /// Any image URL the client builds (full size, thumb..large, the photo page) ends with the
        /// stored file name; the stored bytes are sent for each.
        /// </summary>
        private HttpResponse Download(HttpRequest r)
        {
            var name = Wire.LastSegment(r.Url);
            var image = _images.FirstOrDefault(i => i.FileName == name);
            if (image == null) return HttpResponse.Text("no such image", 404, "Not Found");
            string type;
            switch (Path.GetExtension(name).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": type = "image/jpeg"; break;
                case ".png": type = "image/png"; break;
                case ".gif": type = "image/gif"; break;
                case ".bmp": type = "image/bmp"; break;
                default: type = "application/octet-stream"; break;
            }
            return new HttpResponse { ContentType = type, Body = image.Bytes };
        }

        #endregion

        #region folders

        private HttpResponse Folders(HttpRequest r)
        {
            var action = r[W["SkyPathFoldersActionKey"]];
            if (action == W["SkyPathFoldersActionListFolders"])
            {
                var owner = _users.FirstOrDefault(u => string.Equals(u.Name, r[W["SkyPathFoldersUserKey"]], StringComparison.OrdinalIgnoreCase));
                if (owner == null) return Json(Status(new JObject(), "false"));
                var folders = _folders.Where(f => f.UserId == owner.Id).ToList();
                return Json(Status(new JObject
                {
                    [W["SkyPathSynoRiaBaseUrlKey"]] = BaseUrl(owner),
                    [W["SkyPathSynoRiaCountKey"]] = folders.Count.ToString(),
                    [W["SkyPathFoldersKey"]] = new JArray(folders.Select(FolderJson)),
                }, "true"));
            }

            // Every other action names the user by the id cookie Login set.
            string id;
            r.Cookies.TryGetValue(W["SkyPathSynoRiaMyImagesKey"], out id);
            var user = UserById(id);
            if (user == null) return Json(Status(new JObject(), "false"));

            if (action == W["SkyPathFoldersActionCreateFolder"])
            {
                var title = r[W["SkyPathFoldersTitleKey"]];
                if (string.IsNullOrEmpty(title)) return Json(Status(new JObject(), "false"));
                return Json(Status(new JObject { [W["SkyPathFolderKey"]] = FolderJson(AddFolder(user, title)) }, "true"));
            }

            if (action == W["SkyPathFoldersActionRenameMedia"])
            {
                long imageId;
                long.TryParse(r[W["SkyPathSynoRiaFileIdKey"]], out imageId);
                var image = ImagesOf(user).FirstOrDefault(i => i.Id == imageId);
                var title = r[W["SkyPathFoldersTitleKey"]];
                if (image == null || string.IsNullOrEmpty(title)) return Json(Status(new JObject(), "false"));
                image.OriginalName = title;
                return Json(Status(new JObject(), "true"));
            }

            // The rest act on one folder, named by gallery (and server where the client sends it).
            var server = r[W["SkyPathSynoRiaServerKey"]];
            var folder = _folders.FirstOrDefault(f => f.UserId == user.Id && f.Gallery == r[W["SkyPathFoldersGalleryKey"]]);
            if (folder == null || (server != null && server != ServerNumber.ToString()))
                return Json(Status(new JObject(), "false"));

            if (action == W["SkyPathFoldersActionViewFolder"])
            {
                var files = ImagesOf(user).Where(i => i.FolderId == folder.Id).ToList();
                return Json(Status(new JObject
                {
                    [W["SkyPathSynoRiaBaseUrlKey"]] = BaseUrl(user),
                    [W["SkyPathSynoRiaCountKey"]] = files.Count.ToString(),
                    [W["SkyPathSynoRiaFilesKey"]] = new JArray(files.Select(MediaJson)),
                }, "true"));
            }

            if (action == W["SkyPathFoldersActionRenameFolder"])
            {
                var title = r[W["SkyPathFoldersTitleKey"]];
                if (string.IsNullOrEmpty(title)) return Json(Status(new JObject(), "false"));
                folder.Title = title;
                return Json(Status(new JObject(), "true"));
            }

            if (action == W["SkyPathFoldersActionDeleteFolder"])
            {
                _images.RemoveAll(i => i.UserId == user.Id && i.FolderId == folder.Id);
                _folders.Remove(folder);
                return Json(Status(new JObject(), "true"));
            }

            // Adding and removing take every named image or none.
            var links = r.All(W["SkyPathFoldersMediasKey"]);
            var named = links.Select(link => ImageByLink(user, link)).ToList();
            if (action == W["SkyPathFoldersActionAddToFolder"])
            {
                if (named.Count == 0 || named.Contains(null)) return Json(Status(new JObject(), "false"));
                foreach (var image in named) image.FolderId = folder.Id;
                // The answer lists the folder's whole content: the client keeps it as the folder's list.
                var content = ImagesOf(user).Where(i => i.FolderId == folder.Id).ToList();
                return Json(Status(new JObject
                {
                    [W["SkyPathSynoRiaBaseUrlKey"]] = BaseUrl(user),
                    [W["SkyPathSynoRiaCountKey"]] = content.Count.ToString(),
                    [W["SkyPathSynoRiaFilesKey"]] = new JArray(content.Select(MediaJson)),
                }, "true"));
            }

            if (action == W["SkyPathFoldersActionDeleteFromFolder"])
            {
                if (named.Count == 0 || named.Any(i => i == null || i.FolderId != folder.Id)) return Json(Status(new JObject(), "false"));
                // An image leaves its only folder for the root, whether or not the move to the
                // root is asked for.
                foreach (var image in named) image.FolderId = 0;
                return Json(Status(new JObject(), "true"));
            }

            return Json(Status(new JObject(), "false"));
        }

        #endregion

        #region state and JSON

        private User UserById(string id)
        {
            long value;
            return long.TryParse(id, out value) ? _users.FirstOrDefault(u => u.Id == value) : null;
        }

        private IEnumerable<Image> ImagesOf(User user)
        {
            return _images.Where(i => i.UserId == user.Id);
        }

        /// <summary>An image link ends with the stored file name.</summary>
        private Image ImageByLink(User user, string link)
        {
            var name = Wire.LastSegment(link);
            return ImagesOf(user).FirstOrDefault(i => i.FileName == name);
        }

        private Image AddImage(User user, string originalName, byte[] bytes, bool isPublic)
        {
            var image = new Image
            {
                Id = _nextImageId++,
                UserId = user.Id,
                OriginalName = originalName,
                Bytes = bytes,
                Public = isPublic,
                Date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            };
            image.FileName = "syn" + image.Id + Path.GetExtension(originalName).ToLowerInvariant();
            using (var md5 = MD5.Create())
                image.Hash = string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
            _images.Add(image);
            return image;
        }

        private Folder AddFolder(User user, string title)
        {
            var folder = new Folder { Id = _nextFolderId++, UserId = user.Id, Title = title };
            folder.Gallery = "gallery" + folder.Id;
            _folders.Add(folder);
            return folder;
        }

        private long UsedKb(User user)
        {
            return Kb(ImagesOf(user).Sum(i => (long)i.Bytes.Length));
        }

        private static long Kb(long bytes)
        {
            return (bytes + 1023) / 1024;
        }

        private string BaseUrl(User user)
        {
            return W["SkyPathHTTP"] + W["SkyPathSynoRiaURLString"] + "/" + Uri.EscapeDataString(user.Name);
        }

        /// <summary>The flat media object SynoRiaMedia reads (ids and sizes as strings, flags y/n).</summary>
        private JObject MediaJson(Image i)
        {
            return new JObject
            {
                [W["SkyPathSynoRiaMediaIdKey"]] = i.Id.ToString(),
                [W["SkyPathSynoRiaServerKey"]] = ServerNumber.ToString(),
                [W["SkyPathSynoRiaMediaFileNameKey"]] = i.FileName,
                [W["SkyPathSynoRiaMediaOriginalFileNameKey"]] = i.OriginalName,
                [W["SkyPathSynoRiaDateKey"]] = i.Date,
                [W["SkyPathSynoRiaMediaHaveThumbKey"]] = "y",
                [W["SkyPathSynoRiaMediaPublicKey"]] = i.Public ? "y" : "n",
                [W["SkyPathSynoRiaMediaHiddenKey"]] = "n",
                [W["SkyPathSynoRiaMediaFileSizeKey"]] = Kb(i.Bytes.Length).ToString(),
                [W["SkyPathSynoRiaFolderIdKey"]] = i.FolderId.ToString(),
                [W["SkyPathSynoRiaMediaHashKey"]] = i.Hash,
            };
        }

        /// <summary>The folder object SynoRiaFolder reads.</summary>
        private JObject FolderJson(Folder f)
        {
            return new JObject
            {
                [W["SkyPathSynoRiaFolderIdKey"]] = f.Id.ToString(),
                [W["SkyPathSynoRiaServerKey"]] = ServerNumber.ToString(),
                [W["SkyPathFoldersTitleKey"]] = f.Title,
                [W["SkyPathFoldersGalleryKey"]] = f.Gallery,
                [W["SkyPathSynoRiaCountKey"]] = _images.Count(i => i.FolderId == f.Id).ToString(),
            };
        }

        private JObject Status(JObject reply, string status)
        {
            reply[W["SkyPathSynoRiaStatusKey"]] = status;
            return reply;
        }

        private static HttpResponse Json(JObject reply)
        {
            return new HttpResponse { ContentType = "application/json", Body = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None)) };
        }

        #endregion
    }
}
