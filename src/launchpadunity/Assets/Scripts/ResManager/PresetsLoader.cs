/*
 * Converts the preset catalog between JSON and Preset objects, and downloads single files with
 * WebClient. Json.NET runs with automatic type names, so the concrete pad classes in a
 * List<BasePad> survive a round trip. Before deserializing, each "$type" value in the input is
 * resolved and must be a pad type, Preset, Sample or one of the two list types; otherwise a
 * JsonSerializationException is thrown.
 */
using Newtonsoft.Json; 
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using launchpadunity.Assets.Scripts.Model;
using launchpadunity.Assets.Scripts.Model.Pad;
using System.Net;

namespace launchpadunity.Assets.Scripts.ResManager
{
    public class PresetsLoader
    {
      
        public PresetsLoader()
        { }
        /// <param name="url"></param>
        /// <returns>null if exception</returns>
        public static List<Preset> LoadPresetsListFromServer(string url)
        {
            // Any failure, whether from the network or from parsing, is caught here and reported
            // as null.
            try
            {
                WebClient webClient = new WebClient();
                // Blocks the calling thread until the whole response has been read.
                string text = webClient.DownloadString(url);
                webClient.Dispose();
                Debug.Log(text);
                List<Preset> pList = GetPresetsFromJSON(text);

                return pList;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <param name="jsonString"></param>  
        /// <returns>preset list or null on exception</returns>
        public  static List<Preset> GetPresetsFromJSON(string jsonString)
        {


            // Parsing to a token first lets the type names be checked before Json.NET creates any
            // object.
            CheckTypeNames(JToken.Parse(jsonString));

            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto
            };

            List<Preset> pList = JsonConvert.DeserializeObject<List<Preset>>(jsonString, settings);

            return pList;

        }

        private static void CheckTypeNames(JToken token)
        {
            JContainer container = token as JContainer;
            if (container == null)
            {
                return;
            }

            foreach (JProperty property in container.Descendants().OfType<JProperty>())
            {
                if (property.Name != "$type")
                {
                    continue;
                }

                // Non-string values, and names that do not resolve to a type, are rejected in the
                // same way as types outside the allowed set.
                Type type = property.Value.Type == JTokenType.String ? Type.GetType((string)property.Value, false) : null;
                if (type == null || !IsPresetModelType(type))
                {
                    throw new JsonSerializationException("Unexpected type name: " + property.Value);
                }
            }
        }

        private static bool IsPresetModelType(Type type)
        {
            // IsAssignableFrom accepts BasePad and any subclass, such as DelayPad; the other types
            // must match exactly, so List<DelayPad> would be rejected.
            return typeof(BasePad).IsAssignableFrom(type)
                || type == typeof(Preset)
                || type == typeof(Sample)
                || type == typeof(List<Preset>)
                || type == typeof(List<BasePad>);
        }

        /// <summary>
        /// Converts a preset list into JSON
        /// </summary>
        /// <param name="presetsList">list of pres</param>
        /// <returns>json string</returns>
        public static string GetJSONStringOfPresetsList(List<Preset> presetsList)
        {
            // Uses the same Auto setting as reading, so a DelayPad stored in Pads is written with
            // a $type entry and read back as a DelayPad.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto
            };

            string result = JsonConvert.SerializeObject(presetsList, settings);

            return result;
        }

        /// <param name="url"></param>
        /// <param name="filename"></param>	
        /// <returns>0 if no exceptions thrown</returns>
        public static int DownloadFile(string url, string filename)
        {
            Debug.Log("downloading to: " + filename);
            // Creates the parent folder and an empty file before downloading; on failure that file
            // is deleted again.
            Directory.CreateDirectory(Directory.GetParent(filename).FullName);
            Debug.Log("dir created: " + Directory.GetParent(filename).FullName);

            if (!File.Exists(filename))
            {
                File.Create(filename).Close();
            }
            
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(url, filename);
                }
                // Any exception from the download skips this return and falls through to deleting
                // the file and returning RESULT_ERR.
                return ResourceManager.RESULT_OK;
            }

            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
            File.Delete(filename);
            return ResourceManager.RESULT_ERR;
        }

       
    }
}
