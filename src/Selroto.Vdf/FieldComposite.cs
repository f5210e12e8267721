using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf
{
    /// <summary>
    /// The common base of <see cref="Payload"/> and <see cref="Field"/>: a node that holds child
    /// fields and extension elements, and can find nodes below it by path. A path is the escaped
    /// field names joined by "/", with "#n" picking the zero-based row n of a list field, for
    /// example "list/#1/title".
    /// </summary>
    public abstract class FieldComposite
    {
        private readonly VdfElementExtensionCollection extensions = new VdfElementExtensionCollection();
        private FieldContainer container;

        /// <summary>
        /// Creates the node with the given child fields, or with none when null.
        /// </summary>
        /// <param name="fields">The child fields, or null.</param>
        protected FieldComposite(IEnumerable<Field> fields)
        {
            CreateFieldContainer(fields);
        }

        /// <summary>
        /// Whether this node is bound to a definition or model.
        /// </summary>
        public abstract bool IsBound { get; }

        /// <summary>
        /// The path of this node from the root of its tree.
        /// </summary>
        public abstract string GetPath();

        /// <summary>
        /// The child fields. An added field must be detached and its name unused here.
        /// </summary>
        public IList<Field> Fields { get { return container; } }

        /// <summary>
        /// Extension elements (elements outside the VDF namespace) kept on this node.
        /// </summary>
        public VdfElementExtensionCollection Extensions { get { return extensions; } }

        /// <summary>
        /// The node this one belongs to: the field or payload holding a field, or the list field
        /// holding a row. Null for a root or detached node.
        /// </summary>
        public FieldComposite Parent { get; internal set; }

        internal FieldContainer Container { get { return container; } }

        /// <summary>
        /// The field at the given path below this node, or null if there is none.
        /// </summary>
        /// <param name="path">The path relative to this node.</param>
        public Field this[string path]
        {
            get { return Resolve(path) as Field; }
        }

        /// <summary>
        /// Finds the node (a field, or a row payload for a "#n" step) at the given path below this
        /// node.
        /// </summary>
        /// <param name="path">The path relative to this node.</param>
        /// <returns>The node found, or null if the path leads nowhere.</returns>
        /// <exception cref="ArgumentException">The path has an empty step, or a row step that does
        /// not follow a list field.</exception>
        public FieldComposite Resolve(string path)
        {
            return Walk(path, false);
        }

        /// <summary>
        /// Finds the node at the given path, creating unbound scalar fields for the named steps
        /// that do not exist yet.
        /// </summary>
        /// <param name="path">The path relative to this node.</param>
        /// <returns>The node at the end of the path.</returns>
        public FieldComposite CreatePathToNode(string path)
        {
            return Walk(path, true);
        }

        /// <summary>
        /// Maps the paths of the scalar fields below this node to their values.
        /// </summary>
        /// <param name="recursive">True to include sub fields at any depth; false for the
        /// fields directly below this node only.</param>
        public IDictionary<string, string> CreateFieldMap(bool recursive)
        {
            var map = new Dictionary<string, string>();
            CreateFieldMapInternal(Fields, string.Empty, recursive, map);
            return map;
        }

        /// <summary>
        /// Adds path to value pairs for the scalar fields to the map, each path being the prefix
        /// (when not empty), "/" and the escaped field name.
        /// </summary>
        public static void CreateFieldMapInternal(IEnumerable<Field> fields, string prefix, bool recursive, IDictionary<string, string> map)
        {
            foreach (var field in fields)
            {
                var scalar = field as ScalarField;
                if (scalar == null) continue;

                var path = string.IsNullOrEmpty(prefix) ? field.EscapedName : prefix + "/" + field.EscapedName;
                map.Add(path, scalar.Value);
                if (recursive)
                {
                    CreateFieldMapInternal(field.Fields, path, true, map);
                }
            }
        }

        /// <summary>
        /// Replaces the child fields with the given ones (none when null).
        /// </summary>
        internal void CreateFieldContainer(IEnumerable<Field> fields)
        {
            container = new FieldContainer(this);
            if (fields == null) return;
            foreach (var field in fields)
            {
                container.Add(field);
            }
        }

        /// <summary>
        /// Binds the child fields to the definitions by name and creates the ones missing, in
        /// definition order; children the definitions do not name stay, after the others.
        /// </summary>
        internal void AdaptChildFields(IEnumerable<FieldDef> fieldDefs)
        {
            var ordered = new List<Field>();
            foreach (var fieldDef in fieldDefs)
            {
                Field field;
                if (container.TryGetField(fieldDef.Name, out field))
                {
                    if ((field is ListField) != (fieldDef.TypeDef.RowModel != null))
                        throw new InvalidOperationException("The field '" + field.Name + "' is of the wrong composition type for its definition.");
                    if (field.Definition != fieldDef)
                    {
                        field.RemoveDefinitionInternal();
                        field.BindInternal(fieldDef);
                    }
                }
                else
                {
                    field = FieldFactory.CreateField(fieldDef);
                }
                ordered.Add(field);
            }
            ordered.AddRange(container.Where(f => !ordered.Contains(f)).ToList());

            container.CheckOverrideSemaphore++;
            container.Clear();
            foreach (var field in ordered)
            {
                container.Add(field);
            }
            container.CheckOverrideSemaphore--;
        }

        internal void RemoveDefinitionOfChildFields()
        {
            foreach (var field in Fields)
            {
                field.RemoveDefinitionInternal();
            }
        }

        private FieldComposite Walk(string path, bool create)
        {
            if (path == null) throw new ArgumentNullException("path");

            FieldComposite node = this;
            foreach (var step in path.Split('/'))
            {
                if (step.Length == 0)
                    throw new ArgumentException("The path '" + path + "' has an empty step.", "path");

                if (step[0] == '#')
                {
                    var list = node as ListField;
                    int index;
                    if (list == null || !int.TryParse(step.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out index))
                        throw new ArgumentException("The path '" + path + "' has a row step '" + step + "' that does not follow a list field.", "path");
                    if (index >= list.Rows.Count) return null;
                    node = list.Rows[index];
                    continue;
                }

                Field field;
                var name = Uri.UnescapeDataString(step);
                if (!node.Container.TryGetField(name, out field))
                {
                    if (!create) return null;
                    field = new ScalarField(name);
                    node.Container.Add(field);
                }
                node = field;
            }
            return node;
        }
    }
}
