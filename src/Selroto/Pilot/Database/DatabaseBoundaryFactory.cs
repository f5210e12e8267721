/*
 * Chooses and builds database connections from configuration keys, and creates the entity and list
 * objects the rest of the application works with. Three private helpers each read one connect
 * string from the DATABASE section and build an Oracle, PostgreSQL or OData connection, or null
 * when the key is absent. CreateConnection and CreateExtendedConnection can pair two of these
 * connections inside a VerifyingConnection. The listening and archive factories return the first
 * one present. The instance methods mostly hand out empty lists through ListTypes.Create, plus a
 * few entities and a registry-backed configuration.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
    /// <summary>
    /// Constructs objects that stand between
    /// application logic and the database.
    /// </summary>
    public class DatabaseBoundaryFactory : IDatabaseBoundaryFactory
    {
        /// <summary>
        /// Returns an IDatabaseConnection whose underlying type depends on
        /// the kind of object specified in <paramref name="config"/>.
        /// </summary>
        public static IDatabaseConnection CreateConnection(IApplicationConfiguration config)
        {
            // All three helpers run here, so every configured connect string produces a connection
            // object before the choice below is made.
            OracleSqlCon sqlCon = OracleSqlCon(config);
            IDatabaseConnection nonSqlCon = PostgresqlConnection(config);
            IDatabaseConnection dataCon = ODataConnection(config);

            // main is the first non-null connection in the order Oracle, PostgreSQL, OData.
            IDatabaseConnection main = sqlCon ?? nonSqlCon ?? dataCon;
            IDatabaseConnection debug = null;
            // debug becomes the next configured connection after main in that same order; for
            // example, with Oracle and OData keys set but no PostgreSQL key, main is Oracle and
            // debug is OData.
            if (sqlCon != null)
            {
                debug = nonSqlCon ?? dataCon;
            }
            else if (nonSqlCon != null)
            {
                debug = dataCon;
            }
            else if (dataCon != null)
            {
                // Only OData is configured, so there is nothing to pair it with.
                return dataCon;
            }
            // With no key set, both are null and null is returned; with exactly one key set, that
            // connection is returned unwrapped.
            if (main != null && debug != null)
            {
                return new VerifyingConnection(main, debug, false);
            }
            return main;
        }

        /// <summary>
        /// Returns an IDatabaseNotifications whose underlying type depends on the
        /// kind of object specified in <paramref name="config"/>.
        /// </summary>
        public static IDatabaseNotifications CreateListeningConnection(IApplicationConfiguration config)
        {
            // Unlike CreateConnection, this takes the first configured backend in the order
            // Oracle, PostgreSQL, OData and never wraps it. Later helpers are not called once one
            // returns a connection. The assignments compile only because each connection type
            // implements IDatabaseNotifications.
            IDatabaseNotifications item;
            item = OracleSqlCon(config);
            if (item != null)
                return item;
            item = PostgresqlConnection(config);
            if (item != null)
                return item;
            item = ODataConnection(config);
            if (item != null)
                return item;
            return null;
        }

        /// <summary>
        /// Returns an IDatabaseArchive whose underlying type depends on the
        /// kind of object specified in <paramref name="config"/>.
        /// </summary>
        public static IDatabaseArchive CreateArchiveConnection(IApplicationConfiguration config)
        {
            // Same first-match order as CreateListeningConnection, returning null when none of the
            // three keys is set.
            IDatabaseArchive item;
            item = OracleSqlCon(config);
            if (item != null)
                return item;
            item = PostgresqlConnection(config);
            if (item != null)
                return item;
            item = ODataConnection(config);
            if (item != null)
                return item;
            return null;
        }

        /// <summary>
        /// Creates a database connection using an
        /// explicit connect string.
        /// </summary>
        public static IDatabaseConnection CreateOracleConnection(string connectString)
        {
            // Configuration is bypassed here; the string goes straight to the constructor.
            return new OracleSqlCon(connectString);
        }

        /// <summary>
        /// Creates a database connection using an
        /// explicit connect string.
        /// </summary>
        public static IDatabaseConnection CreatePostgreConnection(string connectString)
        {
            return new PostgresqlConnection(connectString);
        }

        public void AssertFieldOffset(string entityTypeName, string fieldName, int offset)
        {
            // AssertFieldOffsetCore is marked Conditional("DEBUG"), so this call is dropped when
            // the DEBUG symbol is not defined at compile time, and the method then does nothing.
            AssertFieldOffsetCore(entityTypeName, fieldName, offset);
        }

        public IBlob CreateBlob()
        {
            return new Entities.Blob();
        }

        /// <summary>
        /// This and the other list factories delegate to ListTypes.Create with the requested
        /// interface type, so the concrete list that comes back is decided there.
        /// </summary>
        public ICategoryList CreateCategoryList()
        {
            return ListTypes.Create<ICategoryList>();
        }

        public IConceptList CreateConceptList()
        {
            return ListTypes.Create<IConceptList>();
        }

        public IConceptVariantSceneInfoList CreateConceptVariantSceneInfoList()
        {
            return ListTypes.Create<IConceptVariantSceneInfoList>();
        }

        public IControlSceneInfoList CreateControlSceneInfoList()
        {
            return ListTypes.Create<IControlSceneInfoList>();
        }

        public IDataElementList CreateDataElementList()
        {
            return ListTypes.Create<IDataElementList>();
        }

        public IDateRange CreateDateRange()
        {
            return new Entities.DateRange();
        }

        public IDatabaseConnection CreateExtendedConnection(IDatabaseConnection main, IApplicationConfiguration config)
        {
            // The preference here is OData, then Oracle, then PostgreSQL, the reverse of
            // CreateConnection; the OData connection is built inline from the same key the
            // ODataConnection helper reads.
            IDatabaseConnection pgConnection = PostgresqlConnection(config);
            IDatabaseConnection sqlCon = OracleSqlCon(config);
            string oDataConnectionString = config.GetString("DATABASE", "odata_connect");
            var oDataCon = oDataConnectionString != null ? new ODataConnection(oDataConnectionString) : null;

            // ext is the first configured of these; for example, with Oracle and PostgreSQL keys
            // set, ext is the Oracle connection and main is paired with it.
            IDatabaseConnection ext = oDataCon ?? sqlCon ?? pgConnection;
            if (ext == null)
                return main;
            // We now have an extended connection.  We need to give back
            // an object that amalgamates the functionality of that object
            // and the one we were given.
            if (main != null)
                return new VerifyingConnection(main, ext, false);
            // Reached only when main is null and ext is not, so the extended connection is
            // returned on its own.
            return ext;
        }

        public IGeneratedTemplateList CreateGeneratedTemplatesList()
        {
            return ListTypes.Create<IGeneratedTemplateList>();
        }

        public IHostAuthenticationList CreateHostAuthenticationList()
        {
            return ListTypes.Create<IHostAuthenticationList>();
        }

        public IIdentifiedTextList CreateIdentifiedTextList()
        {
            return ListTypes.Create<IIdentifiedTextList>();
        }

        public IApplicationConfiguration CreateLocalMachineRegistryConfiguration(string baseKey)
        {
            // Only one leading backslash is removed because OpenSubKey takes a path relative to
            // HKEY_LOCAL_MACHINE; a null baseKey throws here.
            if (baseKey.StartsWith("\\"))
                baseKey = baseKey.Substring(1);
            // The single-argument OpenSubKey opens the key read-only and returns null when it does
            // not exist; that null is passed on to RegistryConfiguration as is.
            var key = Registry.LocalMachine.OpenSubKey(baseKey);
            return new RegistryConfiguration(key);
        }

        public IOutputChannelList CreateOutputChannelList()
        {
            return ListTypes.Create<IOutputChannelList>();
        }

        public IPlaylistList CreatePlaylistList()
        {
            return ListTypes.Create<IPlaylistList>();
        }

        public IScriptUnitList CreateScriptUnitList()
        {
            return ListTypes.Create<IScriptUnitList>();
        }

        public ISearchProviderList CreateSearchProviderList()
        {
            return ListTypes.Create<ISearchProviderList>();
        }

        public IStringList CreateStringList()
        {
            return ListTypes.Create<IStringList>();
        }

        public IStringPairList CreateStringPairList()
        {
            return ListTypes.Create<IStringPairList>();
        }

        public ITableInfoList CreateTableInfoList()
        {
            return ListTypes.Create<ITableInfoList>();
        }

        public ITemplateInfoList CreateTemplateList()
        {
            return ListTypes.Create<ITemplateInfoList>();
        }

        public IUpdateActionList CreateUpdateActionList()
        {
            return ListTypes.Create<IUpdateActionList>();
        }

        public IVariantInfoList CreateVariantList()
        {
            return ListTypes.Create<IVariantInfoList>();
        }

        public ITagList ITagList()
        {
            return ListTypes.Create<ITagList>();
        }

        [Conditional("DEBUG")]
        private static void AssertCorrectStructLayout()
        {
            string ns = typeof(Selroto.Pilot.Database.Entities.DataElement).Namespace;
            Assembly assm = Assembly.GetExecutingAssembly();
            foreach (var t in assm.GetTypes().Where(t => t.Namespace == ns && t.IsValueType))
            {
            }
        }

        [Conditional("DEBUG")]
        private static void AssertFieldOffsetCore(string entityTypeName, string fieldName, int offset)
        {
            Assembly assm = Assembly.GetExecutingAssembly();
            // Entity names are resolved in the namespace of DataElement within this assembly, so
            // entityTypeName must be a bare type name such as "DataElement"; Assembly.GetType
            // returns null for an unknown name.
            Type type = assm.GetType(typeof(Selroto.Pilot.Database.Entities.DataElement).Namespace + "." + entityTypeName);

            // Marshal.OffsetOf throws ArgumentNullException for a null type and ArgumentException
            // when the field is not found or the type cannot be marshaled.
            IntPtr ptr = Marshal.OffsetOf(type, fieldName);
            int x = ptr.ToInt32();
        }

        private static ODataConnection ODataConnection(IApplicationConfiguration config)
        {
            // A missing key yields null and therefore no OData connection; any non-null value is
            // handed to the constructor unchanged.
            String dataConnectionString = config.GetString("DATABASE", "odata_connect");
            ODataConnection dataCon = null;
            if (dataConnectionString != null)
                dataCon = new ODataConnection(dataConnectionString);
            return dataCon;
        }

        private static OracleSqlCon OracleSqlCon(IApplicationConfiguration config)
        {
            // The method shares its name with the type it builds; inside it, new OracleSqlCon
            // refers to the type, and a missing oracle_connect key gives null.
            String sqlConnectionString = config.GetString("DATABASE", "oracle_connect");
            OracleSqlCon sqlCon = null;
            if (sqlConnectionString != null)
                sqlCon = new OracleSqlCon(sqlConnectionString);
            return sqlCon;
        }

        private static PostgresqlConnection PostgresqlConnection(IApplicationConfiguration config)
        {
            // A missing postgresql_connect key gives null, which the callers treat as PostgreSQL
            // not being configured.
            String pgConnectionString = config.GetString("DATABASE", "postgresql_connect");
            PostgresqlConnection pgConnection = null;
            if (pgConnectionString != null)
                pgConnection = new PostgresqlConnection(pgConnectionString);
            return pgConnection;
        }
    }
}
