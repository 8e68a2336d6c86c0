/*
 * Forwards each editing call unchanged to a fresh ManagementServer and awaits it, so any exception
 * from the request reaches the caller. It holds no state, so calls may come in any order. Nothing
 * is validated here, and the string arguments reach the server exactly as given.
 */
using BridaVan.Quarivan.Management.Server;
using System;
using System.Threading.Tasks;

namespace BridaVan.Quarivan.Management
{
    /// <summary>
    /// Passes editing calls to the content server; a refused edit throws with the server's message.
    /// </summary>
    public class ManagementService
    {
        public async Task Override(Guid chapterId, TimeSpan startsAt, TimeSpan endsAt)
        {
            // A new server object is made for each call; ManagementServer keeps only its base
            // address, so nothing carries over between calls.
            var server = new ManagementServer();
            await server.Override(chapterId, startsAt, endsAt);
        }


        /// <summary>
        /// Times and index arrive as strings and are passed on without parsing, so their format is
        /// whatever the server accepts.
        /// </summary>
        public async Task UpdateWord(Guid id, string target, string native, string startsAt, string endsAt, string index)
        {
            var server = new ManagementServer();
            await server.Update(id, target, native, startsAt, endsAt, index);
        }

        public async Task UpdateMacIllustration(Guid id, string index, string mac, string width, string height)
        {
            var server = new ManagementServer();
            await server.UpdateMacIllustration(id, index, mac, width, height);
        }

        public async Task UpdateWindowsIllustration(Guid id, string index, string windows, string width, string height)
        {
            var server = new ManagementServer();
            await server.UpdateWindowsIllustration(id, index, windows, width, height);
        }

        public async Task UpdateTabletIllustration(Guid id, string index, string tablet, string width, string height)
        {
            var server = new ManagementServer();
            await server.UpdateTabletIllustration(id, index, tablet, width, height);
        }

        public async Task UpdatePhoneIllustration(Guid id, string index, string phone, string width, string height)
        {
            var server = new ManagementServer();
            await server.UpdatePhoneIllustration(id, index, phone, width, height);
        }
    }
}
