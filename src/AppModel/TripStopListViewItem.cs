/*
 * Describes one trip stop row: an icon URL, start and end location models and detail text, all
 * non-null by default.
 */
using Obtevan.AppModel;

namespace Obtevan.AppModel
{
    public class TripStopListViewItem
    {

        public string IconUrl { get; set; } = "";

        public AppLatLonAddModel StartLocation { get; set; } = new AppLatLonAddModel();

        public AppLatLonAddModel EndLocation { get; set; } = new AppLatLonAddModel();

        public string Details { get; set; } = "";

    }
}
