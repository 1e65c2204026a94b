using System.Runtime.InteropServices;

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
    /// <summary>
    /// K5API Wrapper Class for W5EditRes.dll
    /// </summary>
    /// <remarks>
    /// W5EditRes is just the handling part of K5API. It provides a single
    /// exported function. Unfortunately it does not cover all version needed  
    /// by the PlugIn. The other functions are out of public DLLs, as the
    /// functions are implemented too lazy, and the .UI K5API expects other K5's
    /// to call it in the correct order.
    /// See the K5IniHelper for more details.
    /// <note>
    /// For using the W5Res API, change language via K5_ChangeLanguage before.
    /// </note>
    /// </remarks>
    internal class K5ResApi
    {
        /// <summary>
        /// Modifies the names of Predefined Menu items
        /// </summary>
        /// <param name="iID">the predefined resource Id</param>
        /// <param name="szTrans">the new menu item name</param>
        /// <remarks>
        /// <para>
        /// Sets strings from Dialogs or menues, this is the most annoying part of 
        /// localizing MAP or a K5 editor. The value of resource Id to be modified 
        /// using the W5Res_SetString function must be in the range 0 .. 70.
        /// Unfortunately there is a bug in K5API: IDs via 1 .. 19. So, if a menu
        /// item should be modified, that causes eventually suffixed to shortcut Keys
        /// (just to avoid naming in the string table), this will get lost during
        /// modifying.
        /// Another problem ist way more annoying, because unpredictable:
        /// Whenever ResourceId 20 gets modified, the resource listings for 
        /// Programs and Types for the Tool-LibraryElementsControlBindables in the
        /// Project window will be resettet to default
        /// </para>
        /// <para>
        /// Resource Ids you set immediately after use. Write a defines file, though
        /// SetString doesn't return any useful information.
        /// </para>
        /// <para>
        /// Don't forget to change the language identifier back to your default
        /// by using <i>ChangeLanguage</i> of K5IniHelper again to avoid trouble
        /// </para>
        /// </remarks>
        [DllImport("W5EditRes.dll", EntryPoint = "W5RES_SetString", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetString(uint iID, [MarshalAs(UnmanagedType.LPStr)]string szTrans);
    }
}
