/*
 * Builds and maintains a lazily expanded tree of Windows shell folders for a WPF tree view, rooted
 * at the desktop. Each node owns a PIDL relative to its parent and, on demand, builds its absolute
 * PIDL and its IShellFolder from the parent's; UpdateItem pulls names, attributes, path and icons
 * through those. A folder with content starts with one null placeholder child, which
 * EnumerateSubfolders replaces with real nodes once the node is expanded. Every node shares one
 * CommonProperties object holding the tree view, icon cache, skip list, wait cursor and a
 * ShellNotificationHelper that maps shell change events onto finding, re-enumerating, renaming,
 * removing or refreshing nodes. Navigation to a path or PIDL starts at the root and descends one
 * PIDL segment per dispatcher step, selecting and expanding each node on the way.
 */
namespace Jalvador.SharedLibrary.UI
{
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

    //--------------------------------------
    // ShellFolderInfo
    //--------------------------------------
    public class ShellFolderInfo : NotifyPropertyChangedBase
    {
        //--------------------------------------
        // UpdateType
        //--------------------------------------
        [Flags]
        private enum UpdateType : uint
        {
            /// <summary>
            /// Flags that choose which cached pieces UpdateItem refreshes; they combine with
            /// bitwise OR, and All sets every bit so each test inside UpdateItem passes.
            /// </summary>
            Icons = 0x00000001,
            Names = 0x00000002,
            Path = 0x00000004,
            Attributes = 0x00000008,
            All = 0xFFFFFFFF,
        }

        //--------------------------------------
        // IShellIconsCache
        //--------------------------------------
        public interface IShellIconsCache
        {
            /// <summary>
            /// Returns the small icon for the node, the open-folder variant when open is true; the
            /// shown implementation can return null when no icon handle could be obtained.
            /// </summary>
            BitmapSource GetIcon(ShellFolderInfo sf, bool open);
        }

        //--------------------------------------
        // ShellIconsCache
        //--------------------------------------
        public class ShellIconsCache : IShellIconsCache
        {
            /// <summary>
            /// Base request: a small icon handle plus the system image list index with its overlay
            /// index, with the first argument treated as a PIDL instead of a path.
            /// </summary>
            private const ShellAPI.SHGFI _uFlagsBase = ShellAPI.SHGFI.ICON | ShellAPI.SHGFI.OVERLAYINDEX | ShellAPI.SHGFI.PIDL | ShellAPI.SHGFI.SMALLICON | ShellAPI.SHGFI.SYSICONINDEX;
            /// <summary>
            /// Two-level cache: the outer key is the image list handle SHGetFileInfo returns, the
            /// inner key is the raw iIcon value including its overlay bits, so one icon with
            /// different overlays gets separate entries. Entries are never removed.
            /// </summary>
            protected Dictionary<IntPtr, Dictionary<int, BitmapSource>> _cache = new Dictionary<IntPtr, Dictionary<int, BitmapSource>>();

            public virtual BitmapSource GetIcon(ShellFolderInfo sf, bool open)
            {
                // FullPIDL builds and caches the absolute PIDL on first read, so this call may
                // allocate it.
                IntPtr pidl = sf.FullPIDL;
                
                // retrieve info about icon
                ShellAPI.SHFILEINFO fileInfo;
                ShellAPI.SHGFI uFlags = _uFlagsBase;
                if (open)
                    uFlags |= ShellAPI.SHGFI.OPENICON;
          
                // With SYSICONINDEX the return value is the system image list handle, and fileInfo
                // receives both an icon handle the caller owns and the iIcon index.
                IntPtr hImgLst = ShellAPI.SHGetFileInfo(pidl, 0, out fileInfo, ShellAPI.cbFileInfo, uFlags);

                // 1st level cache
                if (!_cache.Keys.Contains(hImgLst))
                {
                    // First icon seen from this image list gets an empty inner dictionary.
                    _cache[hImgLst] = new Dictionary<int, BitmapSource>();
                }

                // 2nd level cache
                Dictionary<int, BitmapSource> cacheItem = _cache[hImgLst];

                // bitmap source retrieved from cache or freshly created
                BitmapSource bitmapSource = null;

                // is icon in cache
                if (cacheItem.Keys.Contains(fileInfo.iIcon))
                {
                    // Cache hit: the frozen bitmap is reused, but the fresh hIcon from
                    // SHGetFileInfo is still destroyed below.
                    bitmapSource = cacheItem[fileInfo.iIcon];
                }
                else
                {                                
                    // overlay of SHGFI enumeration contains the backup to SHChangeNotify implementation because of following system bug:
                    // Even if the icon overlays are changed in the registry, a restart is necessary for the changes to take effect.
                    int iOverlayIndex = (fileInfo.iIcon >> 24 & 0xf) << 8;
                    // The overlay index sits in bits 24 to 27 of iIcon, and shifting it left by 8
                    // puts it where the image list draw flags expect an overlay. Example: iIcon
                    // 0x02000015 gives overlay 2, a flag value of 0x200 and image index 0x15. Only
                    // with no overlay and a valid handle is the shell's own icon converted
                    // directly.
                    if ((fileInfo.hIcon != IntPtr.Zero) && (iOverlayIndex == 0))
                    {
                        // use the standard icon
                        bitmapSource = cacheItem[fileInfo.iIcon] = CreateBitmapSourceFromHICON(fileInfo.hIcon);
                    }
                    else
                    {
                        // retrieve the icon directly from the system image list (using different overlay)
                        IntPtr hIcon = ShellAPI.ImageList_GetIcon(hImgLst, fileInfo.iIcon & 0x00FFFFFF, (ShellAPI.ILD)iOverlayIndex);
                        // ImageList_GetIcon returns a new handle owned here, destroyed right after
                        // conversion; if it is zero, nothing is cached and null is returned.
                        if (hIcon != IntPtr.Zero)
                        {
                            bitmapSource = cacheItem[fileInfo.iIcon] = CreateBitmapSourceFromHICON(hIcon);
                            ShellAPI.DestroyIcon(hIcon);
                        }
                    }
                }
                
                // destroy icon instance
                if (fileInfo.hIcon != IntPtr.Zero)
                {
                    // The handle from SHGetFileInfo is released on every path, including cache
                    // hits, since the bitmap keeps no reference to it.
                    ShellAPI.DestroyIcon(fileInfo.hIcon);
                }
                
                // Item icon retrieved
                return bitmapSource;
            }

            /// <summary>
            /// Converts an icon handle into a WPF bitmap; it does not destroy the handle, which
            /// stays with the caller.
            /// </summary>
            public static BitmapSource CreateBitmapSourceFromHICON(IntPtr hIcon)
            {
                BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                if (bitmapSource == null)
                    return null;

                // Freezing makes the bitmap immutable, which lets one cached instance be shared by
                // every node and read from threads other than the one that created it.
                bitmapSource.Freeze();

                return bitmapSource;
            }
        }

        //--------------------------------------
        // ShellNotificationHelper
        //--------------------------------------
        private class ShellNotificationHelper
        {
            /// <summary>
            /// Private window message the shell posts for each change notification; MsgHook reacts
            /// only to this id.
            /// </summary>
            private const int _messageID = (int)ShellAPI.WM.USER + 1;
            private ShellFolderInfo _root;
            /// <summary>
            /// Registration id from SHChangeNotifyRegister; zero means nothing is registered and
            /// Release skips deregistering.
            /// </summary>
            private uint _handleID;

            HwndSource _hwndSource;
            /// <summary>
            /// Handle of the window hosting the tree, or zero while no window source is attached;
            /// passed as owner window to shell calls.
            /// </summary>
            public IntPtr HwndOwner { get { return _hwndSource == null ? IntPtr.Zero : _hwndSource.Handle; } }

            /// <summary>
            /// Registration follows the tree view's presence in a window through Loaded and
            /// Unloaded; when the view is already loaded, Loaded will not fire again, so
            /// registration happens right away.
            /// </summary>
            public ShellNotificationHelper(ShellFolderInfo root, FrameworkElement fe)
            {
                _root = root;
                fe.Loaded += (o, e) => { Initialize(fe); };
                fe.Unloaded += (o, e) => { Release(); };

                if (fe.IsLoaded)
                {
                    Initialize(fe);
                }
            }

            /// <summary>
            /// Finalizer ends any registration still active when the helper is collected.
            /// </summary>
            ~ShellNotificationHelper()
            {
                Release();
            }

            private void Initialize(FrameworkElement fe)
            {
                // Releasing first keeps repeated Loaded events from stacking hooks or
                // registrations.
                Release();
                Window window = Window.GetWindow(fe);
                WindowInteropHelper helper = new WindowInteropHelper(window);
                _hwndSource = HwndSource.FromHwnd(helper.Handle);

                // Without an HwndSource nothing is hooked or registered, and HwndOwner stays zero.
                if (_hwndSource != null)
                {
                    _hwndSource.AddHook(new HwndSourceHook(MsgHook));
                    // Registers the root's absolute PIDL with the recursive flag set, for all
                    // events, delivered as _messageID to the window that MsgHook is attached to.
                    _handleID = ShellAPI.SHChangeNotifyRegister(helper.Handle,
                                                                ShellAPI.SHCNRF.InterruptLevel | ShellAPI.SHCNRF.ShellLevel,
                                                                ShellAPI.SHCNE.ALLEVENTS | ShellAPI.SHCNE.INTERRUPT,
                                                                (uint)_messageID,
                                                                1,
                                                                new ShellAPI.SHChangeNotifyEntry[] { new ShellAPI.SHChangeNotifyEntry(_root.FullPIDL, true) });
                }
            }

            private void Release()
            {
                if (_hwndSource != null)
                {
                    // A new delegate over the same method and instance compares equal to the one
                    // added in Initialize, so RemoveHook finds it.
                    _hwndSource.RemoveHook(new HwndSourceHook(MsgHook));
                    _hwndSource = null;

                    if (_handleID > 0)
                    {
                        ShellAPI.SHChangeNotifyDeregister(_handleID);
                        _handleID = 0;
                    }
                }
            }

            /// <summary>
            /// Window hook: for the notify message, wParam points to a structure with two PIDLs and
            /// lParam holds the event code. It always returns zero and never sets handled, so other
            /// hooks still see every message.
            /// </summary>
            private IntPtr MsgHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                if (msg == _messageID)
                {
                    // get notification info
                    ShellAPI.SHNOTIFYSTRUCT notificationInfo = (ShellAPI.SHNOTIFYSTRUCT)Marshal.PtrToStructure(wParam, typeof(ShellAPI.SHNOTIFYSTRUCT));
                    // Both PIDLs are handed to PIDL.Dump before the event is dispatched.
                    PIDL.Dump(notificationInfo.dwItem1);
                    PIDL.Dump(notificationInfo.dwItem2);

                    // The pointer is narrowed to a 32-bit int first and then reinterpreted as
                    // unsigned so it matches the enum's values.
                    switch ((ShellAPI.SHCNE)(uint)(int)lParam)
                    {
                        // something else has changed
                        case ShellAPI.SHCNE.ASSOCCHANGED:
                            // Association changes need no tree update here.
                            break;
                        
                        // new child or item created
                        case ShellAPI.SHCNE.CREATE:
                        case ShellAPI.SHCNE.MKDIR:
                        case ShellAPI.SHCNE.DRIVEADD:
                        case ShellAPI.SHCNE.DRIVEADDGUI:
                        {
                            // For a created item the parent is its absolute PIDL minus the last
                            // segment; FindSubFolder only resolves parents whose ancestors are all
                            // enumerated, so items in unopened branches are ignored.
                            if (!PIDL.IsNullOrEmpty(notificationInfo.dwItem1))
                            {
                                // create PIDL for created item
                                IntPtr pidlFull = notificationInfo.dwItem1;

                                // remove last item
                                IntPtr pidlLast = PIDL.ILFindLastID(pidlFull);
                                // A clone is trimmed because ILRemoveLastID edits in place and
                                // dwItem1 belongs to the notification.
                                IntPtr pidlParent = PIDL.ILClone(pidlFull);
                                PIDL.ILRemoveLastID(pidlParent);

                                // search parent shell folder info
                                ShellFolderInfo sfiParent = _root.FindSubFolder(pidlParent);
                                // A parent not present in the tree needs no update.
                                if (sfiParent != null)
                                {
                                    //
                                    // Caution: create event can be called before the created item 
                                    // is accessible (and thus exists from the point of view of TreeView). 
                                    //

                                    if (sfiParent._isEnumerated)
                                    {
                                        // An enumerated parent is re-enumerated only when no
                                        // existing child matches, so repeated create events for
                                        // one item do not rebuild the list each time.
                                        if (!sfiParent.ContainsChild(pidlFull))
                                        {
                                            //
                                            // Update of parent folder is necessary
                                            //
                                            sfiParent.EnumerateSubfolders();
                                        }
                                    }
                                    else
                                    {
                                        // An unenumerated parent returns to its stub state, so its
                                        // next expansion enumerates fresh and the expander
                                        // reflects its current attributes; this also collapses it.
                                        sfiParent.ResetSubfolders();
                                    }
                                }

                                // Only the clone is freed; pidlFull and pidlLast point into
                                // notification memory.
                                PIDL.ILFree(pidlParent);
                            }
                            break;
                        }

                        // item renamed
                        case ShellAPI.SHCNE.RENAMEITEM:
                        case ShellAPI.SHCNE.RENAMEFOLDER:
                        {
                            // Both PIDLs are required: the first locates the node under its old
                            // name, the second carries the new one.
                            if (notificationInfo.dwItem1 != IntPtr.Zero && notificationInfo.dwItem2 != IntPtr.Zero)
                            {
                                ShellFolderInfo item = _root.FindSubFolder(notificationInfo.dwItem1);
                                // The last segment of the new absolute PIDL becomes the node's new
                                // relative PIDL through SetPIDL, which then refreshes paths, names
                                // and icons.
                                if (item != null)
                                {
                                    // find name of renamed item
                                    IntPtr pidlChild = PIDL.ILFindLastID(notificationInfo.dwItem2);

                                    // set new name
                                    item.SetPIDL(pidlChild);
                                }
                            }
                            break;
                        }

                        // item deleted
                        case ShellAPI.SHCNE.DELETE:
                        case ShellAPI.SHCNE.RMDIR:
                        case ShellAPI.SHCNE.DRIVEREMOVED:
                        {
                            // Deletion uses the same parent lookup as creation.
                            if (!PIDL.IsNullOrEmpty(notificationInfo.dwItem1))
                            {
                                // create PIDL for deleted item
                                IntPtr pidlFull = notificationInfo.dwItem1;
                                IntPtr pidlLast = PIDL.ILFindLastID(pidlFull);
                                IntPtr pidlParent = PIDL.ILClone(pidlFull);
                                PIDL.ILRemoveLastID(pidlParent);

                                // search parent shell folder info
                                ShellFolderInfo sfiParent = _root.FindSubFolder(pidlParent);
                                if (sfiParent != null)
                                {
                                    // In an enumerated parent the matching child is removed, and
                                    // RemoveChild then selects the previous sibling; comparison
                                    // uses the last segment, which is relative to that parent.
                                    if (sfiParent._isEnumerated)
                                    {
                                        // enumerated, remove child
                                        if (sfiParent.ContainsChild(pidlLast))
                                        {
                                            sfiParent.RemoveChild(pidlLast);
                                        }

                                    }
                                    else
                                    {
                                        //
                                        // No necessary to update not enumerated subitem
                                        // 
                                        sfiParent.ResetSubfolders();
                                    }
                                }

                                // Frees the trimmed clone; the notification's PIDLs are left
                                // alone.
                                PIDL.ILFree(pidlParent);
                            }
                            break;
                        }

                        // update folder or item
                        case ShellAPI.SHCNE.UPDATEDIR:
                        case ShellAPI.SHCNE.UPDATEITEM:
                        {
                            // Update events refresh a node found in the tree; the work is queued
                            // at input priority so the notification handler returns at once.
                            if (notificationInfo.dwItem1 != IntPtr.Zero)
                            {
                                ShellFolderInfo item = _root.FindSubFolder(notificationInfo.dwItem1);
                                if (item != null)
                                {
                                    // update UI items according to PIDL (postpone to avoid delays in explorer)
                                    item._common.Postpone(DispatcherPriority.Input, () => 
                                    { 
                                        // The root refreshes every expanded descendant; other
                                        // nodes are re-enumerated if already enumerated or reset
                                        // to a stub otherwise. Afterwards names, attributes, path
                                        // and icons of this node alone are reread.
                                        if (item == _root)
                                        {
                                            // top folder has to be updated recursively
                                            item.RefreshSubfoldersRecursive();
                                        }
                                        else
                                        {
                                            // update folders
                                            if (item._isEnumerated)
                                            {
                                                // enumerated => enumerate subfolders
                                                item.EnumerateSubfolders();
                                            }
                                            else
                                            {
                                                // not enumerated => initiate expanding only
                                                item.ResetSubfolders();
                                            }
                                        }

                                        // update items
                                        item.UpdateItem(UpdateType.All);
                                    }
                                    );
                                }
                            }
                            break;
                        }

                        // item attributes changed
                        case ShellAPI.SHCNE.ATTRIBUTES:
                        {
                            // Attribute changes reread only the SFGAO flags, which decide the
                            // placeholder child on the next reset.
                            if (notificationInfo.dwItem1 != IntPtr.Zero)
                            {
                                ShellFolderInfo item = _root.FindSubFolder(notificationInfo.dwItem1);
                                if (item != null)
                                {
                                    // update item attributes
                                    item.UpdateItem(UpdateType.Attributes);
                                }
                            }
                            break;
                        }
                        
                        // changes to some CD
                        case ShellAPI.SHCNE.MEDIAINSERTED:
                        case ShellAPI.SHCNE.MEDIAREMOVED:
                        {
                            // Media insertion or removal changes the drive's icon and invalidates
                            // everything enumerated under it.
                            if (notificationInfo.dwItem1 != IntPtr.Zero)
                            {
                                ShellFolderInfo item = _root.FindSubFolder(notificationInfo.dwItem1);
                                if (item != null)
                                {
                                    // update item icon and folders
                                    item.UpdateItem(UpdateType.Icons);
                                    // Resetting drops all child nodes and collapses the drive so
                                    // contents are enumerated again on the next expansion.
                                    item.ResetSubfolders();
                                }
                            }
                            break;
                        }

                        // Sharing changes and image changes affect only icons; UpdateItem clears
                        // the cached images and raises change notifications so bindings fetch them
                        // again.
                        case ShellAPI.SHCNE.NETSHARE:
                        case ShellAPI.SHCNE.NETUNSHARE:
                        case ShellAPI.SHCNE.UPDATEIMAGE:
                        {
                            // notify icons change
                            if (notificationInfo.dwItem1 != IntPtr.Zero)
                            {
                                ShellFolderInfo item = _root.FindSubFolder(notificationInfo.dwItem1);
                                if (item != null)
                                {
                                    // update item icons
                                    item.UpdateItem(UpdateType.Icons);
                                }
                            }
                            break;
                        }
                    }
                }

                // Every message, handled or not, returns zero.
                return IntPtr.Zero;
            }
        }


        //--------------------------------------
        // CommonProperties
        //--------------------------------------
        private class CommonProperties
        {
            /// <summary>
            /// Absolute PIDLs of special folders hidden at every level of the tree; each comes from
            /// SHGetFolderLocation and is kept for the life of this object.
            /// </summary>
            private List<IntPtr> _pidlsToSkip = new List<IntPtr>();
            public IEnumerable<IntPtr> PIDLsToSkip { get { return _pidlsToSkip; } }
            /// <summary>
            /// One instance per tree, reached from every node through _common.
            /// </summary>
            public ShellNotificationHelper UIHelper { get; private set; }
            public IShellIconsCache IconsCache { get; private set; }
            public ShellFolderInfo Root { get; private set; }
            public CursorHelper WaitCursor { get; private set; }
            public ShellFolderTreeView TreeView { get; private set; }

            /// <summary>
            /// Created by the root constructor; a ShellIconsCache is used when no icon cache is
            /// supplied.
            /// </summary>
            public CommonProperties(ShellFolderTreeView treeView, ShellFolderInfo root, IShellIconsCache iconsCache, params ShellAPI.CSIDL[] csidlsToSkip)
            {
                TreeView = treeView;
                Root = root;
                IconsCache = iconsCache ?? new ShellIconsCache();
                UIHelper = new ShellNotificationHelper(root, treeView);
                // Wait cursor shown over the tree view during longer enumeration and navigation.
                WaitCursor = new CursorHelper(treeView, Cursors.Wait, false);
                foreach (ShellAPI.CSIDL csidl in csidlsToSkip)
                {
                    AddSpecialFolderToSkipList(csidl);
                }
            }

            public void AddSpecialFolderToSkipList(ShellAPI.CSIDL csidl)
            {
                IntPtr pidl;

                int hr = ShellAPI.SHGetFolderLocation(IntPtr.Zero, csidl, IntPtr.Zero, 0, out pidl);
                // Only successful, non-null results are kept; Contains compares pointer values,
                // not PIDL contents.
                if (hr == 0 && pidl != IntPtr.Zero && !_pidlsToSkip.Contains(pidl))
                    _pidlsToSkip.Add(pidl);
            }

            /// <summary>
            /// Queues work asynchronously on the tree view's dispatcher; priority orders the queue,
            /// so Input work runs before Normal and Background work already waiting.
            /// </summary>
            public void Postpone(DispatcherPriority dispatcherPriority, Action action)
            {
                TreeView.Dispatcher.BeginInvoke(dispatcherPriority, action);
            }

            /// <summary>
            /// Overloads pass arguments through BeginInvoke instead of capturing them, used for the
            /// recursive navigation steps.
            /// </summary>
            public void Postpone<T>(DispatcherPriority dispatcherPriority, Action<T> action, T t)
            {
                TreeView.Dispatcher.BeginInvoke(dispatcherPriority, action, t);
            }

            public void Postpone<T1, T2>(DispatcherPriority dispatcherPriority, Action<T1, T2> action, T1 t1, T2 t2)
            {
                TreeView.Dispatcher.BeginInvoke(dispatcherPriority, action, t1, t2);
            }
        };

        /// <summary>
        /// Owned by this node: freed in the finalizer and replaced in SetPIDL. For the root it is
        /// the desktop PIDL.
        /// </summary>
        private IntPtr _childPIDL = IntPtr.Zero; // item relative PIDL
        /// <summary>
        /// Built lazily by FullPIDL and freed by ResetFullPIDL.
        /// </summary>
        private IntPtr _fullPIDL = IntPtr.Zero; // item absolute PIDL
        private CommonProperties _common;
        /// <summary>
        /// One-element array reused by GetAttributes for GetAttributesOf; each call overwrites it.
        /// </summary>
        private IntPtr[] _arrPIDL = new IntPtr[1];
        /// <summary>
        /// The root receives the desktop folder in its constructor; other nodes bind through
        /// InitShellFolder on first use.
        /// </summary>
        private IShellFolder _shellFolder; // null or ShellFolder for this item
        /// <summary>
        /// For the root InitShellFolder does nothing, so the root depends on the value set in its
        /// constructor.
        /// </summary>
        private IShellFolder ShellFolder { get { if (_shellFolder == null) InitShellFolder(); return _shellFolder; } }
        /// <summary>
        /// The root clones its own PIDL; a child combines its parent's full PIDL with its own,
        /// which recurses up to the root. The result stays cached until ResetFullPIDL.
        /// </summary>
        public IntPtr FullPIDL { get { if (_fullPIDL == IntPtr.Zero) _fullPIDL = Parent == null ? PIDL.ILClone(_childPIDL) : PIDL.ILCombine(Parent.FullPIDL, _childPIDL); return _fullPIDL; } }

        // hierarchy & enumeration
        public ShellFolderInfo Parent { get; private set; }
        /// <summary>
        /// May hold one null entry meaning the folder has contents but is not enumerated yet, which
        /// gives the tree view an expander to show.
        /// </summary>
        private ObservableCollectionEx<ShellFolderInfo> _children = new ObservableCollectionEx<ShellFolderInfo>();
        public IEnumerable<ShellFolderInfo> Children { get { return _children; } }
        /// <summary>
        /// SFGAO flags read in UpdateItem; any CONTENTSMASK bit makes ResetSubfolders add the
        /// placeholder child.
        /// </summary>
        public ShellAPI.SFGAO Attributes { get; private set; }

        // check for some rights 
        public bool CheckForRight(FileSystemRights right)
        {
            // An empty or whitespace path, as for a folder without a file system location, counts
            // as having the right.
            string folderPath = this.Path;

            try
            {
                if (string.IsNullOrWhiteSpace(folderPath))
                    return true;

                // check for existence of folder
                if (!Directory.Exists(folderPath))
                    return false;

                // check for effective permissions on folder
                DirectorySecurity directorySecurity = Directory.GetAccessControl(folderPath);
                if (directorySecurity == null)
                    return false;

                // Explicit and inherited rules with identities as SIDs, so each can be tested
                // against the current principal's groups.
                var rules = directorySecurity.GetAccessRules(true, true, typeof(SecurityIdentifier)).OfType<FileSystemAccessRule>();

                // A current principal that is not a WindowsPrincipal makes the cast throw, which
                // the catch turns into false.
                WindowsPrincipal principal = (WindowsPrincipal)Thread.CurrentPrincipal;
                // Keeps rules whose SID is the user or a group the user belongs to.
                var rulesForUser = rules.Where(r => principal.IsInRole(r.IdentityReference as SecurityIdentifier));

                // accessible if no denial touches the requested right
                // and some of allow guarantee this call
                return rulesForUser.All(r => r.AccessControlType != AccessControlType.Deny || (r.FileSystemRights & right) == 0)
                    && rulesForUser.Any(r => r.AccessControlType == AccessControlType.Allow && (r.FileSystemRights & right) == right);
            }
            catch (System.Exception)
            {
                // bury
            }

            // Missing folders, unreadable ACLs and any exception all give false.
            return false;
        }

        //--------------------------------------
        // IsRenaming 
        //--------------------------------------
        private bool _isRenaming;
        /// <summary>
        /// Set true to start an edit session; the EditName setter ends it.
        /// </summary>
        public bool IsRenaming
        {
            get { return _isRenaming; }

            set
            {
                if (_isRenaming != value)
                {
                    _isRenaming = value;
                    NotifyPropertyChanged("IsRenaming");
                }
            }
        }

        //--------------------------------------
        // IsRenamingCancelled 
        //--------------------------------------
        public bool IsRenamingCancelled { get; set; }


        // UI props
        private bool _isSelected;
        public bool IsSelected 
        {
            get { return _isSelected; }
            // Raises a change only when the value really changes.
            set { if (_isSelected != value) { _isSelected = value; NotifyPropertyChanged("IsSelected"); } }
        }

        private bool _isExpanded;
        /// <summary>
        /// Expanding removes the placeholder at once and queues enumeration at background priority,
        /// so the expansion is drawn before the shell is queried. Collapsing leaves the children as
        /// they are.
        /// </summary>
        public bool IsExpanded 
        {
            get { return _isExpanded; }
            set 
            { 
                if (_isExpanded != value) 
                { 
                    _isExpanded = value; 
                    NotifyPropertyChanged("IsExpanded");

                    if (value)
                    {
                        _children.Remove(null);
                        _common.Postpone(DispatcherPriority.Background, () => { this.EnumerateSubfolders(); });
                    }
                } 
            }
        }

        /// <summary>
        /// Container set from the UI side; while null, EnsureVisible and Rename do nothing.
        /// </summary>
        public ShellFolderTreeViewItem View { get; set; }

        /// <summary>
        /// Mark used by EnumerateSubfolders to tell children still reported by the shell from stale
        /// ones.
        /// </summary>
        bool _keepAfterEnumeration;
        /// <summary>
        /// True after a successful enumeration, cleared by ResetSubfolders. FindSubFolder,
        /// recursive updates and invalidation descend only through enumerated nodes.
        /// </summary>
        bool _isEnumerated;
        private string _displayName;
        public string DisplayName 
        {
            get { return _displayName; }
            set { if (_displayName != value) { _displayName = value; NotifyPropertyChanged("DisplayName"); } }
        }

        //--------------------------------------
        // EditName 
        //--------------------------------------
        private string _editName;
        /// <summary>
        /// Besides holding the name shown for editing, assigning a new value while IsRenaming is
        /// true performs the rename.
        /// </summary>
        public string EditName 
        { 
            get 
            { 
                return _editName; 
            }

            set 
            { 
                if (_editName != value) 
                {
                    // Kept so a cancelled or failed rename can put the old text back.
                    var oldValue = _editName;

                    _editName = value; 
                    NotifyPropertyChanged("EditName");

                    // While renaming, the new text goes to the parent folder's SetNameOf.
                    // UpdateItem assigns this property while IsRenaming is false, so reading names
                    // never renames anything.
                    if (IsRenaming)
                    {
                        if (IsRenamingCancelled)
                        {
                            // The restore is queued, so it runs after IsRenaming has been cleared
                            // below and does not start another rename.
                            _common.Postpone(DispatcherPriority.Input, () => { this.EditName = oldValue; });
                        }
                        else if (Parent.ShellFolder.SetNameOf(_common.UIHelper.HwndOwner, _childPIDL, value, ShellAPI.SHGNO.FOREDITING, out IntPtr newChildPidlOut) != (int)ShellAPI.HResult.S_OK)
                        {
                            // A failed rename restores the old text the same way.
                            _common.Postpone(DispatcherPriority.Input, () => { this.EditName = oldValue; });
                        }
                    }
                } 

                // Runs even when the value is unchanged, so committing the same text still ends
                // the edit.
                IsRenamingCancelled = false;
                IsRenaming = false; // finish renaming 
            }
        }

        private string _typeName;
        public string TypeName 
        {
            get { return _typeName; }
            set { if (_typeName != value) { _typeName = value; NotifyPropertyChanged("TypeName"); } }
        }
      
        private string _path;
        public string Path 
        {
            get { return _path; }
            set { if (_path != value) { _path = value; NotifyPropertyChanged("Path"); } }
        }

        private ImageSource _image;
        /// <summary>
        /// Fetched from the icon cache on first read; UpdateItem with Icons clears it so the next
        /// read fetches it again.
        /// </summary>
        public ImageSource Image { get { if (_image == null) { _image = _common.IconsCache.GetIcon(this, false); } return _image; } }

        private ImageSource _imageSelected;
        /// <summary>
        /// The open-folder variant of the icon, cached the same way.
        /// </summary>
        public ImageSource ImageSelected { get { if (_imageSelected == null) { _imageSelected = _common.IconsCache.GetIcon(this, true); } return _imageSelected; } }
        
        //--------------------------------------
        // ShellFolderInfo 
        //--------------------------------------
        public ShellFolderInfo(ShellFolderTreeView treeView, IShellIconsCache iconsCache, params ShellAPI.CSIDL[] csidlsToSkip)
        {
            // Root node: the shared state is built before CommonInit, because UpdateItem and
            // ResetSubfolders use _common.
            Parent = null;
            _common = new CommonProperties(treeView, this, iconsCache, csidlsToSkip);

            // root folder (DeskTop, MyComputer)
            IntPtr desktopPIDL;
            // The desktop PIDL becomes the root's relative PIDL; failure throws.
            int res = ShellAPI.SHGetFolderLocation(IntPtr.Zero, ShellAPI.CSIDL.DESKTOP, IntPtr.Zero, 0, out desktopPIDL);
            if (res < 0 || desktopPIDL == IntPtr.Zero)
                throw new ApplicationException(Localizable.StrFailedToGetDesktopsFullPIDL);

            // The root's IShellFolder is the desktop folder itself, as there is no parent to bind
            // from.
            res = ShellAPI.SHGetDesktopFolder(out _shellFolder);
            if (res < 0 || _shellFolder == null)
                throw new ApplicationException(Localizable.StrFailedToGetDesktopsIShellFolder);

            // Reads the root's names, attributes, path and icons and sets up its placeholder.
            CommonInit(desktopPIDL);
        }

        // child
        private ShellFolderInfo(ShellFolderInfo parent, IntPtr childPIDL)
        {
            // Child node: shares the parent's _common and takes ownership of childPIDL.
            Parent = parent;
            _common = parent._common;
            // The order inside CommonInit matters: attributes must be read before ResetSubfolders
            // decides on a placeholder.
            CommonInit(childPIDL);

            // Appended at the end; the PutMeAtRightPlace call queued inside CommonInit runs later
            // and moves the node to its sorted position.
            Parent._children.Add(this);
        }

        private void CommonInit(IntPtr childPIDL)
        {
            _childPIDL = childPIDL;
            // Not recursive: a new node has no enumerated children yet.
            UpdateItem(UpdateType.All, false);
            ResetSubfolders();
        }

        /// <summary>
        /// Frees the owned relative PIDL and the cached full PIDL and releases the COM folder.
        /// </summary>
        ~ShellFolderInfo()
        {
            PIDL.ILFree(_childPIDL);
            ResetFullPIDL();
            ResetShellFolder();
        }

        private void InitShellFolder()
        {
            // Only non-root nodes with a PIDL bind, through the parent's ShellFolder, which may
            // bind lazily in turn up the chain. Failure throws.
            if (Parent != null && !PIDL.IsNullOrEmpty(_childPIDL))
            {
                IntPtr iShellFolderPtr;
                int res = Parent.ShellFolder.BindToObject(_childPIDL, IntPtr.Zero, ref ShellAPI.IID_IShellFolder, out iShellFolderPtr);
                if (res != (int)ShellAPI.HResult.S_OK || iShellFolderPtr == IntPtr.Zero)
                    throw new ApplicationException(Localizable.StrFailedToBindToIShellFolderInterface);

                // Wraps the raw pointer in a typed COM wrapper; the raw reference from
                // BindToObject is released because the wrapper holds its own.
                IShellFolder shellFolder = Marshal.GetTypedObjectForIUnknown(iShellFolderPtr, typeof(IShellFolder)) as IShellFolder;
                Marshal.Release(iShellFolderPtr);
                if (shellFolder == null)
                    throw new ApplicationException(Localizable.StrFailedToGetIShellFolderInterface);

                _shellFolder = shellFolder;
            }
        }

        /// <summary>
        /// Names and Attributes come from the parent's IShellFolder for children, or from
        /// SHGetFileInfo for the root; Path comes from SHGetPathFromIDList and Icons clears the
        /// cached images. With bRecursive the same update runs on enumerated descendants.
        /// </summary>
        private void UpdateItem(UpdateType type, bool bRecursive = false)
        {
            bool bNames = ((type & UpdateType.Names) != 0);
            bool bAttribs = ((type & UpdateType.Attributes) != 0);
            if (bNames || bAttribs)
            {
                // The attributes to query; they go in as the mask and come back as the result.
                ShellAPI.SFGAO attribs = ShellAPI.SFGAO.CANDELETE | ShellAPI.SFGAO.CANRENAME | ShellAPI.SFGAO.CONTENTSMASK | ShellAPI.SFGAO.READONLY;

                if (Parent != null)
                {
                    if (bNames)
                    {
                        ShellAPI.STRRET name;
                        // The normal display name; an empty or failed result leaves DisplayName as
                        // it was. After both names are read, re-sorting in the parent is queued,
                        // since a new name can change the position.
                        if (Parent.ShellFolder.GetDisplayNameOf(_childPIDL, ShellAPI.SHGNO.NORMAL, out name) == (int)ShellAPI.HResult.S_OK)
                        {
                            string szName;
                            if (ShellAPI.StrRetToStr(ref name, _childPIDL, out szName) == (int)ShellAPI.HResult.S_OK)
                            {
                                if (!string.IsNullOrEmpty(szName))
                                {
                                    DisplayName = szName;
                                }
                            }
                        }

                        ShellAPI.STRRET editName;
                        string szEditName;
                        // The editing name falls back to DisplayName when it cannot be read or is
                        // empty. TypeName is set only on the root branch below.
                        if (Parent.ShellFolder.GetDisplayNameOf(_childPIDL, ShellAPI.SHGNO.FOREDITING, out editName) == (int)ShellAPI.HResult.S_OK &&
                            ShellAPI.StrRetToStr(ref editName, _childPIDL, out szEditName) == (int)ShellAPI.HResult.S_OK &&
                            !string.IsNullOrEmpty(szEditName))
                        {
                            EditName = szEditName;
                        }
                        else
                        {
                            EditName = DisplayName;
                        }

                        // put me to right place
                        _common.Postpone(DispatcherPriority.Normal, PutMeAtRightPlace);
                    }
                    if (bAttribs)
                    {
                        // get new attribs
                        ShellAPI.SFGAO newAttribs = attribs;
                        // On failure Attributes keeps its previous value.
                        if (Parent.GetAttributes(_childPIDL, ref newAttribs))
                            Attributes = newAttribs;
                    }
                }
                else
                {
                    // take it from SHGetFileInfo
                    ShellAPI.SHFILEINFO info = new ShellAPI.SHFILEINFO();
                    // With ATTR_SPECIFIED the incoming dwAttributes is the mask of attributes to
                    // query.
                    info.dwAttributes = attribs;

                    ShellAPI.SHGFI flags = ShellAPI.SHGFI.PIDL;
                    if (bNames)
                    {
                        flags |= ShellAPI.SHGFI.DISPLAYNAME | ShellAPI.SHGFI.TYPENAME;
                    }

                    if (bAttribs)
                    {
                        flags |= ShellAPI.SHGFI.ATTR_SPECIFIED | ShellAPI.SHGFI.ATTRIBUTES;
                    }

                    IntPtr hImgLst = ShellAPI.SHGetFileInfo(FullPIDL, 0, out info, ShellAPI.cbFileInfo, flags);
                    // A zero result means SHGetFileInfo failed, and the root cannot be described,
                    // so it throws.
                    if (hImgLst == IntPtr.Zero)
                        throw new ApplicationException(Localizable.StrFailedToGetFolderInfo);
                    if (bNames)
                    {
                        DisplayName = info.szDisplayName;
                        TypeName = info.szTypeName;
                    }
                    if (bAttribs)
                    {
                        Attributes = info.dwAttributes;
                    }
                }
            }

            if ((type & UpdateType.Path) != 0)
            {
                // MAX_PATH is the buffer size SHGetPathFromIDList expects.
                StringBuilder pathBuilder = new StringBuilder(ShellAPI.MAX_PATH);
                // Fails for folders with no file system location, leaving Path unchanged, which is
                // null on a node never given one.
                if (ShellAPI.SHGetPathFromIDList(FullPIDL, pathBuilder))
                {
                    Path = pathBuilder.ToString();
                }
            }

            if ((type & UpdateType.Icons) != 0)
            {
                // Each image cache is cleared and announced, so bound views read the getters again
                // and fetch fresh icons.
                _image = null;
                NotifyPropertyChanged("Image");
                _imageSelected = null;
                NotifyPropertyChanged("ImageSelected");
            }

            // Recursion covers enumerated nodes only; the null check skips any placeholder.
            if (bRecursive && _isEnumerated)
            {
                foreach (var child in Children)
                {
                    if (child != null)
                    {
                        child.UpdateItem(type, bRecursive);
                    }
                }
            }
        }

        /// <summary>
        /// Used after a rename: the old PIDL is freed and replaced by the parent folder's real PIDL
        /// for the new item. Every descendant's cached full PIDL and folder embed this segment, so
        /// they are invalidated before paths are reread down the subtree; names and icons are
        /// reread for this node only.
        /// </summary>
        public void SetPIDL(IntPtr pidlChild)
        {
            if (Parent != null && !PIDL.IsNullOrEmpty(pidlChild))
            {
                // store new PIDL
                PIDL.ILFree(_childPIDL);
                ShellAPI.SHGetRealIDL(Parent.ShellFolder, pidlChild, out _childPIDL);

                InvalidateFullPIDLAndShellFolderRecursive();
                UpdateItem(UpdateType.Path, true);
                UpdateItem(UpdateType.Names | UpdateType.Icons);
            }
        }

        /// <summary>
        /// The next FullPIDL read rebuilds the absolute PIDL.
        /// </summary>
        private void ResetFullPIDL()
        {
            PIDL.ILFree(_fullPIDL);
            _fullPIDL = IntPtr.Zero;
        }

        /// <summary>
        /// Releases the COM wrapper; the next ShellFolder read binds again.
        /// </summary>
        private void ResetShellFolder()
        {
            if (_shellFolder != null)
            {
                Marshal.ReleaseComObject(_shellFolder);
                _shellFolder = null;
            }
        }

        /// <summary>
        /// Recursion covers enumerated nodes only, since an unenumerated node holds no child nodes
        /// beyond the placeholder.
        /// </summary>
        private void InvalidateFullPIDLAndShellFolderRecursive()
        {
            // release resources
            ResetFullPIDL();
            ResetShellFolder();

            // traverse children
            if (_isEnumerated)
            {
                foreach (var child in _children)
                {
                    if (child != null)
                    {
                        child.InvalidateFullPIDLAndShellFolderRecursive();
                    }
                }
            }
        }

        /// <summary>
        /// Returns to the unenumerated state: child nodes are dropped, a placeholder is added when
        /// the attributes report content, and the node collapses, which does not queue enumeration.
        /// </summary>
        private void ResetSubfolders()
        {
            _children.Clear();

            if ((Attributes & ShellAPI.SFGAO.CONTENTSMASK) != 0)
                _children.Add(null);

            _isEnumerated = false;
            IsExpanded = false;
        }

        /// <summary>
        /// Enumerates child folders through this node's IShellFolder. Children matching a returned
        /// PIDL are kept and that PIDL freed; unmatched PIDLs become new nodes that take ownership
        /// of them. Afterwards any child not marked is removed and the marks cleared. On failure
        /// the node returns to its placeholder state and false is returned.
        /// </summary>
        public bool EnumerateSubfolders()
        {
            CursorHelper cursorHelper = _common.WaitCursor;
            bool bHideCursor = false;

            try
            {
                // The wait cursor is shown only if enumeration is still running 200 ms after it
                // started.
                int tCutOff = Environment.TickCount + 200; // no cursor should be displayed within first 0.2s

                // The placeholder is removed first so the sweep below deals only with real nodes.
                _children.Remove(null); // remove stub
                IEnumIDList enumObjects;
                int hr = ShellFolder.EnumObjects(_common.UIHelper.HwndOwner, ShellAPI.SHCONTF.FOLDERS, out enumObjects);
                if (hr == (int)ShellAPI.HResult.S_OK && enumObjects != null)
                {
                    IntPtr pidlChild;
                    int celtFetched;
                    // Fetches one item per call; the loop ends on S_FALSE or any error.
                    while (enumObjects.Next(1, out pidlChild, out celtFetched) == (int)ShellAPI.HResult.S_OK)
                    {
                        if (!bHideCursor && Environment.TickCount > tCutOff)
                        {
                            bHideCursor = true;
                            cursorHelper.Set();
                        }

                        if (!CanSkipChild(pidlChild))
                        {
                            ShellFolderInfo child = FindChild(pidlChild);
                            if (child != null)
                            {
                                child._keepAfterEnumeration = true;
                                PIDL.ILFree(pidlChild);
                            }
                            else
                            {
                                child = new ShellFolderInfo(this, pidlChild);
                                child._keepAfterEnumeration = true;
                            }
                        }
                    }
                    // The enumerator is released once the loop ends.
                    _isEnumerated = true;
                    Marshal.ReleaseComObject(enumObjects);

                    // Sweep: i is decremented after RemoveAt so the element shifted into that slot
                    // is checked. Example: marked A, unmarked B, marked C removes B at index 1, i
                    // drops to 0, and the next pass checks C at index 1.
                    for (int i = 0; i < _children.Count; i++)
                    {
                        ShellFolderInfo child = _children[i];
                        if (child != null && child._keepAfterEnumeration)
                        {
                            child._keepAfterEnumeration = false;
                        }
                        else
                        {
                            _children.RemoveAt(i--);
                        }
                    }
                    return true;
                }
                else
                {
                    // A failed enumeration restores the placeholder state.
                    ResetSubfolders();
                    return false;
                }
            }
            finally
            {
                // The cursor is restored only if this call set it, and also when an exception
                // leaves the loop.
                if (bHideCursor)
                    cursorHelper.Reset();
            }
        }

        /// <summary>
        /// The skip list holds absolute PIDLs, so the child is combined with this node's full PIDL,
        /// compared by content against each entry, and the combined PIDL is freed in finally.
        /// </summary>
        private bool IsChildInSkipList(IntPtr pidlChild)
        {
            var pidlsToSkip = _common.PIDLsToSkip;
            if (!pidlsToSkip.Any())
                return false;

            IntPtr pidlAbs = IntPtr.Zero;
            try
            {
                pidlAbs = PIDL.ILCombine(FullPIDL, pidlChild);

                return pidlsToSkip.Any(pidl => PIDL.ILIsEqual(pidlAbs, pidl));
            }
            finally
            {
                PIDL.ILFree(pidlAbs);
            }
        }

        /// <summary>
        /// A child is hidden when it is in the skip list or reports the CANMONIKER attribute.
        /// </summary>
        private bool CanSkipChild(IntPtr pidlChild)
        {
            if (IsChildInSkipList(pidlChild))
                return true;

            // skip 'Documents and Settings
            ShellAPI.SFGAO attribs = ShellAPI.SFGAO.CANMONIKER;
            if (GetAttributes(pidlChild, ref attribs) && (attribs & ShellAPI.SFGAO.CANMONIKER) == ShellAPI.SFGAO.CANMONIKER)
                return true;

            return false;
        }

        /// <summary>
        /// Only expanded nodes are re-enumerated and recursed into; collapsed subtrees keep
        /// whatever they had.
        /// </summary>
        public void RefreshSubfoldersRecursive()
        {
            if (IsExpanded)
            {
                EnumerateSubfolders();
                // A failed enumeration can leave a null stub among the children, which is skipped.
                foreach (var child in _children)
                {
                    child?.RefreshSubfoldersRecursive();
                }
            }
        }

        /// <summary>
        /// Looks for one child matching pidlChildNeeded: non-matching and skipped PIDLs are freed,
        /// and a match returns the existing node or a new one appended to the children. Unlike
        /// EnumerateSubfolders it leaves the placeholder and _isEnumerated alone. Returns null when
        /// no child matches or enumeration fails.
        /// </summary>
        private ShellFolderInfo EnumerateForSubfolder(IntPtr pidlChildNeeded)
        {
            IEnumIDList enumObjects;
            int hr = ShellFolder.EnumObjects(_common.UIHelper.HwndOwner, ShellAPI.SHCONTF.FOLDERS, out enumObjects);
            if (hr == (int)ShellAPI.HResult.S_OK && enumObjects != null)
            {
                IntPtr pidlChild;
                int celtFetched;
                while (enumObjects.Next(1, out pidlChild, out celtFetched) == (int)ShellAPI.HResult.S_OK)
                {
                    if (!IsSameSubFolder(pidlChild, pidlChildNeeded) || CanSkipChild(pidlChild))
                    {
                        PIDL.ILFree(pidlChild);
                    }
                    else
                    {
                        ShellFolderInfo child = FindChild(pidlChild);
                        if (child != null)
                        {
                            PIDL.ILFree(pidlChild);
                        }
                        else
                        {
                            child = new ShellFolderInfo(this, pidlChild);
                        }

                        return child;
                    }
                }
                Marshal.ReleaseComObject(enumObjects);
            }

            return null;
        }

        // put me to right place
        private void PutMeAtRightPlace()
        {
            // The root has no siblings to sort among.
            if (Parent == null)
                return;

            var children = Parent._children;
            // The placeholder is dropped so every position holds a real node that CompareMe can
            // read.
            children.Remove(null);

            // Search range [low, high) over the parent's children; high is exclusive.
            int low = 0, high = children.Count;

            // A node already in order relative to both neighbours stays where it is; otherwise the
            // search narrows to the side where it belongs.
            int pos = children.IndexOf(this);
            if (pos >= 0)
            {
                //
                // optimization - comparison tests for most elementary cases only
                //
                if (pos > 0 && CompareMe(children[pos - 1]._childPIDL) < 0)
                {
                    // Sorts before its previous sibling, so the search covers only indices below
                    // pos - 1.
                    high = pos - 1;
                }
                else if (pos < high - 1 && CompareMe(children[pos + 1]._childPIDL) > 0)
                {
                    // Sorts after its next sibling, so the search starts past it.
                    low = pos + 1;
                }
                else
                {
                    return;
                }
            }

            //
            // Perform a binary search to find the appropriate insertion point
            //
            while (low < high)
            {
                // Upper-bound binary search for the first element sorting after this node; equal
                // results move right, so a node goes after its equals. Example: names A, C, D with
                // new node B: mid 1 (C) gives high 1, mid 0 (A) gives low 1, and B is inserted at
                // 1.
                int mid = (high + low) / 2;
                ShellFolderInfo sfiMid = children[mid];
                int compare = CompareMe(sfiMid._childPIDL);
                if (compare < 0)
                {
                    high = mid;
                }
                else
                {
                    low = mid + 1;
                }
            }

            //
            // Move the node to the new location if needed.
            //
            if (pos >= 0)
            {
                // When moving forward, removing the node from pos shifts later items down by one,
                // hence low - 1. Example: node at 0 in [X, A, B] with low 3 moves to 2, giving [A,
                // B, X].
                children.Move(pos, low < pos ? low : low - 1);
            }
            else
            {
                children.Insert(low, this);
            }
        }

        /// <summary>
        /// Compares this node with a sibling through the parent's folder; the low 16 bits of the
        /// HRESULT carry the signed result, negative when this node sorts first. Example:
        /// 0x0000FFFF becomes -1. Needs a parent, so it must not be called on the root.
        /// </summary>
        private int CompareMe(IntPtr childPIDL)
        {
            int res = Parent.ShellFolder.CompareIDs(0x80000000, _childPIDL, childPIDL);
            return (short)(res & 0xFFFF);
        }

        /// <summary>
        /// Navigates to a file system path; an empty path does nothing.
        /// </summary>
        public void ExpandToFolder(string path)
        {
            ExpandToFolderWithAction(path, null);
        }

        /// <summary>
        /// Any node forwards to the root, which turns the path into a PIDL; an unparsable path ends
        /// silently.
        /// </summary>
        public void ExpandToFolderWithAction(string path, Action<ShellFolderInfo> action)
        {
            if (string.IsNullOrEmpty(path))
                return;

            if (Parent != null)
            {
                Parent.ExpandToFolderWithAction(path, action);
            }
            else
            {
                IntPtr pidlAbs = ShellAPI.SHSimpleIDListFromPath(path);
                if (pidlAbs == IntPtr.Zero)
                    return;

                ExpandToAbsPIDLWithAction(pidlAbs, action);
            }
        }

        private void ExpandToSubFolder(string path)
        {
            ExpandToSubFolderWithAction(path, null);
        }

        /// <summary>
        /// Parses path relative to this folder; on failure it drops the last path component and
        /// tries again until a parse succeeds or nothing is left. Example: "Docs\Missing\X" fails,
        /// "Docs\Missing" fails, "Docs" succeeds; navigation then stops at Docs and the action is
        /// dropped because the target was not reached.
        /// </summary>
        private void ExpandToSubFolderWithAction(string path, Action<ShellFolderInfo> action)
        {
            if (string.IsNullOrEmpty(path))
                return;

            IntPtr pidlRel;
            bool bPartial = false;
            int res;
            do
            {
                uint uEaten;
                ShellAPI.SFGAO sfgaoAttribs = 0;
                res = ShellFolder.ParseDisplayName(_common.UIHelper.HwndOwner, IntPtr.Zero, path, out uEaten, out pidlRel, ref sfgaoAttribs);
                if ((res == (int)ShellAPI.HResult.S_OK) && (pidlRel != IntPtr.Zero))
                    break;

                bPartial = true;

                path = System.IO.Path.GetDirectoryName(path);
            } while (!string.IsNullOrEmpty(path));

            // pidlRel is the output of the last ParseDisplayName call; zero means no prefix of the
            // path could be parsed.
            if (pidlRel == IntPtr.Zero)
                return;

            ExpandToRelPIDLWithAction(pidlRel, bPartial ? null : action);
        }

        public void ExpandToAbsPIDL(IntPtr pidlAbs)
        {
            ExpandToAbsPIDLWithAction(pidlAbs, null);
        }

        /// <summary>
        /// Any node forwards to the root. The root reads the target's file path; if it lies under
        /// the user's files or public folder (Vista and later) or the Documents folder (earlier),
        /// navigation goes to that base folder's node and the rest of the path is parsed under it.
        /// Otherwise the absolute PIDL is walked down from the desktop.
        /// </summary>
        public void ExpandToAbsPIDLWithAction(IntPtr pidlAbs, Action<ShellFolderInfo> action)
        {
            if (Parent != null)
            {
                Parent.ExpandToAbsPIDLWithAction(pidlAbs, action);
            }
            else
            {
                // get path
                string strAbsPath = null;
                StringBuilder pathBuilder = new StringBuilder(ShellAPI.MAX_PATH);
                if (ShellAPI.SHGetPathFromIDList(pidlAbs, pathBuilder))
                {
                    strAbsPath = pathBuilder.ToString();
                }

                if (!string.IsNullOrEmpty(strAbsPath))
                {
                    IntPtr pidlBase = IntPtr.Zero;
                    // Major version 6 and above takes the known-folder route.
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        // Win Vista+
                        string strBase;

                        // try default user (if c:\users and user's folders are shown hierarchically)
                        if (ShellAPI.SHGetKnownFolderIDList(ref ShellAPI.FOLDERID_UsersFiles, 0, IntPtr.Zero, out pidlBase) == (int)ShellAPI.HResult.S_OK &&
                            ShellAPI.SHGetKnownFolderPath(ref ShellAPI.FOLDERID_Profile, 0, IntPtr.Zero, out strBase) == (int)ShellAPI.HResult.S_OK &&
                            CheckForBase(strAbsPath, pidlBase, strBase, action))
                        {
                            return;
                        }

                        // try public (if c:\users and user's folders are not shown hierarchically)
                        if (ShellAPI.SHGetKnownFolderIDList(ref ShellAPI.FOLDERID_Public, 0, IntPtr.Zero, out pidlBase) == (int)ShellAPI.HResult.S_OK &&
                            ShellAPI.SHGetKnownFolderPath(ref ShellAPI.FOLDERID_Public, 0, IntPtr.Zero, out strBase) == (int)ShellAPI.HResult.S_OK &&
                            CheckForBase(strAbsPath, pidlBase, strBase, action))
                        {
                            return;
                        }
                    }
                    else
                    {
                        // WinXP
                        string strBase;
                        // The path builder is reused for the Documents path, and strBase is
                        // assigned inline for CheckForBase.
                        if (ShellAPI.SHGetFolderLocation(_common.UIHelper.HwndOwner, ShellAPI.CSIDL.PERSONAL, IntPtr.Zero, 0, out pidlBase) == (int)ShellAPI.HResult.S_OK &&
                            ShellAPI.SHGetFolderPath(_common.UIHelper.HwndOwner, ShellAPI.CSIDL.PERSONAL, IntPtr.Zero, ShellAPI.SHGFP.TYPE_CURRENT, pathBuilder) == (int)ShellAPI.HResult.S_OK &&
                            CheckForBase(strAbsPath, pidlBase, strBase = pathBuilder.ToString(), action))
                        {
                            return;
                        }
                    }
                }

                // Fallback: descend from the desktop one segment at a time.
                ExpandToRelPIDLWithAction(pidlAbs, action);
            }
        }

        private bool CheckForBase(string strPath, IntPtr pidlBase, string strBase, Action<ShellFolderInfo> action)
        {
            if (pidlBase != IntPtr.Zero)
            {
                if (!string.IsNullOrEmpty(strBase) && strPath.StartsWith(strBase))
                {
                    string strRelPath = strPath.Substring(strBase.Length).TrimStart(System.IO.Path.DirectorySeparatorChar);
                    ExpandToRelPIDLWithAction(pidlBase, (shtvi) => { shtvi.ExpandToSubFolderWithAction(strRelPath, action); });
                    return true;
                }
                else
                {
                    PIDL.ILFree(pidlBase);
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the wait cursor, queues the walk at input priority and queues cleanup at
        /// background priority. Each walk step re-queues the next at input priority with a pointer
        /// into pidlRel, and the dispatcher runs pending input work before background work, so
        /// pidlRel is freed and the cursor reset after the walk ends.
        /// </summary>
        private void ExpandToRelPIDLWithAction(IntPtr pidlRel, Action<ShellFolderInfo> action)
        {
            _common.WaitCursor.Set();
            _common.Postpone(DispatcherPriority.Input, ExpandToRelPIDLWithActionCore, pidlRel, action);
            _common.Postpone(DispatcherPriority.Background, () => { PIDL.ILFree(pidlRel); _common.WaitCursor.Reset(); });
        }

        /// <summary>
        /// One navigation step: this node is selected, expanded and scrolled into view. An empty
        /// remainder means the target is reached and the action runs on this node. Otherwise the
        /// first segment is matched among the children and the next step is queued on that child
        /// with the rest of the PIDL; an unmatched segment ends navigation here without notice.
        /// </summary>
        private void ExpandToRelPIDLWithActionCore(IntPtr pidlRel, Action<ShellFolderInfo> action)
        {
            IsSelected = true;
            IsExpanded = true;
            EnsureVisible(true);

            if (PIDL.IsNullOrEmpty(pidlRel))
            {
                if (action != null)
                    action(this);
            }
            else
            {
                // ILCloneFirst copies only the first segment for the comparison; it is freed right
                // after the search.
                IntPtr pidlChildNeeded = PIDL.ILCloneFirst(pidlRel);

                // enumerate folders to find right one
                ShellFolderInfo child = EnumerateForSubfolder(pidlChildNeeded);

                PIDL.ILFree(pidlChildNeeded);

                if (child != null)
                {
                    _common.Postpone(DispatcherPriority.Input, child.ExpandToRelPIDLWithActionCore, PIDL.ILGetNext(pidlRel), action);
                }
            }
        }

        // only immediate subfolders are permitted
        private ShellFolderInfo FindSubFolder(IntPtr pidlAbs)
        {
            // Any node forwards to the root, which follows the absolute PIDL one segment at a time
            // through enumerated nodes with FindChild. It returns null when an unenumerated node
            // is reached or a segment has no matching node, and returns the root itself for a
            // non-zero empty PIDL.
            if (pidlAbs != IntPtr.Zero)
            {
                if (Parent != null)
                {
                    return Parent.FindSubFolder(pidlAbs);
                }
                else
                {
                    ShellFolderInfo subFolder = this;

                    IntPtr pidlChild = pidlAbs;
                    while (subFolder != null && !PIDL.IsNullOrEmpty(pidlChild))
                    {
                        if (!subFolder._isEnumerated)
                            return null;    // no need to search further

                        // jump to next pidl
                        IntPtr pidlChildFirst = PIDL.ILCloneFirst(pidlChild);
                        pidlChild = PIDL.ILGetNext(pidlChild);

                        // search child
                        subFolder = subFolder.FindChild(pidlChildFirst);

                        // clean up
                        PIDL.ILFree(pidlChildFirst);

                        // is necessary to search for subfolder
                        if (PIDL.IsNullOrEmpty(pidlChild))
                            break;
                    }
                    return subFolder;
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search through the children, skipping the placeholder; the first child this
        /// folder's CompareIDs reports as equal is returned.
        /// </summary>
        public ShellFolderInfo FindChild(IntPtr pidlChild)
        {
            return _children.FirstOrDefault(sf => sf  != null && IsSameSubFolder(pidlChild, sf._childPIDL));
        }

        /// <summary>
        /// Same test as FindChild, returning only whether a match exists.
        /// </summary>
        public bool ContainsChild(IntPtr pidlChild)
        {
            return _children.Any(sf => sf != null && IsSameSubFolder(pidlChild, sf._childPIDL));
        }

        /// <summary>
        /// Both PIDLs must be relative to this folder; a zero result from CompareIDs means they
        /// name the same item.
        /// </summary>
        public bool IsSameSubFolder(IntPtr pidlChild1, IntPtr pidlChild2)
        {
            int res = ShellFolder.CompareIDs(0x10000000, pidlChild1, pidlChild2);
            return res == 0;
        }

        private void RemoveSubFolder(IntPtr pidlAbs)
        {
            // Locates the node through the root by absolute PIDL and removes it from its parent's
            // list.
            ShellFolderInfo item = FindSubFolder(pidlAbs);
            if (item != null && item.Parent != null)
            {
                item.Parent._children.Remove(item);
            }
        }

        /// <summary>
        /// Removes the matching child, then selects and scrolls to the sibling that was just before
        /// it. When the child is first in the list nothing is selected.
        /// </summary>
        public void RemoveChild(IntPtr pidlChild)
        {
            ShellFolderInfo child = FindChild(pidlChild);

            int count = _children.IndexOf(child);
            _children.Remove(child);

            if (count > 0)
            {
                ShellFolderInfo item = _children[count - 1];
                item.IsSelected = true;
                item.EnsureVisible(true);
            }
        }

        /// <summary>
        /// Creates a new folder under this node's file system path with a unique name, refreshes
        /// the children, then selects the new node and starts renaming it. If the node cannot be
        /// found, it navigates to the new path and renames on arrival. A node without a path only
        /// shows an error box.
        /// </summary>
        public void CreateNewFolder()
        {
            if (string.IsNullOrEmpty(this.Path))
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(_common.TreeView), Localizable.StrError, Localizable.StrCanNotCreateFolderHere);
                return;
            }

            // create new dir
            string newDirName = Localizable.StrNewFolder;
            DirectoryInfo di = new DirectoryInfo(this.Path);
            string newFolderName = newDirName;
            if (di.Exists)
            {
                var similarNames = di.GetDirectories(string.Concat(newDirName, '*'));
                // The counter starts at 1 and is raised while a case-insensitive match exists
                // among folders starting with the base name. Example: with "New folder" and "New
                // folder (2)" present, the name becomes "New folder (3)".
                for (int i = 1; similarNames.Any(sdi_ => string.Compare(sdi_.Name, newFolderName, true) == 0);)
                    newFolderName = string.Format("{0} ({1})", newDirName, ++i);
            }

            string newFolderFullPath = System.IO.Path.Combine(this.Path, newFolderName);
            // A non-zero result is reported with the system message for that error code.
            int err = ShellAPI.SHCreateDirectory(_common.UIHelper.HwndOwner, newFolderFullPath);
            if (err == (int)ShellAPI.HResult.S_OK)
            {
                // When expanded, enumeration runs now so the new child exists for the lookup
                // below; when collapsed, expanding only queues enumeration, so the lookup may find
                // nothing and fall back to navigation.
                if (IsExpanded)
                {
                    // Update this folder's subfolders
                    this.EnumerateSubfolders();
                }
                else
                {
                    IsExpanded = true;
                }

                ShellAPI.SFGAO dwAttributes = 0;
                // The bare name is parsed relative to this folder to get a child PIDL for
                // FindChild; the PIDL is freed right after.
                if (ShellFolder.ParseDisplayName(_common.UIHelper.HwndOwner, IntPtr.Zero, newFolderName, out uint iEaten, out IntPtr newItemFullPIDL, ref dwAttributes) == (int)ShellAPI.HResult.S_OK)
                {
                    ShellFolderInfo sfi = this.FindChild(newItemFullPIDL);
                    PIDL.ILFree(newItemFullPIDL);
                    if (sfi != null)
                    {
                        // select it and start renaming
                        sfi.IsSelected = true;
                        // Renaming is queued at input priority so it starts after this call
                        // returns and the selection has taken effect.
                        _common.Postpone(DispatcherPriority.Input, () => { sfi.Rename(); });
                        return;
                    }
                }

                // ...otherwise, expand to the new item we created via whatever mechanism we can manage
                this.ExpandToFolderWithAction(newFolderFullPath, (sfi) => { sfi.Rename(); });
            }
            else
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(_common.TreeView), Localizable.StrFailedToCreateNewFolder, Kernel32.GetSystemMessage(err));
            }
        }

        /// <summary>
        /// Does nothing while no view is attached.
        /// </summary>
        public void EnsureVisible(bool focus)
        {
            if (View != null)
                View.EnsureVisible(focus);
        }

        private void Rename()
        {
            if (View != null)
            {
                View.Rename();
            }
        }

        /// <summary>
        /// Deletes the item's file system path through SHFileOperation, which expects a list of
        /// null-terminated strings ended by an empty one, hence the two extra nulls. Without Shift
        /// the item goes to the recycle bin through ALLOWUNDO; with Shift it is deleted
        /// permanently. The result is not checked, and the tree changes through the DELETE and
        /// RMDIR handling in MsgHook.
        /// </summary>
        public void Delete()
        {
            ShellAPI.SHFILEOPSTRUCT fileOp;
            fileOp.hwnd = _common.UIHelper.HwndOwner;
            fileOp.wFunc = ShellAPI.FO.DELETE;
            fileOp.pFrom = this.Path + '\0' + '\0';
            fileOp.pTo = null;
            fileOp.fFlags = (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Shift) == 0 ? ShellAPI.FOF.ALLOWUNDO : (ShellAPI.FOF)0;
            fileOp.fAnyOperationsAborted = false;
            fileOp.hNameMappings = IntPtr.Zero;
            fileOp.lpszProgressTitle = null;
            ShellAPI.SHFileOperation(ref fileOp);
        }

        /// <summary>
        /// Asks this node's folder about one child PIDL: attributes go in as the mask and come back
        /// as the result; false on failure.
        /// </summary>
        private bool GetAttributes(IntPtr childPIDL, ref ShellAPI.SFGAO attributes)
        {
            _arrPIDL[0] = childPIDL;

            return ShellFolder != null && ShellFolder.GetAttributesOf(1, _arrPIDL, ref attributes) == (int)ShellAPI.HResult.S_OK;
        }
    }
}
