namespace BridaVan.Quarivan.Management.Server.Responses
{
    /// <summary>
    /// A blank Error means the edit was applied.
    /// </summary>
    public class ManagementResponse
    {
        public string Error { get; set; }
    }
}
