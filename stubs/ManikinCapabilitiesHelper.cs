// Stand-in for the maker's Zalrevel.ManikinCapabilitiesHelper library: the manikins' capabilities,
// read from ManikinCapabilities.xml beside the assemblies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace Zalrevel.ManikinCapabilitiesHelper
{
    /// <summary>
    /// For each manikin, the responses it has: each with its choices, an optional choice-to-value
    /// map and an optional range.
    /// </summary>
    public class ManikinCapabilitiesModel
    {
        private static readonly Lazy<ManikinCapabilitiesModel> model = new Lazy<ManikinCapabilitiesModel>(() =>
            new ManikinCapabilitiesModel(XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ManikinCapabilities.xml"))));

        private readonly XDocument data;

        private ManikinCapabilitiesModel(XDocument data)
        {
            this.data = data;
        }

        public static ManikinCapabilitiesModel get()
        {
            return model.Value;
        }

        public bool HasFeature(AllResponsesEnum response, ManikinNameEnum manikin)
        {
            return Response(response, manikin) != null;
        }

        /// <summary>
        /// Null where the manikin lacks the response or it has no choices.
        /// </summary>
        public List<string> GetChoices(AllResponsesEnum response, ManikinNameEnum manikin)
        {
            return Split(Response(response, manikin)?.Attribute("choices"))?.ToList();
        }

        /// <summary>
        /// Null where the response has no map; count is the number of mapped choices.
        /// </summary>
        public EnumMap GetEnumMap(AllResponsesEnum response, out int count, ManikinNameEnum manikin)
        {
            Dictionary<string, string> map = Split(Response(response, manikin)?.Attribute("map"))?
                .Select(pair => pair.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]);
            count = map?.Count ?? 0;
            return map == null ? null : new EnumMap(map);
        }

        /// <summary>
        /// The choices that are names of the enum, as its values.
        /// </summary>
        public List<Enum> GetEnumChoices(Type enumType, AllResponsesEnum response, ManikinNameEnum manikin)
        {
            return (GetChoices(response, manikin) ?? new List<string>())
                .Where(choice => Enum.IsDefined(enumType, choice))
                .Select(choice => (Enum)Enum.Parse(enumType, choice)).ToList();
        }

        /// <summary>
        /// Null where the response has no range.
        /// </summary>
        public Range GetRange(AllResponsesEnum response, ManikinNameEnum manikin)
        {
            XElement element = Response(response, manikin);
            return element?.Attribute("min") == null
                ? null
                : new Range((double)element.Attribute("min"), (double)element.Attribute("max"));
        }

        private XElement Response(AllResponsesEnum response, ManikinNameEnum manikin)
        {
            return data.Root.Elements("Manikin").Where(m => (string)m.Attribute("name") == manikin.ToString())
                .Elements("Response").FirstOrDefault(r => (string)r.Attribute("name") == response.ToString());
        }

        private static IEnumerable<string> Split(XAttribute list)
        {
            return list?.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public class EnumMap
    {
        private readonly Dictionary<string, string> values;

        public EnumMap(Dictionary<string, string> values)
        {
            this.values = values;
        }

        /// <summary>
        /// The value mapped to the choice, or null.
        /// </summary>
        public string LookUp(string choice)
        {
            return values.TryGetValue(choice, out string value) ? value : null;
        }
    }

    public class Range
    {
        public double Min { get; }
        public double Max { get; }

        public Range(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }
}
