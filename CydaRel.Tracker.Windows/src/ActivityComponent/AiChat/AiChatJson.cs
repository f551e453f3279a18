/*
 * Parses JSON text with Newtonsoft.Json, keeping date-like strings as plain strings.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CydaRel.Tracker.Windows.ActivityComponent.AiChat
{
    static class AiChatJson
    {
        public static JObject ParseObject(string text)
        {
            // Without DateParseHandling.None, timestamp strings would become DateTime values and
            // lose their exact text.
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                // Throws if the text is not a JSON object.
                return JObject.Load(reader);
            }
        }

        public static JToken ParseToken(string text)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                // Accepts any JSON value, including arrays and primitives.
                return JToken.ReadFrom(reader);
            }
        }
    }
}
