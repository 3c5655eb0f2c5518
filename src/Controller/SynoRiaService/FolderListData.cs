/*
 * Holds a parsed folder listing made of a status flag, a base URL and a list of SynoRiaFolder
 * entries, built from the key/value dictionary of a server reply. It also offers lookups by
 * numeric id or by display name, and a text dump. The constructor reads the folder count first and
 * only looks for the folder array when that count is above zero. cleanup releases each folder and
 * then drops the list, after which both lookups return null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkyPath.Properties;

namespace BelveVo.Controller.SynoRiaService
{
    public class FolderListData
    {
        public bool Status;
        public string BaseUrl;
        public List<SynoRiaFolder> Data;

        internal void cleanup()
        {
            if (Data != null)
            {
                foreach (var folder in Data) folder.cleanup();
                Data.Clear();
                Data = null;
            }
        }

        public FolderListData()
        {
        }

        public FolderListData(IDictionary<string, object> folderListData)
        {
            // Status and count arrive as strings. A value that is not a string becomes null
            // through the as cast, and Convert turns null into false and 0.
            Status = Convert.ToBoolean(folderListData[Resources.SkyPathSynoRiaStatusKey ] as string);
            BaseUrl = folderListData[Resources.SkyPathSynoRiaBaseUrlKey ] as string;
            var folderCount = Convert.ToInt32(folderListData[Resources.SkyPathSynoRiaCountKey ] as string);
            // The count only sizes the list, and the folders added come from the array itself: a
            // count of 3 with a two-element array gives two folders. If the folders value is not a
            // JavaScriptArray, Data stays empty.
            Data = new List<SynoRiaFolder>(folderCount);
            if (folderCount > 0)
            {
                var folders = folderListData[Resources.SkyPathFoldersKey];
                if (folders is JavaScriptArray)
                {
                    var array = (folders as JavaScriptArray);
                    foreach (object folderObj in array)
                        Data.Add(new SynoRiaFolder(folderObj as JavaScriptObject));
                }
            }
        }

        public SynoRiaFolder GetFolder(long folderID)
        {
            if (Data == null) return null;
            foreach (var folder in Data)
            {
                // The first folder in list order with this id wins; null means no folder matched.
                if (folder.Id == folderID) return folder;
            }

            return null;
        }

        public SynoRiaFolder GetFolder(string folderName)
        {
            if (Data == null) return null;
            foreach (var folder in Data)
            {
                // The name comparison is ordinal and case-sensitive, and the first match in list
                // order is returned.
                if (folder.DisplayName == folderName) return folder;
            }
            
            return null;
        }

        public string String
        {
            get
            {
                var buf = new StringBuilder();
                buf.AppendLine("[");
                buf.AppendFormat("Status = {0}, BaseUrl = {1}, Count = {2}", Status, BaseUrl, Data.Count).AppendLine();
                foreach (var folder in Data) buf.AppendLine(folder.String);
                buf.AppendLine("]");

                return buf.ToString();
            }
        }
    }
}
