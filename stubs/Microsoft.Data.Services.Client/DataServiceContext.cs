// Stand-in for System.Data.Services.Client.DataServiceContext and DataServiceQuery<T> of the WCF
// Data Services 5 client: entity tracking, query options, the request messages and the work of a
// query or a save, carried out by the service of the context's root (DataService.cs). A query is
// answered as the service does: its leading Where calls filter the view's rows, the custom options
// dc and d make them distinct, and the rest of the LINQ query runs on what is left.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Services.Common;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.Data.Edm;
using Microsoft.Data.OData;

namespace System.Data.Services.Client
{
    /// <summary>
    /// Keeps each tracked entity in a descriptor and stamps every add, update or delete with a
    /// rising counter, so SaveChanges replays the changes to the in-process service of BaseUri in
    /// the order they were made, raising SendingRequest2 before each write. Each LINQ operator or
    /// AddQueryOption yields a new DataServiceQuery for the same context and set. Enumerating, or a
    /// scalar operator, sends one GET, reads the view's rows and replays the recorded method calls
    /// over an in-memory list, with SqlNullSemantics applied to each call's arguments. Results of
    /// the root entity type pass through the context, which keeps one instance per set and first
    /// key value unless NoTracking is set.
    /// </summary>
    public enum MergeOption
    {
        AppendOnly,
        OverwriteChanges,
        /// <summary>
        /// The library also has PreserveChanges, which this stub leaves out.
        /// </summary>
        NoTracking
    }

    [Flags]
    public enum SaveChangesOptions
    {
        None = 0,
        /// <summary>
        /// The library's Batch (value 1) is absent, so this stub sends one request per change.
        /// </summary>
        ContinueOnError = 2,
        ReplaceOnUpdate = 4,
        PatchOnUpdate = 8
    }

    [Flags]
    public enum EntityStates
    {
        /// <summary>
        /// The library's Detached state (value 1) is absent here; Detach and a delete of an added
        /// entity just drop the descriptor from the list.
        /// </summary>
        Unchanged = 2,
        Added = 4,
        Deleted = 8,
        Modified = 16
    }

    /// <summary>
    /// A tracked entity and its state.
    /// </summary>
    public sealed class EntityDescriptor
    {
        internal EntityDescriptor(object entity, string entitySetName, EntityStates state)
        {
            Entity = entity;
            EntitySetName = entitySetName;
            State = state;
        }

        public object Entity { get; private set; }
        public string EntitySetName { get; private set; }
        public EntityStates State { get; internal set; }

        /// <summary>
        /// The order of the change that is pending on the entity.
        /// </summary>
        internal int ChangeOrder { get; set; }
    }

    public sealed class DataServiceClientFormat
    {
        public Func<IEdmModel> LoadServiceModel { get; set; }
    }

    public sealed class SendingRequest2EventArgs : EventArgs
    {
        internal SendingRequest2EventArgs(IODataRequestMessage requestMessage)
        {
            RequestMessage = requestMessage;
        }

        public IODataRequestMessage RequestMessage { get; private set; }
    }

    /// <summary>
    /// A request to the service: method, URL and headers.
    /// </summary>
    internal sealed class RequestMessage : IODataRequestMessage
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IEnumerable<KeyValuePair<string, string>> Headers
        {
            get { return headers; }
        }

        public Uri Url { get; set; }
        public string Method { get; set; }

        public void SetHeader(string headerName, string headerValue)
        {
            headers[headerName] = headerValue;
        }
    }

    public class DataServiceContext
    {
        private readonly List<EntityDescriptor> entities = new List<EntityDescriptor>();
        private int changeOrder;

        /// <summary>
        /// maxProtocolVersion is ignored in this stub, whereas the library keeps it as
        /// MaxProtocolVersion and limits its requests to it.
        /// </summary>
        public DataServiceContext(Uri serviceRoot, DataServiceProtocolVersion maxProtocolVersion)
        {
            BaseUri = serviceRoot;
            Format = new DataServiceClientFormat();
            MergeOption = MergeOption.AppendOnly;
        }

        public event EventHandler<SendingRequest2EventArgs> SendingRequest2;

        public Uri BaseUri { get; private set; }
        public Func<Type, string> ResolveName { get; set; }
        public MergeOption MergeOption { get; set; }
        /// <summary>
        /// Nothing in this stub reads Timeout, while the library applies it to the requests it
        /// sends.
        /// </summary>
        public int Timeout { get; set; }
        public SaveChangesOptions SaveChangesDefaultOptions { get; set; }
        public DataServiceClientFormat Format { get; private set; }

        /// <summary>
        /// A snapshot of the tracked entities, so a caller may detach while walking it.
        /// </summary>
        public ReadOnlyCollection<EntityDescriptor> Entities
        {
            get { return entities.ToList().AsReadOnly(); }
        }

        public DataServiceQuery<T> CreateQuery<T>(string entitySetName)
        {
            return new DataServiceQuery<T>(this, entitySetName, null, new Dictionary<string, string>());
        }

        public void AddObject(string entitySetName, object entity)
        {
            if (Find(entity) != null)
            {
                throw new InvalidOperationException("The context is already tracking the entity.");
            }
            entities.Add(new EntityDescriptor(entity, entitySetName, EntityStates.Added) { ChangeOrder = ++changeOrder });
        }

        public void UpdateObject(object entity)
        {
            var descriptor = Tracked(entity);
            if (descriptor.State == EntityStates.Unchanged)
            {
                descriptor.State = EntityStates.Modified;
                descriptor.ChangeOrder = ++changeOrder;
            }
        }

        public void DeleteObject(object entity)
        {
            var descriptor = Tracked(entity);
            if (descriptor.State == EntityStates.Added)
            {
                entities.Remove(descriptor);
                return;
            }
            descriptor.State = EntityStates.Deleted;
            descriptor.ChangeOrder = ++changeOrder;
        }

        public bool Detach(object entity)
        {
            var descriptor = Find(entity);
            return descriptor != null && entities.Remove(descriptor);
        }

        public void SaveChanges()
        {
            SaveChanges(SaveChangesDefaultOptions);
        }

        /// <summary>
        /// Sends each pending change in the order it was made (POST for added, PATCH or PUT for
        /// modified, DELETE for deleted entities). A failed request stops the save, or with
        /// ContinueOnError the rest still go; either way DataServiceRequestException follows and
        /// the failed entities keep their state.
        /// </summary>
        public void SaveChanges(SaveChangesOptions options)
        {
            var service = DataService.For(BaseUri);
            Exception failure = null;
            foreach (var descriptor in entities.Where(e => e.State != EntityStates.Unchanged).OrderBy(e => e.ChangeOrder).ToList())
            {
                var method = descriptor.State == EntityStates.Added ? "POST"
                    : descriptor.State == EntityStates.Deleted ? "DELETE"
                    : (options & SaveChangesOptions.ReplaceOnUpdate) != 0 ? "PUT" : "PATCH";
                var url = BaseUri.ToString().TrimEnd('/') + "/" + descriptor.EntitySetName + (method == "POST" ? "" : "(guid'" + Key(descriptor.Entity) + "')");
                Send(new RequestMessage { Url = new Uri(url), Method = method });
                try
                {
                    service.Write(method, descriptor.EntitySetName, descriptor.Entity);
                }
                catch (DataServiceClientException e)
                {
                    failure = e;
                    if ((options & SaveChangesOptions.ContinueOnError) == 0)
                    {
                        break;
                    }
                    continue;
                }
                if (descriptor.State == EntityStates.Deleted)
                {
                    entities.Remove(descriptor);
                }
                else
                {
                    descriptor.State = EntityStates.Unchanged;
                }
            }
            if (failure != null)
            {
                throw new DataServiceRequestException("An error occurred while processing this request.", failure);
            }
        }

        internal void Send(IODataRequestMessage message)
        {
            var handler = SendingRequest2;
            if (handler != null)
            {
                handler(this, new SendingRequest2EventArgs(message));
            }
        }

        /// <summary>
        /// An entity a query returned: with tracking, the entity the context already tracks under
        /// the same key (given the new values with OverwriteChanges), or the new one, now tracked.
        /// </summary>
        internal object Materialized(string entitySetName, object entity)
        {
            if (MergeOption == MergeOption.NoTracking)
            {
                return entity;
            }
            var key = Key(entity);
            var tracked = entities.FirstOrDefault(e => e.EntitySetName == entitySetName && Equals(Key(e.Entity), key));
            if (tracked == null)
            {
                entities.Add(new EntityDescriptor(entity, entitySetName, EntityStates.Unchanged));
                return entity;
            }
            if (MergeOption == MergeOption.OverwriteChanges)
            {
                foreach (var property in entity.GetType().GetProperties().Where(p => p.CanWrite))
                {
                    property.SetValue(tracked.Entity, property.GetValue(entity));
                }
                tracked.State = EntityStates.Unchanged;
            }
            return tracked.Entity;
        }

        private static object Key(object entity)
        {
            var attribute = (DataServiceKeyAttribute)Attribute.GetCustomAttribute(entity.GetType(), typeof(DataServiceKeyAttribute));
            return entity.GetType().GetProperty(attribute.KeyNames[0]).GetValue(entity);
        }

        private EntityDescriptor Find(object entity)
        {
            return entities.FirstOrDefault(e => ReferenceEquals(e.Entity, entity));
        }

        private EntityDescriptor Tracked(object entity)
        {
            var descriptor = Find(entity);
            if (descriptor == null)
            {
                throw new InvalidOperationException("The context is not currently tracking the entity.");
            }
            return descriptor;
        }
    }

    /// <summary>
    /// A query of one entity set: a LINQ expression plus the custom query options of its URI.
    /// </summary>
    public class DataServiceQuery<TElement> : IOrderedQueryable<TElement>, IQueryProvider
    {
        private readonly DataServiceContext context;
        private readonly string entitySetName;
        private readonly Dictionary<string, string> queryOptions;

        internal DataServiceQuery(DataServiceContext context, string entitySetName, Expression expression, Dictionary<string, string> queryOptions)
        {
            this.context = context;
            this.entitySetName = entitySetName;
            this.queryOptions = queryOptions;
            Expression = expression ?? Expression.Constant(this);
        }

        public Type ElementType
        {
            get { return typeof(TElement); }
        }

        public Expression Expression { get; private set; }

        public IQueryProvider Provider
        {
            get { return this; }
        }

        /// <summary>
        /// The entity set URI with the custom query options; the LINQ part is not translated.
        /// </summary>
        public Uri RequestUri
        {
            get
            {
                var query = string.Join("&", queryOptions.Select(o => Uri.EscapeDataString(o.Key) + "=" + Uri.EscapeDataString(o.Value)));
                return new Uri(context.BaseUri.ToString().TrimEnd('/') + "/" + entitySetName + (query.Length > 0 ? "?" + query : ""));
            }
        }

        /// <summary>
        /// Adds a custom option to the request URI; an option may be given once.
        /// </summary>
        public DataServiceQuery<TElement> AddQueryOption(string name, object value)
        {
            var options = new Dictionary<string, string>(queryOptions);
            options.Add(name, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            return new DataServiceQuery<TElement>(context, entitySetName, Expression == null || Expression is ConstantExpression ? null : Expression, options);
        }

        public IEnumerable<TElement> Execute()
        {
            return (IEnumerable<TElement>)Run(Expression, true);
        }

        public IEnumerator<TElement> GetEnumerator()
        {
            return Execute().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IQueryable IQueryProvider.CreateQuery(Expression expression)
        {
            var elementType = expression.Type.GetGenericArguments().Last();
            var queryType = typeof(DataServiceQuery<>).MakeGenericType(elementType);
            return (IQueryable)Activator.CreateInstance(queryType, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                null, new object[] { context, entitySetName, expression, queryOptions }, null);
        }

        IQueryable<T> IQueryProvider.CreateQuery<T>(Expression expression)
        {
            return new DataServiceQuery<T>(context, entitySetName, expression, queryOptions);
        }

        object IQueryProvider.Execute(Expression expression)
        {
            return Run(expression, false);
        }

        T IQueryProvider.Execute<T>(Expression expression)
        {
            return (T)Run(expression, false);
        }

        /// <summary>
        /// Sends the GET of the entity set and runs the query on the rows the service returns.
        /// </summary>
        private object Run(Expression expression, bool enumerate)
        {
            context.Send(new RequestMessage { Url = RequestUri, Method = "GET" });
            var calls = new List<MethodCallExpression>();
            var e = expression;
            for (var call = e as MethodCallExpression; call != null; call = e as MethodCallExpression)
            {
                calls.Insert(0, call);
                e = call.Arguments[0];
            }
            var rootType = ((IQueryable)((ConstantExpression)e).Value).ElementType;
            var source = Rows(rootType, DataService.For(context.BaseUri).Read(entitySetName, rootType, queryOptions));
            Expression current = Expression.Constant(source, typeof(IQueryable<>).MakeGenericType(rootType));
            var i = 0;
            for (; i < calls.Count && calls[i].Method.Name == "Where"; i++)
            {
                current = Rebuild(calls[i], current);
            }
            string option;
            var columns = queryOptions.TryGetValue("dc", out option) ? new[] { option }
                : queryOptions.TryGetValue("d", out option) && option == "true" && queryOptions.TryGetValue("cs", out option) ? option.Split(',') : null;
            if (columns != null)
            {
                var seen = new HashSet<string>();
                source = Rows(rootType, source.Provider.CreateQuery(current).Cast<object>().Where(row => seen.Add(string.Join("\u0001", columns.Select(c => Column(row, c))))));
                current = Expression.Constant(source, typeof(IQueryable<>).MakeGenericType(rootType));
            }
            for (; i < calls.Count; i++)
            {
                current = Rebuild(calls[i], current);
            }
            if (enumerate)
            {
                return source.Provider.CreateQuery<TElement>(current).ToList().Select(item => (TElement)Track(item, rootType)).ToList();
            }
            return Track(source.Provider.Execute(current), rootType);
        }

        private object Track(object item, Type rootType)
        {
            return item != null && item.GetType() == rootType ? context.Materialized(entitySetName, item) : item;
        }

        private static IQueryable Rows(Type rowType, IEnumerable<object> rows)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(rowType));
            foreach (var row in rows)
            {
                list.Add(row);
            }
            return Queryable.AsQueryable(list);
        }

        private static Expression Rebuild(MethodCallExpression call, Expression source)
        {
            return Expression.Call(call.Object, call.Method, new[] { source }.Concat(call.Arguments.Skip(1).Select(a => new SqlNullSemantics().Visit(a))));
        }

        /// <summary>
        /// The text of a "table/column" value of a row.
        /// </summary>
        private static string Column(object row, string path)
        {
            var names = path.Split('/');
            var table = row.GetType().GetProperty(names[names.Length - 2]);
            var columns = table == null ? null : table.GetValue(row);
            var column = columns == null ? null : columns.GetType().GetProperty(names[names.Length - 1]);
            return column == null ? null : Convert.ToString(column.GetValue(columns), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Gives a query the null rules of the service's SQL: a method of a null value gives null (so
    /// a test on it is false), and a != b is false when either side is null.
    /// </summary>
    internal sealed class SqlNullSemantics : ExpressionVisitor
    {
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var call = (MethodCallExpression)base.VisitMethodCall(node);
            if (call.Object == null || call.Object.Type.IsValueType)
            {
                return call;
            }
            return Expression.Condition(Expression.Equal(call.Object, Expression.Constant(null, call.Object.Type)), Expression.Default(call.Type), call);
        }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            var visited = base.VisitBinary(node);
            var binary = visited as BinaryExpression;
            if (binary == null || binary.NodeType != ExpressionType.NotEqual || IsNull(binary.Left) || IsNull(binary.Right)
                || (binary.Left.Type.IsValueType && Nullable.GetUnderlyingType(binary.Left.Type) == null))
            {
                return visited;
            }
            return Expression.AndAlso(Expression.AndAlso(NotNull(binary.Left), NotNull(binary.Right)), binary);
        }

        private static bool IsNull(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert)
            {
                e = ((UnaryExpression)e).Operand;
            }
            return e is ConstantExpression && ((ConstantExpression)e).Value == null;
        }

        private static Expression NotNull(Expression e)
        {
            return Expression.NotEqual(e, Expression.Constant(null, e.Type));
        }
    }
}
