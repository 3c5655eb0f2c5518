/*
 * Builds a read-only media record from a parsed JSON dictionary in either of two reply formats,
 * and derives a short bucket string from the file name. The constructor picks the format by
 * checking whether the files key holds a nested object, fills the fields from whichever layout
 * applies, and then calls GetBucket. GetBucket chains the private helpers: MD5 hex, base
 * conversion, reversal, truncation and zero-stripping.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;
using SkyPath.Properties;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace BelveVo.Controller.SynoRiaService
{
    public class SynoRiaMedia
    {
        public readonly long Id;
        public readonly long Server;
        public readonly String FileName;
        public readonly String Date;
        public readonly bool IsHaveThumb;
        public readonly bool IsPublic;
        public readonly bool IsHidden;
        public readonly long FileSize;
        public readonly long FolderId;
        /// <summary>
        /// Unlike the readonly fields, these two can be changed after construction; mergedFileName
        /// starts out equal to OriginalFileName in both formats.
        /// </summary>
        public long? mergedFolderId = null;
        public String mergedFileName = null;
        public readonly String OriginalFileName;
        public readonly String Hash;
        public readonly String Bucket;

        public SynoRiaMedia(IDictionary<string, object> jsonObject)
        {
            // The id may arrive as a numeric string or as a long; any other type, null included,
            // throws NotSupportedException.
            Object idObject = jsonObject[Resources.SkyPathSynoRiaMediaIdKey];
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
                throw new NotSupportedException("can not parse JSON object in SynoRiaMedia().");
            }
            
            // since 2017 API changed, so there two kinds of JSONs.
            // 2017 new API JSON
            JavaScriptObject fileJSONObject = null;
            if (jsonObject.ContainsKey(Resources.SkyPathSynoRiaFilesKey))
                fileJSONObject = jsonObject[Resources.SkyPathSynoRiaFilesKey] as JavaScriptObject;

            // The as-cast yields null when the files key is missing or holds a non-object value,
            // so both of those cases fall through to the older layout.
            if (fileJSONObject != null)     // is 2017 new API JSON
            {
                string visibility = jsonObject.ContainsKey(Resources.SkyPathSynoRiaVisibilityKey)
                                        ? jsonObject[Resources.SkyPathSynoRiaVisibilityKey] as string : null;
                // Any visibility value other than the yes resource marks the item hidden; a
                // missing value leaves IsHidden false. IsPublic is never assigned in this branch,
                // so it stays false.
                if (visibility != null) IsHidden = !visibility.Equals(Resources.SkyPathSynoRiaMediaYes);

                Date = jsonObject[Resources.SkyPathSynoRiaTimestampKey] as string;   
                Server = Convert.ToInt64(fileJSONObject[Resources.SkyPathSynoRiaServerKey] as string);
                // In this layout Hash is read from the bucket key rather than a hash key.
                Hash = fileJSONObject[Resources.SkyPathSynoRiaBucketKey] as string;
                
                JavaScriptObject imageJSONObject = fileJSONObject[Resources.SkyPathSynoRiaImageKey] as JavaScriptObject;
                if (imageJSONObject != null)
                {
                    FileName = imageJSONObject[Resources.SkyPathSynoRiaMediaFileNameKey] as string;
                    mergedFileName = OriginalFileName = imageJSONObject[Resources.SkyPathSynoRiaMediaOriginalFileNameKey] as string;
                    
                    // Convert.ToInt64 on an object accepts either a number or a numeric string.
                    long fileSizeInBytes = Convert.ToInt64(imageJSONObject[Resources.SkyPathSynoRiaMediaSizeKey]);
                    //A kilobyte (KB) is 1024 bytes, not 1000 bytes, therefore we need to divide by 1024.
                    //The file size in Bytes divided by 1,024 = the size in Kilobytes
                    FileSize = (long)Math.Round((decimal)fileSizeInBytes / 1024m, MidpointRounding.ToEven);  
                }
                if (fileJSONObject.ContainsKey(Resources.SkyPathSynoRiaMediaThumbKey))
                    IsHaveThumb = fileJSONObject[Resources.SkyPathSynoRiaMediaThumbKey] is JavaScriptObject;
            }
            else    // is Old API JSON
            {
                Server = Convert.ToInt64(jsonObject[Resources.SkyPathSynoRiaServerKey] as string);
                FileName = jsonObject[Resources.SkyPathSynoRiaMediaFileNameKey] as String;
                mergedFileName = OriginalFileName = jsonObject[Resources.SkyPathSynoRiaMediaOriginalFileNameKey] as String;  // original_filename

                Date = jsonObject[Resources.SkyPathSynoRiaDateKey] as string;                            // don't have on albumResponse
                if (jsonObject.ContainsKey(Resources.SkyPathSynoRiaMediaHaveThumbKey))
                {
                    string haveThumb = jsonObject[Resources.SkyPathSynoRiaMediaHaveThumbKey] as String;                     // y or n
                    if (haveThumb != null) IsHaveThumb = haveThumb.Equals("y");
                }

                if (jsonObject.ContainsKey(Resources.SkyPathSynoRiaMediaPublicKey))
                {
                    string isPublic = jsonObject[Resources.SkyPathSynoRiaMediaPublicKey] as String;                        // y or n
                    if (isPublic != null) IsPublic = isPublic.Equals("y");
                }
                
                if (jsonObject.ContainsKey(Resources.SkyPathSynoRiaMediaHiddenKey))
                {
                    string visibility = jsonObject[Resources.SkyPathSynoRiaMediaHiddenKey] as string;
                    if (visibility != null) IsHidden = visibility.Equals("y");
                }
                
                String fileSize = jsonObject[Resources.SkyPathSynoRiaMediaFileSizeKey] as String;                    // filesize_in_kb
                // This layout already gives the size in kilobytes; Convert.ToInt64 returns 0 for a
                // null string.
                FileSize = Convert.ToInt64(fileSize);

                if (jsonObject.ContainsKey(Resources.SkyPathSynoRiaFolderIdKey))
                {
                    String folderId = jsonObject[Resources.SkyPathSynoRiaFolderIdKey] as string;           // album folder_id, inbucket is not.
                    // TryParse leaves FolderId at 0 when the value is null or not numeric.
                    long.TryParse(folderId, out FolderId);
                }
                
                Hash = jsonObject[Resources.SkyPathSynoRiaMediaHashKey] as string;                   // don't have on bucket response
            }

            // This runs for both formats. A reply in the newer format that lacks the image object
            // leaves FileName null, and then Bucket too.
            if (this.FileName != null) Bucket = GetBucket(this.FileName);
        }


        /// <summary>
        /// Example: if the hash starts with "00A1", ToBase10 reads it as 10*36+1 = 361, giving
        /// "361", reversed "163", which is kept whole. If it starts with "0000" the value is 0, the
        /// string becomes empty after zero-stripping, and "1" is returned, so the result is never
        /// empty.
        /// </summary>
        public static string GetBucket(string fileName)
        {
            string hash = CalculateMd5Hash(fileName);
            // The MD5 hex is uppercase, so these four characters are 0-9 or A-F, which ToBase10
            // maps to digit values 0-15.
            string part1 = hash.Substring(0, 4);
            string part2 = ToBase(part1, 36, 10);
            part2 = Reverse(part2);
            part2 = part2.Substring(0, Math.Min(4, part2.Length));
            string part3 = Regex.Replace(part2, "(^0+)", string.Empty);
            if (string.IsNullOrEmpty(part3)) part3 = "1";
            return part3;
        }

        /// <summary>
        /// Debug-style summary; FolderId, Bucket and the two merged fields are not included.
        /// </summary>
        public String String
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendFormat("[Id = {0}, Server = {1}, FileName = {2}, Date = {3}, HaveThumb = {4}, Public = {5}, " +
                    "Hidden = {6}, FileSize = {7}, OriginalFileName = {8}, Hash = {9}]", Id, Server, FileName,
                    Date, IsHaveThumb, IsPublic, IsHidden, FileSize, OriginalFileName, Hash);
                return builder.ToString();
            }
        }


        private static String ToBase(string number, int startBase, int targetBase)
        {
            var decimalValue = ToBase10(number, startBase);
            return FromBase10(decimalValue, targetBase);
        }


        /// <summary>
        /// Returns 0 when the base is outside 2..36. Digits are weighted from the most significant
        /// end, so "9A" in base 16 is 9*16+10 = 154.
        /// </summary>
        private static int ToBase10(String number, int startBase)
        {
            if (startBase < 2 || startBase > 36) return 0;

            if (startBase == 10) return Convert.ToInt32(number);

            // convert 9A to 154 etc...
            char[] chars = number.ToCharArray();
            int exponent = chars.Length - 1;
            int value = 0;

            foreach (char c in chars)
            {
                int digit;
                if (char.IsNumber(c))
                    digit = int.Parse(c.ToString());
                else
                    digit = Convert.ToInt32(c) - 55;

                // Math.Pow works in double, so the power is converted back to int before
                // multiplying.
                value += digit * Convert.ToInt32(Math.Pow(startBase, exponent));
                exponent--;
            }

            return value;
        }


        /// <summary>
        /// Returns an empty string when the base is outside 2..36.
        /// </summary>
        private static String FromBase10(int number, int targetBase)
        {
            if (targetBase < 2 || targetBase > 36) return "";
            if (targetBase == 10) return number.ToString();

            var result = "";

            // Each pass takes the lowest digit and prepends it, so the string builds up from right
            // to left: 154 in base 16 leaves remainder 10 ('A'), then 9, giving "9A".
            while (number >= targetBase)
            {
                var remainder = number % targetBase;
                number = number / targetBase;
                if (remainder < 10)
                    result = remainder.ToString() + result;
                else
                    result = Convert.ToChar(remainder + 55) + result;
            }
            // The final quotient, now below the base, becomes the leading digit; for 0 this yields
            // "0".
            if (number < 10)
                result = number.ToString() + result;
            else
                result = Convert.ToChar(number + 55) + result;

            return result;
        }


        private static string Reverse(string text)
        {
            char[] cArray = text.ToCharArray();

            Array.Reverse(cArray);

            return new string(cArray);
        }

        private static string CalculateMd5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            var bytes = Encoding.ASCII.GetBytes(input);

            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(bytes);

                // step 2, convert byte array to hex string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // "X2" writes each byte as two uppercase hex digits, giving a 32-character
                    // string.
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

    }//classEnd

}//namespaceEnd
