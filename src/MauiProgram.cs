/*
 * Builds the MAUI app with the toolkit, maps, local notifications and a custom map handler,
 * registers two singleton services, and after building keeps the notification service in
 * Gbl.notificationManager. SetServer is separate: it reads offices.json from the app package and
 * copies one office's addresses and port into AppConfigModel.
 */
using CommunityToolkit.Maui;
using MauiMaps;
using Newtonsoft.Json.Linq;
using Obtevan.AppModel;
using Obtevan.Platforms.Android;
using Plugin.LocalNotification;

namespace Obtevan;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiMaps()
            .UseLocalNotification()
            .ConfigureMauiHandlers(handlers =>
            {
                // Every Map control is then drawn by CustomMapHandler instead of MAUI's default
                // handler.
                handlers.AddHandler<Microsoft.Maui.Controls.Maps.Map, CustomMapHandler>();
            });

        // The driver's pins are drawn by CustomMapHandler
        CustomMapHandler.Mapper.ModifyMapping(nameof(Microsoft.Maui.Maps.IMap.Pins), (handler, map, action) => CustomMapHandler.CustomMapPins(handler, map));

        builder.Services.AddSingleton<IAppService, RaiseAppService>();
        builder.Services.AddSingleton<INotificationManagerService, NotificationManagerService>();

        var app = builder.Build();
        Gbl.notificationManager = app.Services.GetService<INotificationManagerService>();
        return app;
    }

    /// <summary>
    /// Points the app at the servers of an office: 0 ALFA TEAM, 1 COLOMBIA-BAQ, 2 USA-NEW YORK, as
    /// the settings file offices.json lists them.
    /// </summary>
    public static void SetServer(int officeId)
    {
        try
        {
            using Stream stream = FileSystem.OpenAppPackageFileAsync("offices.json").Result;
            using StreamReader reader = new StreamReader(stream);
            // officeId is a position in the JSON array, not an id field; a position past the end
            // throws and is logged.
            JToken office = JArray.Parse(reader.ReadToEnd())[officeId];
            AppConfigModel.OfficeName = (string)office["OfficeName"];
            AppConfigModel.ListenIP = (string)office["ListenIP"];
            // A missing ListenPort makes this cast throw after the name and IP are already set,
            // leaving the rest unchanged; missing string fields become null.
            AppConfigModel.ListenPort = (int)office["ListenPort"];
            AppConfigModel.UrlApi = (string)office["UrlApi"];
            AppConfigModel.UrlWeb = (string)office["UrlWeb"];
            AppConfigModel.UrlPhotosDrivers = (string)office["UrlPhotosDrivers"];
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("MauiProgram.SetServer:" + ex.Message);
        }
    }
}
