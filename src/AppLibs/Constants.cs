/*
 * Holds the Google Maps API key as a compile-time constant for the app.
 */
namespace Obtevan.AppLibs
{
    public class Constants
    {
        // Google Cloud
        public const string GoogleMapsApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
    }
}
