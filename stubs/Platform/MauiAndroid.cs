// Stand-in for the Android-only members of MAUI (net10.0-android is not buildable here): the
// MauiApplication and MauiAppCompatActivity bases, Platform.CurrentActivity, ImageSource.LoadImage
// and the resource designer base. They start the app as Android would: MauiApplication.OnCreate
// builds the MauiApp and its IApplication, MauiAppCompatActivity.OnCreate opens its window.
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
        {
        }

        public static MauiApplication Current { get; private set; }
        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
        }
    }

    public class MauiAppCompatActivity : Activity
    {
        public virtual void OnCreate()
        {
            Microsoft.Maui.ApplicationModel.Platform.CurrentActivity = this;
            var app = MauiApplication.Current;
            app.Application.CreateWindow(new ActivationState(new MauiContext(app.Services)));
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class PlatformExtensions
    {
        static Activity currentActivity;

        extension(Platform)
        {
            public static Activity CurrentActivity
            {
                get => currentActivity;
                set => currentActivity = value;
            }
        }
    }
}

namespace Microsoft.Maui.Platform
{
    public static class ImageSourceExtensions
    {
        /// <summary>Hands the image, by its file name, to finished as a bitmap (net10.0's own LoadImage
        /// has no platform images and never calls finished).</summary>
        public static void LoadImage(this Microsoft.Maui.Controls.ImageSource source, IMauiContext mauiContext, Action<IImageSourceServiceResult<Drawable>> finished = null) =>
            finished?.Invoke(new DrawableResult(new BitmapDrawable(new Bitmap((source as IFileImageSource)?.File))));

        class DrawableResult(Drawable value) : IImageSourceServiceResult<Drawable>
        {
            public Drawable Value { get; } = value;
            public bool IsResolutionDependent => false;
            public bool IsDisposed { get; private set; }
            public void Dispose() => IsDisposed = true;
        }
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant
    {
    }
}
