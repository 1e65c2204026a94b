using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Schema;
using System.ComponentModel.Design;
using System.Drawing.Design;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Target platform; its name forms the TGT file name in TGTRepository, so renaming a member
    /// changes which file is loaded.
    /// </summary>
    public enum Platform
    {
        WindowsDesktop,
        
        WindowsCE,

        /// <summary>
        /// No particular platform: the platform of a new HMI design.
        /// </summary>
        Generic,
    }

    /// <summary>
    /// Result of reading xml nodes
    /// </summary>
    public enum XmlNodeReadResult
    { 
        /// <summary>
        /// Xml node was parsed and the read was completed
        /// </summary>
        Parsed,

        /// <summary>
        /// The graph node is not recognized by the mathod
        /// </summary>
        Unknown,

        /// <summary>
        /// The reading procedure was requested to cancel
        /// </summary>
        Cancel 
    }
}
