/*
 * Connects the main window's tool panes and documents to AvalonDock's layout update strategy. When
 * AvalonDock is about to show an anchorable, BeforeInsertAnchorable creates the tool control
 * through the factory registry. If no destination is given, AddToLayout places it from the tool's
 * saved position, either docked to a side or floating. Layout deserialization uses the same
 * creation path to supply content for restored anchorables, and rebuilds documents from their id.
 * Property-change handlers on tools and on their containers keep hibernation, visibility, title
 * and focus in step, with _toolsMap linking each tool to its container. Layout change events move
 * the floating-window collection handler onto the current layout.
 */
namespace Jalvador.MotionPerfect {
	using Xceed.Wpf.AvalonDock;
	using Xceed.Wpf.AvalonDock.Layout;
	using Xceed.Wpf.AvalonDock.Layout.Serialization;
	using Xceed.Wpf.AvalonDock.Controls;
	using Jalvador.SharedLibrary;
	using System;
	using System.Linq;
	using System.Security;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Threading;
	using System.Windows.Interop;
	using Microsoft.Win32;
	using ICSharpCode.AvalonEdit;
	using System.Windows.Controls;
	using ICSharpCode.SharpZipLib.Zip;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Xml.Linq;

	/// <summary>
	/// MainWindow.xaml 的互動邏輯
	/// </summary>
	public partial class MainWindow : Window, ILayoutUpdateStrategy, IMainWindow, INotifyPropertyChanged {
		#region Implementation of ILayoutUpdateStrategy

		/// <summary>
		/// Docked tools try three placements in turn: an existing non-floating pane group of the
		/// right orientation on the target side, then an existing pane on that side wrapped in a
		/// new group, then a new group inserted into a panel. Undocked tools are first parked in a
		/// pane under the root panel and then floated with the saved bounds.
		/// </summary>
		private void AddToLayout(LayoutAnchorable la, ToolPositionSettings tps) {
			LayoutRoot rootLayout = MainDockingManager.Layout;
			if (tps.isDocked) {
				bool atBeginning;
				AnchorSide anchorSide;
				Orientation groupOrientation, panelOrientation;
				// Left and Right stack panes vertically inside a horizontally oriented panel, and
				// Top and Bottom do the reverse; any unlisted hint falls through default to the
				// Right settings.
				switch (tps.dockHint) {
					case DockHint.Left: {
						anchorSide = AnchorSide.Left;
						atBeginning = true;
						groupOrientation = Orientation.Vertical;
						panelOrientation = Orientation.Horizontal;
						break;
					}
					case DockHint.Top: {
						anchorSide = AnchorSide.Top;
						atBeginning = true;
						groupOrientation = Orientation.Horizontal;
						panelOrientation = Orientation.Vertical;
						break;
					}
					case DockHint.Right:
					default: {
						anchorSide = AnchorSide.Right;
						atBeginning = false;
						groupOrientation = Orientation.Vertical;
						panelOrientation = Orientation.Horizontal;
						break;
					}
					case DockHint.Bottom: {
							  anchorSide = AnchorSide.Bottom;
							  atBeginning = false;
							  groupOrientation = Orientation.Horizontal;
							  panelOrientation = Orientation.Vertical;
							  break;
						  }
				}
				LayoutAnchorablePaneGroup groupContainer;
				// Groups inside floating windows are excluded, so a docked tool never joins a
				// floating group that reports the same side.
				if (
					(null != (groupContainer = rootLayout.Descendents().OfType<LayoutAnchorablePaneGroup>().FirstOrDefault(
						(pg) => pg.Orientation == groupOrientation && null == pg.FindParent<LayoutFloatingWindow>() && pg.GetSide() == anchorSide))))
				{
					// The existing group keeps its current dock size; the early return skips every
					// size assignment below.
					groupContainer.Children.Add(new LayoutAnchorablePane(la));
					return;
				}
				var paneContainer = rootLayout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault((p) => null == p.FindParent<LayoutFloatingWindow>() && p.GetSide() == anchorSide);
				if (null != paneContainer) {
					groupContainer = new LayoutAnchorablePaneGroup() { Orientation = groupOrientation };
					var parent = paneContainer.Parent;
					// The group first takes the pane's slot in the parent, and only then is the
					// pane moved into the group, so the layout position is kept.
					parent.ReplaceChild(paneContainer, groupContainer);
					groupContainer.Children.Add(paneContainer);
					groupContainer.Children.Add(new LayoutAnchorablePane(la));
					// Copies the pane's size along the docking axis onto the new group, so the
					// wrapped area keeps its previous height (top/bottom) or width (left/right).
					if (groupOrientation == Orientation.Horizontal) {
						groupContainer.DockHeight = paneContainer.DockHeight;
					} else {
						groupContainer.DockWidth = paneContainer.DockWidth;
					}
				} else { // 沒有類似項目，建立新節點
					LayoutPanel panelContainer = rootLayout.RootPanel;
					// If the root panel has the wrong orientation, a direct child panel with the
					// wanted orientation is used instead. If none exists, a new root panel of that
					// orientation is built with the old root passed to its constructor.
					if (panelContainer.Orientation != panelOrientation) {
						if (null == (panelContainer = panelContainer.Children.OfType<LayoutPanel>().FirstOrDefault((p) => p.Orientation == panelOrientation))) {
							panelContainer = rootLayout.RootPanel = new LayoutPanel(rootLayout.RootPanel) { Orientation = panelOrientation };
						}
					}
					paneContainer = new LayoutAnchorablePane(la);
					groupContainer = new LayoutAnchorablePaneGroup(paneContainer) { Orientation = groupOrientation };
					if (groupOrientation == Orientation.Horizontal) {
						// For example, dheight 250 gives a 250-pixel dock height and dheight 0.3
						// gives 0.3 star; see DoubleToGridLength.
						paneContainer.DockHeight = groupContainer.DockHeight = DoubleToGridLength(tps.dheight);
					} else {
						paneContainer.DockWidth = groupContainer.DockWidth = DoubleToGridLength(tps.dwidth);
					}
					// Left and Top groups go first at index 0, while Right and Bottom groups are
					// appended after the last child.
					panelContainer.InsertChildAt(atBeginning ? 0 : panelContainer.ChildrenCount, groupContainer);
				}
			} else {
				LayoutAnchorablePane pane;
				// Any pane under the root panel will do, because it only hosts the anchorable
				// until Float moves it into its own window.
				if (null == (pane = rootLayout.RootPanel.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault())) {
					rootLayout.RootPanel.InsertChildAt(0, pane = new LayoutAnchorablePane(la));
				} else {
					pane.Children.Add(la);
				}
				// The bounds go on both the anchorable and the pane before Float, so the floating
				// window starts at the saved coordinates.
				la.FloatingLeft = pane.FloatingLeft = tps.fleft;
				la.FloatingTop = pane.FloatingTop = tps.ftop;
				la.FloatingWidth = pane.FloatingWidth = tps.fwidth;
				la.FloatingHeight = pane.FloatingHeight = tps.fheight;
				la.Float();
				// Runs after Float, once the floating window exists, so the sizing mode from tps
				// replaces whatever the restored window had.
				AdjustFloatingWindowFromToolSettings(la, tps);
			}
		}

		private void AdjustFloatingWindowFromToolSettings(LayoutAnchorable la, ToolPositionSettings tps) {
			// Override the floating window settings from tps, not from restored settings.
			LayoutFloatingWindow fw;
			// Nothing happens unless la sits in a floating window and a window control whose Model
			// is that window is found.
			if (null != (fw = la.FindParent<LayoutFloatingWindow>())) {
				LayoutFloatingWindowControl fwc;
				if (null != (fwc = MainDockingManager.FloatingWindows.FirstOrDefault((fwc_) => fwc_.Model == fw))) {
					FixSizeToContentAndResizeMode(fwc, tps);
				}
			}
		}

		/// <summary>
		/// Null inputs return at once. For a non-Manual mode, a deferred Loaded-priority step
		/// switches to Manual, fixes the dimension that is not content-sized (fwidth when sizing to
		/// height, fheight when sizing to width), and then restores the mode. With WidthAndHeight
		/// no dimension is set. Each path ends by clearing the skip-size-changed flag; for Manual
		/// this happens at once.
		/// </summary>
		private static void FixSizeToContentAndResizeMode(LayoutFloatingWindowControl fwc, ToolPositionSettings tps) {
			if(null == fwc || null == tps) return;
			fwc.SizeToContent = tps.sizeToContent;
			fwc.ResizeMode = tps.resizeMode;
			if(SizeToContent.Manual != tps.sizeToContent) {
				// 下一個 Dispatcher cycle 先把視窗改回 Manual 大小模式，並且重設視窗大小。
				fwc.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => {
					fwc.SizeToContent = SizeToContent.Manual;
					if (SizeToContent.Height == tps.sizeToContent) {
						fwc.Width = tps.fwidth;
					}
					if (SizeToContent.Width == tps.sizeToContent) {
						fwc.Height = tps.fheight;
					}
					fwc.SizeToContent = tps.sizeToContent;
					SetSkipSizeChanged(fwc, false);
				}));
			} else {
				SetSkipSizeChanged(fwc, false);
			}
		}

		private static GridLength DoubleToGridLength(double value) {
			// Absolute values above 1 are pixels and the rest are star factors: 300 gives 300
			// pixels, 0.5 gives 0.5 star, and exactly 1 gives 1 star.
			return new GridLength(value, Math.Abs(value) > 1 ? GridUnitType.Pixel : GridUnitType.Star);
		}

		/// <summary>
		/// 當工具的屬性改變時同步該容器狀態。
		/// </summary>
		private void OnToolPropertyChanged(object sender, PropertyChangedEventArgs e) {
			ITool iTool = sender as ITool;

			
			// Only ITool senders that have a non-null container in _toolsMap are handled; property
			// names other than IsHibernated and Title are ignored.
			if (null != iTool) {
				LayoutAnchorable toolContainer;
				if (_toolsMap.TryGetValue(iTool, out toolContainer) && null != toolContainer) {
					switch (e.PropertyName) {
						case "IsHibernated": {
							toolContainer.ExecuteInUIContext(() => {
								if (iTool.IsHibernated) {
									// 休眠：移除容器與 Content。當再次開啓的時候再重新建立元素。
									ToolPositionSettings lastPos = iTool.LastPosition;
									// Stores the container's current floating bounds in the tool's
									// LastPosition settings, so a later AddToLayout can use them.
									lastPos.fleft = toolContainer.FloatingLeft;
									lastPos.ftop = toolContainer.FloatingTop;
									lastPos.fwidth = toolContainer.FloatingWidth;
									lastPos.fheight = toolContainer.FloatingHeight;
									// The hide happens while the container handlers are still
									// attached. After this block, the tool is out of _toolsMap, so
									// later tool events are ignored. Showing the container again
									// must rebuild the content through CreateAndAssignToolControl.
									if (!toolContainer.IsHidden) toolContainer.Hide(true);
									_toolsMap.Remove(iTool);
									iTool.PropertyChanged -= OnToolPropertyChanged;
									toolContainer.Content = null;
									toolContainer.PropertyChanged -= OnToolContainerPropertyChanged;
									toolContainer.Closed -= OnToolContainerClosed;
								} else {
									// On wake-up, only a hidden container is shown again.
									if (toolContainer.IsHidden) {
										toolContainer.Show();
									}
								}
							}); // ExecuteInUIContext
							break;
						}
						case "Title":
						{
							toolContainer.ExecuteInUIContext(() => {
								toolContainer.Title = iTool.Title;
							});
							break;
						}
					}
				}
			}
		}

		private void OnLayoutDeserialziation(object sender, LayoutSerializationCallbackEventArgs args) {
			LayoutAnchorable layoutAnchorable;
			IToolControl toolControl;
			// Only models that arrive without content are handled. Hidden anchorables stay empty
			// and get a tool when shown; see the IsHidden case below. Visible ones are created
			// with isRestoringLayout true, so a factory that refuses restore cancels the pane.
			if (null != (layoutAnchorable = args.Model as LayoutAnchorable) && null == args.Content) {
				if (!layoutAnchorable.IsHidden) {
					if (null != (toolControl = CreateAndAssignToolControl(layoutAnchorable, true))) {
						args.Content = toolControl;
						toolControl.Tool.WakeUp();
					} else {
						args.Cancel = true; // 讓 AvalonDock 自行忽略
					}
				}
			} else if (null != (args.Model as LayoutDocument) && null == args.Content) { // 文件
				DocumentContainer documentContainer;
				// Documents are rebuilt from the model's id; if that fails, the document is
				// cancelled instead of being restored empty.
				if (null != (documentContainer = DocumentContainer.CreateFromId(args.Model as LayoutDocument))) {
					args.Content = documentContainer;
				} else {
					args.Cancel = true;
				}
			}
		}

		/// <summary>
		/// 當子容器屬性改變時檢查是否需要更新該工具的顯示狀態。
		/// </summary>
		/// <param name="sender">LayoutAnchorable</param>
		private void OnToolContainerPropertyChanged(object sender, PropertyChangedEventArgs e) {
			LayoutAnchorable anchorable = sender as LayoutAnchorable;

			if (null != anchorable) {
				IToolControl toolControl = anchorable?.Content as IToolControl;
				switch (e.PropertyName) {
					case "IsHidden": {
							// An IsHidden change on a container that has no parent is ignored.
							if (null == anchorable.Parent) { // Do not update when not in a dock.
								return;
							}
							if (anchorable.IsHidden) {
								if (null != toolControl) {
									toolControl.Tool.Hibernate();
								}
							} else {
								// A container shown after hibernation has no content, so the tool
								// control is created again here, with the same factory and
								// drive-limit checks.
								if(null == toolControl) {
									toolControl = CreateAndAssignToolControl(anchorable, false);
								}
								if (null != toolControl) {
									toolControl.Tool.WakeUp();
								}
							}
							break;
						}
					case "IsActive": {
						// When a tool becomes active, its default element gets focus, subject to
						// SetFocusConditionally. A floating tool also has its window raised to the
						// top of the Z order; the zero coordinates are unused because move and
						// resize are ignored.
						if (null != toolControl && anchorable.IsActive) {
							SetFocusConditionally(toolControl.DefaultFocusedElement);
							if (anchorable.IsFloating) {
								LayoutFloatingWindow fw;
								if (null != (fw = anchorable.FindParent<LayoutFloatingWindow>())) {
									LayoutFloatingWindowControl fwc;
									if (null != (fwc = MainDockingManager.FloatingWindows.FirstOrDefault((fwc_) => fwc_.Model == fw))) {
										IntPtr hwnd = (new WindowInteropHelper(fwc)).Handle;
										WindowExtensions.SetWindowPos(hwnd, WindowExtensions.HWND_TOP, 
											0, 0, 0, 0, WindowExtensions.SetWindowPosFlags.IgnoreResize | WindowExtensions.SetWindowPosFlags.IgnoreMove);
									}
								}
							}
						}
						break;
					}
				}
			}
		}

		// 聚焦的時候不能打斷控制項選單列操作。
		public static void SetFocusConditionally(IInputElement element) {
			if (null != element) {
				var focusedElement = Keyboard.FocusedElement;
				// Focus is not moved while a menu item or button holds keyboard focus, and a null
				// element is ignored.
				if (!(focusedElement is MenuItem || focusedElement is System.Windows.Controls.Primitives.ButtonBase)) {
					Keyboard.Focus(element);
				}
			}
		}
		/// <summary>
		/// 根據 toolContainer 的 ContentId，建立對應使用者控制項，並且建立 map 關係。
		/// 當內容已經存在的時候，不會重新建立。
		/// </summary>
		/// <param name="toolContainer"> toolContainer 若爲 null 則不操作。</param>
		private IToolControl CreateAndAssignToolControl(LayoutAnchorable toolContainer, bool isRestoringLayout) {
			// Returns null when there is no container, no factory for the ContentId, or a factory
			// that refuses layout restore. Existing content is reused; otherwise the drive-tool
			// limit, connection state and creation are checked before the new control is stored.
			if (null == toolContainer) return null;
			FactoryRegistryBase<IToolFactory> toolRegistry = App.ToolFactoryRegistry;
			string contentId = toolContainer.ContentId;
			if (!toolRegistry.HasFactory(contentId)) {
				return null;
			}

			IToolFactory toolFactory = toolRegistry.GetFactory(contentId);
			if (null == toolFactory) return null;
			if (isRestoringLayout && !toolFactory.CanOpenOnLayoutRestore) {
				return null;
			}

			IToolControl toolControl = toolContainer.Content as IToolControl;
			if (null == toolControl) {
				// 限制一次只能建立最大數量的工具。
				if (toolFactory.IsDriveTool) {
					var mainWindow = MainWindow.Instance;
					var openedTools = mainWindow.ToolsRegistry.Count(t => t.Factory.IsDriveTool);
					// Drive tools are counted across ToolsRegistry: with MaxDriveToolWindows set
					// to 2 and two already open, a third is refused.
					if (openedTools >= Jalvador.MotionPerfect.Properties.Settings.Default.MaxDriveToolWindows) {
						if (this._notDeserializingLayout) { // LoadLayout 過程如果彈出視窗，會導致 Layout 無法繼續恢復
							MPMessageBox.Show(MPMessageBox.Outlook.Warning, mainWindow, LocalResources.StringTable.StrOpeningDriveControlToolWindow,
								LocalResources.StringTable.StrWarningIntelligentDriveControlToolWindows___);
						}
						return null;
					}
				}

				try {
					ConnectionState currentState = toolFactory.GetRequiredState(contentId);
					// A connection state below the factory's required state throws into the catch,
					// which logs the message and returns null, just as a failed CreateInstance
					// does.
					if (this.Controller.ConnectionState < currentState) {
						throw new ApplicationException(LocalResources.StringTable.StrConnectionStateBelowRequired);
					}
					toolControl = toolFactory.CreateInstance(contentId);
					if (null == toolControl) return null;
					// 先解再掛
					toolControl.Tool.PropertyChanged -= OnToolPropertyChanged;
					toolControl.Tool.PropertyChanged += OnToolPropertyChanged;
				} catch (Exception ex) {
					Logger.LogMessage(LogMessageType.Error, ex.Message);
					return null;
				}
				toolContainer.Content = toolControl;
				_toolsMap[toolControl.Tool] = toolContainer;
			}
			// The title and container handlers are refreshed even when the existing content is
			// reused.
			toolContainer.Title = toolControl.Tool.Title;
			// 重複鏈結會出事情。
			toolContainer.PropertyChanged -= OnToolContainerPropertyChanged;
			toolContainer.PropertyChanged += OnToolContainerPropertyChanged;
			toolContainer.Closed -= OnToolContainerClosed;
			toolContainer.Closed += OnToolContainerClosed;
			return toolControl;
		}

		/// <summary>
		/// 工具不再使用的時候進行相關的清理動作。
		/// </summary>
		private static void OnToolContainerClosed(object sender, EventArgs e) {
			LayoutAnchorable anchorable = sender as LayoutAnchorable;
			// A closed container whose content is an IToolControl has its tool hibernated; other
			// content is left alone.
			IToolControl toolControl = anchorable.Content as IToolControl;
			if (null != toolControl) {
				ITool tool = toolControl.Tool;
				tool.Hibernate();
			}
		}

		bool ILayoutUpdateStrategy.BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer) {
			IToolControl toolControl = CreateAndAssignToolControl(anchorableToShow, false);

			if (null == toolControl) {
				// Returning true makes AvalonDock skip its own insertion, so a failed creation
				// drops the anchorable entirely.
				return true; // discard if failed
			} else if (null == destinationContainer) {
				// With no destination, placement comes from the tool's LastPosition; an explicit
				// destination leaves placement to AvalonDock.
				AddToLayout(anchorableToShow, toolControl.Tool.LastPosition);
				return true; // We don't use AvalonDock's mechanism
			} else {
				return false; // let AvalonDock handles it.
			}
		}

		void ILayoutUpdateStrategy.AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown) {
		}

		bool ILayoutUpdateStrategy.BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer) {
			// Documents always use AvalonDock's placement; AfterInsertDocument then hands the
			// DocumentContainer its LayoutDocument.
			return false;
		}

		void ILayoutUpdateStrategy.AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown) {
			DocumentContainer container = anchorableShown.Content as DocumentContainer;
			if (null != container) {
				container.SetLayoutDocument(anchorableShown);
			}
		}

		private void OnLayoutChanged(object sender, EventArgs e) {
			DockingManager dmgr;
			if (null != (dmgr=this.MainDockingManager) && null != dmgr.Layout) {
				// The remove-then-add pair keeps a single subscription on the new layout.
				// OnLayoutChanging removes the handler from the outgoing layout before it is
				// replaced. Floating windows that already exist are attached right away.
				dmgr.Layout.FloatingWindows.CollectionChanged -= OnFloatingWindowsCollectionChanged;
				dmgr.Layout.FloatingWindows.CollectionChanged += OnFloatingWindowsCollectionChanged;
				AttachToFloatingWindows(dmgr.Layout.FloatingWindows);
			}
		}

		private void OnLayoutChanging(object sender, EventArgs e) {
			DockingManager dmgr;
			if (null != (dmgr = this.MainDockingManager) && null != dmgr.Layout) {
				dmgr.Layout.FloatingWindows.CollectionChanged -= OnFloatingWindowsCollectionChanged;
			}
		}
		#endregion // Implementation of ILayoutUpdateStrategy
	}
}
