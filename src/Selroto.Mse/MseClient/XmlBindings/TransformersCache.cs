namespace Selroto.Mse.MseClient.XmlBindings
{
    using System;
    using System.Collections.Generic;
    using Selroto.Mse.MseClient.XmlBindings.Transformers;

    /// <summary>
    ///   Class which associates cache ITransformer with a specific type
    /// </summary>
    internal class TransformersCache
    {
        /// <summary>
        /// Holds one transformer instance per transformer type, created on first use.
        /// </summary>
        private readonly Dictionary<Type, ITransformer> cache = new Dictionary<Type, ITransformer>();

        /// <summary>
        /// Maps each value type to its transformer type; Register throws on a duplicate type.
        /// </summary>
        private readonly Dictionary<Type, Type> lookup = new Dictionary<Type, Type>();

        public TransformersCache()
        {
            this.Register<bool, BoolTransformer>();
            this.Register<byte[], ByteArrayTransformer>();
            // Keyed by typeof(Enum) itself, so a concrete enum type is found here only if the
            // caller looks it up as Enum.
            this.Register<Enum, EnumTransformer>();
            this.Register<int, IntegerTransformer>();
            this.Register<double, DoubleTransformer>();
        }

        public ITransformer this[Type type]
        {
            get
            {
                ITransformer transformer;

                if (!this.cache.TryGetValue(type, out transformer))
                {
                    // Needs a public parameterless constructor; instances are shared, so
                    // transformers should hold no per-call state.
                    transformer = (ITransformer)Activator.CreateInstance(type);
                    this.cache[type] = transformer;
                }

                return transformer;
            }
        }

        /// <summary>
        /// Registers an ITransformer which handles a specified type.
        /// </summary>
        /// <typeparam name="T">The type that the ITransformer handles.</typeparam>
        /// <typeparam name="TTransformer">The ITransformer type.</typeparam>
        public void Register<T, TTransformer>()
        {
            var destinationType = typeof(T);
            var transformerType = typeof(TTransformer);

            this.lookup.Add(destinationType, transformerType);
        }

        /// <summary>
        /// Checks if a ITransformer associated with the given type is registered.
        /// </summary>
        /// <param name="type">The type to check if there is registered ITransformer to.</param>
        /// <returns>True if there is a ITransformer associated with the type.</returns>
        public bool HasTransformer(Type type)
        {
            return this.lookup.ContainsKey(type);
        }

        /// <summary>
        /// Resolves a ITransformer associated the with type specified.
        /// </summary>
        /// <typeparam name="T">The type associated with the transformer.</typeparam>
        /// <returns>An instantiated ITransformer associated with the type provided.</returns>
        public ITransformer Resolve<T>()
        {
            return this.Resolve(typeof(T));
        }

        /// <summary>
        /// Resolves a ITransformer associated the with type specified.
        /// </summary>
        /// <param name="type">The type associated with the transformer.</param>
        /// <returns>An instantiated ITransformer associated with the type provided.</returns>
        public ITransformer Resolve(Type type)
        {
            // Throws KeyNotFoundException for an unregistered type; call HasTransformer first.
            var transformerType = this.lookup[type];
            return this[transformerType];
        }
    }
}
