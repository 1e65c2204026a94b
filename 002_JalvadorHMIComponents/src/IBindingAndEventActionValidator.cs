using System;
using System.Collections.Generic;
using System.Linq;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.HMIComponents.Editor;
using Jalvador.TGDLib;
using System.Windows.Forms;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Provides access to sufficient information about Pages and Controls in a TGT and TGD specifciation to support
    /// validating binding and event action expressions in a generic way.  For example, the GenericValidator implements this and 
    /// can be loaded with the current controls and pages from the designer to be used to check expressions for validity.  This allows
    /// custom InputPanels, such as the SimpleInputPanel used in testing to be equally as powerful as a designer one where
    /// more informaiton is available for validating. 
    /// </summary>
    public interface IBindingAndEventActionValidator
    {
        /// <summary>
        /// This gives validators access to the editor control. This is an optional getter.
        /// It is used for validating controls that are not in the designer directly. 
        /// </summary>
        HMIEditorControl EditorControl { get; }

        /// <summary>
        /// validation against the current list of controls  
        /// </summary>
        bool HasControl(string controlName);

        /// <summary>
        /// Returns an enumeration of each control as sufficient information for intellisense to work.
        /// </summary>
        IEnumerable<Control> Controls { get; }

        /// <summary>
        /// validation against the given control's properties
        /// </summary>
        bool HasControlProperty(string controlName, string propertyName, bool bindableOnly);

        /// <summary>
        /// Validation against the control's event
        /// </summary>
        bool HasControlEvent(string controlName, string eventName);

        /// <summary>
        /// Access to the bindable attribute
        /// </summary>
        HMIBindingMode GetAllowedBindingMode(string controlName, string propertyName);

        /// <summary>
        /// Returns the name of the event for the control that is used for
        /// writing the control's value.
        /// 
        /// </summary>
        string GetDefaultWriteEvent(string controlName, string propertyName);

        /// <summary>
        /// validation against a value the control property.  Null is always accepted, empty strings are not.
        /// </summary>
        bool IsValueValidForControlProperty(string value, string controlName, string propertyName);

        /// <summary>
        /// validation against the page names
        /// </summary>
        bool HasPage(string pageName);

        /// <summary>
        /// Returns an intellisense-based enumeration of page names
        /// </summary>
        IEnumerable<string> PageNames { get; }

        /// <summary>
        /// validation against the program names
        /// </summary>
        bool HasProgram(string programName);

        /// <summary>
        /// validation against the variable names in a program
        /// </summary>
        bool HasVariable(string programName, string variableName);

        /// <summary>
        /// validates against known compile state
        /// </summary>
        bool IsProgramCompiled(string programName, bool compile);

        /// <summary>
        /// ensures AXIS(axisNum) is within the range 0-axisCount.
        /// </summary>
        bool IsAxisIndexValid(int number);

        /// <summary>
        /// ensures VR index is within range.
        /// </summary>
        bool IsVRIndexValid(int index);

        /// <summary>
        /// ensures TABLE index is within range.
        /// </summary>
        bool IsTABLEIndexValid(int index);

        /// <summary>
        /// ensures I/O index is within range.
        /// </summary>
        bool IsINIndexValid(int index);

        /// <summary>
        /// ensures io range is valid.
        /// </summary>
        bool IsINRangeValid(int index, int endIndex);

        /// <summary>
        /// ensures the refresh time is within the allowed range.
        /// </summary>
        bool IsRefreshTimeValid(int milliseconds);

        /// <summary>
        /// Ensures position is 0-based range limited by the die size.
        /// </summary>
        bool IsSlotValid(int slot);

        /// <summary>
        /// Ensures this is in the allowed range between 0 and max threads.
        /// </summary>
        bool IsProcessIDValid(int processID);

        /// <summary>
        /// Ensures the given port is within the allowed port range for HMI variable access.
        /// </summary>
        bool IsPortValid(int port);


        /// <summary>
        /// Ensures the given system variable is valid.  Modifier can be empty or null to indicate no modifier, otherwise it must be AXIS, IN, OUT, TABLE, or VR.
        /// </summary>
        bool IsSystemVariableNameValid(string sysVariableName, string modifier, bool editableOnly);

        /// <summary>
        /// Returns a sotrted enumeration of sys variable names taking into account editable only and the modifier.
        /// </summary>
        IEnumerable<string> GetSystemVariables(string modifier, bool editableOnly);

        /// <summary>
        /// Returns an enumeration of the program names that may have hmi visible variables.
        /// </summary>
        IEnumerable<string> ProgramNames { get; }

        /// <summary>
        /// Lists available variable names for a program
        /// </summary>
        IEnumerable<VariableEntry> GetProgramVariables(string progName);

        /// <summary>
        /// Returns all of the messages classes that inherit from MCSource and are public types directly on MCSource.
        /// </summary>
        IEnumerable<TypeUIInfo> GetMCSourceTypes(IList<Type> ignore);

        /// <summary>
        /// To test if the type name inerhits from KeyPadInput
        /// </summary>
        bool IsKeyPadInputTypeValid(string inputType);

        /// <summary>
        /// To get a list of KeyPadInput.
        /// </summary>
        IEnumerable<string> KeyPadInputTypes { get; }

        /// <summary>
        /// validation against the command
        /// </summary>
        bool IsCommandValid(string command);

        /// <summary>
        /// Returns a dictionary of group -> parameter names that are available for the AXIS(0) property.
        /// Used for macro access variables
        /// </summary>
        Dictionary<string, List<string>> GetAxisParameterGroups(bool writableOnly);
                
        /// <summary>
        /// To test if the control has an EnteredText event
        /// </summary>
        bool CanInputText(string controlTypeName);


        /// <summary>
        /// Called to schedule processing of errors in an expression.  This is needed to make the application more interactive and responsive
        /// during processing.
        /// </summary>
        void ScheduleValidation(ValidationBase obj);
    }
}
