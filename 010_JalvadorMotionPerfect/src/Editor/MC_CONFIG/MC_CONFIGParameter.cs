/*
 * Reads and writes the parameter lines of a config text, where each line holds a name, an optional
 * modifier such as AXIS(1), an equals sign, a value and an optional apostrophe comment. Parse
 * walks a line iterator, gathers whole-line comments into a pending comment, and builds one
 * MCConfigParameterBase per assignment line carrying that comment. ToString turns a parameter back
 * into comment lines plus an assignment line, and Format joins parameters with blank lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    /// <summary>
    /// Holds a modifier name and the text inside its parentheses; ToString renders them back as
    /// name(value), the form Parse reads.
    /// </summary>
    public class MCConfigModifierBase:NotifyPropertyChangedBase,IMCConfigModifier
    {
        private readonly string _name;
        private string _value;
        public MCConfigModifierBase(string name,string value) { _name=name;_value=value;}
        public MCConfigModifierBase(string name) : this(name,string.Empty) { }
        public string Name { get { return _name; } }
        public string Value { get { return _value; } set { if (_value != value) { _value=value;NotifyPropertyChanged("Value");}}}
        public IMCConfigModifier Clone() {
            return new MCConfigModifierBase(Name) { Value = Value };
        }
        public override string ToString() {
            return string.Format("{0}({1})",Name,Value);
        }
    }

    /// <summary>
    /// One parameter line whose Name is fixed at construction, while Comment, Modifier and Value
    /// raise PropertyChanging before and PropertyChanged after each real change.
    /// </summary>
    public class MCConfigParameterBase:NotifyPropertyChangedBase,IMCConfigParameter,INotifyPropertyChanged,INotifyPropertyChanging
    {
        private string _name;
        private string _comment, _value;
        private IMCConfigModifier _modifier;
        public MCConfigParameterBase(string name, string comment) {_name=name;_comment=comment;}
        public MCConfigParameterBase(string name,IMCConfigModifier modifier) { _name = name; _modifier = modifier; }
        public string Name {get {return _name;}}
        public string Comment { get { return _comment; } set { if (_comment != value) {NotifyPropertyChanging("Comment");_comment = value; NotifyPropertyChanged("Comment");}} }
        public IMCConfigModifier Modifier { get { return _modifier; } set { if (_modifier != value) { NotifyPropertyChanging("Modifier"); _modifier=value;NotifyPropertyChanged("Modifier");}} }
        /// <summary>
        /// The comparison is case-sensitive, so a change in letter case alone still counts as a
        /// change and notifies.
        /// </summary>
        public string Value { get { return _value; } set { if (string.Compare(_value, value, false) != 0) { NotifyPropertyChanging("Value"); _value = value; NotifyPropertyChanged("Value"); } } }
        /// <summary>
        /// Requires a non-blank name and value; the validator is optional and, when given, must
        /// also accept the parameter.
        /// </summary>
        public bool IsComplete(IMCConfigParameterValidator validator) {
            if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Value)) { return false; }
            if (validator != null && !validator.Validate(this)) { return false; }
            return true;
        }
        public event PropertyChangingEventHandler PropertyChanging;
        private void NotifyPropertyChanging(string propertyName){
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }
        public IMCConfigParameter Clone(){
            return new MCConfigParameterBase(Name, Modifier?.Clone()) { Comment = Comment, Value = Value };
        }
        public override string ToString() {
            StringBuilder s=new StringBuilder();
            if(!string.IsNullOrWhiteSpace(Comment)){
                // Trimming each line also drops the \r of CRLF breaks, and a missing leading
                // apostrophe is added. For example, comment "max\r\nlimit" with name SPEED,
                // modifier AXIS(1) and value 100 gives 'max, 'limit, then SPEED AXIS(1) = 100.
                foreach (string line in Comment.Split('\n')) {
                    string _comment=line.Trim();
                    if (!_comment.StartsWith("'")) { _comment = "'" + _comment; }
                    s.Append(_comment);s.Append("\r\n");
                }
            }
            if (!string.IsNullOrWhiteSpace(Name)) {
                s.Append(Name);
            }
            if (Modifier != null && !string.IsNullOrWhiteSpace(Modifier.Name)) {
                s.Append(" " + Modifier.ToString());
            }
            // The equals sign is written even when there is no value, so a line like "SPEED = "
            // still parses back as an assignment.
            s.Append(" = "); //parameter assignment symbol " = "
            if (!string.IsNullOrWhiteSpace(Value)) {
                s.Append(Value);
            }
            return s.ToString();
        }
        /// <summary>
        /// Comment is the only group in this pattern, so Groups[1] in Parse reads the text after
        /// the apostrophe.
        /// </summary>
        private static readonly Regex _regexComment = new Regex(@"^\s*\'(?<Comment>.*)", RegexOptions.Compiled|RegexOptions.CultureInvariant|RegexOptions.IgnoreCase);
        /// <summary>
        /// Name is the first non-blank token, and the optional modifier is a token with parentheses
        /// ending at a closing parenthesis followed by '='. Value accepts only word characters,
        /// dots, commas, double quotes and dollar signs, and a later apostrophe starts an inline
        /// comment.
        /// </summary>
        private static readonly Regex _regexParameterWithModifier = new Regex(@"^\s*(?<Name>\S+)\s*(?<Modifier>\S+?\(.*\))?\s*=\s*(?<Value>[\w.,""\$]+)?(\s*\'(?<Comment>.*))?", RegexOptions.Compiled|RegexOptions.CultureInvariant|RegexOptions.IgnoreCase);
        private static readonly Regex _regexModifier = new Regex(@"^\s*(?<ModifierName>\S+)\s*(\((?<ModifierValue>.*)\))\s*", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// Splits text like AXIS(1) into name AXIS and value 1; when there is no match, both
        /// outputs are empty and the method returns false.
        /// </summary>
        public static bool ParseModifier(string text,out string name,out string value) {
            name=value=string.Empty;
            Match m = _regexModifier.Match(text);
            if (m.Success) {
                var groupName=m.Groups["ModifierName"];
                var groupValue = m.Groups["ModifierValue"];
                name = groupName.Value;
                value = groupValue.Value;
                return true;
            }
            return false;
        }
        private static bool ParseModifier(Group group, out string name, out string value) {
            name = value = string.Empty;
            if (group != null && group.Success) {
                return ParseModifier(group.Value, out name, out value);
            }
            return false;
        }
        public static IEnumerable<IMCConfigParameter> Parse(Jalvador.SharedLibrary.Interfaces.ILineIterator iterator) {
            List<IMCConfigParameter> parameters=new List<IMCConfigParameter>();
            // Whole-line comments gather here, joined by CRLF, until the next parameter line takes
            // them.
            StringBuilder comment = new StringBuilder();
            while (iterator.MoveNext()) {
                string text = iterator.Text;
                if (!string.IsNullOrWhiteSpace(text)) {
                    var match = _regexComment.Match(text);
                    if (match.Success) {
                        string commentString = match.Groups[1].Value;
                        if (!string.IsNullOrWhiteSpace(commentString)) {
                            if (comment.Length>0) { comment.Append("\r\n"); }
                            comment.Append(commentString);
                        }
                    } else {
                        // Lines that match neither pattern are skipped, and the pending comment
                        // carries on to the next parameter.
                        match = _regexParameterWithModifier.Match(text);
                        if (match.Success) {
                            Group groupName = match.Groups["Name"];
                            Group groupModifier = match.Groups["Modifier"];
                            Group groupValue = match.Groups["Value"];
                            Group groupComment = match.Groups["Comment"];
                            if (groupName != null && groupName.Success) {
                                IMCConfigModifier modifier=null;
                                string name = string.Empty;
                                if(groupModifier!=null && groupModifier.Success){
                                    if (ParseModifier(groupModifier, out var modName, out var modValue)) {
                                        modifier = new MCConfigModifierBase(modName, modValue);
                                    }
                                    name = groupName.Value;
                                } else {
                                    name = groupName.Value;
                                }
                                // The inline comment goes after any pending comment lines, so a
                                // parameter's comment reads top to bottom.
                                if (groupComment != null && groupComment.Success && !string.IsNullOrWhiteSpace(groupComment.Value)) {
                                    if (comment.Length>0) { comment.Append("\r\n"); }comment.Append(groupComment.Value);
                                }
                                // For example, the lines "'max" then "SPEED AXIS(1) = 100 'limit"
                                // give Name SPEED, modifier AXIS with value 1, Value 100 and
                                // Comment "max\r\nlimit".
                                MCConfigParameterBase parameter = new MCConfigParameterBase(name, comment.ToString()) { Modifier=modifier };
                                if (groupValue != null && groupValue.Success) {
                                    parameter.Value=groupValue.Value;
                                }
                                // Clearing here keeps these comments from being attached to the
                                // following parameter as well.
                                parameters.Add(parameter);comment.Clear();
                            }
                        }
                    }
                }
            }
            return parameters;
        }
        public static void Format(IEnumerable<IMCConfigParameter> parameters, TextWriter stream) {
            bool first=true;
            foreach (IMCConfigParameter parameter in parameters) {
                // Two line breaks between parameters leave one blank line, with none before the
                // first parameter or after the last.
                if (first) { first = false; }else { stream.WriteLine(); stream.WriteLine();}
                stream.Write(parameter);                
            }
        }
    }
}
