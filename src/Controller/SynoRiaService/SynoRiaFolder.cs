using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using SkyPath.Properties;
using BelveVo.Controller.SynoRiaService.Requests;

namespace BelveVo.Controller.SynoRiaService
{
    /// <summary>
    /// One server folder as listed by FolderList or returned by CreateFolder. The folder is named
    /// in requests by server and internal name; mediaList stays null until its content is fetched.
    /// </summary>
    public class SynoRiaFolder
    {
        public readonly long Id;
        public readonly long Server;
        public readonly String DisplayName;
        public readonly String InternalName;
        // Starts as the display name; sync sets it to the name the folder has on disk.
        public String ActualFolderName;
        public MediaListInFolder mediaList = null;

        public SynoRiaFolder(IDictionary<string, object> jsonObject)
        {
            // The id may arrive as a string or as a long, like a media id.
            Object idObject = jsonObject[Resources.SkyPathSynoRiaFolderIdKey];
            if (idObject is string)
            {
                Id = long.Parse(idObject as string);
            }
            else if (idObject is long)
            {
                Id = (long)idObject;
            }
            else
            {
                throw new NotSupportedException("can not parse JSON object in SynoRiaFolder().");
            }

            if (jsonObject.ContainsKey(Resources.SkyPathSynoRiaServerKey))
                Server = Convert.ToInt64(jsonObject[Resources.SkyPathSynoRiaServerKey]);

            DisplayName = jsonObject[Resources.SkyPathFoldersTitleKey] as string;
            InternalName = jsonObject[Resources.SkyPathFoldersGalleryKey] as string;
            ActualFolderName = DisplayName;
        }

        internal void cleanup()
        {
            if (mediaList != null)
            {
                mediaList.cleanup();
                mediaList = null;
            }
        }

        public String String
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendFormat("[Id = {0}, Server = {1}, DisplayName = {2}, InternalName = {3}, ActualFolderName = {4}, Media = {5}]",
                    Id, Server, DisplayName, InternalName, ActualFolderName,
                    mediaList == null || mediaList.Data == null ? 0 : mediaList.Data.MediaList.Count);
                return builder.ToString();
            }
        }
    }
}
