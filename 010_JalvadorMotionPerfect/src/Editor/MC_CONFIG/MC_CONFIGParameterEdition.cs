/*
 * Undo and redo steps for parameter edits, each acting through an IMCConfigParameterEditor that
 * finds parameters by name and modifier text. A group replays several steps as one.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    internal interface IMC_CONFIGEditAction {
	void Undo(IMCConfigParameterEditor context);
	void Redo(IMCConfigParameterEditor context);
    }
    internal class MC_CONFIGEditAction_Add:IMC_CONFIGEditAction
    {
	private IMCConfigParameter _parameter;
	/// <summary>
	/// Keeps a clone, so what Redo restores comes from the copy taken here rather than from the
	/// live parameter.
	/// </summary>
	public MC_CONFIGEditAction_Add(IMCConfigParameter added){
	    _parameter = added.Clone();
	}
	public virtual void Undo(IMCConfigParameterEditor context) {
	    // The lookup key is the name plus the modifier's ToString text, or null when there is no
	    // modifier.
	    IMCConfigParameter p=context.FindParameter(_parameter.Name, _parameter.Modifier != null ? _parameter.Modifier.ToString() : null);
	    if (p != null) {
		context.ReleaseParameter(p);
	    }
	}
	public virtual void Redo(IMCConfigParameterEditor context) {
	    // Asks the editor for the parameter by the same key and copies back the recorded value and
	    // comment.
	    IMCConfigParameter p=context.RequestParameter(_parameter.Name, _parameter.Modifier != null ? _parameter.Modifier.ToString() : null);
	    if (p != null) {
		p.Value = _parameter.Value;
		p.Comment = _parameter.Comment;
	    }
	}
    }
    /// <summary>
    /// Deleting is adding in reverse: Undo re-creates the parameter and Redo releases it again.
    /// </summary>
    internal class MC_CONFIGEditAction_Delete:MC_CONFIGEditAction_Add
    {
	public MC_CONFIGEditAction_Delete(IMCConfigParameter deleted) : base(deleted){}
	public override void Undo(IMCConfigParameterEditor context) {
	    base.Redo(context);
	}
	public override void Redo(IMCConfigParameterEditor context) {
	    base.Undo(context);
	}
    }
    internal class MC_CONFIGEditAction_Modify:IMC_CONFIGEditAction
    {
	private string _comment, _value;
	private IMCConfigParameter _parameter;
	public MC_CONFIGEditAction_Modify(IMCConfigParameter modified) {
	    _parameter = modified;
	    // These are the before-edit comment and value. Undo swaps them with the current ones, so
	    // the same call serves as Redo and repeated calls alternate between the two states.
	    _comment = _parameter.Comment;_value = _parameter.Value;
	}
	public virtual void Undo(IMCConfigParameterEditor context) {
	    IMCConfigParameter p=context.FindParameter(_parameter.Name, _parameter.Modifier != null ? _parameter.Modifier.ToString() : null);
	    if (p != null) {
		var c =p.Comment; var v = p.Value;
		p.Value = _value;p.Comment = _comment;
		_comment = c; _value = v;
	    }
	}
	public virtual void Redo(IMCConfigParameterEditor context) {
	    Undo(context);
	}
    }
    internal class MC_CONFIGEditAction_Group:IMC_CONFIGEditAction
    {
	private List<IMC_CONFIGEditAction> _actions = new List<IMC_CONFIGEditAction>();
	public MC_CONFIGEditAction_Group() { }
	public void PushAction(IMC_CONFIGEditAction action) {_actions.Add(action);}
	public bool HasActions { get{return _actions.Count>0;}}
	public virtual void Undo(IMCConfigParameterEditor context) {
	    // Steps are undone in reverse order so each one sees the state its own Redo left.
	    foreach (var action in _actions.Reverse<IMC_CONFIGEditAction>()) { action.Undo(context);}
	}
	public virtual void Redo(IMCConfigParameterEditor context) {
	    foreach (var action in _actions) { action.Redo(context); }
	}
    }
}
