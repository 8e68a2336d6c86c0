using System;
using System.Threading.Tasks;

namespace BridaVan.Quarivan.Management.Server
{
    /// <summary>
    /// Every method here has an empty body and completes immediately, so the service calls have no
    /// effect.
    /// </summary>
    public class ManagementServer
    {
        /// <summary>
        /// Base address for the management endpoints. No method reads it.
        /// </summary>
        private readonly string _baseUrl = Shared.Models.DataStorage.Server("https://content-api.example/api/Management");

        public async Task Override(Guid chapterId, TimeSpan startsAt, TimeSpan endsAt)
        {
        }

        public async Task UpdateMacIllustration(Guid id, string index, string mac, string width, string height)
        {
        }

        internal async Task UpdateWindowsIllustration(Guid id, string index, string windows, string width, string height)
        {
        }

        internal async Task UpdateTabletIllustration(Guid id, string index, string tablet, string width, string height)
        {
        }

        internal async Task UpdatePhoneIllustration(Guid id, string index, string phone, string width, string height)
        {
        }

        public async Task Update(Guid wordId, string target, string native, string startsAt, string endsAt, string index) {
        }
    }
}
