/*
 * The Android launcher activity; its MAUI base class starts the app.
 */
using Android.App;

namespace Obtevan;

[Activity(MainLauncher = true)]
public class MainActivity : MauiAppCompatActivity
{
}
