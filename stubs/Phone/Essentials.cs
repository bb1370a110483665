// Stand-in for the phone's device services, which MAUI Essentials reads from the platform and
// which throw on plain net10.0: its storage, gps, geocoder (none: no placemark), app info and network.
namespace Obtevan.Phone;

class PhoneFileSystem(string appData, string raw) : IFileSystem
{
    public string CacheDirectory => Path.Combine(appData, "cache");
    public string AppDataDirectory => appData;
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(raw, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(raw, filename)));
}

class PhoneGeolocation : IGeolocation
{
    Location position;

    public bool IsListeningForeground { get; private set; }
    public bool IsEnabled => true;
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }

    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(position);
    /// <summary>
    /// Returns the last Move position, or null before any move, and ignores the request and the
    /// token; MAUI asks the device for a fresh fix.
    /// </summary>
    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(position);

    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request)
    {
        IsListeningForeground = true;
        return Task.FromResult(true);
    }

    public void StopListeningForeground() => IsListeningForeground = false;

    /// <summary>The phone is at a new place.</summary>
    public void Move(double latitude, double longitude)
    {
        position = new Location(latitude, longitude, DateTimeOffset.Now);
        if (IsListeningForeground) LocationChanged?.Invoke(this, new GeolocationLocationChangedEventArgs(position));
    }
}

class PhoneGeocoding : IGeocoding
{
    public Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) => Task.FromResult(Enumerable.Empty<Placemark>());
    public Task<IEnumerable<Location>> GetLocationsAsync(string address) => Task.FromResult(Enumerable.Empty<Location>());
}

class PhoneAppInfo(System.Reflection.AssemblyName app) : IAppInfo
{
    public string PackageName => app.Name;
    public string Name => app.Name;
    public string VersionString => app.Version.ToString();
    public Version Version => app.Version;
    public string BuildString => app.Version.ToString();
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    /// <summary>
    /// Does nothing here; MAUI opens the app's settings screen.
    /// </summary>
    public void ShowSettingsUI() { }
}

class PhoneConnectivity : IConnectivity
{
    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.WiFi];
    /// <summary>
    /// Always reports Internet, and ConnectivityChanged never fires; MAUI follows the device's real
    /// network.
    /// </summary>
    public NetworkAccess NetworkAccess => NetworkAccess.Internet;
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
}
