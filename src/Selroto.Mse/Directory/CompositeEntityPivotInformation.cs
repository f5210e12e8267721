/*
 * Holds a pivot that is described either by one collection path or by a collection type and name
 * pair. The private constructor is reached only through two static factories. Each factory rejects
 * null arguments, fills just its own fields, leaves the others null and sets PivotKind to match.
 */
using System;

namespace Selroto.Mse.Directory
{
    public class CompositeEntityPivotInformation
    {
        private readonly CompositeEntityPivotInformationKind pivotKind;
        private readonly string collectionPath;
        private readonly string collectionType;
        private readonly string collectionName;

        /// <summary>
        /// Private, so the kind and the filled fields cannot disagree; the factories always pass
        /// every argument explicitly.
        /// </summary>
        private CompositeEntityPivotInformation(CompositeEntityPivotInformationKind pivotKind, string collectionPath = null, string collectionType = null, string collectionName = null)
        {
            this.collectionPath = collectionPath;
            this.collectionType = collectionType;
            this.collectionName = collectionName;
            this.pivotKind = pivotKind;
        }

        public string CollectionPath
        {
            get { return this.collectionPath; }
        }

        public string CollectionType
        {
            get { return this.collectionType; }
        }

        public string CollectionName
        {
            get { return this.collectionName; }
        }

        public CompositeEntityPivotInformationKind PivotKind
        {
            get { return pivotKind; }
        }

        public static CompositeEntityPivotInformation CreateWithPath(string collectionPath)
        {
            // Only null is rejected; an empty path is accepted as given.
            if (collectionPath == null)
            {
                throw new ArgumentNullException("collectionPath");
            }
            return new CompositeEntityPivotInformation(CompositeEntityPivotInformationKind.CollectionPath, collectionPath, null, null);
        }

        public static CompositeEntityPivotInformation CreateWithTypeAndName(string collectionType, string collectionName)
        {
            if (collectionType == null)
            {
                throw new ArgumentNullException("collectionType");
            }
            if (collectionName == null)
            {
                throw new ArgumentNullException("collectionName");
            }
            // CollectionPath stays null here, so callers should check PivotKind before reading
            // fields.
            return new CompositeEntityPivotInformation(CompositeEntityPivotInformationKind.CollectionTypeAndName, null, collectionType, collectionName);
        }
    }
}
