using System;
using System.Windows.Media.Imaging;
using Jalvador.PlugIns.IECProjectProvider.Controls;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// A function, function block or structure that a program may use: a block of the registry, a
    /// user function block of the project or a library block.
    /// </summary>
    public class FunctionBlockInfo
    {
        public FunctionBlockInfo(string displayName, string libraryName, BitmapSource icon, uint id, int numInputs, int numOutputs,
            bool isInstanciable, bool isDbObject, uint dbClient, uint projectID, bool isStruct)
        {
            DisplayName = displayName;
            LibraryName = libraryName;
            Icon = icon;
            ID = id;
            NumInputs = numInputs;
            NumOutputs = numOutputs;
            IsInstanciable = isInstanciable;
            IsDbObject = isDbObject;
            DbClient = dbClient;
            ProjectID = projectID;
            IsStruct = isStruct;
        }

        public string DisplayName { get; private set; }
        public string LibraryName { get; private set; }
        public BitmapSource Icon { get; private set; }
        public uint ID { get; private set; }
        public int NumInputs { get; private set; }
        public int NumOutputs { get; private set; }
        /// <summary>A function block (has instances) rather than a function.</summary>
        public bool IsInstanciable { get; private set; }
        /// <summary>Defined in the project database (user block) rather than in the registry.</summary>
        public bool IsDbObject { get; private set; }
        public uint DbClient { get; private set; }
        public uint ProjectID { get; private set; }
        public bool IsStruct { get; private set; }

        /// <summary>The text shown for the block in the selection popup.</summary>
        public string DetailedInfo
        {
            get
            {
                return string.Format("{0} ({1})\r\n{2} {3}, {4} {5}", DisplayName, LibraryName,
                    Properties.Localizable.StrInputVariables_, NumInputs, Properties.Localizable.StrOutputVariables_, NumOutputs);
            }
        }

        /// <summary>Makes this block the one the editor inserts next.</summary>
        public void ChangeBlock(K5ControlBase control)
        {
            control.Execute_SetCurrentFB(this);
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
