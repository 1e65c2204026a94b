using System.Windows;
using Jalvador.PlugIns.IECProjectProvider;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Visitor over variable bindings with one method per binding class. An implementer must handle
    /// all six, including None and Unknown.
    /// </summary>
    public interface IVariableBindingVisitor
    {
        void VisitNone(VariableBindingNone vb);
        void VisitIO(VariableBindingIO io);
        void VisitTable(VariableBindingTable t);
        void VisitVR(VariableBindingVR vr);
        void VisitVRBit(VariableBindingVRBit vr);
        void VisitUnknown(VariableBindingUnknown u);
    }
    /// <summary>
    /// None is explicitly 0, so a default BindingType is None. The rest follow in declaration
    /// order: Table 1, VR 2, VR_BIT 3, IO 4, Unknown 5. Reordering them changes their numbers.
    /// </summary>
    public enum BindingType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Table Variable - TN_VAR_TABLE, TN_WORD_TABLE, TN_BOOL_TABLE, TN_RWORD_TABLE
        /// </summary>
        Table,
        /// <summary>
        /// VR: All except those with * marked on their left.
        /// MBx,MWx,MDx,MFx,MW,MD,MF,p. RBx,RDx,RFx,RW,RD,RF,p. GBx,GLx,GRx,p. ABx,ALx,ARx,AWp
        /// </summary>
        VR,
        /// <summary>
        /// VR bit: M[X]x,R[X]x,G[X]x,A[X]x
        /// </summary>
        VR_BIT,
        /// <summary>
        /// I/O: Start with any combination of one driver letter { A, B, C, D } followed by % character  And then contains  
        /// Input/output IX,QXx,IWx,QWx,IBx,QBx,p. or ILx,QLx.
        /// Process image M RAM M[W,B,L,R[WRx] p.] and G RAM G[B,L,R[R]x,D[W]x] p.* and A RAM A[B,L,R[R]x,D[W]x] p.*
        /// </summary>
        IO,
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,
    }
}
