using System;
using Obtevan.AppData;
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
        // Any exception is swallowed, and steps after the failing one are skipped.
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
        catch (Exception)
        {
            // Ignore
        }
    }
}
