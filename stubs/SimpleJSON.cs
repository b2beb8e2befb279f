// Replacement for the SimpleJSON library, on System.Text.Json: only the members this project
// calls. A missing key or index gives an empty node; text that is not JSON, a string node.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            try
            {
                using JsonDocument document = JsonDocument.Parse(aJSON);
                return new JSONNode(document.RootElement.Clone(), null);
            }
            catch (Exception e) when (e is JsonException || e is ArgumentNullException)
            {
                return new JSONNode(null, aJSON);
            }
        }
    }

    public class JSONNode
    {
        private readonly JsonElement? element;
        private readonly string text;

        internal JSONNode(JsonElement? element, string text)
        {
            this.element = element;
            this.text = text;
        }

        public JSONNode this[string aKey] => element?.ValueKind == JsonValueKind.Object
            && element.Value.TryGetProperty(aKey, out JsonElement child) ? new JSONNode(child, null) : new JSONNode(null, null);

        public JSONNode this[int aIndex] => aIndex >= 0 && aIndex < Count && element?.ValueKind == JsonValueKind.Array
            ? new JSONNode(element.Value[aIndex], null) : new JSONNode(null, null);

        public int Count => element?.ValueKind switch
        {
            JsonValueKind.Array => element.Value.GetArrayLength(),
            JsonValueKind.Object => element.Value.EnumerateObject().Count(),
            _ => 0
        };

        /// <summary>
        /// An object or array node gives its raw JSON text here, where SimpleJSON gives an empty
        /// string for containers.
        /// </summary>
        public string Value => element?.ValueKind == JsonValueKind.String ? element.Value.GetString() : element?.GetRawText() ?? text;

        public float AsFloat => float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;

        public static implicit operator string(JSONNode d) => d?.Value;
    }
}
