/*
 * The base task records whether it has run; ContainerTask groups subtasks into one undo step. Its
 * constructor calls StopUndoRedo, and its AddTask runs each subtask at once. When the container is
 * then passed to UndoManager.AddTask, its first Do only marks it initialized, because the subtasks
 * already ran; later Do calls replay them in order, and Undo reverses them last to first.
 */
using System.Collections.Generic;
using SeldeTro.UndoRedo;

namespace SeldeTro.UndoRedo
{
  public class UndoableTask
  {
    bool done;
    protected bool Done { get { return done; } }

    public bool Seamless { get; protected set; }
    protected string Description { get; set; }

    protected UndoableTask()
    { Description = "No info"; }

    public virtual void Do()
    { done = true; }

    public virtual void Undo()
    { done = false; }

    public override string ToString()
    { return Description; }

    public virtual void LaunchUI()
    { }

  }

  public class ContainerTask : UndoableTask
  {
    public List<UndoableTask> Tasks { get; private set; }
    bool initialized;

    private ContainerTask()
    { }

    public ContainerTask(string description)
    {
      Tasks = new List<UndoableTask>();
      Description = description;

      UndoManager.StopUndoRedo();
    }

    public override void Do()
    {
      if (initialized)
      {
        for (int i = 0; i < Tasks.Count; i++)
          Tasks[i].Do();
      }
      else
        initialized = true;
      
      base.Do();
    }

    public override void Undo()
    {
      for (int i = Tasks.Count - 1; i >= 0; i--)
        Tasks[i].Undo();
      base.Undo();
    }

    public void AddTask(UndoableTask task)
    {
      if (task != null)
      {
        Tasks.Add(task);
        task.Do();
      }
    }

    /// <summary>
    /// Shows the first subtask's UI; an empty container shows nothing.
    /// </summary>
    public override void LaunchUI()
    {
      if (Tasks.Count > 0)
        Tasks[0].LaunchUI();
    }
  }
}
