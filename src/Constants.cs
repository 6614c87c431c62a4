/*
 * Gathers the program constants, the profile folder for the current slot with its three JSON file
 * paths, and the base addresses of outside services. Each readonly address is read once from an
 * environment variable when the class is first used. The path fields stay null until
 * InitProfileDir runs. So ProfileIndex must be set before that call, and the paths are valid only
 * after it.
 */
using System;
using System.IO;

namespace ZalsaDex
{
    /// <summary>
    /// 프로그램 상수, 프로필 경로, 외부 서버 주소
    /// </summary>
    public static class Constants
    {
        public const string PROGRAM_ALIAS = "ZalsaDex";
        public const string PROGRAM_ID = "ZALSADEX_OKX";

        // 프로필 슬롯 번호 (Program.Main에서 설정)
        public static int ProfileIndex = 1;

        public static string PROFILE_DIR;
        public static string CONFIG_FILE_PATH;
        public static string AUTO_FILE_PATH;
        public static string ORDER_FILE_PATH;

        // 외부 서버 주소: 환경변수로 바꿀 수 있고, 없으면 실제 주소
        public static readonly string OKX_REST_URL = GetSetting("ZALSADEX_OKX_URL", "https://www.okx.com");
        public static readonly string OKX_WS_URL = GetSetting("ZALSADEX_OKX_WS_URL", "wss://ws.okx.com:8443");
        public static readonly string TELEGRAM_URL = GetSetting("ZALSADEX_TELEGRAM_URL", "https://api.telegram.org");
        public static readonly string LICENSE_URL = GetSetting("ZALSADEX_LICENSE_URL", "https://api.licenseserver.example");
        public static readonly string RELAY_URL = GetSetting("ZALSADEX_RELAY_URL", "wss://api.licenseserver.example/ws");

        private static string GetSetting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            // A variable that is unset or only whitespace falls back to the default. A set value
            // has its trailing slashes trimmed, so callers can append paths without doubling the
            // slash.
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value.TrimEnd('/');
        }

        /// <summary>
        /// 슬롯별 프로필 폴더 생성 및 파일 경로 설정
        /// </summary>
        public static void InitProfileDir()
        {
            PROFILE_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), PROGRAM_ALIAS, "Profile_" + ProfileIndex);
            // CreateDirectory does nothing when the folder already exists, so existing profile
            // files stay in place on later runs.
            Directory.CreateDirectory(PROFILE_DIR);
            CONFIG_FILE_PATH = Path.Combine(PROFILE_DIR, "configInfo.json");
            AUTO_FILE_PATH = Path.Combine(PROFILE_DIR, "autoConfig.json");
            ORDER_FILE_PATH = Path.Combine(PROFILE_DIR, "orderList.json");
        }
    }
}
