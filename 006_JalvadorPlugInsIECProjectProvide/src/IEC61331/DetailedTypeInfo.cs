/*
 * Reads the members of a named type from the project database through DBSrv and returns them as
 * parallel arrays of names, type names and member kinds. A type flagged as a bit field yields one
 * BOOL member per named bit. Any other type is looked up as a variable group bearing the type's
 * name. A type with no members comes back with IsComplex false and all arrays null.
 */
using System;
using System.Collections.Generic;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// The members of a complex type as the project database holds them: for a structure or a
    /// function block, the variables of the group named as the type (input flag 0x08, output flag
    /// 0x10, otherwise private); for a bit field, its named bits. The three arrays are parallel.
    /// </summary>
    public class DetailedTypeInfo
    {
        /// <summary>
        /// This is true only when at least one member was found; otherwise the three arrays below
        /// stay null.
        /// </summary>
        public bool IsComplex { get; private set; }
        public string[] ChildrenNames { get; private set; }
        public string[] ChildrenTypes { get; private set; }
        public DetailedTypeInfoChild[] ChildrenElementTypes { get; private set; }

        public static DetailedTypeInfo GetTypeDetailedInfo(uint dbClient, uint projectID, string typeName)
        {
            DetailedTypeInfo info = new DetailedTypeInfo();
            List<string> names = new List<string>();
            List<string> types = new List<string>();
            List<DetailedTypeInfoChild> kinds = new List<DetailedTypeInfoChild>();

            uint typeID = DBSrv.FindType(dbClient, projectID, typeName);
            // The flags stay 0 when the type is not found, so an unknown name skips the bit field
            // branch and is still looked up as a group.
            uint flags = 0;
            if (typeID != 0)
                DBSrv.GetTypeDesc(dbClient, projectID, typeID, ref flags);

            if ((flags & (uint)TypeDescriptions.TYP_TYPE_DESC_TYPE_BITFIELD) != 0)
            {
                string definition = DBSrv.GetProperty(dbClient, projectID, typeID, 1) ?? string.Empty;
                // Property 1 holds the bit list. Outer parentheses are trimmed, tabs and commas
                // split the text, and empty pieces are dropped. For example, "(A,\tB, C)" gives A,
                // B and C, each typed BOOL.
                foreach (string bit in definition.Trim('(', ')').Split(new char[] { '\t', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    names.Add(bit.Trim());
                    types.Add("BOOL");
                    kinds.Add(DetailedTypeInfoChild.Bit);
                }
            }
            else
            {
                uint groupID = DBSrv.FindGroup(dbClient, projectID, typeName);
                if (groupID != 0)
                {
                    uint nbVars = DBSrv.GetNbVar(dbClient, projectID, groupID);
                    // The array is sized from the variable count first, then GetVars fills it.
                    uint[] vars = new uint[nbVars];
                    DBSrv.GetVars(dbClient, projectID, groupID, vars);
                    foreach (uint varID in vars)
                    {
                        uint varType = 0, dim = 0, length = 0, varFlags = 0;
                        names.Add(PtrToString.PtrToStringAnsi(DBSrv.GetVarDesc(dbClient, projectID, groupID, varID, ref varType, ref dim, ref length, ref varFlags)));
                        uint typeFlags = 0;
                        types.Add(PtrToString.PtrToStringAnsi(DBSrv.GetTypeDesc(dbClient, projectID, varType, ref typeFlags)));
                        // The input flag is tested before the output flag, so a variable with both
                        // counts as an input. A variable with neither flag is private.
                        kinds.Add((varFlags & 0x08) != 0 ? DetailedTypeInfoChild.Input :
                                  (varFlags & 0x10) != 0 ? DetailedTypeInfoChild.Output : DetailedTypeInfoChild.Private);
                    }
                }
            }

            info.IsComplex = names.Count > 0;
            if (info.IsComplex)
            {
                info.ChildrenNames = names.ToArray();
                info.ChildrenTypes = types.ToArray();
                info.ChildrenElementTypes = kinds.ToArray();
            }
            return info;
        }
    }
}
