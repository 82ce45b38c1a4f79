/*
 * Extends the OpenSim search module, adding only a fixed Name property and an info log line
 * written each time an instance is constructed.
 */
using System.Reflection;

using log4net;

using OpenSimSearch.Modules.OpenSearch;

namespace LANRARIO.SearchModule
{
    public class LANRARIOSearchModule : OpenSearchModule
    {
        public string Name
        {
            get { return "LANRARIOSearchModule"; }
        }

        /// <summary>
        /// Reflection supplies the declaring type, so log entries carry this class's full name.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LANRARIOSearchModule() : base()
        {
            m_log.Info("[LANRARIO SEARCH] LANRARIOSearchModule constructor loaded.");
        }
    }
}
