/*
 * JSON body of a wrong-answer post; a non-blank Error fails it.
 */
namespace BridaVan.Quarivan.Speaking.Tests.Server.Responses
{
    public class PostWrongResponse
    {
        public string Error { get; set; }
    }
}
