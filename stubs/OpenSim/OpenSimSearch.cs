// Stand-in for OpenSimSearch's OpenSearchModule: only the constructor that LANRARIOSearchModule calls.
namespace OpenSimSearch.Modules.OpenSearch
{
    public class OpenSearchModule
    {
        public OpenSearchModule()
        {
        }
    }
}
