/*
 * Names the icon font styles, such as the Solid style ChapterButton sets on its FontAwesome
 * elements.
 */
namespace BridaVan.Quarivan.Client.Shared.Controllers
{
    public enum FontAwesomeFamily
    {
        Solid,
        Light,
        Brand,
        Regular,
    }
}
