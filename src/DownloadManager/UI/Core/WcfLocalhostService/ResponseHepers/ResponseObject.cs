/*
 * Builds JSON reply strings from small code, message and data templates, and parses a JSON list,
 * through a Json helper around Newtonsoft.Json that returns a default value instead of throwing.
 * Json.ObjectToJson already swallows serializer errors and returns an empty string, so a failed
 * serialization yields "" rather than reaching the message or code fallbacks.
 */
using DownloadManager.UI.Core.Constant;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace DownloadManager.UI.Core.WcfLocalhostService.ResponseHepers
{
    internal class ResponseObject
    {
        /// <summary>
        /// Example: GetValue("200", "ok") gives
        /// {"code":"200","message":"ok","data":null,"urls":null}, because Newtonsoft.Json writes
        /// null members by default.
        /// </summary>
        public static string GetValue(string code, string message, Dictionary<string, string> data = null, List<string> urls = null)
        {
            try
            {
                ResponseTemplate template = new ResponseTemplate
                {
                    code = code,
                    message = message,
                    data = data,
                    urls = urls
                };
                string res = Json.ObjectToJson(template);
                return res;
            }
            catch
            {
                return message;
            }
        }

        /// <summary>
        /// Example: GetValue("1") gives {"code":"1","verdict":false,"data":null}.
        /// </summary>
        public static string GetValue(string code, Dictionary<string, string> data = null, bool verdict = false)
        {
            try
            {
                ResponseBoolTemplate template = new ResponseBoolTemplate
                {
                    code = code,
                    verdict = verdict,
                    data = data
                };
                string res = Json.ObjectToJson(template);
                return res;
            }
            catch
            {
                return code;
            }
        }

        /// <summary>
        /// The parameter is parsed as JSON text. {"list_custom":["a","b"]} gives ["a","b"], and
        /// invalid JSON or a missing key gives null.
        /// </summary>
        public static List<string> GetCustomHomepageList(string url)
        {
            CustomHomepageList res = Json.JsonToObject<CustomHomepageList>(url);
            return res?.list_custom;
        }

    }


    [Serializable]
    internal class ResponseTemplate
    {
        public string code { get; set; }

        public string message { get; set; }

        public Dictionary<string, string> data { get; set; }

        public List<string> urls { get; set; }
    }

    [Serializable]
    internal class ResponseBoolTemplate
    {
        public string code { get; set; }

        public bool verdict { get; set; }

        public Dictionary<string, string> data { get; set; }
    }

    internal class CustomHomepageList
    {
        public List<string> list_custom { get; set; }
    }

    public static class Json
    {
        /// <summary>
        /// Returns default(T), which is null for classes, when the JSON is invalid or the input is
        /// null.
        /// </summary>
        public static T JsonToObject<T>(string serialized)
        {
            T obj = default(T);
            try
            {
                obj = JsonConvert.DeserializeObject<T>(serialized);
            }
            catch (Exception)
            {
            }
            return obj;
        }

        public static string ObjectToJson<T>(T obj)
        {
            string serialized = string.Empty;
            try
            {
                serialized = JsonConvert.SerializeObject(obj);
            }
            catch (Exception)
            {
            }
            return serialized;
        }
    }

}
