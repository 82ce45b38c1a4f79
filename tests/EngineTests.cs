/*
 * Drives ModularEngineModule through its host lifecycle against two in-memory regions: Blue Bay
 * holds parcels P1 and P2, and Red Rock holds P3, all starting with a zero owner. Each test checks
 * the result through the land data, the MariaDB tables and the log lines caught in one shared
 * memory appender. xunit builds a fresh instance for every test, so each test gets a new engine
 * and new scenes. The constructor clears the appender and Dispose closes the engine. Database
 * tests first empty rental_commands, rental_name_cache and bluebay.land, then seed their own rows.
 * The assembly-wide switch that turns off parallel tests keeps tests from racing on these tables
 * and on the static appender.
 */
using System;
using System.Linq;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Config;
using MySql.Data.MySqlClient;
using Nini.Config;
using OpenMetaverse;
using OpenSim.Framework;
using OpenSim.Region.Framework.Interfaces;
using OpenSim.Region.Framework.Scenes;
using LANRARIO.ModularEngine;
using LANRARIO.SearchModule;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANRARIO.Tests
{
    /// <summary>
    /// Joins the modules as the host does (Initialise, PostInitialise, AddRegion, RegionLoaded, the
    /// registered console command) and reads their log lines. Database tests use the MariaDB that
    /// the README's setup creates.
    /// </summary>
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// These are fixed parcel and owner ids. Owner is also passed as a parcel id that no region
        /// holds, which reaches the not-found path.
        /// </summary>
        private const string P1 = "11111111-1111-1111-1111-111111111111";
        private const string P2 = "22222222-2222-2222-2222-222222222222";
        private const string P3 = "33333333-3333-3333-3333-333333333333";
        private const string Owner = "44444444-4444-4444-4444-444444444444";
        /// <summary>
        /// This is the same database and account as the defaults that Start gives the engine, with
        /// the lanrario_rental name that Job1 shows as the command database default. Rows seeded
        /// here are therefore the rows the engine's queue reads.
        /// </summary>
        private const string Db = "Server=localhost;Database=lanrario_rental;Uid=lanrario;Pwd=lanrario;SslMode=None;";

        /// <summary>
        /// The appender is static, so the one set up in the static constructor is shared by all
        /// tests. The instance constructor clears it so that Logged() only sees the current test's
        /// lines.
        /// </summary>
        private static readonly MemoryAppender m_appender = new MemoryAppender();
        private ModularEngineModule m_engine = new ModularEngineModule();
        private Scene m_blueBay = new Scene("Blue Bay");
        private Scene m_redRock = new Scene("Red Rock");

        /// <summary>
        /// Attaches the appender to the log repository of the engine's assembly once per test
        /// class, so the messages the modules log can be read back through Logged().
        /// </summary>
        static EngineTests()
        {
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(ModularEngineModule).Assembly), m_appender);
        }

        /// <summary>
        /// Local ids come from the stub's count-plus-one numbering: P1 is 1 and P2 is 2 in Blue
        /// Bay, and P3 is 1 in Red Rock.
        /// </summary>
        public EngineTests()
        {
            m_appender.Clear();
            m_blueBay.AddParcel(Id(P1), UUID.Zero, "Lote 1");
            m_blueBay.AddParcel(Id(P2), UUID.Zero, "Lote 2");
            m_redRock.AddParcel(Id(P3), UUID.Zero, "Lote 3");
        }

        /// <summary>
        /// Close also runs for tests that never call Start, such as Job7.
        /// </summary>
        public void Dispose()
        {
            m_engine.Close();
        }

        /// <summary>
        /// Builds the LANRARIO.ModularEngine section, then runs the host's order: Initialise,
        /// PostInitialise, and then AddRegion and RegionLoaded for each of the two scenes.
        /// </summary>
        private void Start(params string[] settings)
        {
            IniConfigSource source = new IniConfigSource();
            IConfig cfg = source.AddConfig("LANRARIO.ModularEngine");
            // The test's own settings come after the four defaults, and Set overwrites a key. For
            // example, Start("DbPass=errada") first stores lanrario and then replaces it with
            // errada.
            foreach (string setting in new[] { "DbHost=localhost", "DbUser=lanrario", "DbPass=lanrario", "PollIntervalSeconds=600" }.Concat(settings))
                cfg.Set(setting.Split('=')[0], setting.Split('=')[1]);

            m_engine.Initialise(source);
            m_engine.PostInitialise();
            foreach (Scene scene in new[] { m_blueBay, m_redRock })
            {
                m_engine.AddRegion(scene);
                m_engine.RegionLoaded(scene);
            }
        }

        /// <summary>
        /// Always goes through the command that Blue Bay registered, even after Red Rock is
        /// removed. Splitting on single spaces means a quoted name such as "Baia Azul" reaches the
        /// engine as two pieces.
        /// </summary>
        private void Run(string line)
        {
            m_blueBay.Commands["vlbengine"](line.Split(' '));
        }

        /// <summary>
        /// Joins every captured message in order, one per line, so an assertion can match a
        /// substring anywhere in the test's output.
        /// </summary>
        private static string Logged()
        {
            return string.Join("\n", m_appender.GetEvents().Select(e => e.RenderedMessage));
        }

        private static UUID Id(string value)
        {
            UUID id;
            UUID.TryParse(value, out id);
            return id;
        }

        private static LandData Land(Scene scene, string parcel)
        {
            // First throws when the parcel is not in that scene. AllParcels copies only the list,
            // so the LandData read here is the object the engine updated.
            return scene.LandChannel.AllParcels().Select(p => p.LandData).First(l => l.GlobalID == Id(parcel));
        }

        private static object Sql(string sql, params object[] values)
        {
            using (MySqlConnection conn = new MySqlConnection(Db))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@" + i, values[i]);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// TRUNCATE resets the ids, so the id order used by Statuses follows insertion order.
        /// bluebay.land is the region database that the engine reads Blue Bay's lot names from.
        /// </summary>
        private static void ClearDatabase()
        {
            Sql("TRUNCATE rental_commands; DELETE FROM rental_name_cache; DELETE FROM bluebay.land");
        }

        /// <summary>
        /// Leaves status to the table. New rows read as PENDING until the engine handles them.
        /// </summary>
        private static void Enqueue(string type, string region, string parcel, string owner)
        {
            Sql("INSERT INTO rental_commands (command_type, region, parcel_id, target_avatar_uuid) VALUES (@0, @1, @2, @3)", type, region, parcel, owner);
        }

        /// <summary>
        /// Gives the statuses comma-joined in id order, for example "DONE,PENDING". An empty table
        /// yields NULL, which Convert.ToString turns into an empty string.
        /// </summary>
        private static string Statuses()
        {
            return Convert.ToString(Sql("SELECT GROUP_CONCAT(status ORDER BY id) FROM rental_commands"));
        }

        [Fact]
        public void Job1_ReadsSettingsWithFallbacksAndRegistersTheCommand()
        {
            // The expected log shows PollIntervalSeconds=0 raised to 2. The unset command and
            // region settings fall back to DbHost, DbUser and lanrario_rental, while RegionDbUser
            // keeps its own value.
            Start("RegionDbUser=regiao", "PollIntervalSeconds=0");

            Assert.Contains("PollIntervalSeconds=2 | CommandDbHost=localhost | CommandDbName=lanrario_rental | CommandDbUser=lanrario | RegionDbHost=localhost | RegionDbUser=regiao", Logged());
            Assert.Contains("Timer da fila iniciado. Intervalo=2s", Logged());
            Assert.True(m_redRock.Commands.ContainsKey("vlbengine"));

            // After Red Rock is removed, info counts one scene, even though the command is still
            // reached through Blue Bay.
            m_engine.RemoveRegion(m_redRock);
            Run("vlbengine info");
            Assert.Contains("Scenes=1", Logged());
        }

        [Fact]
        public void Job1_DisabledModuleRegistersNoCommandAndStartsNoTimer()
        {
            // No command is registered here, so calling Run in this test would throw
            // KeyNotFoundException from the dictionary indexer.
            Start("Enabled=false");

            Assert.Empty(m_blueBay.Commands);
            Assert.Contains("PostInitialise() ignorado", Logged());
            Assert.DoesNotContain("Timer da fila", Logged());
        }

        [Fact]
        public void Job2_PingAnswersPongAndOtherwiseShowsHelp()
        {
            Start();

            Run("vlbengine ping");
            Assert.Contains("[LANRARIO ENGINE] pong", Logged());

            m_appender.Clear();
            // A bare vlbengine and an unknown word both end in the usage text. The unknown word
            // also logs the unknown-command line.
            Run("vlbengine");
            Assert.Contains("Use: vlbengine ping", Logged());

            m_appender.Clear();
            Run("vlbengine voar");
            Assert.Contains("Comando desconhecido.", Logged());
            Assert.Contains("Use: vlbengine ping", Logged());
        }

        [Fact]
        public void Job3_InfoLogsTheEngineState()
        {
            // Each value that info logs comes from these settings or from Start's defaults, and
            // the two loaded scenes give Scenes=2.
            Start("EngineName=Motor", "Debug=false", "AdminOwnerUUID=" + Owner);

            Run("vlbengine info");

            Assert.Contains("Name=Motor | Enabled=True | Debug=False | Scenes=2 | AdminOwnerUUID=" + Owner + " | QueueEnabled=True | PollIntervalSeconds=600", Logged());
        }

        [Fact]
        public void Job4_RenameFindsTheRegionByNormalizedName()
        {
            Start();

            // Blue_Bay matches Blue Bay after normalization. The new name arrives split in two by
            // Run, yet it is set whole.
            Run("vlbengine rename Blue_Bay \"Baia Azul\"");
            Assert.Equal("Baia Azul", m_blueBay.RegionInfo.RegionName);

            // A rename without a new name only logs the usage. An unknown region is logged and
            // leaves every region name unchanged.
            Run("vlbengine rename Red-Rock");
            Assert.Contains("Uso: vlbengine rename", Logged());

            Run("vlbengine rename Green_Hill Verde");
            Assert.Contains("Regiao nao encontrada: Green_Hill", Logged());
            Assert.Equal("Red Rock", m_redRock.RegionInfo.RegionName);
        }

        [Fact]
        public void Job5_SetParcelOwnerRejectsBadArgumentsAndUnknownParcels()
        {
            Start();

            // Each bad call stops before any land changes: too few arguments, a parcel id that is
            // not a UUID, an owner that is not a UUID, and a well-formed id that no region holds.
            // P1's owner still being zero confirms the last case.
            Run("vlbengine setparcelowner " + P1);
            Assert.Contains("Uso: vlbengine setparcelowner", Logged());

            Run("vlbengine setparcelowner lote " + Owner);
            Assert.Contains("UUID da parcel invalido: lote", Logged());

            Run("vlbengine setparcelowner " + P1 + " dono");
            Assert.Contains("UUID do owner invalido: dono", Logged());

            Run("vlbengine setparcelowner " + Owner + " " + Owner + " Blue_Bay");
            Assert.Contains("Falha ao alterar owner. Parcel nao encontrada: " + Owner, Logged());
            Assert.Equal(UUID.Zero, Land(m_blueBay, P1).OwnerID);
        }

        [Fact]
        public void Job5_SetParcelOwnerNamesTheLotFromTheCacheElseFromTheRegionDatabase()
        {
            Start();
            ClearDatabase();
            // Cache rows are keyed by the region's display name. P2 has no cache row, so its name
            // has to come from bluebay.land.
            Sql("INSERT INTO rental_name_cache VALUES ('Blue Bay', @0, 'Lote do cache'), ('Red Rock', @1, 'Lote vermelho')", P1, P3);
            Sql("INSERT INTO bluebay.land VALUES (@0, 'Lote do banco')", P2);

            // Because Blue_Bay is given, Blue Bay is searched first, and P1 is found there with
            // the cached name.
            Run("vlbengine setparcelowner " + P1 + " " + Owner + " Blue_Bay");
            Assert.Contains("OWNER ALTERADO COM SUCESSO. Regiao=Blue Bay | Parcel=" + P1, Logged());
            Assert.Equal(Id(Owner), Land(m_blueBay, P1).OwnerID);
            Assert.Equal("Lote do cache", Land(m_blueBay, P1).Name);

            // Even without a region argument the parcel is found, and it is named from the region
            // database.
            Run("vlbengine setparcelowner " + P2 + " " + Owner);
            Assert.Equal("Lote do banco", Land(m_blueBay, P2).Name);

            // Not in the region asked for: found in the other loaded region.
            Run("vlbengine setparcelowner " + P3 + " " + Owner + " Blue_Bay");
            Assert.Equal(Id(Owner), Land(m_redRock, P3).OwnerID);
            Assert.Equal("Lote vermelho", Land(m_redRock, P3).Name);
        }

        [Fact]
        public void Job6_ProcessQueueAppliesOneRowPerCallOldestFirst()
        {
            Start();
            // Adds a third scene named "" that is never loaded. The row with an empty region is
            // still marked ERROR with "region vazia no comando".
            m_engine.AddRegion(new Scene(""));
            ClearDatabase();
            Sql("INSERT INTO bluebay.land VALUES (@0, 'Lote do banco')", P2);
            // Six rows in id order: a lowercase hyphenated name for Blue Bay, a region no scene
            // has, an unsupported type, a parcel id that is not a UUID, an empty region, and an id
            // that no parcel has.
            Enqueue("SET_OWNER", "blue-bay", P2, Owner);
            Enqueue("SET_OWNER", "Green Hill", P1, Owner);
            Enqueue("RENT", "Blue Bay", P1, Owner);
            Enqueue("SET_OWNER", "Blue Bay", "lote", Owner);
            Enqueue("SET_OWNER", "", P1, Owner);
            Enqueue("SET_OWNER", "Red Rock", Owner, Owner);

            // One call handles only the oldest row. P2 is named from bluebay.land because no cache
            // row exists for it.
            Run("vlbengine processqueue");
            Assert.Equal("DONE,PENDING,PENDING,PENDING,PENDING,PENDING", Statuses());
            Assert.Equal(Id(Owner), Land(m_blueBay, P2).OwnerID);
            Assert.Equal("Lote do banco", Land(m_blueBay, P2).Name);

            // After five more calls, the Green Hill row is still PENDING, while the four rows
            // after it are ERROR with the reasons asserted below.
            for (int i = 0; i < 5; i++)
                Run("vlbengine processqueue");
            Assert.Equal("DONE,PENDING,ERROR,ERROR,ERROR,ERROR", Statuses());
            Assert.Contains("motivo=command_type nao suportado", Logged());
            Assert.Contains("motivo=parcel_id invalido", Logged());
            Assert.Contains("motivo=region vazia no comando", Logged());
            Assert.Contains("motivo=Parcel nao encontrada: " + Owner, Logged());
            // None of P1's rows succeeded, so its owner is still zero.
            Assert.Equal(UUID.Zero, Land(m_blueBay, P1).OwnerID);
        }

        [Fact]
        public void Job6_TimerAppliesAPendingRowByItself()
        {
            // The row is queued before Start, so only the timer started at PostInitialise can
            // apply it. Two seconds is the lowest interval, as Job1 shows.
            ClearDatabase();
            Sql("INSERT INTO rental_name_cache VALUES ('Red Rock', @0, 'Lote vermelho')", P3);
            Enqueue("SET_OWNER", "Red Rock", P3, Owner);

            Start("PollIntervalSeconds=2");
            // Polls up to 50 times every 200 ms, about 10 seconds, and stops as soon as the row
            // reads DONE.
            for (int i = 0; i < 50 && Statuses() != "DONE"; i++)
                Thread.Sleep(200);

            Assert.Equal("DONE", Statuses());
            Assert.Equal(Id(Owner), Land(m_redRock, P3).OwnerID);
        }

        [Fact]
        public void Job6_UnreachableDatabaseTurnsTheQueueOff()
        {
            // The wrong password makes the queue's database unreachable. The queue is turned off
            // and the message is logged once, even though processqueue runs twice.
            Start("DbPass=errada");

            Run("vlbengine processqueue");
            Run("vlbengine processqueue");
            Run("vlbengine info");

            Assert.Single(m_appender.GetEvents(), e => e.RenderedMessage.Contains("Fila desabilitada"));
            Assert.Contains("QueueEnabled=False", Logged());
        }

        [Fact]
        public void Job7_SearchModuleLoads()
        {
            // Only the constructor runs. No Initialise is needed for the name or for the load
            // line.
            LANRARIOSearchModule search = new LANRARIOSearchModule();

            Assert.Equal("LANRARIOSearchModule", search.Name);
            Assert.Contains("[LANRARIO SEARCH] LANRARIOSearchModule constructor loaded.", Logged());
        }
    }
}
