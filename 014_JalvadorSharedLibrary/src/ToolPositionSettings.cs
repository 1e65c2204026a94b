/*
 * Holds where a tool window sits: docked or floating, its dock hint, its sizing and resize modes,
 * its floating bounds and its docked size. These values are saved to and loaded from XML. ToXML
 * yields a PositionSettings element, but FromXML looks for that element as a child of the element
 * it is given, so callers store it inside a wrapper element. ResetAllXMLData clears every stored
 * position entry from an XmlRegistry.
 */
using System.Windows;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
	public class ToolPositionSettings
	{
		internal const string _keyPosNamePrefix = "pos_";
		const string _keyPositionSettings = "PositionSettings";
		const string _keyIsDocked = "IsDocked";
		const string _keyAnchor = "AnchorStyle";
		const string _keySizeToContent = "SizeToContent";
		const string _keyResizeMode = "ResizeMode";
		const string _keyLeft = "Left";
		const string _keyTop = "Top";
		const string _keyWidth = "Width";
		const string _keyHeight = "Height";
		const string _keyDockWidth = "DockWidth";
		const string _keyDockHeight = "DockHeight";

		public bool isDocked;
		public DockHint dockHint;
		public SizeToContent sizeToContent;
		public ResizeMode resizeMode;

		public double fleft;
		public double ftop;
		public double fwidth;
		public double fheight;

		public double dwidth;
		public double dheight;

		/// <summary>
		/// Creates a floating tool: not docked, dock hint Right for later docking, resize allowed,
		/// left and top NaN, and all four sizes 300.
		/// </summary>
		public ToolPositionSettings(SizeToContent sizeToContent) : this(false, DockHint.Right, sizeToContent) { }
		/// <summary>
		/// Creates a docked tool with manual sizing and the same remaining defaults.
		/// </summary>
		public ToolPositionSettings(DockHint dockHint) : this(true, dockHint, SizeToContent.Manual) { }
		public ToolPositionSettings(bool isDocked, DockHint dockHint, SizeToContent sizeToContent) : this(isDocked, dockHint, sizeToContent, ResizeMode.CanResize, double.NaN, double.NaN, 300, 300, 300, 300) { }
		public ToolPositionSettings(bool isDocked, DockHint dockHint, SizeToContent sizeToContent, ResizeMode resizeMode, double fleft, double ftop,
						double fwidth, double fheight, double dwidth, double dheight)
		{
			this.isDocked = isDocked;
			this.dockHint = dockHint;
			this.sizeToContent = sizeToContent;
			this.resizeMode = resizeMode;
			this.fleft = fleft;
			this.ftop = ftop;
			this.fwidth = fwidth;
			this.fheight = fheight;
			this.dwidth = dwidth;
			this.dheight = dheight;
		}
		/// <summary>
		/// Every field is a bool, enum or double, so the copy shares no state with the original.
		/// </summary>
		public ToolPositionSettings ShallowCopy()
		{
			return (ToolPositionSettings)this.MemberwiseClone();
		}

		public XElement ToXML()
		{
			return new XElement(_keyPositionSettings,
				new XAttribute(_keyIsDocked, this.isDocked),
				new XAttribute(_keyAnchor, this.dockHint),
				new XAttribute(_keySizeToContent, this.sizeToContent),
				new XAttribute(_keyResizeMode, this.resizeMode),
				new XAttribute(_keyLeft, this.fleft),
				new XAttribute(_keyTop, this.ftop),
				new XAttribute(_keyWidth, this.fwidth),
				new XAttribute(_keyHeight, this.fheight),
				new XAttribute(_keyDockWidth, this.dwidth),
				new XAttribute(_keyDockHeight, this.dheight)
				);
		}
		/// <summary>
		/// Leaves the object unchanged when the content or its PositionSettings child is missing.
		/// Each missing attribute falls back to its own default, for example width 100 and dock
		/// width 0.20, not the constructor's 300.
		/// </summary>
		public void FromXML(XElement xeContent)
		{
			if (xeContent == null)
				return;
			XElement xePosSettings = xeContent.Element(_keyPositionSettings);
			if (xePosSettings == null)
				return;
			this.isDocked = xePosSettings.GetAttributeValueOrDefault<bool>(_keyIsDocked, false);
			this.dockHint = xePosSettings.GetAttributeValueOrDefault<DockHint>(_keyAnchor, DockHint.Right);
			this.fleft = xePosSettings.GetAttributeValueOrDefault<double>(_keyLeft, double.NaN);
			this.ftop = xePosSettings.GetAttributeValueOrDefault<double>(_keyTop, double.NaN);
			this.fwidth = xePosSettings.GetAttributeValueOrDefault<double>(_keyWidth, 100);
			this.fheight = xePosSettings.GetAttributeValueOrDefault<double>(_keyHeight, 100);
			this.dwidth = xePosSettings.GetAttributeValueOrDefault<double>(_keyDockWidth, 0.20);
			this.dheight = xePosSettings.GetAttributeValueOrDefault<double>(_keyDockHeight, 0.20);
		}
		/// <summary>
		/// Removes every registry entry whose name starts with pos_, whichever tool stored it.
		/// </summary>
		public static void ResetAllXMLData(XmlRegistry registry)
		{
			foreach (string name in registry.GetContentNames())
			{
				if (name.StartsWith(_keyPosNamePrefix))
					registry.RemoveXmlContent(name);
			}
		}
	}
}
