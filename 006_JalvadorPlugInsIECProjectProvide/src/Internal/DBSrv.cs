using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
    /// <summary>
    /// Plain declarations of the native IEC project database server (not rebuilt here). The code
    /// does not name the library; it is declared as K5DBSrv.dll with the entry points named as the
    /// callers call them. Every id is a uint handed out by the server; strings come back as ANSI
    /// pointers owned by the server.
    /// </summary>
    public static class DBSrv
    {
        /// <summary>
        /// Every call in this class goes to this one library, with Cdecl. Each declared convention
        /// must match the native export, or the stack is unbalanced on x86.
        /// </summary>
        const string Dll = "K5DBSrv.dll";

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetVersion();
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetMessage(uint code);
        /// <summary>
        /// Returns the client id passed first to every later call; Disconnect takes the same id.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Connect(IntPtr hwnd, uint msg, uint flags, uint reserved, string clientName);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(uint client);
        /// <summary>
        /// The returned project id is used together with the client id in every project call.
        /// CharSet.Ansi converts the path to the system code page, so characters outside it do not
        /// survive.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint OpenProject(uint client, string path);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CloseProject(uint client, uint project);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SaveProject(uint client, uint project);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint DeleteProject(uint client, uint project);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint RenameProject(uint client, uint project, string path);

        /// <summary>
        /// The GetNb* and Get* pairs work together: read the count, allocate a uint[] of that
        /// length, then fill it. [Out] copies the array back only after the call, and a count read
        /// earlier can be stale if the project changed in between.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetNbProgram(uint client, uint project, uint section);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetPrograms(uint client, uint project, uint section, [Out] uint[] ids);
        /// <summary>
        /// The three ref values are filled by the server; C# requires callers to initialise them,
        /// e.g. to 0.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetProgramDesc(uint client, uint project, uint program, ref uint section, ref uint language, ref uint location);
        /// <summary>
        /// No buffer length is passed, so the StringBuilder's capacity must already cover the
        /// longest path the server may write.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetProgramPath(uint client, uint project, uint program, StringBuilder path);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint FindProgram(uint client, uint project, string name);
        /// <summary>
        /// Returns the new program id, or 0 when creation failed; callers throw on 0.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CreateProgram(uint client, uint project, uint language, uint section, uint parent, string name);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint DeleteProgram(uint client, uint project, uint program);
        /// <summary>
        /// Returns 0 on success, as the callers test; the same holds for RenameType and
        /// RenameGroup.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint RenameProgram(uint client, uint project, uint program, string name);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ImportProgram(uint client, uint project, string path, string name);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ExportProgram(uint client, uint project, uint program, string path);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint LockProgram(uint client, uint project, uint program);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint UnlockProgram(uint client, uint project, uint program);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint RegisterProgramChanges(uint client, uint project, uint program);

        /// <summary>
        /// These take only the object id, with no client or project.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetKindOfObject(uint id);
        /// <summary>
        /// Nonzero means locked, as ProjectItemType reads it.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint IsObjectLocked(uint id);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetNbProp(uint client, uint project, uint item);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetProps(uint client, uint project, uint item, [Out] uint[] ids);
        /// <summary>
        /// The returned pointer points into server memory; read it only through GetProperty, which
        /// copies the text.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetPropertyPtr(uint client, uint project, uint item, uint property);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetPropertyPtr(uint client, uint project, uint item, uint property, IntPtr value);
        /// <summary>
        /// The string is marshalled as an ANSI copy that lives only for the call.
        /// </summary>
        [DllImport(Dll, EntryPoint = "SetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetProperty(uint client, uint project, uint item, uint property, string value);

        /// <summary>
        /// The property text as a managed string; null where the server holds none.
        /// </summary>
        public static string GetProperty(uint client, uint project, uint item, uint property)
        {
            // Marshal.PtrToStringAnsi returns null for a null pointer and otherwise copies the
            // text, so the result stays valid after the server changes the property.
            return Marshal.PtrToStringAnsi(GetPropertyPtr(client, project, item, property));
        }

        /// <summary>
        /// Ask for the length first, then give GetComment a StringBuilder of at least that capacity
        /// along with the same length.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetCommentLength(uint client, uint project, uint item, uint kind);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetComment(uint client, uint project, uint item, uint kind, StringBuilder text, uint length);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetComment(uint client, uint project, uint item, uint kind, string text);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetNbType(uint client, uint project);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetTypes(uint client, uint project, [Out] uint[] ids);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetTypeDesc(uint client, uint project, uint type, ref uint flags);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint FindType(uint client, uint project, string name);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CreateType(uint client, uint project, string name, uint kind, string definition);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint RenameType(uint client, uint project, uint type, string name);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint DeleteType(uint client, uint project, uint type);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetNbGroup(uint client, uint project);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetGroups(uint client, uint project, [Out] uint[] ids);
        /// <summary>
        /// kind is filled by the server; callers start it at 0.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetGroupDesc(uint client, uint project, uint group, ref uint kind);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint RenameGroup(uint client, uint project, uint group, string name);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint FindGroup(uint client, uint project, string name);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetNbVar(uint client, uint project, uint group);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetVars(uint client, uint project, uint group, [Out] uint[] ids);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetVarGroup(uint client, uint project, uint variable);
        /// <summary>
        /// A variable is addressed by group and variable id together; the ref values are filled by
        /// the server.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetVarDesc(uint client, uint project, uint group, uint variable, ref uint type, ref uint dim, ref uint stringLength, ref uint flags);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetVarDesc(uint client, uint project, uint group, uint variable, uint type, uint dim, uint stringLength, uint flags);
        /// <summary>
        /// length is filled by the server along with the returned pointer.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetVarInitValue(uint client, uint project, uint group, uint variable, ref uint length);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetVarInitValue(uint client, uint project, uint group, uint variable, string value);
        /// <summary>
        /// Same creation rule as the other Create* calls; before and flags are passed through
        /// unchanged.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CreateVar(uint client, uint project, uint group, uint before, uint type, uint dim, uint stringLength, uint flags, string name);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint RenameVar(uint client, uint project, uint group, uint variable, string name);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint LockVar(uint client, uint project, uint group, uint variable);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint UnlockVar(uint client, uint project, uint group, uint variable);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SerializeVar(uint client, uint project, uint group, uint variable);
        /// <summary>
        /// The buffer belongs to the client; copy the text out of this pointer before
        /// ReleaseSerBuffer for the same client.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetSerBuffer(uint client);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetSerBuffer(uint client, string text);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ReleaseSerBuffer(uint client);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint PasteSerializedVar(uint client, uint project, uint group, uint index);

        /// <summary>
        /// extension selects which files are counted and listed; spy lists look up names ending in
        /// ".spl".
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetNbFile(uint client, uint project, string extension);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetFiles(uint client, uint project, string extension, [Out] uint[] ids);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint FindFile(uint client, uint project, string name);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint DeleteFile(uint client, uint project, uint file);
    }

    /// <summary>
    /// Plain declarations of the native block registry (library of standard functions and blocks).
    /// The code does not name the library; it is declared as K5DBReg.dll.
    /// </summary>
    public static class DBReg
    {
        /// <summary>
        /// Block calls take no client id: this registry is not tied to an open project.
        /// </summary>
        const string Dll = "K5DBReg.dll";

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetVersion();
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint FindBlock(string name);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint FindProfile(string name);
        /// <summary>
        /// Pass the same mask to GetNbBlock and GetBlocks, or the count and the array length
        /// disagree.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetNbBlock(uint mask);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetBlocks(uint mask, [Out] uint[] ids);
        /// <summary>
        /// The four ref values are filled by the server.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetBlockDesc(uint block, ref uint nature, ref uint kind, ref uint nbIn, ref uint nbOut);
        /// <summary>
        /// Returns a pointer to an ANSI string, like the other *Desc calls; copy it before use.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetBlockLibName(uint block);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetFBIcon(uint block);
    }

    /// <summary>
    /// Plain declarations of the native drawing settings (colours, fonts, styles) shared by the
    /// native editors. The code does not name the library; it is declared as K5GDI.dll.
    /// </summary>
    public static class GDI
    {
        /// <summary>
        /// Indexes select native entries; what each index stands for is defined on the native side.
        /// </summary>
        const string Dll = "K5GDI.dll";

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetStyle();
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetStyle(uint style);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetColor(int index);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetColor(int index, int color);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetFontSize(int index);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFontSize(int index, int size);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFontName(int index, string name);
    }

    /// <summary>
    /// Plain declarations of the native IEC compiler. The code does not name the library; it is
    /// declared as K5Cmp.dll.
    /// </summary>
    public static class Cmp
    {
        /// <summary>
        /// Every call takes the project's path, not a client or project id.
        /// </summary>
        const string Dll = "K5Cmp.dll";

        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint BuildDefault(string projectPath, IntPtr logWindow);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint NeedBuild(string projectPath, uint flags);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CleanProject(string projectPath);
    }
}
