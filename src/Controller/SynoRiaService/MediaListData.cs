/*
 * Turns a deserialized JSON response into a read-only summary of a media list: version, status,
 * base URL, count, limit and space figures. The constructor fills only the scalar fields and
 * leaves MediaList empty, so callers add the parsed media entries afterwards. The String property
 * renders the summary and each entry as bracketed text. RemoveIfExist takes out one entry matched
 * by hash, id and server.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using SkyPath.Properties;

namespace BelveVo.Controller.SynoRiaService
{
    public class MediaListData
    {
        public readonly int Version;
        public readonly int Status;
        public readonly string BaseUrl;
        public readonly int Count;
        public readonly int Limit;
        public readonly List<SynoRiaMedia> MediaList;
        public readonly int SpaceUsed;
        public readonly int SpaceLimit;

        /// <summary>
        /// Version, limit, count and the two space keys are optional and stay 0 when absent, but
        /// the status and base URL keys are indexed without a ContainsKey check.
        /// </summary>
        public MediaListData(IDictionary<string, object> mediaListObject)
        {
            if (mediaListObject.ContainsKey(Resources.SkyPathSynoRiaVersionKey))
            {
                // The value only counts if it is stored as a string: "3" gives 3, but a numeric 3
                // makes the as-cast null and Convert.ToInt32 of a null string gives 0.
                var stringVersion = mediaListObject[Resources.SkyPathSynoRiaVersionKey] as string;
                Version = System.Convert.ToInt32(stringVersion);
            }

            if (mediaListObject.ContainsKey(Resources.SkyPathSynoRiaLimitKey))
            {
                var stringLimit = mediaListObject[Resources.SkyPathSynoRiaLimitKey] as string;
                Limit = System.Convert.ToInt32(stringLimit);
            }

            var status = mediaListObject[Resources.SkyPathSynoRiaStatusKey];
            var baseUrl = mediaListObject[Resources.SkyPathSynoRiaBaseUrlKey] as string;

            if (mediaListObject.ContainsKey(Resources.SkyPathSynoRiaCountKey))
            {
                var count = mediaListObject[Resources.SkyPathSynoRiaCountKey];
                Count = System.Convert.ToInt32(count);
            }
            else
            {
                // With no count key, Count falls back to the length of the images array, so an
                // images array of five entries gives Count 5; any other value leaves Count at 0.
                var images = mediaListObject[Resources.SkyPathSynoRiaImagesKey];
                if (images is JavaScriptArray)
                    Count = (images as JavaScriptArray).Count;
            }

            // Only a non-string status is converted, so a string status such as "true" leaves
            // Status at 0, and a null status also ends up as 0.
            if (System.Convert.GetTypeCode(status) != System.TypeCode.String)
                Status = System.Convert.ToInt32(status);

            if (mediaListObject.ContainsKey(Resources.SkyPathSpaceUsed))
            {
                var spaceUsed = mediaListObject[Resources.SkyPathSpaceUsed];
                SpaceUsed = System.Convert.ToInt32(spaceUsed);
            }

            if (mediaListObject.ContainsKey(Resources.SkyPathSpaceLimit))
            {
                var spaceLimit = mediaListObject[Resources.SkyPathSpaceLimit];
                SpaceLimit = System.Convert.ToInt32(spaceLimit);
            }

            BaseUrl = baseUrl;
            MediaList = new List<SynoRiaMedia>();
        }

        public string String
        {
            get
            {
                var result = new StringBuilder();
                result.AppendLine("[");

                result.AppendFormat("Version = {0}, Status = {1}, BaseUrl = {2}, Count = {3}, Limit = {4}", Version, Status, BaseUrl, Count, Limit).AppendLine();
                foreach (var media in MediaList)
                    result.AppendLine(media.String);

                result.AppendLine("]");
                return result.ToString();
            }
        }

        /// <summary>
        /// Removes only the first entry whose hash, id and server all match, and returns straight
        /// after Remove so the foreach never advances over the changed list; later duplicates stay.
        /// </summary>
        public bool RemoveIfExist(SynoRiaMedia checkMedia)
        {
            foreach (var media in MediaList)
                if (media.Hash == checkMedia.Hash && media.Id == checkMedia.Id && media.Server == checkMedia.Server)
                {
                    MediaList.Remove(media);
                    return true;
                }

            return false;
        }
    }
}
