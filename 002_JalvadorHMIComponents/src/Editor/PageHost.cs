/*
 * Hosts a page control as a ContentHost under the fixed name "host_Page", keyed by the content's
 * full type name. RegisterAndLoadDefaults only forwards the PrivateTGT to the inherited
 * InitMemberHosts.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows;

using Jalvador.TGDLib;

using Pen = System.Drawing.Pen;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;


namespace Jalvador.HMIComponents.Editor
{
	internal class PageHost: ContentHost
	{
		#region .ctor

		public PageHost(HMIEditorControl editor, Control content)
			: base(editor, content, "host_Page", null, content.GetType().FullName)
		{
		}

		#endregion

        public void RegisterAndLoadDefaults(PrivateTGT tgt)
        {
            InitMemberHosts(tgt);
        }
	}
}
