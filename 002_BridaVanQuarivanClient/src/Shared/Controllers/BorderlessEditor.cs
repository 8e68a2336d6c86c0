/*
 * An Editor subclass that adds no members, usable as its own distinct type.
 */
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Shared.Controllers
{
    public class BorderlessEditor : Editor
    {
    }
}
