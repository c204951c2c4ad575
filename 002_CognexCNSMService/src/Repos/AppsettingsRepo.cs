using Cognex.CNSM.Service.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Cognex.CNSM.Service.Repos
{
    /// <summary>
    /// Writes configuration values back to the appsettings.json file.
    /// </summary>
    public static class AppsettingsRepo
    {
        /// <summary>
        /// Trivial example of writing back to appsettings.json with JSON.NET package; is subject to optimization and advanced use cases not applicable.
        /// </summary>
        /// <param name="sectionPathKey">The path to the node to create or retrieve.  Delimits parent/child with :</param>
        /// <param name="value">Has to be serializable.  Not inclusive of formatting.</param>
        public static void AddOrUpdateAppSetting<T>(string sectionPathKey, T value)
        {
            // Every failure, including a missing file, a bad path or bad JSON, is logged and thrown
            // on, so callers know that nothing was written.
            try
            {
                string filePath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
                string json = File.ReadAllText(filePath);
                // A non-generic deserialize gives a JObject, so string indexing on the dynamic
                // works below.
                dynamic jsonObj = Newtonsoft.Json.JsonConvert.DeserializeObject(json);

                SetValueRecursively(sectionPathKey, jsonObj, value);

                string output = Newtonsoft.Json.JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);
                // The whole file is rewritten; formatting is normalized to indented output and
                // comments are not kept.
                File.WriteAllText(filePath, output);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error writing app settings | {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Recursive function to drill through children leaf nodes and write back configuration.
        /// </summary>
        /// <param name="sectionPathKey">The path to the node to create or retrieve.  Delimits parent/child with :</param>
        /// <param name="jsonObj">An anonymous object generically returned from the JSON file.  It is handed off and processed recursively.</param>
        /// <param name="value">Has to be serializable.  Not inclusive of formatting.</param>
        private static void SetValueRecursively<T>(string sectionPathKey, dynamic jsonObj, T value)
        {
            // split the string at the first ':' character indicating delimination between parent/child
            var remainingSections = sectionPathKey.Split(":", 2);

            // For example, "A:B:C" is handled as "A", then "B:C", then "C", one level per call.
            var currentSection = remainingSections[0];
            // A missing intermediate section gives null, and the next indexer call throws and is
            // caught by the caller.
            if (remainingSections.Length > 1)
            {
                // continue with the procedure, we have a child node we can traverse
                var nextSection = remainingSections[1];
                SetValueRecursively(nextSection, jsonObj[currentSection], value);
            }
            else
            {
                // we have a leaf node we can edit; serialize the value (with the audit configuration converter) into a JSON object
                jsonObj[currentSection] = JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(value, new Newtonsoft.Json.JsonSerializerSettings() { Converters = { new UtilityClasses.AuditConfigJsonConverter() } }));
            }
        }
    }
}
