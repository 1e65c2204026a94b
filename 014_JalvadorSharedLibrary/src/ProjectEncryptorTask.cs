/*
 * Wraps an encryption task's fixed display data and two caller-supplied delegates behind
 * IEncryptionTask. Constructors chain down to the full one, filling defaults, and CanRun and Run
 * then call the stored delegates with the given context.
 */
using System;

namespace Jalvador.SharedLibrary
{
  public class ProjectEncryptorTask : IEncryptionTask
  {
    private string _id;
    private bool _isVisible;
    private string _title;
    private string _description;
    private Uri _icon;
    private EncryptionTaskDelegate _taskProc;
    private EncryptionTaskDelegate _taskCanRunProc;
    private bool _taskCanStartActions = false;

    public delegate bool EncryptionTaskDelegate(IEncryptionContext context);

    /// <summary>
    /// Chains with a null can-run delegate, so CanRun returns true for any context.
    /// </summary>
    public ProjectEncryptorTask(string title, string description, Uri icon, 
      EncryptionTaskDelegate taskProc)
      : this(title, description, icon, taskProc, null)
    {
    }

    /// <summary>
    /// Uses the title as the id, makes the task visible and sets CanStartActions to false.
    /// </summary>
    public ProjectEncryptorTask(string title, string description, Uri icon,
      EncryptionTaskDelegate taskProc, EncryptionTaskDelegate taskCanRunProc)
      : this(title, true, title, description, icon, taskProc, taskCanRunProc, false)
    {
    }

    public ProjectEncryptorTask(string id, bool isVisible, string title, string description, Uri icon,
      EncryptionTaskDelegate taskProc, EncryptionTaskDelegate taskCanRunProc, bool taskCanStartActions)
    {
      _id = id;
      _isVisible = isVisible;
      _title = title;
      _description = description;
      _icon = icon;
      _taskProc = taskProc;
      _taskCanRunProc = taskCanRunProc;
      _taskCanStartActions = taskCanStartActions;
    }

    #region IEncryptionTask Members

    public string Id
    {
      get { return _id; }
    }

    public bool IsVisible
    {
      get { return _isVisible; }
    }

    public string Title
    {
      get { return _title; }
    }

    public string Description
    {
      get { return _description; }
    }

    public Uri Icon
    {
      get { return _icon; }
    }

    public bool CanStartActions
    {
      get { return _taskCanStartActions; }
    }

    public bool CanRun(IEncryptionContext context)
    {
      // Without a can-run delegate the task counts as runnable; otherwise the delegate decides.
      return _taskCanRunProc == null || _taskCanRunProc(context);
    }

    public bool Run(IEncryptionContext context)
    {
      // A null run delegate makes Run return false instead of throwing; otherwise the delegate's
      // result is returned.
      return _taskProc != null && _taskProc(context);
    }

    #endregion
  }
}
