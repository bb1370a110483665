namespace Obtevan.AppModel;

/// <summary>
/// The addresses of the current office's servers, set by MauiProgram.SetServer.
/// </summary>
public static class AppConfigModel
{
    public static string OfficeName { get; set; } = "";
    public static string ListenIP { get; set; } = "";
    public static int ListenPort { get; set; }
    public static string UrlApi { get; set; } = "";
    public static string UrlWeb { get; set; } = "";
    public static string UrlPhotosDrivers { get; set; } = "";
}
