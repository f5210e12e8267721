/*
 * Builds a fixed, in-memory access-control catalogue named t_pilot_access_control and exposes it,
 * along with four other prebuilt lookup tables, through static readonly fields of
 * ODataConnection's nested ReadonlyTables class. CreateTPilotAccessControlTable defines six
 * read-only columns, fills fifty hard-coded rows and returns the table. The TPilotAccessControl
 * field initializer calls it once, during type initialization. Every reader of ReadonlyTables then
 * shares those same instances, so no query or connection is needed for this data, and nothing here
 * reloads or rebuilds it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.OData;
using ODataServerLib;
using Selroto.Pilot.Database.Archive;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
    internal partial class ODataConnection : IDatabaseConnection, IDatabaseNotifications, IDatabaseArchive
    {
        private static partial class ReadonlyTables
        {
            /// <summary>
            /// Creates a new DataTable on each call, but within this part only the
            /// TPilotAccessControl initializer calls it, so one table results per process. Each row
            /// links a program number (1, 4 or 5 in this data) to a section, a key, a display name,
            /// a '*'-separated tree path and a sort number. No primary key or unique constraint is
            /// declared, so the table accepts duplicate rows or keys without complaint.
            /// </summary>
            private static DataTable CreateTPilotAccessControlTable()
            {
                var table = new DataTable("t_pilot_access_control");
                DataColumn column;

                // Type.GetType resolves these core type names to int and string, so programid and
                // sorting are Int32 and the other four columns are String. All columns are added
                // before any row is made, because NewRow shapes each row from the columns present
                // at that moment.
                column = new DataColumn("programid", Type.GetType("System.Int32"));
                // ReadOnly only blocks edits once a row belongs to the table. Below, each row from
                // NewRow gets its values while still detached, and table.Rows.Add comes last.
                // Calling Rows.Add before the assignments, or editing a stored row later, raises
                // ReadOnlyException.
                column.ReadOnly = true;
                table.Columns.Add(column);
                column = new DataColumn("section", Type.GetType("System.String"));
                column.ReadOnly = true;
                table.Columns.Add(column);
                column = new DataColumn("skey", Type.GetType("System.String"));
                column.ReadOnly = true;
                table.Columns.Add(column);
                column = new DataColumn("name", Type.GetType("System.String"));
                column.ReadOnly = true;
                table.Columns.Add(column);
                column = new DataColumn("treeview", Type.GetType("System.String"));
                column.ReadOnly = true;
                table.Columns.Add(column);
                column = new DataColumn("sorting", Type.GetType("System.Int32"));
                column.ReadOnly = true;
                table.Columns.Add(column);


                // Every block below follows the same pattern: NewRow, six assignments, Rows.Add.
                // Rows keeps insertion order, and the blocks are not in sorting order, so any
                // consumer that needs display order must sort on the sorting column itself.
                DataRow row;

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "DELETEDATAFILES1";
                row["name"] = "DELETE DATAFILES";
                // treeview is a '*'-separated path, and in every row here its first segment equals
                // the row's section. This path sits under MENU*TOOLS, which has its own row
                // further down under key TOOLS2.
                row["treeview"] = "MENU*TOOLS*DELETE DATAFILES";
                // Program 1's MENU rows use sort numbers 1 to 14 and then 30 and 32, with FILE at
                // 1 and EXIT at 2. The 12 here places DELETE DATAFILES after its MENU*TOOLS
                // siblings CAMERA CONTROL (10) and MATRIX CONTROLLER SETUP (11).
                row["sorting"] = 12;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                // GENERAL is a section for programs 1, 4 and 5 alike, so a lookup by section or
                // tree path must also filter on programid to stay within one program's set.
                row["section"] = "GENERAL";
                row["skey"] = "RESTRICT_DELETE";
                row["name"] = "RESTRICT DATA FILE DELETE";
                row["treeview"] = "GENERAL*RESTRICT DATA FILE DELETE";
                row["sorting"] = 100;
                table.Rows.Add(row);

                // First program 4 row. Program 4 has fourteen rows here, seven in GENERAL and
                // seven in ENVIRONMENT.
                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "GENERAL";
                row["skey"] = "DELETE_PERSON";
                row["name"] = "DELETE PERSON";
                // No row has the path GENERAL*PERSONS, and none has GENERAL*PICTURES,
                // ENVIRONMENT*KEYWORDS or ENVIRONMENT*SAVE PATH either. A tree built from these
                // paths must create those intermediate nodes itself rather than expect a row for
                // each.
                row["treeview"] = "GENERAL*PERSONS*DELETE PERSON";
                row["sorting"] = 94;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                // skey and name differ here (TOOLS1 against EVEREST), as in several other rows, so
                // the displayed name cannot stand in for the key when matching a permission.
                row["skey"] = "TOOLS1";
                row["name"] = "EVEREST";
                row["treeview"] = "MENU*EVEREST";
                row["sorting"] = 13;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TABS";
                row["skey"] = "RUNDOWN";
                row["name"] = "RUNDOWN";
                row["treeview"] = "TABS*RUNDOWN";
                row["sorting"] = 50;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "SEQUENCER";
                row["skey"] = "EDIT";
                row["name"] = "EDIT";
                row["treeview"] = "SEQUENCER*EDIT";
                // EDIT here and SAVE further down both have sorting 44, and other ties occur at
                // 100 and 101. Ordering by sorting alone therefore leaves tied rows in whatever
                // order the consumer's sort happens to produce.
                row["sorting"] = 44;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "FILE1";
                row["name"] = "FILE";
                row["treeview"] = "MENU*FILE";
                row["sorting"] = 1;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "GENERAL";
                row["skey"] = "EDIT_PERSON";
                row["name"] = "EDIT PERSON";
                row["treeview"] = "GENERAL*PERSONS*EDIT PERSON";
                row["sorting"] = 92;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TABS";
                row["skey"] = "RGBFILES";
                row["name"] = "RGB-FILES";
                row["treeview"] = "TABS*RGB-FILES";
                row["sorting"] = 58;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "SEQUENCER";
                row["skey"] = "EXECUTE";
                row["name"] = "EXECUTE";
                row["treeview"] = "SEQUENCER*EXECUTE";
                row["sorting"] = 40;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TABS";
                row["skey"] = "CLIPS";
                row["name"] = "CLIPS";
                row["treeview"] = "TABS*CLIPS";
                row["sorting"] = 66;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "GENERAL";
                row["skey"] = "EDIT_PICTURE";
                row["name"] = "EDIT PICTURE";
                row["treeview"] = "GENERAL*PICTURES*EDIT PICTURE";
                row["sorting"] = 98;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TABS";
                row["skey"] = "SCENES";
                row["name"] = "SCENES";
                // The last path segment does not always equal name. This row is named SCENES with
                // path TABS*SCENE, and BACKGROUND below has path TABS*BACKGROUNDS, so a label
                // taken from the path can differ from name.
                row["treeview"] = "TABS*SCENE";
                row["sorting"] = 52;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "ENVIRONMENT";
                row["skey"] = "SET_KEYWORD";
                row["name"] = "ENABLE/DISABLE KEYWORDS";
                row["treeview"] = "ENVIRONMENT*KEYWORDS*ENABLE/DISABLE";
                row["sorting"] = 81;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "ENVIRONMENT";
                row["skey"] = "RENAME_KEYWORD";
                row["name"] = "RENAME KEYWORD";
                row["treeview"] = "ENVIRONMENT*KEYWORDS*RENAME KEYWORD";
                row["sorting"] = 82;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "GENERAL";
                row["skey"] = "ADD_PERSON";
                row["name"] = "ADD PERSON";
                row["treeview"] = "GENERAL*PERSONS*ADD PERSON";
                row["sorting"] = 90;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "EXIT1";
                row["name"] = "EXIT";
                row["treeview"] = "MENU*FILE*EXIT";
                row["sorting"] = 2;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                // Two rows are named RENDERER: PREVIEW1 at MENU*OPTIONS*RENDERER (sorting 5), and
                // this one a level deeper at MENU*OPTIONS*RENDERER*PREVIEW (sorting 7). name is
                // therefore not unique, and only skey or treeview tells them apart.
                row["skey"] = "PREVIEW2";
                row["name"] = "RENDERER";
                row["treeview"] = "MENU*OPTIONS*RENDERER*PREVIEW";
                row["sorting"] = 7;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TOOLBAR";
                // This TOOLBAR key PREVIEW is distinct from the MENU keys PREVIEW1 and PREVIEW2.
                // Every skey value in this data differs from every other, but only these literals
                // keep it that way, since the table has no constraint.
                row["skey"] = "PREVIEW";
                row["name"] = "PREVIEW";
                row["treeview"] = "TOOLBAR*PREVIEW";
                row["sorting"] = 68;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TOOLBAR";
                row["skey"] = "UNREGISTER";
                row["name"] = "UNREGISTER";
                row["treeview"] = "TOOLBAR*UNREGISTER";
                row["sorting"] = 69;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TOOLBAR";
                row["skey"] = "SETONAIR";
                row["name"] = "SET ON AIR";
                row["treeview"] = "TOOLBAR*SET ON AIR";
                row["sorting"] = 70;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "PREVIEW1";
                row["name"] = "RENDERER";
                row["treeview"] = "MENU*OPTIONS*RENDERER";
                row["sorting"] = 5;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "ENVIRONMENT";
                row["skey"] = "DELETE_KEYWORD";
                row["name"] = "DELETE KEYWORD";
                row["treeview"] = "ENVIRONMENT*KEYWORDS*DELETE KEYWORD";
                row["sorting"] = 83;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "MACHINE1";
                row["name"] = "MACHINE";
                // Sorting ascending puts MACHINE (3) ahead of its parent MENU*OPTIONS (4). A
                // consumer building a tree from sorted rows must find parents by path, not assume
                // a parent is seen before its children.
                row["treeview"] = "MENU*OPTIONS*MACHINE";
                row["sorting"] = 3;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "WINDOWS1";
                row["name"] = "WINDOWS";
                row["treeview"] = "MENU*WINDOWS";
                row["sorting"] = 30;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TABS";
                row["skey"] = "BACKGROUND";
                row["name"] = "BACKGROUND";
                row["treeview"] = "TABS*BACKGROUNDS";
                row["sorting"] = 62;
                table.Rows.Add(row);

                row = table.NewRow();
                // Program 5 has just two rows, ALLOW_PROP and ALLOW_DBSAVE, both in GENERAL. Their
                // sort numbers 100 and 101 also appear in other programs, which matters only if
                // rows of different programs are sorted together.
                row["programid"] = 5;
                row["section"] = "GENERAL";
                row["skey"] = "ALLOW_PROP";
                row["name"] = "MAY CHANGE PROP CHECKBOX";
                row["treeview"] = "GENERAL*MAY CHANGE PROP CHECKBOX";
                row["sorting"] = 100;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TABS";
                row["skey"] = "DATA";
                row["name"] = "DATA";
                row["treeview"] = "TABS*DATA";
                row["sorting"] = 48;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "PREVIEWSIZE1";
                row["name"] = "PREVIEW SIZE";
                row["treeview"] = "MENU*OPTIONS*RENDERER*PREVIEW SIZE";
                row["sorting"] = 6;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TABS";
                row["skey"] = "TEMPLATES";
                row["name"] = "TEMPLATES";
                row["treeview"] = "TABS*TEMPLATES";
                row["sorting"] = 46;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "GENERAL";
                row["skey"] = "ADD_PICTURE";
                row["name"] = "ADD PICTURE";
                row["treeview"] = "GENERAL*PICTURES*ADD PICTURE";
                row["sorting"] = 96;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TABS";
                row["skey"] = "IMAGES";
                row["name"] = "IMAGES";
                row["treeview"] = "TABS*IMAGES";
                row["sorting"] = 54;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                // This row is the MENU*OPTIONS node. By path, MACHINE, RENDERER, PREVIEW SIZE, the
                // RENDERER*PREVIEW entry and KEYBOARD LAYOUT all sit beneath it.
                row["skey"] = "SPESIFIKASJON1";
                row["name"] = "OPTIONS";
                row["treeview"] = "MENU*OPTIONS";
                row["sorting"] = 4;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "MATRIXCONTROLLERSETUP1";
                row["name"] = "MATRIX CONTROLLER SETUP";
                row["treeview"] = "MENU*TOOLS*MATRIX CONTROLLER SETUP";
                row["sorting"] = 11;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "STARTEVEREST1";
                row["name"] = "START EVEREST";
                row["treeview"] = "MENU*EVEREST*START EVEREST";
                row["sorting"] = 14;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "SEQUENCER";
                row["skey"] = "OPEN";
                row["name"] = "OPEN";
                row["treeview"] = "SEQUENCER*OPEN";
                row["sorting"] = 42;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "GENERAL";
                row["skey"] = "DELETE_PICTURE";
                row["name"] = "DELETE PICTURE";
                row["treeview"] = "GENERAL*PICTURES*DELETE PICTURE";
                row["sorting"] = 100;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "SEQUENCER";
                row["skey"] = "SAVE";
                row["name"] = "SAVE";
                row["treeview"] = "SEQUENCER*SAVE";
                row["sorting"] = 44;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "ENVIRONMENT";
                row["skey"] = "ADD_SAVE_PATH";
                row["name"] = "ADD SAVE PATH";
                row["treeview"] = "ENVIRONMENT*SAVE PATH*ADD SAVE PATH";
                row["sorting"] = 84;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "ENVIRONMENT";
                // Program 4's other ENVIRONMENT rows sort from 80 to 86, so with sorting 101 this
                // entry, path ENVIRONMENT*EDIT ENVIRONMENT, comes after all of them.
                row["skey"] = "ACCESS";
                row["name"] = "ENVIRONMENT";
                row["treeview"] = "ENVIRONMENT*EDIT ENVIRONMENT";
                row["sorting"] = 101;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TABS";
                row["skey"] = "OBJECTS";
                row["name"] = "OBJECTS";
                row["treeview"] = "TABS*OBJECTS";
                row["sorting"] = 56;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "STACK1";
                row["name"] = "SEQUENCER";
                row["treeview"] = "MENU*WINDOWS*SEQUENCER";
                row["sorting"] = 32;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "TOOLS2";
                row["name"] = "TOOLS";
                row["treeview"] = "MENU*TOOLS";
                row["sorting"] = 9;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "CAMERACONTROL1";
                row["name"] = "CAMERA CONTROL";
                row["treeview"] = "MENU*TOOLS*CAMERA CONTROL";
                row["sorting"] = 10;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "MENU";
                row["skey"] = "MNUKEYBOARDLAYOUT";
                row["name"] = "KEYBOARD LAYOUT";
                row["treeview"] = "MENU*OPTIONS*KEYBOARD LAYOUT";
                row["sorting"] = 8;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 5;
                row["section"] = "GENERAL";
                row["skey"] = "ALLOW_DBSAVE";
                row["name"] = "MAY SAVE TO DATABASE";
                row["treeview"] = "GENERAL*MAY SAVE TO DATABASE";
                row["sorting"] = 101;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "GENERAL";
                row["skey"] = "APPROVE_PICTURE";
                row["name"] = "APPROVE PICTURE";
                row["treeview"] = "GENERAL*PICTURES*APPROVE PICTURE";
                row["sorting"] = 102;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "ENVIRONMENT";
                row["skey"] = "SET_SAVE_PATH";
                row["name"] = "SET SAVE PATH";
                row["treeview"] = "ENVIRONMENT*SAVE PATH*SET SAVE PATH";
                row["sorting"] = 86;
                table.Rows.Add(row);

                row = table.NewRow();
                row["programid"] = 4;
                row["section"] = "ENVIRONMENT";
                row["skey"] = "ADD_KEYWORD";
                row["name"] = "ADD KEYWORD";
                row["treeview"] = "ENVIRONMENT*KEYWORDS*ADD KEYWORD";
                row["sorting"] = 80;
                table.Rows.Add(row);

                // This is the last row. A new entry needs another block of the same shape before
                // the return, and any value that cannot convert to its column's type is rejected
                // when assigned.
                row = table.NewRow();
                row["programid"] = 1;
                row["section"] = "TABS";
                row["skey"] = "SOUNDS";
                row["name"] = "SOUNDS";
                row["treeview"] = "TABS*SOUNDS";
                row["sorting"] = 60;
                table.Rows.Add(row);

                // The table goes straight to the static field without AcceptChanges, so all fifty
                // rows stay in the Added state.
                return table;

            }



            /// <summary>
            /// Each field below is filled once by its factory the first time ReadonlyTables is
            /// initialized, and every later access returns that same instance. If a factory throws,
            /// the class fails to initialize, and every access to ReadonlyTables then fails with
            /// TypeInitializationException.
            /// </summary>
            internal static readonly Dictionary<int, string> UpdatescriptCommand = CreateUpdateScriptCommandTable();

            internal static readonly Dictionary<int, string> TAccessGroup = CreateTAccessGroupTable();

            internal static readonly DataTable TPilotProgram = CreateTPilotProgramTable();

            internal static readonly DataTable TGroupAccessRights = CreateTGroupAccessRightsTable();

            /// <summary>
            /// This initializer depends only on CreateTPilotAccessControlTable, so its position
            /// among the field initializers does not change its content. Read-only columns protect
            /// cell values, but rows can still be added to or removed from this shared table, and
            /// any such change would be seen by every reader.
            /// </summary>
            internal static readonly DataTable TPilotAccessControl = CreateTPilotAccessControlTable();
            
        }

    }
}
