/*
 * Parses the bodies of CREATE SEQUENCE and CREATE or ALTER TABLE statements into
 * SequenceDefinition and TableDefinition objects, including unique, primary key, foreign key and
 * check constraints. Every method reads through a TextPosition cursor. Most copy the cursor, try a
 * rule on the copy, and MoveTo the original only on success, so an absent optional part returns
 * null or false and leaves the input untouched. Once a rule's leading keyword has matched, a
 * missing later part throws instead of backing out. Parsed pieces are TextSpans into the source,
 * usually wrapped in ResolvedValue so each value keeps its origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selroto.Data.Management
{
    internal static class SqlParser
    {
        internal static readonly Regex NonWhitespaceRe = new Regex(@"^[^\s]+");
        internal static readonly Regex WhitespaceRe = new Regex(@"^\s+");

        /// <summary>
        /// A letter or underscore followed by any letters, digits or underscores, so a one-letter
        /// unquoted name such as "a" matches too.
        /// </summary>
        private static readonly Regex IdentifierRe = new Regex(@"^[a-zA-Z_][a-zA-Z_0-9]*");
        /// <summary>
        /// Matches letters only, so the option loop ends at the first digit, slash or other
        /// non-letter.
        /// </summary>
        private static readonly Regex KeywordRe = new Regex(@"^[a-zA-Z]+");
        /// <summary>
        /// Also matches the empty string, so skipping it always succeeds and consumes whitespace
        /// only when some is there.
        /// </summary>
        private static readonly Regex OptionalWhitespaceRe = new Regex(@"^\s*");

        /// <summary>
        /// Reads a name, then START [WITH] n and INCREMENT [BY] n in any order. "seq1 start with 5
        /// increment by 2\n/\n" gives seq1, 5 and 2, and an option that is left out stays 1.
        /// </summary>
        public static SequenceDefinition ParseCreateSequence(TextPosition pos)
        {
            pos.Skip(OptionalWhitespaceRe);

            var name = ParseActualIdentifier(pos);
            var start = new ResolvedValue<int>(1, new DefaultValueOrigin());
            var increment = new ResolvedValue<int>(1, new DefaultValueOrigin());

            while (true)
            {
                pos.Skip(OptionalWhitespaceRe);

                TextSpan span = pos.Parse(KeywordRe);
                if (span == null)
                    break;

                // Keywords match in any case. A repeated option overwrites the earlier value, and
                // any other word throws.
                switch (span.ToString().ToLowerInvariant())
                {
                    case "start":
                        pos.Skip(OptionalWhitespaceRe);
                        // The "with" keyword is optional here and is matched in any case.
                        pos.Skip(new Regex(@"(?i)^with\s*"));

                        var startSpans = pos.Parse(new Regex(@"^[0-9]+"));
                        // int.Parse throws OverflowException for a run of digits beyond the int
                        // range.
                        start = startSpans.AsResolvedString().DeriveValue(int.Parse(startSpans.ToString()));
                        break;

                    case "increment":
                        pos.Skip(OptionalWhitespaceRe);
                        pos.Skip(new Regex(@"(?i)^by\s*"));

                        var incrementSpans = pos.Parse(new Regex(@"^[0-9]+"));
                        increment = incrementSpans.AsResolvedString().DeriveValue(int.Parse(incrementSpans.ToString()));
                        break;

                    default:
                        throw new InvalidOperationException("did not expect " + span);
                }
            }

            // The statement must end with a slash followed by one or more line breaks, or Expect
            // fails.
            pos.Expect(new Regex(@"^/[\r\n]+"));

            return new SequenceDefinition(name.AsResolvedString(), start, increment);
        }

        /// <summary>
        /// Reads a double-quoted or bare name. "\"Order Lines\" (" gives Order Lines without the
        /// quotes and moves past the closing quote. It returns null with pos unmoved when neither
        /// form is present or the closing quote is missing.
        /// </summary>
        internal static TextSpan ParseActualIdentifier(TextPosition pos)
        {
            var copy = pos.Copy();
            if (copy.Parse("\"") == null)
            {
                return pos.Parse(IdentifierRe);
            }
            else
            {
                // A quoted name may hold anything but a double quote, including spaces or nothing
                // at all.
                TextSpan result = copy.Parse(new Regex(@"^[^""]*"));
                if (copy.Parse("\"") == null)
                {
                    return null;
                } else
                {
                    pos.MoveTo(copy);
                    return result;
                }
            }
        }

        /// <summary>
        /// Reads a name and a comma-separated list of columns and constraints. When alter is false,
        /// the list must be in parentheses with an optional trailing semicolon, as in "orders (id
        /// int, PRIMARY KEY (id));". When alter is true, no parentheses are read, so "orders ADD
        /// CONSTRAINT ..." parses with the same rules.
        /// </summary>
        internal static TableDefinition ParseCreateTable(TextPosition pos, bool alter)
        {
            pos.Skip(OptionalWhitespaceRe);
            var name = pos.Parse(IdentifierRe);
            if (!alter)
                pos.Expect(new Regex(@"^\s*\(\s*"));

            List<TableElement> columns = new List<TableElement>();
            // An absent first element leaves the list empty, but every element after a comma is
            // required.
            var element = ParseTableElement(pos);
            if (element != null)
            {
                columns.Add(element);
                while (pos.Skip(new Regex(@"^\s*,\s*")))
                {
                    element = ParseTableElement(pos);
                    if (element == null)
                        throw new Exception("Expected column definition");
                    columns.Add(element);
                }
            }

            if (!alter)
                pos.Expect(new Regex(@"^\s*\)(\s*;)?"));

            return new TableDefinition(name.AsResolvedString(), columns);
        }

        /// <summary>
        /// Returns the literal with its quotes, so 'abc' gives 'abc'. An empty '' or a missing
        /// closing quote returns null with pos unmoved.
        /// </summary>
        private static TextSpan ParseCharacterStringLiteral(TextPosition pos)
        {
            var itr = pos.Copy();
            if (!itr.Skip("'"))
                return null;
            if (!SkipCharacterRepresentation(itr))
                return null;
            while (SkipCharacterRepresentation(itr)) { }
            if (!itr.Skip("'"))
                return null;

            return pos.ParseUpTo(itr);
        }

        /// <summary>
        /// Reads the name, the type, then an optional DEFAULT and NOT NULL, in that order. "price
        /// numeric(10,2) default 0 not null" gives numeric(10,2), default 0 and NOT NULL. It
        /// returns null only when no name is found; after a name, missing whitespace or a missing
        /// type throws.
        /// </summary>
        private static TableElement ParseColumnDefinition(TextPosition pos)
        {
            var itr = pos.Copy();
            var columnName = ParseActualIdentifier(itr);
            if (columnName == null)
                return null;

            itr.Expect(WhitespaceRe);
            var columnType = ParseType(itr);

            var definition = new ColumnDefinition(
                new ResolvedValue<string>(columnName.ToString(), columnName),
                new ResolvedValue<string>(columnType.ToString(), columnType));

            itr.Skip(WhitespaceRe);

            // Because DEFAULT is tried only before NOT NULL, "not null default 0" leaves the
            // default text for the caller.
            if (itr.Skip(new Regex(@"(?i)^default\s+")))
            {
                var @default = ParseDefaultOption(itr);
                if (@default == null)
                    throw new InvalidOperationException("Expected default expression: " + pos);

                itr.Skip(WhitespaceRe);
                definition.DefaultExpression = new ResolvedValue<string>(@default.ToString(), @default);
            }

            var notNullRe = itr.Parse(new Regex(@"(?i)^not\s+null"));
            if (notNullRe != null)
            {
                itr.Skip(WhitespaceRe);
                definition.NotNullConstraint = new ResolvedValue<bool>(true, notNullRe);
            }
            pos.MoveTo(itr);
            return definition;
        }


        /// <summary>
        /// Falls back to a bare token of letters, digits, underscores and hyphens, such as -1 or
        /// CURRENT_TIMESTAMP.
        /// </summary>
        private static TextSpan ParseDefaultOption(TextPosition pos)
        {
            return ParseGeneralLiteral(pos) ?? pos.Parse(new Regex(@"^[a-zA-Z_0-9-]+"));
        }

        private static TextSpan ParseGeneralLiteral(TextPosition pos)
        {
            return ParseCharacterStringLiteral(pos);
        }

        /// <summary>
        /// Reads an optional ADD and an optional CONSTRAINT name, then one constraint clause.
        /// Without a clause it returns null with pos unmoved, so the caller can try a column.
        /// </summary>
        private static TableConstraintDefinition ParseTableConstraintDefinition(TextPosition pos)
        {
            var definition = new TableConstraintDefinition();

            var copy = pos.Copy();
            copy.Skip(new Regex(@"(?i)^\s*add\s+"));
            
            if (copy.Parse(new Regex(@"(?i)^\s*constraint\s+")) != null)
            {
                var constraintName = ParseActualIdentifier(copy);
                if (constraintName == null)
                    throw new InvalidOperationException("Expected table constraint name: " + pos);
                definition.KeyName = constraintName.ToString();
            }

            copy.Skip(WhitespaceRe);

            if (!SkipTableConstraint(copy, ref definition))
                return null;
            pos.MoveTo(copy);
            return definition;
        }

        /// <summary>
        /// Constraints are tried first, so an element that opens with UNIQUE, PRIMARY KEY, FOREIGN
        /// KEY or CHECK is never read as a column of that name.
        /// </summary>
        private static TableElement ParseTableElement(TextPosition pos)
        {
            var definition = ParseTableConstraintDefinition(pos);

            if (definition != null)
                return definition;

            return ParseColumnDefinition(pos);
        }

        /// <summary>
        /// Reads a type name and an optional argument list up to the first closing parenthesis, so
        /// "decimal (10, 2) not null" gives "decimal (10, 2)". A missing type name throws.
        /// </summary>
        private static TextSpan ParseType(TextPosition pos)
        {
            var itr = pos.Copy();
            itr.Expect(IdentifierRe);

            var after = itr.Copy();
            after.Skip(WhitespaceRe);
            if (after.Skip(new Regex(@"^\(")))
            {
                after.Skip(new Regex(@"^[^\)]*\)"));
                itr.MoveTo(after);
            }
            var result = pos.Upto(itr);

            pos.MoveTo(itr);
            return result;
        }

        /// <summary>
        /// Reads "customer (id)" after REFERENCES, stores the columns in RefTableColumns and
        /// returns the table name. It returns null when the table or the first column is missing.
        /// </summary>
        private static string ReferencedTableAndColumns(TextPosition itr, ref TableConstraintDefinition definition)
        {
            var referencedTable = ParseActualIdentifier(itr);
            if (referencedTable == null)
                return null;

            itr.Skip(WhitespaceRe);
            ThrowIfNotLiteral(itr, "(");
            itr.Skip(WhitespaceRe);

            var referencedColumns = SkipColumnNameList(itr);
            if (referencedColumns == null)
                return null;

            itr.Skip(WhitespaceRe);
            ThrowIfNotLiteral(itr, ")");

            definition.RefTableColumns = referencedColumns;

            return referencedTable.ToString();
        }

        private static bool SkipCharacterRepresentation(TextPosition itr)
        {
            return SkipNonquoteCharacter(itr);
        }

        /// <summary>
        /// KeyType keeps CHECK as written, and CheckStatement receives the parenthesized condition.
        /// </summary>
        private static bool SkipCheckConstraintDefinition(TextPosition pos, ref TableConstraintDefinition definition)
        {
            var copy = pos.Copy();
            var span = copy.Parse(new Regex(@"(?i)^\s*(check)\b"));
            if (span == null)
                return false;
            definition.KeyType = span.ToString();
            copy.Skip(WhitespaceRe);
            var keyColumn = SkipCheckStatement(copy);
            if (keyColumn == null)
                throw new InvalidOperationException("Expected column name list: " + copy);
            definition.CheckStatement = keyColumn;


            pos.MoveTo(copy);
            return true;
        }

        /// <summary>
        /// Captures through the first closing parenthesis, parentheses included, so "(qty &gt; 0)"
        /// is returned whole. Without an opening parenthesis the result is empty.
        /// </summary>
        private static string SkipCheckStatement(TextPosition pos)
        {
            var itr = pos.Copy();

            var after = itr.Copy();
            after.Skip(WhitespaceRe);
            if (after.Skip(new Regex(@"^\(")))
            {
                after.Skip(new Regex(@"^[^\)]*\)"));
                itr.MoveTo(after);
            }
            var result = pos.Upto(itr);

            pos.MoveTo(itr);
            return result.ToString();
        }

        /// <summary>
        /// "id, \"Name\"" gives id and Name in order, with duplicates kept. It returns null if the
        /// first name is missing, and a comma with no name after it throws.
        /// </summary>
        private static List<string> SkipColumnNameList(TextPosition pos)
        {
            List<string> columnList = new List<string>();

            TextSpan name;
            
            name = ParseActualIdentifier(pos);
            if (name == null)
                return null;
            columnList.Add(name.ToString());
            pos.Skip(WhitespaceRe);

            while (pos.Parse(",") != null)
            {
                pos.Skip(WhitespaceRe);
                name = ParseActualIdentifier(pos);
                if (name == null)
                    throw new InvalidOperationException("Expected another column name: " + pos);
                columnList.Add(name.ToString());
            }

            return columnList;
        }

        /// <summary>
        /// Consumes one character unless the text is exhausted or the character is a single quote.
        /// </summary>
        private static bool SkipNonquoteCharacter(TextPosition pos)
        {
            var itr = pos.Copy();
            var span = itr.ParseAnyCharacter();
            if (span == null)
                return false;

            if (span.ToString() == @"'")
                return false;

            pos.MoveTo(itr);
            return true;
        }

        /// <summary>
        /// Reads "FOREIGN KEY (cust_id) REFERENCES customer (id)" into KeyColumn, ReferenceTable
        /// and RefTableColumns. After the keywords, any missing part throws. An optional ON DELETE
        /// must name CASCADE, SET NULL, SET DEFAULT, RESTRICT or NO ACTION, and that action is
        /// checked but not stored.
        /// </summary>
        private static bool SkipReferentialConstraintDefinition(TextPosition pos, ref TableConstraintDefinition definition)
        {
            var copy = pos.Copy();

            var keyTypeSpan = copy.Parse(new Regex(@"(?i)^\s*foreign\s+key\b"));
            if (keyTypeSpan == null)
                return false;

            definition.KeyType = keyTypeSpan.ToString();


            copy.Skip(WhitespaceRe);
            ThrowIfNotLiteral(copy, "(");
            copy.Skip(WhitespaceRe);

            // column
            var keyColumn = SkipColumnNameList(copy);
            if (keyColumn == null)
                throw new InvalidOperationException("Expected column name list: " + copy);
            definition.KeyColumn = keyColumn;
            copy.Skip(WhitespaceRe);

            ThrowIfNotLiteral(copy, ")");

            // references

            if (!copy.Skip(new Regex(@"(?i)^\s*references\s+")))
                throw new InvalidOperationException("Expected references: " + copy);

            string referenceTable = ReferencedTableAndColumns(copy, ref definition);

            if (referenceTable == null)
                throw new InvalidOperationException("Expected reference table: " + copy);

            definition.ReferenceTable = referenceTable;


            // referential action
            if (copy.Skip(new Regex(@"(?i)^\s*on\s+delete\s+")) && !copy.Skip(new Regex(@"(?i)^(cascade|set\s+null|set\s+default|restrict|no\s+action)\b")))
                throw new InvalidOperationException("Expected referential action: " + copy);

            pos.MoveTo(copy);
            return true;
        }

        /// <summary>
        /// Tries the kinds in order and stops at the first match; each returns false unmoved when
        /// its keyword is absent.
        /// </summary>
        private static bool SkipTableConstraint(TextPosition itr, ref TableConstraintDefinition definition)
        {
            return SkipUniqueConstraintDefinition(itr, ref definition) || SkipReferentialConstraintDefinition(itr, ref definition) || SkipCheckConstraintDefinition(itr, ref definition);
        }

        /// <summary>
        /// "PRIMARY KEY (a, b)" stores the keyword as written in KeyType and a and b in KeyColumn.
        /// </summary>
        private static bool SkipUniqueConstraintDefinition(TextPosition pos, ref TableConstraintDefinition definition)
        {
            var copy = pos.Copy();
            var keyTypeSpan = copy.Parse(new Regex(@"(?i)^\s*(unique|primary\s+key)\b"));
            if (keyTypeSpan == null)
                return false;

            definition.KeyType = keyTypeSpan.ToString();

            copy.Skip(WhitespaceRe);
            ThrowIfNotLiteral(copy, "(");
            copy.Skip(WhitespaceRe);

            // column
            var keyColumn = SkipColumnNameList(copy);
            if (keyColumn == null)
                throw new InvalidOperationException("Expected column name list: " + copy);
            definition.KeyColumn = keyColumn;

            copy.Skip(WhitespaceRe);
            ThrowIfNotLiteral(copy, ")");

            pos.MoveTo(copy);
            return true;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and the exception message includes the remaining
        /// input.
        /// </summary>
        private static void ThrowIfNotLiteral(TextPosition itr, string expected)
        {
            if (itr.Parse(expected) == null)
                throw new InvalidOperationException("Expected " + expected + ": " + itr);
        }
    }
}
