/*
 * Parses the JSON once in the constructor and copies four top-level fields into strings. A missing
 * field becomes null through the null-conditional ToString, and text that is not a JSON object
 * makes JObject.Parse throw.
 */
using Newtonsoft.Json.Linq;

namespace ZalsaDex
{
    /// <summary>
    /// 서버 응답의 ok, resultCode, versionCheck, appVersion 값 (문자열)
    /// </summary>
    public class SystemInfo
    {
        public string ok { get; set; }
        public string resultCode { get; set; }
        public string versionCheck { get; set; }
        public string appVersion { get; set; }

        public SystemInfo(string json)
        {
            JObject obj = JObject.Parse(json);
            ok = obj["ok"]?.ToString();
            resultCode = obj["resultCode"]?.ToString();
            versionCheck = obj["versionCheck"]?.ToString();
            appVersion = obj["appVersion"]?.ToString();
        }
    }
}
