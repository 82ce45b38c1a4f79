/*
 * A shared OpenSim region module that watches the regions loaded in this process and carries out
 * parcel ownership commands. Commands come from a MySQL queue table or from the "vlbengine"
 * console command. Initialise reads settings, and PostInitialise then starts a repeating timer;
 * AddRegion and RemoveRegion keep the scene list current. On each tick the module picks the oldest
 * PENDING row whose region is loaded here and checks its fields. It hands the parcel and owner to
 * TryApplyParcelState, then marks the row DONE or ERROR. The scene list is guarded by its own
 * lock, and an interlocked flag keeps queue passes from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Addins;
using log4net;
using Nini.Config;
using OpenMetaverse;
using OpenSim.Framework;
using OpenSim.Region.Framework.Interfaces;
using OpenSim.Region.Framework.Scenes;
using MySql.Data.MySqlClient;

namespace LANRARIO.ModularEngine
{
    [Extension(Path = "/OpenSim/RegionModules", NodeName = "RegionModule", Id = "LANRARIOModularEngine")]
    public partial class ModularEngineModule : ISharedRegionModule
    {
        /// <summary>
        /// Scenes currently added to this module. The list doubles as its own lock object, and
        /// readers work on copies taken by GetScenesSnapshot.
        /// </summary>
        private readonly List<Scene> m_scenes = new List<Scene>();

        /// <summary>
        /// These defaults stand when the config section is absent; Initialise overwrites them only
        /// if the section exists.
        /// </summary>
        private bool m_enabled = true;
        private bool m_debug = true;
        private string m_engineName = "LANRARIO Modular Engine";
        private UUID m_adminOwnerUUID = UUID.Zero;

        // Banco da fila e estado
        private string m_dbHost = "127.0.0.1";
        /// <summary>
        /// Connection settings for the database that holds rental_commands and rental_name_cache.
        /// </summary>
        private string m_dbUser = "root";
        private string m_dbPass = "YOUR_DB_PASSWORD";
        private string m_dbName = "lanrario_rental";

        // Banco de regiões
        private string m_regionDbHost = "127.0.0.1";
        /// <summary>
        /// Host and credentials for the per-region databases; the database name is not stored but
        /// is passed to CreateRegionConnection on each call.
        /// </summary>
        private string m_regionDbUser = "root";
        private string m_regionDbPass = "YOUR_DB_PASSWORD";

        // Poller da fila
        private bool m_queueEnabled = true;
        /// <summary>
        /// Seconds between queue polls; Initialise raises anything below 2 up to 2.
        /// </summary>
        private int m_pollIntervalSeconds = 5;
        private System.Timers.Timer m_queueTimer;
        /// <summary>
        /// 1 while a queue pass runs, 0 otherwise. It is an int so Interlocked.CompareExchange and
        /// Exchange can flip it atomically.
        /// </summary>
        private int m_isProcessingQueue = 0;

        private static readonly ILog m_log =
            LogManager.GetLogger(typeof(ModularEngineModule));

        #region IRegionModuleBase

        public string Name
        {
            get { return "LANRARIOModularEngine"; }
        }

        public Type ReplaceableInterface
        {
            get { return null; }
        }

        public void Initialise(IConfigSource source)
        {
            try
            {
                // A missing section leaves every field at its declared default.
                IConfig cfg = source.Configs["LANRARIO.ModularEngine"];

                if (cfg != null)
                {
                    m_enabled = cfg.GetBoolean("Enabled", true);
                    m_debug = cfg.GetBoolean("Debug", true);
                    m_engineName = cfg.GetString("EngineName", "LANRARIO Modular Engine");
                    UUID.TryParse(cfg.GetString("AdminOwnerUUID", UUID.Zero.ToString()), out m_adminOwnerUUID);

                    // Fila
                    m_dbHost = cfg.GetString("CommandDbHost", cfg.GetString("DbHost", "127.0.0.1"));
                    m_dbUser = cfg.GetString("CommandDbUser", cfg.GetString("DbUser", "root"));
                    m_dbPass = cfg.GetString("CommandDbPass", cfg.GetString("DbPass", "YOUR_DB_PASSWORD"));
                    m_dbName = cfg.GetString("CommandDbName", cfg.GetString("DbName", "lanrario_rental"));

                    // Regiões
                    m_regionDbHost = cfg.GetString("RegionDbHost", cfg.GetString("DbHost", "127.0.0.1"));
                    m_regionDbUser = cfg.GetString("RegionDbUser", cfg.GetString("DbUser", "root"));
                    m_regionDbPass = cfg.GetString("RegionDbPass", cfg.GetString("DbPass", "YOUR_DB_PASSWORD"));

                    // Poller
                    m_queueEnabled = cfg.GetBoolean("QueueEnabled", true);
                    m_pollIntervalSeconds = cfg.GetInt("PollIntervalSeconds", 5);
                }

                // Clamps the poll interval to a floor; a configured 0 or 1 becomes 2, so the timer
                // interval is at least 2000 ms.
                if (m_pollIntervalSeconds < 2)
                    m_pollIntervalSeconds = 2;

                m_log.Info(
                    "[LANRARIO ENGINE] Initialise() | Enabled=" + m_enabled +
                    " | Debug=" + m_debug +
                    " | EngineName=" + m_engineName +
                    " | AdminOwnerUUID=" + m_adminOwnerUUID +
                    " | QueueEnabled=" + m_queueEnabled +
                    " | PollIntervalSeconds=" + m_pollIntervalSeconds +
                    " | CommandDbHost=" + m_dbHost +
                    " | CommandDbName=" + m_dbName +
                    " | CommandDbUser=" + m_dbUser +
                    " | RegionDbHost=" + m_regionDbHost +
                    " | RegionDbUser=" + m_regionDbUser);
            }
            catch (Exception e)
            {
                m_log.Error("[LANRARIO ENGINE] Erro em Initialise()", e);
                // Any exception while reading config disables the module, so PostInitialise and
                // AddRegion return early and no timer starts.
                m_enabled = false;
            }
        }

        public void PostInitialise()
        {
            if (!m_enabled)
            {
                m_log.Warn("[LANRARIO ENGINE] PostInitialise() ignorado: modulo desabilitado.");
                return;
            }

            m_log.Info("[LANRARIO ENGINE] PostInitialise() executado.");

            // The timer starts only here, after Initialise has settled m_enabled, m_queueEnabled
            // and the interval.
            if (m_queueEnabled)
                StartQueueTimer();
        }

        public void AddRegion(Scene scene)
        {
            if (!m_enabled || scene == null)
                return;

            lock (m_scenes)
            {
                // Guards against adding the same scene twice, which keeps
                // GetLoadedRegionNamesNormalized and FindSceneByName from seeing duplicates.
                if (!m_scenes.Contains(scene))
                    m_scenes.Add(scene);
            }

            // Registers the console command against each added scene, all routed to the same
            // HandleCommand.
            scene.AddCommand(
                this,
                "vlbengine",
                "vlbengine",
                "Comandos do LANRARIO Engine",
                HandleCommand);

            if (m_debug)
            {
                m_log.Info("[LANRARIO ENGINE] AddRegion() -> " + scene.RegionInfo.RegionName);
            }
        }

        public void RegionLoaded(Scene scene)
        {
            if (!m_enabled || scene == null)
                return;

            if (m_debug)
            {
                m_log.Info("[LANRARIO ENGINE] RegionLoaded() -> " + scene.RegionInfo.RegionName);
            }
        }

        public void RemoveRegion(Scene scene)
        {
            // Removal runs even when the module is disabled, so a scene is never left in the list
            // after its region goes away.
            if (scene == null)
                return;

            lock (m_scenes)
            {
                m_scenes.Remove(scene);
            }

            if (m_debug)
            {
                m_log.Info("[LANRARIO ENGINE] RemoveRegion() -> " + scene.RegionInfo.RegionName);
            }
        }

        public void Close()
        {
            // Stops the timer before clearing scenes, so no new tick starts while the list is
            // being emptied.
            StopQueueTimer();

            lock (m_scenes)
            {
                m_scenes.Clear();
            }

            if (m_debug)
            {
                m_log.Info("[LANRARIO ENGINE] Close() executado.");
            }
        }

        #endregion

        #region Comandos do console

        private void HandleCommand(string module, string[] cmd)
        {
            try
            {
                // cmd[0] is the command word "vlbengine", so a sub-command needs at least two
                // elements.
                if (cmd == null || cmd.Length < 2)
                {
                    ShowHelp();
                    return;
                }

                // Sub-commands match case-insensitively, so "PING" and "ping" behave the same.
                string sub = cmd[1].ToLowerInvariant();

                switch (sub)
                {
                    case "ping":
                        m_log.Info("[LANRARIO ENGINE] pong");
                        break;

                    case "info":
                        m_log.Info(
                            "[LANRARIO ENGINE] Name=" + m_engineName +
                            " | Enabled=" + m_enabled +
                            " | Debug=" + m_debug +
                            " | Scenes=" + m_scenes.Count +
                            " | AdminOwnerUUID=" + m_adminOwnerUUID +
                            " | QueueEnabled=" + m_queueEnabled +
                            " | PollIntervalSeconds=" + m_pollIntervalSeconds);
                        break;

                    case "rename":
                        HandleRename(cmd);
                        break;

                    case "setparcelowner":
                        HandleSetParcelOwner(cmd);
                        break;

                    case "processqueue":
                        // The manual trigger goes through the same guarded entry as the timer, so
                        // it returns at once if a timed pass is already running.
                        ProcessQueueSafe();
                        break;

                    default:
                        m_log.Info("[LANRARIO ENGINE] Comando desconhecido.");
                        ShowHelp();
                        break;
                }
            }
            catch (Exception e)
            {
                m_log.Error("[LANRARIO ENGINE] Erro ao processar comando.", e);
            }
        }

        private void ShowHelp()
        {
            m_log.Info("[LANRARIO ENGINE] Use: vlbengine ping | vlbengine info | vlbengine rename <regiao> \"novo_nome\" | vlbengine setparcelowner <parcel_uuid> <owner_uuid> [regiao] | vlbengine processqueue");
        }

        private void HandleRename(string[] cmd)
        {
            if (cmd.Length < 4)
            {
                m_log.Info("[LANRARIO ENGINE] Uso: vlbengine rename <regiao> \"novo_nome\"");
                return;
            }

            string regionName = cmd[2];
            // Everything after the region token is rejoined and then stripped of outer quotes. For
            // example, the tokens rename Alpha "New Name" give cmd[3]="\"New" and cmd[4]="Name\"",
            // which join to "\"New Name\"" and end as New Name.
            string newName = string.Join(" ", cmd, 3, cmd.Length - 3).Trim().Trim('"');

            Scene scene = FindSceneByName(regionName);
            if (scene == null)
            {
                m_log.Error("[LANRARIO ENGINE] Regiao nao encontrada: " + regionName);
                return;
            }

            // The old name is captured before the overwrite so the log can show both values.
            string oldName = scene.RegionInfo.RegionName;
            scene.RegionInfo.RegionName = newName;

            m_log.Info("[LANRARIO ENGINE] Regiao renomeada: \"" + oldName + "\" -> \"" + newName + "\"");
        }

        private void HandleSetParcelOwner(string[] cmd)
        {
            if (cmd.Length < 4)
            {
                m_log.Info("[LANRARIO ENGINE] Uso: vlbengine setparcelowner <parcel_uuid> <owner_uuid> [regiao]");
                return;
            }

            UUID parcelID;
            if (!UUID.TryParse(cmd[2], out parcelID))
            {
                m_log.Error("[LANRARIO ENGINE] UUID da parcel invalido: " + cmd[2]);
                return;
            }

            UUID ownerID;
            if (!UUID.TryParse(cmd[3], out ownerID))
            {
                m_log.Error("[LANRARIO ENGINE] UUID do owner invalido: " + cmd[3]);
                return;
            }

            // Stays empty when the optional region argument is omitted; unlike the queue path, the
            // console path passes an empty region through to TryApplyParcelState.
            string preferredRegion = "";
            if (cmd.Length >= 5)
                preferredRegion = cmd[4];

            string summary;
            bool ok = TryApplyParcelState(parcelID, ownerID, preferredRegion, out summary);

            if (ok)
                m_log.Info("[LANRARIO ENGINE] OWNER ALTERADO COM SUCESSO. " + summary);
            else
                m_log.Error("[LANRARIO ENGINE] Falha ao alterar owner. " + summary);
        }

        #endregion

        #region Poller da fila

        private void StartQueueTimer()
        {
            try
            {
                // Disposes any existing timer first, so a repeated call replaces the timer instead
                // of stacking a second one.
                StopQueueTimer();

                // Converts seconds to milliseconds, e.g. 5 becomes 5000.
                m_queueTimer = new System.Timers.Timer(m_pollIntervalSeconds * 1000);
                // With AutoReset the Elapsed handler runs repeatedly on thread-pool threads. A
                // slow pass can still be running when the next tick fires, which the busy flag
                // handles.
                m_queueTimer.AutoReset = true;
                m_queueTimer.Elapsed += OnQueueTimerElapsed;
                m_queueTimer.Start();

                m_log.Info("[LANRARIO ENGINE] Timer da fila iniciado. Intervalo=" + m_pollIntervalSeconds + "s");
            }
            catch (Exception e)
            {
                m_log.Error("[LANRARIO ENGINE] Erro ao iniciar timer da fila.", e);
            }
        }

        private void StopQueueTimer()
        {
            try
            {
                if (m_queueTimer != null)
                {
                    m_queueTimer.Stop();
                    m_queueTimer.Dispose();
                    m_queueTimer = null;
                }
            }
            catch (Exception e)
            {
                m_log.Error("[LANRARIO ENGINE] Erro ao parar timer da fila.", e);
            }
        }

        private void OnQueueTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ProcessQueueSafe();
        }

        /// <summary>
        /// Single entry point for both the timer and the "processqueue" console command. The busy
        /// flag is taken atomically, so an overlapping tick or command returns at once instead of
        /// running a second pass on the same row.
        /// </summary>
        private void ProcessQueueSafe()
        {
            // Once a MySqlException has cleared m_queueEnabled, every later tick returns here,
            // though the timer keeps firing.
            if (!m_enabled || !m_queueEnabled)
                return;

            // CompareExchange writes 1 only when the flag is 0 and returns the previous value. A
            // non-zero result means another pass holds the flag, so this call does nothing.
            if (System.Threading.Interlocked.CompareExchange(ref m_isProcessingQueue, 1, 0) != 0)
                return;

            try
            {
                ProcessQueue();
            }
            catch (MySqlException ex)
            {
                // Any MySqlException, including one thrown by MarkCommandDone or MarkCommandError,
                // disables the queue instead of retrying on later ticks.
                m_queueEnabled = false;
                m_log.Error("[LANRARIO ENGINE] Banco da fila indisponivel. Fila desabilitada ate o proximo restart.", ex);
            }
            catch (Exception e)
            {
                m_log.Error("[LANRARIO ENGINE] Erro geral ao processar fila.", e);
            }
            finally
            {
                // Released in finally so an exception cannot leave the flag stuck at 1 and block
                // every later pass.
                System.Threading.Interlocked.Exchange(ref m_isProcessingQueue, 0);
            }
        }

        private void ProcessQueue()
        {
            // At most one row is handled per call. With the default 5 s interval, ten matching
            // pending rows take about 50 s to drain.
            CommandRow row = FetchNextPendingCommandForThisProcess();

            // Null when no scenes are loaded or no pending row names a loaded region.
            if (row == null)
                return;

            if (m_debug)
            {
                m_log.Info("[LANRARIO ENGINE] Processando comando id=" + row.Id +
                           " | type=" + row.CommandType +
                           " | region=" + row.Region +
                           " | parcel_id=" + row.ParcelId +
                           " | target_avatar_uuid=" + row.TargetAvatarUuid);
            }

            // Só processamos SET_OWNER
            if (!string.Equals(row.CommandType, "SET_OWNER", StringComparison.OrdinalIgnoreCase))
            {
                // Every rejection marks the row ERROR, so it leaves PENDING and is not fetched
                // again on the next tick.
                MarkCommandError(row.Id, "command_type nao suportado");
                return;
            }

            UUID parcelID;
            if (!UUID.TryParse(row.ParcelId, out parcelID))
            {
                MarkCommandError(row.Id, "parcel_id invalido");
                return;
            }

            UUID ownerID;
            if (!UUID.TryParse(row.TargetAvatarUuid, out ownerID))
            {
                MarkCommandError(row.Id, "target_avatar_uuid invalido");
                return;
            }

            // Aqui a gente usa a coluna region como nome preferencial para achar a região
            if (string.IsNullOrWhiteSpace(row.Region))
            {
                MarkCommandError(row.Id, "region vazia no comando");
                return;
            }

            string summary;
            // The region is passed along as the preferred region, so the queue path always
            // supplies a non-empty one.
            bool ok = TryApplyParcelState(parcelID, ownerID, row.Region, out summary);

            if (!ok)
            {
                MarkCommandError(row.Id, summary);
                return;
            }

            // Only a true result from TryApplyParcelState reaches DONE; a false result stores
            // nothing of the summary in the row and only logs it.
            MarkCommandDone(row.Id);
        }

        private string FetchOriginalLotName(string region, UUID parcelId)
        {
            try
            {
                // Returns null when no row exists, the value is DBNull, or any exception occurs;
                // the exception is logged as a warning and not rethrown.
                using (MySqlConnection conn = CreateRentalConnection())
                {
                    conn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(
                        "SELECT original_name FROM rental_name_cache WHERE region = @r AND parcel_id = @p LIMIT 1", conn))
                    {
                        cmd.Parameters.AddWithValue("@r", region);
                        cmd.Parameters.AddWithValue("@p", parcelId.ToString());
                        object result = cmd.ExecuteScalar();

                        if (result != null && result != DBNull.Value)
                            return Convert.ToString(result);
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Warn("[LANRARIO ENGINE] FetchOriginalLotName erro: " + ex.Message);
            }

            return null;
        }

        private string FetchParcelNameFromRegionDb(string regionDbName, UUID parcelId)
        {
            // Unlike FetchOriginalLotName, this method has no catch block, so connection or query
            // errors reach the caller.
            using (MySqlConnection conn = CreateRegionConnection(regionDbName))
            {
                conn.Open();

                using (MySqlCommand cmd = new MySqlCommand(@"
                    SELECT Name
                    FROM land
                    WHERE UUID = @uuid
                    LIMIT 1
                ", conn))
                {
                    cmd.Parameters.AddWithValue("@uuid", parcelId.ToString());

                    object result = cmd.ExecuteScalar();
                    if (result == null || result == DBNull.Value)
                        return null;

                    return result.ToString();
                }
            }
        }

        private CommandRow FetchNextPendingCommandForThisProcess()
        {
            // With no loaded scenes the method returns before opening any connection.
            List<string> loadedRegions = GetLoadedRegionNamesNormalized();
            if (loadedRegions.Count == 0)
                return null;

            using (MySqlConnection conn = CreateRentalConnection())
            {
                conn.Open();

                using (MySqlCommand cmd = new MySqlCommand(@"
                    SELECT
                        id,
                        command_type,
                        region,
                        parcel_id,
                        target_avatar_uuid,
                        status
                    FROM rental_commands
                    WHERE status = 'PENDING'
                    ORDER BY id ASC
                ", conn))
                using (MySqlDataReader rd = cmd.ExecuteReader())
                {
                    // Scans all PENDING rows from the lowest id upward and returns the first whose
                    // region is loaded here. Rows for other regions are skipped and stay PENDING.
                    while (rd.Read())
                    {
                        // A NULL region becomes "", which normalizes to "" and matches only if
                        // some loaded scene's name also normalizes to "".
                        string rowRegion = rd["region"] != DBNull.Value ? rd["region"].ToString() : "";
                        string normalizedRowRegion = NormalizeRegionName(rowRegion);

                        if (loadedRegions.Contains(normalizedRowRegion))
                        {
                            // NULL columns become 0 or "", and later validation in ProcessQueue
                            // rejects the empty UUID fields. Returning here disposes the reader
                            // and connection through the using blocks.
                            return new CommandRow
                            {
                                Id = rd["id"] != DBNull.Value ? Convert.ToInt32(rd["id"]) : 0,
                                CommandType = rd["command_type"] != DBNull.Value ? rd["command_type"].ToString() : "",
                                Region = rowRegion,
                                ParcelId = rd["parcel_id"] != DBNull.Value ? rd["parcel_id"].ToString() : "",
                                TargetAvatarUuid = rd["target_avatar_uuid"] != DBNull.Value ? rd["target_avatar_uuid"].ToString() : "",
                                Status = rd["status"] != DBNull.Value ? rd["status"].ToString() : ""
                            };
                        }
                    }
                }
            }

            return null;
        }

        private void MarkCommandDone(int commandId)
        {
            using (MySqlConnection conn = CreateRentalConnection())
            {
                conn.Open();

                using (MySqlCommand cmd = new MySqlCommand(@"
                    UPDATE rental_commands
                    SET status = 'DONE'
                    WHERE id = @id
                ", conn))
                {
                    cmd.Parameters.AddWithValue("@id", commandId);
                    // The update runs without checking how many rows changed, so an unknown id
                    // completes silently.
                    cmd.ExecuteNonQuery();
                }
            }

            if (m_debug)
            {
                m_log.Info("[LANRARIO ENGINE] Comando marcado como DONE | id=" + commandId);
            }
        }

        private void MarkCommandError(int commandId, string errorMessage)
        {
            using (MySqlConnection conn = CreateRentalConnection())
            {
                conn.Open();

                using (MySqlCommand cmd = new MySqlCommand(@"
                    UPDATE rental_commands
                    SET status = 'ERROR'
                    WHERE id = @id
                ", conn))
                {
                    cmd.Parameters.AddWithValue("@id", commandId);
                    cmd.ExecuteNonQuery();
                }
            }

            // The reason is only logged; the UPDATE changes the status column alone.
            m_log.Error("[LANRARIO ENGINE] Comando marcado como ERROR | id=" + commandId + " | motivo=" + errorMessage);
        }

        private MySqlConnection CreateRentalConnection()
        {
            // Builds a fresh, unopened connection on each call. Callers open it and dispose it
            // with using.
            string cs =
                "Server=" + m_dbHost + ";" +
                "Database=" + m_dbName + ";" +
                "Uid=" + m_dbUser + ";" +
                "Pwd=" + m_dbPass + ";" +
                "Charset=utf8mb4;" +
                "SslMode=None;";

            return new MySqlConnection(cs);
        }

        private MySqlConnection CreateRegionConnection(string regionDbName)
        {
            // Only the database name varies per call; host and credentials come from the Region
            // settings.
            string cs =
                "Server=" + m_regionDbHost + ";" +
                "Database=" + regionDbName + ";" +
                "Uid=" + m_regionDbUser + ";" +
                "Pwd=" + m_regionDbPass + ";" +
                "Charset=utf8mb4;" +
                "SslMode=None;";

            return new MySqlConnection(cs);
        }

        /// <summary>
        /// A flat copy of one rental_commands row, with NULL columns already replaced by 0 or "".
        /// </summary>
        private class CommandRow
        {
            public int Id { get; set; }
            public string CommandType { get; set; }
            public string Region { get; set; }
            public string ParcelId { get; set; }
            public string TargetAvatarUuid { get; set; }
            public string Status { get; set; }
        }

        #endregion

        #region Helpers

        private Scene FindSceneByName(string regionName)
        {
            if (string.IsNullOrWhiteSpace(regionName))
                return null;

            // Both sides go through NormalizeRegionName, so "My Region" matches "my-region". The
            // first scene in snapshot order wins if two names normalize alike.
            string wanted = NormalizeRegionName(regionName);

            foreach (Scene scene in GetScenesSnapshot())
            {
                if (NormalizeRegionName(scene.RegionInfo.RegionName) == wanted)
                    return scene;
            }

            return null;
        }

        private List<string> GetLoadedRegionNamesNormalized()
        {
            List<string> names = new List<string>();

            foreach (Scene scene in GetScenesSnapshot())
            {
                string normalized = NormalizeRegionName(scene.RegionInfo.RegionName);
                // Removes duplicates after normalization, so "A-B" and "AB" count as one loaded
                // name.
                if (!names.Contains(normalized))
                    names.Add(normalized);
            }

            return names;
        }

        /// <summary>
        /// Lowercases and strips spaces, hyphens and underscores. For example, " My-Region_1 "
        /// becomes "myregion1", and null becomes "".
        /// </summary>
        private string NormalizeRegionName(string value)
        {
            if (value == null)
                return "";

            value = value.Trim().ToLowerInvariant();
            value = value.Replace(" ", "");
            value = value.Replace("-", "");
            value = value.Replace("_", "");
            return value;
        }

        private List<Scene> GetScenesSnapshot()
        {
            lock (m_scenes)
            {
                // Returns a copy so callers can iterate without holding the lock while AddRegion
                // or RemoveRegion change the list.
                return new List<Scene>(m_scenes);
            }
        }

        #endregion
    }
}
