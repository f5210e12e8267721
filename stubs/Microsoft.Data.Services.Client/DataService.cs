// Stand-in for the service end of the WCF Data Services client: the GH REST OData service the
// client talks to, held in this process. Each service root has its own store of table rows; an
// entity set of a view is the join of the tables its entity type holds (one property a table),
// written through its single-table sets, with the transactions, sequences and server-assigned keys
// of the service. A file: service root keeps its store in that file between runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Data.Services.Client
{
    /// <summary>
    /// An error response of the service: its HTTP status code and message.
    /// </summary>
    public sealed class DataServiceClientException : InvalidOperationException
    {
        public DataServiceClientException(string message, int statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; private set; }
    }

    /// <summary>
    /// A SaveChanges that had at least one request fail.
    /// </summary>
    public sealed class DataServiceRequestException : InvalidOperationException
    {
        public DataServiceRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The data of one service root and the work of the service on it.
    /// </summary>
    internal sealed class DataService
    {
        /// <summary>
        /// The tables of the service: "table: key columns | columns that default to now". A key
        /// column marked + is assigned by the service when the client sends 0.
        /// </summary>
        private static readonly string[] TableModel =
        {
            "konsept: kid+ | audit_date", "plakat_variants: pid kid", "plakat_data: dnr | saved_date", "plakat_info: pid",
            "variant: pid kid vid", "category: category_id+ | created", "vcp_parameters: name", "changelog: change_id+ | changed",
            "t_script_units: unitname | created_date modified_date", "t_mse_playlist_xml: sid+ | saved_date", "pre_authenticated_hosts: id+",
            "search_providers: id+", "generated_templates: gid | created modified", "template_controls: gid", "template_control_scenes: gid cid",
            "control_scenes: cid", "template_updatescript: template_id | modified_date", "variant_control_scenes: template_id concept_id variant_id cid",
            "plakat_data_cmd: dnr", "plakat_data_struct: dnr", "plakat_stops: dnr", "output_channel: channel_id+",
            "t_template_scripts: template_id unitname", "tag: id+ | updated_date", "tag_template: template_id tag_id"
        };

        /// <summary>
        /// The sequences of the service (one row each) and their first values.
        /// </summary>
        private static readonly string[] SequenceModel = { "seq_variant 2", "seq_plakat_data 1", "seq_gen_template_id 10000", "seq_control_scene_id 1" };

        /// <summary>
        /// How the tables of a view join: "table~table: column=column ...".
        /// </summary>
        private static readonly string[] JoinModel =
        {
            "plakat_variants~variant: pid=pid kid=kid", "plakat_variants~konsept: kid=kid", "plakat_variants~plakat_info: pid=pid",
            "plakat_variants~generated_templates: pid=gid", "plakat_variants~template_controls: pid=gid", "plakat_variants~plakat_data: pid=pid kid=konsept",
            "plakat_variants~template_control_scenes: pid=gid", "variant~konsept: kid=kid", "variant~plakat_info: pid=pid",
            "variant~generated_templates: pid=gid", "variant~plakat_data: pid=pid kid=konsept vid=variant",
            "variant~variant_control_scenes: pid=template_id kid=concept_id vid=variant_id", "variant~template_control_scenes: pid=gid",
            "variant~category: category_id=category_id", "konsept~plakat_data: kid=konsept", "konsept~variant_control_scenes: kid=concept_id",
            "plakat_info~plakat_data: pid=pid", "plakat_info~generated_templates: pid=gid", "plakat_data~generated_templates: pid=gid",
            "plakat_data~plakat_data_struct: dnr=dnr", "control_scenes~variant_control_scenes: cid=cid", "control_scenes~template_control_scenes: cid=cid",
            "variant_control_scenes~template_control_scenes: template_id=gid cid=cid", "t_template_scripts~t_script_units: unitname=unitname",
            "tag~tag_template: id=tag_id", "generated_templates~template_controls: gid=gid", "category~output_channel: channel_id=channel_id"
        };

        private const string TransactionSet = "Transaction";
        private static readonly Dictionary<string, DataService> Services = new Dictionary<string, DataService>(StringComparer.OrdinalIgnoreCase);

        private readonly object sync = new object();
        private readonly string file;
        private readonly Dictionary<string, List<Row>> tables = new Dictionary<string, List<Row>>();
        private readonly Dictionary<string, long> lastKeys = new Dictionary<string, long>();
        private readonly Dictionary<Guid, List<Action>> transactions = new Dictionary<Guid, List<Action>>();

        private DataService(Uri root)
        {
            file = root.IsFile ? root.LocalPath : null;
            if (file != null && File.Exists(file))
            {
                foreach (var row in XDocument.Load(file).Root.Elements("row"))
                {
                    Table((string)row.Attribute("table")).Add(new Row((Guid)row.Attribute("id"),
                        row.Elements("c").ToDictionary(c => (string)c.Attribute("n"), c => (object)c.Value)));
                }
                return;
            }
            foreach (var sequence in SequenceModel.Select(s => s.Split(' ')))
            {
                var start = long.Parse(sequence[1], CultureInfo.InvariantCulture);
                Table(sequence[0]).Add(new Row(Guid.NewGuid(), new Dictionary<string, object>
                {
                    { "value", start - 1 }, { "start_with", start }, { "increment_by", 1 }, { "min_value", 1 }, { "max_value", int.MaxValue }, { "cache", 1 }
                }));
            }
        }

        /// <summary>
        /// The service at this root; the first call creates it.
        /// </summary>
        internal static DataService For(Uri root)
        {
            lock (Services)
            {
                var name = root.AbsoluteUri.TrimEnd('/');
                DataService service;
                if (!Services.TryGetValue(name, out service))
                {
                    Services.Add(name, service = new DataService(root));
                }
                return service;
            }
        }

        /// <summary>
        /// Answers a GET of an entity set: every row of the view, as new entities of the client's
        /// type. nextval=true first draws the next value of the set's sequence.
        /// </summary>
        internal List<object> Read(string entitySetName, Type entityType, IDictionary<string, string> options)
        {
            lock (sync)
            {
                var parts = Parts(entityType);
                string nextval;
                if (options.TryGetValue("nextval", out nextval) && nextval == "true")
                {
                    foreach (var row in parts.SelectMany(p => Table(p.Name)))
                    {
                        row.Values["value"] = Convert.ToInt64(row.Values["value"], CultureInfo.InvariantCulture) + Convert.ToInt64(row.Values["increment_by"], CultureInfo.InvariantCulture);
                    }
                    Save();
                }
                var result = new List<object>();
                foreach (var joined in Join(parts))
                {
                    var entity = Activator.CreateInstance(entityType);
                    for (var i = 0; i < parts.Length; i++)
                    {
                        parts[i].SetValue(entity, ToColumns(parts[i].PropertyType, joined[i].Values));
                    }
                    entityType.GetProperty("row_id").SetValue(entity, joined.Select(r => r.Id).Aggregate(Xor));
                    result.Add(entity);
                }
                return result;
            }
        }

        /// <summary>
        /// Carries out a POST, PATCH, PUT or DELETE of one entity. Only the sets of a single table
        /// (and Transaction) take writes; the service writes the stored row back into an added
        /// entity, as its response does.
        /// </summary>
        internal void Write(string method, string entitySetName, object entity)
        {
            lock (sync)
            {
                if (entitySetName == TransactionSet)
                {
                    WriteTransaction(method, (Guid)entity.GetType().GetProperty("transaction_id").GetValue(entity));
                    return;
                }
                var parts = Parts(entity.GetType());
                if (parts.Length != 1)
                {
                    throw new DataServiceClientException("The view " + entitySetName + " is read-only.", 405);
                }
                var part = parts[0];
                var table = Table(part.Name);
                var model = Model(part.Name);
                var log = TransactionLog((Guid)entity.GetType().GetProperty("transaction_id").GetValue(entity));
                var rowId = (Guid)entity.GetType().GetProperty("row_id").GetValue(entity);
                if (method == "POST")
                {
                    var values = FromColumns(part.GetValue(entity));
                    foreach (var key in model.Item1.Where(k => k.EndsWith("+")).Select(k => k.TrimEnd('+')).Where(k => Convert.ToInt64(values[k]) == 0))
                    {
                        long last;
                        lastKeys.TryGetValue(part.Name, out last);
                        last = Math.Max(last, table.Select(r => Convert.ToInt64(r.Get(key), CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max()) + 1;
                        lastKeys[part.Name] = last;
                        values[key] = Convert.ChangeType(last, values[key].GetType(), CultureInfo.InvariantCulture);
                    }
                    foreach (var column in model.Item2.Where(c => values[c] == null))
                    {
                        values[column] = DateTime.Now;
                    }
                    var keys = model.Item1.Select(k => k.TrimEnd('+')).ToArray();
                    if (keys.Length > 0 && table.Any(r => keys.All(k => Same(r.Get(k), values[k]))))
                    {
                        throw new DataServiceClientException("Conflict: " + part.Name + " already has a row with key " + string.Join(",", keys.Select(k => values[k])), 409);
                    }
                    var row = new Row(Guid.NewGuid(), values);
                    table.Add(row);
                    if (log != null)
                    {
                        log.Add(() => table.Remove(row));
                    }
                    part.SetValue(entity, ToColumns(part.PropertyType, values));
                    entity.GetType().GetProperty("row_id").SetValue(entity, row.Id);
                }
                else
                {
                    var row = table.FirstOrDefault(r => r.Id == rowId);
                    if (row == null)
                    {
                        throw new DataServiceClientException("Resource not found for the segment '" + entitySetName + "(guid'" + rowId + "')'.", 404);
                    }
                    var index = table.IndexOf(row);
                    var old = row.Values;
                    if (method == "DELETE")
                    {
                        table.Remove(row);
                        if (log != null)
                        {
                            log.Add(() => table.Insert(Math.Min(index, table.Count), row));
                        }
                    }
                    else
                    {
                        row.Values = FromColumns(part.GetValue(entity));
                        if (log != null)
                        {
                            log.Add(() => row.Values = old);
                        }
                    }
                }
                Save();
            }
        }

        /// <summary>
        /// POST opens a transaction, PATCH or PUT commits it and DELETE rolls back the writes made
        /// under its id, last first.
        /// </summary>
        private void WriteTransaction(string method, Guid id)
        {
            if (method == "POST")
            {
                transactions[id] = new List<Action>();
                return;
            }
            var log = TransactionLog(id);
            if (log == null)
            {
                throw new DataServiceClientException("Resource not found for the segment 'Transaction(guid'" + id + "')'.", 404);
            }
            transactions.Remove(id);
            if (method == "DELETE")
            {
                for (var i = log.Count - 1; i >= 0; i--)
                {
                    log[i]();
                }
                Save();
            }
        }

        private List<Action> TransactionLog(Guid id)
        {
            List<Action> log;
            return transactions.TryGetValue(id, out log) ? log : null;
        }

        /// <summary>
        /// The rows of the view: each combination of one row a table that meets every join the
        /// model gives between its tables. sys_current_timestamp is the service's clock.
        /// </summary>
        private IEnumerable<Row[]> Join(PropertyInfo[] parts)
        {
            IEnumerable<Row[]> joined = new[] { new Row[0] };
            for (var i = 0; i < parts.Length; i++)
            {
                var index = i;
                var rows = parts[i].Name == "sys_current_timestamp"
                    ? new List<Row> { new Row(Guid.NewGuid(), new Dictionary<string, object> { { "current_timestamp", DateTime.Now } }) }
                    : Table(parts[i].Name);
                var conditions = Enumerable.Range(0, i).SelectMany(j => Conditions(parts[j].Name, parts[index].Name).Select(c => Tuple.Create(j, c.Item1, c.Item2))).ToList();
                joined = joined.SelectMany(left => rows
                    .Where(row => conditions.All(c => Same(left[c.Item1].Get(c.Item2), row.Get(c.Item3))))
                    .Select(row => left.Concat(new[] { row }).ToArray())).ToList();
            }
            return joined;
        }

        /// <summary>
        /// The column pairs (left column, right column) that join two tables.
        /// </summary>
        private static IEnumerable<Tuple<string, string>> Conditions(string left, string right)
        {
            foreach (var join in JoinModel.Select(j => j.Split(':')))
            {
                var tablePair = join[0].Split('~');
                var pairs = join[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('='));
                if (tablePair[0] == left && tablePair[1] == right)
                {
                    return pairs.Select(p => Tuple.Create(p[0], p[1])).ToList();
                }
                if (tablePair[1] == left && tablePair[0] == right)
                {
                    return pairs.Select(p => Tuple.Create(p[1], p[0])).ToList();
                }
            }
            return new Tuple<string, string>[0];
        }

        /// <summary>
        /// Key columns and columns that default to now, of a table of the model.
        /// </summary>
        private static Tuple<string[], string[]> Model(string table)
        {
            var entry = TableModel.Select(t => t.Split(':', '|')).FirstOrDefault(t => t[0] == table);
            Func<int, string[]> columns = i => entry != null && entry.Length > i ? entry[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            return Tuple.Create(columns(1), columns(2));
        }

        /// <summary>
        /// The table properties of an entity type, one a table of its view.
        /// </summary>
        private static PropertyInfo[] Parts(Type entityType)
        {
            return entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.PropertyType.IsClass && p.PropertyType != typeof(string)).ToArray();
        }

        private List<Row> Table(string name)
        {
            List<Row> table;
            if (!tables.TryGetValue(name, out table))
            {
                tables.Add(name, table = new List<Row>());
            }
            return table;
        }

        private static Dictionary<string, object> FromColumns(object columns)
        {
            return columns.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(columns));
        }

        private static object ToColumns(Type type, Dictionary<string, object> values)
        {
            var columns = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties())
            {
                object value;
                if (values.TryGetValue(property.Name, out value) && value != null)
                {
                    var target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(columns, target == typeof(DateTime) && value is string
                        ? DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                        : Convert.ChangeType(value, target, CultureInfo.InvariantCulture));
                }
            }
            return columns;
        }

        /// <summary>
        /// Column values compare as the service's SQL does: null matches nothing, numbers of any
        /// width by value.
        /// </summary>
        private static bool Same(object a, object b)
        {
            return a != null && b != null && Text(a) == Text(b);
        }

        private static string Text(object value)
        {
            return value is DateTime ? ((DateTime)value).ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static Guid Xor(Guid a, Guid b)
        {
            var x = a.ToByteArray();
            var y = b.ToByteArray();
            return new Guid(x.Select((v, i) => (byte)(v ^ y[i])).ToArray());
        }

        private void Save()
        {
            if (file == null)
            {
                return;
            }
            new XElement("service", tables.SelectMany(t => t.Value.Select(r => new XElement("row", new XAttribute("table", t.Key), new XAttribute("id", r.Id),
                r.Values.Where(v => v.Value != null).Select(v => new XElement("c", new XAttribute("n", v.Key), Text(v.Value))))))).Save(file);
        }

        private sealed class Row
        {
            public Row(Guid id, Dictionary<string, object> values)
            {
                Id = id;
                Values = values;
            }

            public Guid Id { get; private set; }
            public Dictionary<string, object> Values { get; set; }

            public object Get(string column)
            {
                object value;
                return Values.TryGetValue(column, out value) ? value : null;
            }
        }
    }
}
