// Stand-in for System.Data.Services.Client.DataServiceContext and DataServiceQuery<T> of the WCF
// Data Services 5 client: entity tracking, query options and the request messages a save sends.
// Reading from and writing to a service is not part of this stand-in yet: running a query or
// sending a change throws NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Services.Common;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.Data.Edm;
using Microsoft.Data.OData;

namespace System.Data.Services.Client
{
    public enum MergeOption
    {
        AppendOnly,
        OverwriteChanges,
        PreserveChanges,
        NoTracking
    }

    [Flags]
    public enum SaveChangesOptions
    {
        None = 0,
        Batch = 1,
        ContinueOnError = 2,
        ReplaceOnUpdate = 4,
        PatchOnUpdate = 8
    }

    [Flags]
    public enum EntityStates
    {
        Detached = 1,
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

    public sealed class DataServiceResponse : IEnumerable<object>
    {
        private readonly List<object> operations = new List<object>();

        public IEnumerator<object> GetEnumerator()
        {
            return operations.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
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

        public string GetHeader(string headerName)
        {
            string value;
            return headers.TryGetValue(headerName, out value) ? value : null;
        }

        public void SetHeader(string headerName, string headerValue)
        {
            headers[headerName] = headerValue;
        }

        public Stream GetStream()
        {
            return new MemoryStream();
        }
    }

    public class DataServiceContext
    {
        private readonly List<EntityDescriptor> entities = new List<EntityDescriptor>();

        public DataServiceContext(Uri serviceRoot, DataServiceProtocolVersion maxProtocolVersion)
        {
            BaseUri = serviceRoot;
            MaxProtocolVersion = maxProtocolVersion;
            Format = new DataServiceClientFormat();
            MergeOption = MergeOption.AppendOnly;
        }

        public event EventHandler<SendingRequest2EventArgs> SendingRequest2;

        public Uri BaseUri { get; private set; }
        public DataServiceProtocolVersion MaxProtocolVersion { get; private set; }
        public Func<Type, string> ResolveName { get; set; }
        public MergeOption MergeOption { get; set; }
        public int Timeout { get; set; }
        public SaveChangesOptions SaveChangesDefaultOptions { get; set; }
        public DataServiceClientFormat Format { get; private set; }

        public ReadOnlyCollection<EntityDescriptor> Entities
        {
            get { return entities.AsReadOnly(); }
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
            entities.Add(new EntityDescriptor(entity, entitySetName, EntityStates.Added));
        }

        public void UpdateObject(object entity)
        {
            var descriptor = Tracked(entity);
            if (descriptor.State == EntityStates.Unchanged)
            {
                descriptor.State = EntityStates.Modified;
            }
        }

        public void DeleteObject(object entity)
        {
            var descriptor = Find(entity);
            if (descriptor == null)
            {
                // An entity read with tracking joins the context when it is deleted.
                entities.Add(new EntityDescriptor(entity, EntitySetOf(entity.GetType()), EntityStates.Deleted));
                return;
            }
            if (descriptor.State == EntityStates.Added)
            {
                entities.Remove(descriptor);
                return;
            }
            descriptor.State = EntityStates.Deleted;
        }

        public bool Detach(object entity)
        {
            var descriptor = Find(entity);
            return descriptor != null && entities.Remove(descriptor);
        }

        public DataServiceResponse SaveChanges()
        {
            return SaveChanges(SaveChangesDefaultOptions);
        }

        /// <summary>
        /// Builds the request of each pending change (POST for added, PATCH or PUT for modified,
        /// DELETE for deleted entities) and hands it to SendingRequest2. With nothing pending
        /// nothing is sent.
        /// </summary>
        public DataServiceResponse SaveChanges(SaveChangesOptions options)
        {
            var pending = entities.Where(e => e.State != EntityStates.Unchanged).ToList();
            foreach (var descriptor in pending)
            {
                var message = new RequestMessage
                {
                    Url = new Uri(BaseUri.ToString().TrimEnd('/') + "/" + descriptor.EntitySetName),
                    Method = descriptor.State == EntityStates.Added ? "POST"
                        : descriptor.State == EntityStates.Deleted ? "DELETE"
                        : (options & SaveChangesOptions.ReplaceOnUpdate) != 0 ? "PUT" : "PATCH"
                };
                Send(message);
            }
            return new DataServiceResponse();
        }

        internal void Send(IODataRequestMessage message)
        {
            var handler = SendingRequest2;
            if (handler != null)
            {
                handler(this, new SendingRequest2EventArgs(message));
            }
            throw new NotSupportedException("The OData client stand-in does not send requests: " + message.Method + " " + message.Url);
        }

        internal string EntitySetOf(Type type)
        {
            var attribute = (EntitySetAttribute)Attribute.GetCustomAttribute(type, typeof(EntitySetAttribute));
            return attribute != null ? attribute.EntitySet : type.Name;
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
                throw new InvalidOperationException("The context is not tracking the entity.");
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
            return Run<IEnumerable<TElement>>(Expression);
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
            return Run<object>(expression);
        }

        T IQueryProvider.Execute<T>(Expression expression)
        {
            return Run<T>(expression);
        }

        private T Run<T>(Expression expression)
        {
            var message = new RequestMessage { Url = RequestUri, Method = "GET" };
            context.Send(message);
            return default(T);
        }
    }
}
