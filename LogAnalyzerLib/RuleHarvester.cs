using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace LogAnalyzerLib
{
    /// <summary>
    /// This class loads the rules of a .json rule file.
    /// </summary>
    public class RuleHarvester
    {
        // Levels and priorities are read from their names only ("ERROR", "High"), never from numbers.
        private readonly JsonSerializer _serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter { AllowIntegerValues = false } }
        });

        /// <summary>
        /// Loads the rules of one rule file, a "rules" array under a "schema" version.
        /// </summary>
        /// <param name="path">the path of the rule file</param>
        /// <returns>
        /// The file's rules, or null when the file is not a rule file.
        /// </returns>
        public List<Rule> LoadRules(string path)
        {
            try
            {
                return JObject.Parse(File.ReadAllText(path))["rules"]?.ToObject<List<Rule>>(_serializer);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
