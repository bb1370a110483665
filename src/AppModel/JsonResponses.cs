/*
 * Nests JsonResponseBasic, a reply shape whose success and message strings default to "false" and
 * "NONE" when absent.
 */
namespace Obtevan.AppModel
{
    public class JsonResponses
    {
        public JsonResponses() { 
        
        }

        [System.Serializable]
        public class JsonResponseBasic
        {
            public string success { get; set; } = "false";
            public string message { get; set; } = "NONE";
        }
    }
}
