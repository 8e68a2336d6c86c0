/*
 * A ListView subclass that adds no behaviour beyond being its own distinct type.
 */
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Shared.Controllers
{
    public class NonSelectableListView : ListView
    {
        public NonSelectableListView()
        {
        }
    }
}
