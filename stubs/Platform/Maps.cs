// Stand-in for Microsoft.Maui.Controls.Maps and Microsoft.Maui.Maps (not served here): the Map and
// its Pins, the map and pin handlers, and UseMauiMaps. The handlers draw on the stand-in GoogleMap
// of Android.cs; a change of the Pins asks the map's handler to map them again, as MAUI does.
using System.Collections.ObjectModel;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Maps.Handlers;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui/maps", "Microsoft.Maui.Controls.Maps")]

namespace Microsoft.Maui.Maps
{
    public interface IMap : IView
    {
        IList<IMapPin> Pins { get; }
    }

    public interface IMapPin : IElement
    {
        Location Location { get; }
        string Label { get; }
        object MarkerId { get; set; }
    }

    public class Distance
    {
        public double Kilometers { get; private init; }
        public static Distance FromKilometers(double kilometers) => new() { Kilometers = kilometers };
    }

    public class MapSpan
    {
        public Location Center { get; private init; }
        public Distance Radius { get; private init; }
        public static MapSpan FromCenterAndRadius(Location center, Distance radius) => new() { Center = center, Radius = radius };
    }
}

namespace Microsoft.Maui.Maps.Handlers
{
    public interface IMapHandler : IViewHandler
    {
    }

    public interface IMapPinHandler : IElementHandler
    {
        new MarkerOptions PlatformView { get; }
    }

    public class MapHandler : ViewHandler<IMap, GoogleMap>, IMapHandler
    {
        /// <summary>
        /// Has only the view mapper's entries, so the Pins update that Map asks for maps nothing
        /// unless entries are added; MAUI's MapHandler.Mapper maps Pins itself.
        /// </summary>
        public static IPropertyMapper<IMap, IMapHandler> Mapper = new PropertyMapper<IMap, IMapHandler>(ViewMapper);

        public MapHandler() : base(Mapper)
        {
        }

        public GoogleMap Map => PlatformView;

        protected override GoogleMap CreatePlatformView() => new();
    }

    public class MapPinHandler : ElementHandler<IMapPin, MarkerOptions>, IMapPinHandler
    {
        public static IPropertyMapper<IMapPin, IMapPinHandler> Mapper = new PropertyMapper<IMapPin, IMapPinHandler>(ElementMapper)
        {
            [nameof(IMapPin.Location)] = (handler, pin) => handler.PlatformView.SetPosition(new LatLng(pin.Location.Latitude, pin.Location.Longitude)),
            [nameof(IMapPin.Label)] = (handler, pin) => handler.PlatformView.SetTitle(pin.Label),
        };

        public MapPinHandler() : base(Mapper)
        {
        }

        protected override MarkerOptions CreatePlatformElement() => new();
    }
}

namespace Microsoft.Maui.Controls.Maps
{
    public class Pin : Element, IMapPin
    {
        public string Label { get; set; }
        public Location Location { get; set; }
        public object MarkerId { get; set; }
    }

    public class Map : View, Microsoft.Maui.Maps.IMap
    {
        public Map()
        {
            var pins = new ObservableCollection<Pin>();
            pins.CollectionChanged += (sender, e) => Handler?.UpdateValue(nameof(Pins));
            Pins = pins;
        }

        public IList<Pin> Pins { get; }
        IList<IMapPin> Microsoft.Maui.Maps.IMap.Pins => Pins.Cast<IMapPin>().ToList();

        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// Only records the span, where MAUI's MoveToRegion has the handler move the platform map.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class MapsAppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiMaps(this MauiAppBuilder builder) =>
            builder.ConfigureMauiHandlers(handlers =>
            {
                handlers.AddHandler<Microsoft.Maui.Controls.Maps.Map, MapHandler>();
                handlers.AddHandler<Pin, MapPinHandler>();
            });
    }
}
