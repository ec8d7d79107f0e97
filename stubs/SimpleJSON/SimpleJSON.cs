// Stand-in for SimpleJSON (not the original library): the members the project calls, with the
// parsing handed on to System.Text.Json.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    /// <summary>
    /// A parsed JSON value. Indexing an array by position or an object by key gives the child; a
    /// missing child is an empty node whose text is "".
    /// </summary>
    public class JSONNode
    {
        readonly JsonNode m_node;

        JSONNode(JsonNode node) { m_node = node; }

        public static JSONNode Parse(string aJSON) { return new JSONNode(JsonNode.Parse(aJSON)); }

        /// <summary>Elements of an array, members of an object, otherwise 0.</summary>
        public int Count
        {
            get
            {
                if (m_node is JsonArray array) return array.Count;
                if (m_node is JsonObject obj) return obj.Count;
                return 0;
            }
        }

        public JSONNode this[int aIndex]
        {
            get { return new JSONNode(m_node is JsonArray array && aIndex >= 0 && aIndex < array.Count ? array[aIndex] : null); }
        }

        public JSONNode this[string aKey]
        {
            get { return new JSONNode(m_node is JsonObject obj && obj.TryGetPropertyValue(aKey, out JsonNode child) ? child : null); }
        }

        /// <summary>A string's own text, any other value as JSON, a missing one as "".</summary>
        public static implicit operator string(JSONNode d)
        {
            if (d == null || d.m_node == null) return "";
            if (d.m_node is JsonValue value && value.GetValueKind() == JsonValueKind.String) return value.GetValue<string>();
            return d.m_node.ToJsonString();
        }

        public override string ToString() { return m_node == null ? "" : m_node.ToJsonString(); }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
    }
}
