/*
 * Deletes a chapter's local folder and everything in it, and does nothing when the folder does not
 * exist.
 */
using BridaVan.Quarivan.Shared.Models;
using System.IO;

namespace BridaVan.Quarivan.Curricula.Device
{
    public class DeviceStorage
    {
        public DeviceStorage()
        {

        }

        public void Delete(Chapter chapter)
        {
            var path = DataStorage.GetChapter(chapter.Id);

            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
