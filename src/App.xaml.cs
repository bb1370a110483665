using System;
using Obtevan.AppData;
using Obtevan.AppModel;
using Obtevan.AppServices;
using Microsoft.Maui.Controls;
using Obtevan.Platforms.Android;

namespace Obtevan;

public partial class App : Application
{   
    // Fields
    private readonly IAppService _appService;

    public App(IAppService appService)
    {
        // An exception is written to the log file, and the shell still opens after a failed step.
        try
        {
            _appService = appService;

            InitializeComponent();

            // Create tables if not exists
            SQLiteHelper db = new SQLiteHelper();
            // Tables are created before the syncer starts and the shell opens.
            db.CreateTables();

            // Start data syncer
            Syncer.Start();

            // Show shell
            MainPage = new AppShell(_appService);
        }
        catch (Exception ex)
        {
            // No office is chosen yet, so the log is the phone's file
            Gbl.LogErrorFile("App.App:" + ex.Message);
            MainPage ??= new AppShell(_appService);
        }
    }
}
