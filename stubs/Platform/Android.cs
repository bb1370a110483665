// Stand-in for Android (Mono.Android) and Google Play services maps, which exist only on the phone:
// the members that the app's Platforms/Android classes, MauiMaps and SocketTcp call. An intent that
// brings an activity to the front prints "FRONT <activity>"; GoogleMap keeps the markers it is
// given, for the phone stand-in to show.
using Android.Graphics;
using Android.Gms.Maps.Model;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer,
    }
}

namespace Android.Content
{
    public class ContentResolver
    {
    }

    public class Context
    {
        public ContentResolver ContentResolver { get; } = new();
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ReorderToFront = 0x20000,
    }

    public class Intent(Context packageContext, Type type)
    {
        public Type Component { get; } = type;

        /// <summary>
        /// Ignores the flags and returns the intent unchanged, where Android's AddFlags adds them
        /// to the intent.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;
    }
}

namespace Android.App
{
    using Android.Content;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new();

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000,
    }

    public class PendingIntent
    {
        Intent intent;

        /// <summary>
        /// Drops the request code and flags, which Android uses; only the intent is kept.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new() { intent = intent };

        /// <summary>
        /// Prints FRONT and the activity type's name instead of starting the activity, as Android's
        /// Send would.
        /// </summary>
        public void Send() => Console.WriteLine($"FRONT {intent.Component.Name}");
    }
}

namespace Android.Provider
{
    using Android.Content;

    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The phone's settings live beside the app's data: made once, then kept.</summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                var file = System.IO.Path.Combine(FileSystem.AppDataDirectory, name);
                // Any name gets a random 16-hex-digit value, kept in a file in the app's data
                // directory, where Android reads the system setting.
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N")[..16]);
                return File.ReadAllText(file);
            }
        }
    }
}

namespace Android.Graphics
{
    public class Bitmap(string name)
    {
        public string Name { get; } = name;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class BitmapDrawable(Bitmap bitmap) : Drawable
    {
        public Bitmap Bitmap { get; } = bitmap;
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng(double latitude, double longitude)
    {
        public double Latitude { get; } = latitude;
        public double Longitude { get; } = longitude;
    }

    public class BitmapDescriptor(Bitmap bitmap)
    {
        public Bitmap Bitmap { get; } = bitmap;
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Bitmap image) => new(image);
    }

    public class MarkerOptions
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class Marker(Android.Gms.Maps.GoogleMap map, string id, MarkerOptions options)
    {
        public string Id { get; } = id;
        public LatLng Position { get; } = options.Position;
        public string Title { get; } = options.Title;
        public BitmapDescriptor Icon { get; } = options.Icon;

        public void Remove() => map.Markers.Remove(this);
    }
}

namespace Android.Gms.Maps
{
    public class GoogleMap
    {
        int count;

        /// <summary>The markers on the map, as the phone stand-in draws them.</summary>
        public List<Marker> Markers { get; } = new();

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, "m" + count++, options);
            Markers.Add(marker);
            return marker;
        }
    }
}
