/*
 * Binds a variable to a table entry by index, reusing the base INDEX profile format for loading
 * and saving, so "VERS=1 INDEX=5" gives entry 5.
 */
using System;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    public class VariableBindingTable : VariableBinding
    {
        public VariableBindingTable() : base(VariableBindingFactory.FactoryTABLE)
        {
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitTable(this);
        }

        public override VariableBinding Clone()
        {
            VariableBindingTable res = new VariableBindingTable();
            
            // Get pointindex
            res.Index = this.Index;
            return res;
        }
        
        public override string ToString()
        {
            // With ProfileName "TABLE" this yields "TABLE(5)", or the not-set text when
            // incomplete.
            return string.Format("{0}({1})", ProfileName, (IsComplete) ? Index.ToString() : Properties.Localizable.StrNotSet);
        }
    }
}
