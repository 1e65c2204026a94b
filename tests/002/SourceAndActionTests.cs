/*
 * Checks that source and event action strings survive parsing and writing back unchanged, that
 * malformed syntax is refused, that a thin image still gets a visible thumbnail, and that
 * validation marks sources and bindings invalid or valid. The parsing tests need no editor; the
 * validation test runs against FakeValidator, whose fixed answers set the ranges each source is
 * checked against. A corrected source is validated again and must then report valid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalvador.CommunicationsLibrary;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.TGDLib;
using Xunit;

namespace Jalvador.Tests.P002
{
	public class SourceAndActionTests
	{
		/// <summary>
		/// One source of each kind keeps its TGD form (bindings) and its exec form (actions); a bit
		/// of a register is read as that bit.
		/// </summary>
		[Fact]
		public void SourcesKeepTheirTGDAndExecForms()
		{
			// Each source makes two round trips: TGD string to source and back, and TGD string to
			// the exec read expression, parsed back into a source, then to TGD again.
			foreach (string tgd in new[] { "VR:12", "TABLE:100", "AXIS:MPOS:2", "SYSTEM:WDOG:SLOT(1)", "SYSTEM:PROC_STATUS:PROC(3)",
				"SYSTEM:ADDRESS:PORT(2)", "PROGRAM:arr(1,2):MAIN:-1", "IN:7", "SYSTEM:WDOG", "%Label1.Text%" })
			{
				MCSourceBase source = MCSourceBase.FromTGDBinding(tgd);
				Assert.Equal(tgd, source.TGDString);
				Assert.Equal(tgd, MCSourceBase.FromExecExpression(source.ToExecRead()).TGDString);
			}
			// TABLE:20:3 names bit 3 of TABLE(20), so the copy masks with 2^3 = 8 and divides by
			// 8, leaving 0 or 1 in VR(1).
			var copyBit = new EventActionCopyValue() { Target = MCSourceBase.FromTGDBinding("VR:1"), Source = MCSourceBase.FromTGDBinding("TABLE:20:3") };
			Assert.Equal("Exec;VR(1)=(TABLE(20) AND 8)/8", copyBit.TGDString);
		}

		[Fact]
		public void UnknownSourceSyntaxIsRefused()
		{
			// Both an unknown TGD prefix and an unfinished exec expression throw
			// ApplicationException rather than yielding a source.
			Assert.Throws<ApplicationException>(() => MCSourceBase.FromTGDBinding("NOSUCH:1"));
			Assert.Throws<ApplicationException>(() => MCSourceBase.FromExecExpression("1+"));
		}

		/// <summary>
		/// One action of each kind is read from its TGD form and written back the same.
		/// </summary>
		[Fact]
		public void ActionsKeepTheirTGDForm()
		{
			// Each key is both the input and the expected output. The Exec forms are told apart
			// only by shape: TABLE(4,TABLE(4)-1) parses as a step, VR(3)=(VR(3)=0) as a toggle and
			// VR(1)=MPOS AXIS(0) as a copy.
			var kinds = new Dictionary<string, Type>
			{
				{ "GotoPage;Main", typeof(EventActionGotoPage) },
				{ "VS;VR:5;10", typeof(EventActionSetVariable) },
				{ "Exec;TABLE(4,TABLE(4)-1)", typeof(EventActionIncDec) },
				{ "Exec;VR(1)=MPOS AXIS(0)", typeof(EventActionCopyValue) },
				{ "Exec;VR(3)=(VR(3)=0)", typeof(EventActionToggleValue) },
				{ "Exec;RUN \"MAIN\"", typeof(EventActionExecCommand) },
				{ "OpenKeyPad;Numeric;TextBox1", typeof(EventActionOpenKeyPad) },
			};
			foreach (var kind in kinds)
			{
				EventActionBase action = EventActionBase.FromTGDAction(kind.Key);
				Assert.IsType(kind.Value, action);
				Assert.Equal(kind.Key, action.TGDString);
			}
		}

		/// <summary>
		/// An expression with more than a toggle or a step in it is kept whole.
		/// </summary>
		[Fact]
		public void LongerExpressionsAreNotCutToAToggleOrAStep()
		{
			// Each string starts like a toggle or a step but carries a further term, so it must
			// come back whole rather than shortened to the recognised form.
			foreach (string tgd in new[] { "Exec;VR(3)=(VR(3)=0)+1", "Exec;VR(1)=VR(1)+1*2" })
				Assert.Equal(tgd, EventActionBase.FromTGDAction(tgd).TGDString);
		}

		/// <summary>
		/// A wide, thin image (a separator line) gets a thumbnail at least one pixel high.
		/// </summary>
		[Fact]
		public void ThinImageGetsAThumbnail()
		{
			// The loader delegate returns size 0 and null, so only the given bitmap is used.
			// Scaling 1000x10 to width 32 gives a height of 10*32/1000 = 0.32, which would round
			// to 0; the thumbnail keeps at least 1.
			var image = new HMIImage((string f, out long size) => { size = 0; return null; }, new System.Drawing.Bitmap(1000, 10), "line.png", 100, null);
			Assert.Equal(new System.Drawing.Size(32, 1), image.ThumbnailImage.Size);
		}

		[Fact]
		public void InvalidSourceIsReportedByValidation()
		{
			var validator = new FakeValidator();
			// VR index 5000 is outside FakeValidator's 0 to 1023 range, so both the source and the
			// binding are invalid. The refresh time of 500 passes the 50 ms minimum.
			var binding = new PropertyDataBinding("Label1", "Text", MCSourceBase.FromTGDBinding("VR:5000"),
				HMIBindingMode.ReadOnly, HMIBindingMode.ReadWrite, "LostFocus", 500);
			binding.ValidateAgainst(validator);
			Assert.False(binding.MCSource.IsValid);
			Assert.False(binding.IsValid);

			// Assigning a new source does not revalidate, so ValidateAgainst is called again
			// before checking.
			binding.MCSource = MCSourceBase.FromTGDBinding("VR:5");
			binding.ValidateAgainst(validator);
			Assert.True(binding.IsValid);

			// arr is declared with 4 elements, so index 9 fails and index 2 passes; an element of
			// a numeric array reads as Numeric.
			var program = (MCSourceToProgramVariable)MCSourceBase.FromTGDBinding("PROGRAM:arr(9):MAIN:-1");
			program.ValidateAgainst(validator);
			Assert.False(program.IsValid);
			program.ArrayIndex = new[] { 2 };
			program.ValidateAgainst(validator);
			Assert.True(program.IsValid);
			Assert.Equal(EDPROG.VariableType.Numeric, program.ValueType);
		}
	}

	/// <summary>
	/// A page with the control Label1 (Text), a program MAIN with a numeric array arr[4], VR and
	/// TABLE indices below 1024.
	/// </summary>
	class FakeValidator : IBindingAndEventActionValidator
	{
		/// <summary>
		/// Returns null, so validation under test must not depend on a live editor.
		/// </summary>
		public HMIEditorControl EditorControl { get { return null; } }
		public bool HasControl(string controlName) { return controlName == "Label1"; }
		public IEnumerable<Control> Controls { get { return new Control[] { new Label() { Name = "Label1" } }; } }
		public bool HasControlProperty(string controlName, string propertyName, bool bindableOnly) { return HasControl(controlName) && propertyName == "Text"; }
		public bool HasControlEvent(string controlName, string eventName) { return HasControl(controlName); }
		public HMIBindingMode GetAllowedBindingMode(string controlName, string propertyName) { return HMIBindingMode.ReadWrite; }
		public string GetDefaultWriteEvent(string controlName, string propertyName) { return "LostFocus"; }
		public bool IsValueValidForControlProperty(string value, string controlName, string propertyName) { return true; }
		public bool HasPage(string pageName) { return pageName == "Main"; }
		public IEnumerable<string> PageNames { get { return new[] { "Main" }; } }
		public bool HasProgram(string programName) { return programName == "MAIN"; }
		public bool HasVariable(string programName, string variableName) { return HasProgram(programName) && variableName == "arr"; }
		public bool IsProgramCompiled(string programName, bool compile) { return true; }
		/// <summary>
		/// Axis, VR, TABLE, IN, slot, process and port checks are plain half-open ranges starting
		/// at 0.
		/// </summary>
		public bool IsAxisIndexValid(int number) { return number >= 0 && number < 8; }
		public bool IsVRIndexValid(int index) { return index >= 0 && index < 1024; }
		public bool IsTABLEIndexValid(int index) { return index >= 0 && index < 1024; }
		public bool IsINIndexValid(int index) { return index >= 0 && index < 64; }
		public bool IsINRangeValid(int index, int endIndex) { return IsINIndexValid(index) && IsINIndexValid(endIndex); }
		public bool IsRefreshTimeValid(int milliseconds) { return milliseconds >= 50; }
		public bool IsSlotValid(int slot) { return slot >= 0 && slot < 4; }
		public bool IsProcessIDValid(int processID) { return processID >= 0 && processID < 22; }
		public bool IsPortValid(int port) { return port >= 0 && port < 4; }
		/// <summary>
		/// Accepts only MPOS, and only when editable names are not required, so MPOS validates as a
		/// read source but not as a write target.
		/// </summary>
		public bool IsSystemVariableNameValid(string sysVariableName, string modifier, bool editableOnly) { return sysVariableName == "MPOS" && !editableOnly; }
		public IEnumerable<string> GetSystemVariables(string modifier, bool editableOnly) { return new[] { "MPOS" }; }
		public IEnumerable<string> ProgramNames { get { return new[] { "MAIN" }; } }
		public IEnumerable<EDPROG.VariableEntry> GetProgramVariables(string progName) { return new[] { new EDPROG.VariableEntry("arr", EDPROG.VariableType.NumericArray, 4) }; }
		public IEnumerable<TypeUIInfo> GetMCSourceTypes(IList<Type> ignore) { return new TypeUIInfo[0]; }
		public bool IsKeyPadInputTypeValid(string inputType) { return inputType == "Numeric"; }
		public IEnumerable<string> KeyPadInputTypes { get { return new[] { "Numeric" }; } }
		public bool IsCommandValid(string command) { return true; }
		public Dictionary<string, List<string>> GetAxisParameterGroups(bool writableOnly) { return new Dictionary<string, List<string>>(); }
		public bool CanInputText(string controlTypeName) { return controlTypeName.EndsWith("TextBox"); }
		/// <summary>
		/// Runs the validation at once on the calling thread, so IsValid is already set when the
		/// scheduling call returns.
		/// </summary>
		public void ScheduleValidation(ValidationBase obj) { obj.ValidateAgainst(this); }
	}
}
