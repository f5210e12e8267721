/*
 * Base for rules that load a directory model over a connection and test whether a directory item
 * matches a collection name. Each public method rejects null arguments and then calls a protected
 * Core override, so overrides never see nulls.
 */
using System;
using Selroto.Mse.Directory.Model;
using Selroto.Mse.MseClient;

namespace Selroto.Mse.Directory {
    public abstract class CompositeEntityResolutionRule {
        /// <summary>
        /// Set once in the constructor and never null.
        /// </summary>
        private readonly string resolvedCollectionType;
        protected CompositeEntityResolutionRule(string resolvedCollectionType) {
            if (resolvedCollectionType == null) { throw new ArgumentNullException("resolvedCollectionType"); }
            this.resolvedCollectionType = resolvedCollectionType;
        }

        public string ResolvedCollectionType { get { return resolvedCollectionType; } }

        public IDirectoryModel LoadDirectory(MseConnection mseConnection) {
            // ReferenceEquals skips any overloaded == on MseConnection, so only a true null is
            // rejected.
            if (ReferenceEquals(mseConnection, null)) { throw new ArgumentNullException("mseConnection"); }
            return LoadDirectoryCore(mseConnection);
        }

        protected abstract IDirectoryModel LoadDirectoryCore(MseConnection mseConnection);

        public bool DoesMatchName(IDirectoryItemModel directoryItem, String collectionName) {
            if (directoryItem == null) { throw new ArgumentNullException("directoryItem");}
            if (collectionName == null) { throw new ArgumentNullException("collectionName");}

            return DoesMatchNameCore(directoryItem, collectionName);
        }
        /// <summary>
        /// Default match is exact, case-sensitive ordinal equality: "Clips" versus "clips" gives
        /// false.
        /// </summary>
        protected virtual bool DoesMatchNameCore(IDirectoryItemModel directoryItem, string collectionName) { return directoryItem.Name == collectionName; }
    }
}
