/*
 * Draws map pins as Google Maps markers on Android, and CustomPin adds an image to use as a
 * marker's icon. CustomMapPins removes any markers the handler has already placed, then AddPins
 * builds each pin from the MarkerOptions of its pin handler. Plain pins become markers at once,
 * while custom pins wait until their image has loaded. Every marker added is kept in _markers, and
 * its id is written back to its pin.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Microsoft.Maui.Maps.Handlers;
using System;
using System.Collections.Generic;

namespace MauiMaps
{
    public class CustomPin : Microsoft.Maui.Controls.Maps.Pin
    {
        /// <summary>
        /// Bindable store for ImageSource, default null, which AddPins reads when it draws the pin.
        /// </summary>
        public static readonly Microsoft.Maui.Controls.BindableProperty ImageSourceProperty = Microsoft.Maui.Controls.BindableProperty.Create(
            nameof(ImageSource),
            typeof(Microsoft.Maui.Controls.ImageSource),
            typeof(CustomPin),
            null);

        public Microsoft.Maui.Controls.ImageSource ImageSource
        {
            get { return (Microsoft.Maui.Controls.ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
    }

    public class CustomMapHandler : MapHandler
    {
        /// <summary>
        /// Null before the first AddPins call and after a clear, so CustomMapPins can tell whether
        /// old markers must first be removed.
        /// </summary>
        private List<Marker> _markers;
        public static void CustomMapPins(IMapHandler handler, Microsoft.Maui.Maps.IMap map)
        {
            if (handler is not CustomMapHandler customMapHandler)
            {
                return;
            }

            if (customMapHandler._markers == null)
            {
                customMapHandler.AddPins(map.Pins);
            }
            else
            {
                // Removes every earlier marker from the map before the pins are added again, so no
                // pin is drawn twice.
                foreach (var marker in customMapHandler._markers)
                {
                    marker.Remove();
                }

                customMapHandler._markers = null;

                customMapHandler.AddPins(map.Pins);
            }
        }

        void AddPins(IEnumerable<Microsoft.Maui.Maps.IMapPin> mapPins)
        {
            try
            {
                // Check if this handler is still connected to a map
                if (Map == null || MauiContext == null)
                    return;

                if (_markers == null)
                {
                    _markers = new List<Marker>();
                }

                foreach (var pin in mapPins)
                {
                    // Pins whose handler is not a map pin handler are skipped, and its
                    // PlatformView is the MarkerOptions that becomes the marker.
                    if (pin.ToHandler(MauiContext) is not IMapPinHandler handler)
                        continue;

                    var markerOption = handler.PlatformView;

                    if (pin is not CustomPin customPin)
                    {
                        AddMarker(Map, pin, _markers, markerOption);
                        continue;
                    }
                    else
                    {
                        // The image loads asynchronously, so this pin's marker is added in the
                        // callback, which can run after the loop ends. If the image is not a
                        // bitmap drawable, the default icon stays.
                        customPin.ImageSource.LoadImage(MauiContext, result =>
                        {
                            if (result?.Value is Android.Graphics.Drawables.BitmapDrawable bitmapDrawable)
                            {
                                var bitmapDescriptor = BitmapDescriptorFactory.FromBitmap(bitmapDrawable.Bitmap);
                                markerOption.SetIcon(bitmapDescriptor);
                            }

                            AddMarker(Map, pin, _markers, markerOption);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        void AddMarker(GoogleMap map, Microsoft.Maui.Maps.IMapPin pin, List<Marker> markers, MarkerOptions markerOption)
        {
            var marker = map.AddMarker(markerOption);

            pin.MarkerId = marker.Id;
            markers.Add(marker);
        }
    }
}
