/*
 * Per-tick result of Execute: player buffering, and whether questions ran out.
 */
namespace BridaVan.Quarivan.Speaking.Tests.Models
{
    public class ExecuteResponse
    {
        public bool IsBuffering { get; set; }
        public bool EndOfTest { get; set; }
    }
}
