using Newtonsoft.Json.Linq;

namespace Obtevan.AppServices;

public static class JsonHelper
{
    /// <summary>
    /// Reads the node at path of the JSON (the whole JSON when no path is given) as obj's type;
    /// null where that node is missing or null.
    /// </summary>
    public static object GetObjectByPath(object obj, string json, string path = null)
    {
        JToken node = JToken.Parse(json);
        if (!string.IsNullOrEmpty(path))
        {
            node = node.SelectToken(path);
        }
        if (node == null || node.Type == JTokenType.Null)
        {
            return null;
        }
        return node.ToObject(obj.GetType());
    }
}
