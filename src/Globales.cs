/*
 * Process-wide static settings: company identity and fingerprint/camera options are assigned at
 * runtime, while API values are re-read from the app config on every access, with fallbacks, and
 * combined into the server base URL and endpoint paths.
 */
namespace BiomarkerDesktop
{
    public static class Globales
    {
        public static string EmpresaID { get; set; }
        public static string EmpresaName { get; set; }

        public static bool UtilizaLectorHuella { get; set; }
        public static bool SoloMarcarConHuella { get; set; }
        public static bool UtilizaCamara { get; set; }
        public static int CamaraIndex { get; set; }

        public static string ApiKey => System.Configuration.ConfigurationManager.AppSettings["ApiKey"] ?? "YOUR_API_KEY";
        public static string ApiHost => System.Configuration.ConfigurationManager.AppSettings["ApiHost"] ?? "127.0.0.1";
        /// <summary>
        /// A missing or non-numeric ApiPort setting falls back to 8765.
        /// </summary>
        public static int ApiPort => int.TryParse(System.Configuration.ConfigurationManager.AppSettings["ApiPort"], out var p) ? p : 8765;
    public static string ApiBase => $"http://{ApiHost}:{ApiPort}";
    public static string ApiKeyHeaderName => "x-api-key"; //es el header que pide tu server
    public static string HealthPath => "/health";
    public static string EnrollPath => "/enroll-embeddings";
    public static string IdentifyPath => "/identify";
    }
}
