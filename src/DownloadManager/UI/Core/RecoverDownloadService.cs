using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DownloadManager.UI.Core.Constant;
using DownloadManager.UI.Core.Model.DownloadItems;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;

namespace DownloadManager.UI.Core
{ /// <summary>
  /// The recover download service.
  /// </summary>
    public class RecoverDownloadService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RecoverDownloadService));


        /// <summary>
        /// Gets the recover data.
        /// </summary>
        public static List<IDownloadItem> RecoverData
        {
            // Every read loads the file again and builds fresh objects; there is no cache, so
            // changes to a returned list are lost until SaveToFile is called.
            get { return GetDataFromContent(GetRecoverFileContent()); }
        }

        /// <summary>
        /// Gets the recover file path.
        /// </summary>
        private static string RecoverFilePath
        {
            get { return AppConstant.DownloadItemFilePath; }
        }

        #region Public Methods and Operators

        /// <summary>
        /// This method is used to add item.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        public static void Add(IDownloadItem item)
        {
            try
            {
                List<IDownloadItem> recoverData = RecoverData;
                // Duplicates are matched on Url and FilePath, so adding the same item twice leaves
                // a single entry.
                bool urlFilePathMissed = !recoverData.Any(a => a.Url == item.Url && a.FilePath == item.FilePath);
                if (urlFilePathMissed)
                {
                    recoverData.Add(item);
                    SaveToFile(recoverData);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// This method is used to remove item.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        public static void Remove(IDownloadItem item)
        {
            try
            {
                List<IDownloadItem> recoverData = RecoverData;
                // SingleOrDefault throws if more than one entry matches; the catch then logs the
                // error and nothing is removed.
                IDownloadItem existingItem = recoverData.SingleOrDefault(a => a.Equals(item));
                if (existingItem != null)
                {
                    recoverData.Remove(existingItem);
                    SaveToFile(recoverData);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// This method is used to update item.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        public static void Update(IDownloadItem item)
        {
            try
            {
                List<IDownloadItem> recoverData = RecoverData;
                // Items not already in the file are ignored, so Update never adds an entry.
                int existingItemIndex = recoverData.FindIndex(a => a.Equals(item));
                if (existingItemIndex >= 0)
                {
                    recoverData[existingItemIndex] = item;
                    SaveToFile(recoverData);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This method is used to get data from content.
        /// </summary>
        /// <param name="content">
        /// The content.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; DownloadManager.UI.Core.Model.DownloadItems.DownloadItem].
        /// </returns>
        private static List<IDownloadItem> GetDataFromContent(string content)
        {
            var recoverData = new List<IDownloadItem>();
            try
            {
                // Dates are kept as strings so that no property changes type through an automatic
                // date parse.
                var items = JsonConvert.DeserializeObject<JArray>(
                    content,
                    new JsonSerializerSettings() { DateParseHandling = DateParseHandling.None });
                if (items != null)
                {
                    var serializer = JsonSerializer.CreateDefault(
                        new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.None });
                    foreach (JToken token in items)
                    {
                        // Null entries are kept as nulls so the list keeps the same positions as
                        // the file.
                        if (token.Type == JTokenType.Null)
                        {
                            recoverData.Add(null);
                            continue;
                        }

                        var itemObject = token as JObject;
                        // The type comes from the "$type" written by SaveToFile; it is resolved by
                        // hand against this assembly only, and TypeNameHandling stays off.
                        string typeName = itemObject == null ? null : (string)itemObject["$type"];
                        Type itemType = GetItemType(typeName);
                        try
                        {
                            if (itemType == null)
                            {
                                throw new JsonSerializationException($"Unexpected download item type '{typeName}'.");
                            }

                            // The tag is removed before binding because the serializer has
                            // TypeNameHandling set to None.
                            itemObject.Remove("$type");
                            recoverData.Add((IDownloadItem)itemObject.ToObject(itemType, serializer));
                        }
                        catch (Exception ex)
                        {
                            // A malformed entry is skipped; the others are kept.
                            Log.Error(ex.Message, ex);
                        }
                    }
                }
                else
                {
                    recoverData = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                // A file that is not a list at all reads as an empty one.
                recoverData = new List<IDownloadItem>();
            }

            // An empty or missing file deserializes to null and produces an empty list.
            return recoverData ?? new List<IDownloadItem>();
        }

        private static Type GetItemType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            // An assembly-qualified name is cut down to the part before the first comma, for
            // example "A.B.Item, Asm" becomes "A.B.Item".
            int comma = typeName.IndexOf(',');
            string fullName = (comma >= 0 ? typeName.Substring(0, comma) : typeName).Trim();
            Type type = typeof(ResumableDownloadItem).Assembly.GetType(fullName, false);
            // Only concrete IDownloadItem types are accepted; anything else counts as unknown and
            // makes the load fail.
            return type != null && !type.IsAbstract && typeof(IDownloadItem).IsAssignableFrom(type) ? type : null;
        }

        /// <summary>
        /// This method is used to get recover file content.
        /// </summary>
        /// <returns>
        /// The System.String.
        /// </returns>
        private static string GetRecoverFileContent()
        {
            string recoverFileContent = string.Empty;
            try
            {
                if (File.Exists(RecoverFilePath))
                {
                    recoverFileContent = File.ReadAllText(RecoverFilePath);
                }
            }
            catch (Exception ex)
            {
                // A file that cannot be read is not taken as empty, or the next save would
                // overwrite it with the new item alone.
                Log.Error(ex.Message, ex);
                throw;
            }
            return recoverFileContent;
        }

        /// <summary>
        /// This method is used to save to file.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        private static void SaveToFile(List<IDownloadItem> data)
        {
            // Auto writes "$type" only where the runtime type differs from the declared interface,
            // which is every element here; GetItemType relies on that.
            string jsonContent = JsonConvert.SerializeObject(
                data,
                Formatting.None,
                new JsonSerializerSettings()
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    TypeNameHandling = TypeNameHandling.Auto
                });
            var file = new FileInfo(RecoverFilePath);
            // Creates the folder the first time the file is saved; Create does nothing if the
            // folder already exists.
            file.Directory.Create();
            File.WriteAllText(RecoverFilePath, jsonContent);
        }

        #endregion
    }
}
