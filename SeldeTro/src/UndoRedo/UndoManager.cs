/*
 * Keeps global undo and redo stacks of UndoableTask objects. AddTask runs a task, records it and
 * clears redo; Undo and Redo move tasks between the stacks, running Undo or Do, then show the
 * task's UI. MarkForUndo is false while a task runs and true afterwards; StopUndoRedo turns it off
 * until StartUndoRedo or the next AddTask, Undo or Redo sets it again. UndoHelper, when set, is
 * told CanUndo and CanRedo as stacks change between empty and non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldeTro.UndoRedo
{
  public static class UndoManager
  {
    static Stack<UndoableTask> undoStack = new Stack<UndoableTask>();
    static Stack<UndoableTask> redoStack = new Stack<UndoableTask>();
    static IAcpFeatureSection currentSection = null;
    public static LaunchSection   LaunchSectionHandler = null;

    public static void GoToSection(IAcpFeatureSection section)
    {
      if (LaunchSectionHandler != null)
        LaunchSectionHandler(section);
    }

    /// <summary>
    /// It selectively allows the queueing of task.
    /// False by default
    /// </summary>
    public static bool MarkForUndo { get; private set; }

    internal static AcpUndoHelper UndoHelper { get; set; }

    /// <summary>
    /// A seamless task on an empty undo stack runs but is not recorded. Each recorded task marks
    /// FeatureManager.ActiveDocument dirty, so an active document must exist. MarkForUndo ends true
    /// even if it was false before the call.
    /// </summary>
    public static void AddTask(UndoableTask task)
    {
      MarkForUndo = false;
      task.Do();
      MarkForUndo = true;

      if (undoStack.Count == 0 && task.Seamless == true)
        return;

      undoStack.Push(task);
      redoStack.Clear();

      if (UndoHelper != null)
      {
        if (undoStack.Count == 1)
          UndoHelper.CanUndo = true;
        if (redoStack.Count == 0)
          UndoHelper.CanRedo = false;
      }
      FeatureManager.ActiveDocument.IsDirty = true;      
    }

    public static bool StopUndoRedo()
    {
      bool retVal = MarkForUndo;
      MarkForUndo = false;
      return retVal;
    }

    public static void StartUndoRedo()
    {
      MarkForUndo = true;
    }

    public static bool CanUndo
    { get { return undoStack.Count > 0; } }

    public static bool CanRedo
    { get { return redoStack.Count > 0; } }

    /// <summary>
    /// Expects a non-empty undo stack, since Stack.Pop throws InvalidOperationException otherwise;
    /// check CanUndo first. Returns true whenever it returns, even after a failed task reset the
    /// stacks.
    /// </summary>
    public static bool Undo()
    {
      MarkForUndo = false;
      UndoableTask task = UndoImpl();
      if (task != null)
        task.LaunchUI();
      if (UndoHelper != null)
      {
        if (undoStack.Count == 0)
          UndoHelper.CanUndo = false;
        if (redoStack.Count == 1)
          UndoHelper.CanRedo = true;
      }
      MarkForUndo = true;
      return true;
    }

    /// <summary>
    /// An ArgumentOutOfRangeException from the task's Undo wipes both stacks and returns null; the
    /// failed task is dropped instead of moving to redo.
    /// </summary>
    private static UndoableTask UndoImpl()
    {
      UndoableTask retVal = undoStack.Pop();
      try
      {
        retVal.Undo();
      }
      catch (ArgumentOutOfRangeException)
      {
        Reset();
        return null;
      }
      redoStack.Push(retVal);
      return retVal;
    }

    public static bool Redo()
    {
      MarkForUndo = false;
      UndoableTask task = RedoImpl();
      if (task != null)
        task.LaunchUI();
      if (UndoHelper != null)
      {
        if (undoStack.Count == 1)
          UndoHelper.CanUndo = true;
        if (redoStack.Count == 0)
          UndoHelper.CanRedo = false;
      }
      MarkForUndo = true;
      return true;
    }


    /// <summary>
    /// An exception from Do propagates after the task has already left the redo stack.
    /// </summary>
    private static UndoableTask RedoImpl()
    {
      UndoableTask retVal = redoStack.Pop();
      retVal.Do();
      undoStack.Push(retVal);
      return retVal;
    }

    /// <summary>
    /// Asking for more tasks than the stack holds returns false with nothing undone, and the loop
    /// stops early if a task failure reset the stacks. CanRedo is raised when redo now holds
    /// exactly count tasks, for example undoing 3 onto an empty redo stack.
    /// </summary>
    public static bool UndoMultiple(int count)
    {
      if (count > undoStack.Count)
        return false;

      UndoableTask lastTask = null;

      MarkForUndo = false;
      for (int i = 0; i < count; i++)
      {
        lastTask = UndoImpl();
        if (lastTask == null)
          break;
      }
      MarkForUndo = true;

      // As in Undo, UndoHelper is told only when a stack empties or stops being empty.
      if (UndoHelper != null)
      {
        if (undoStack.Count == 0)
          UndoHelper.CanUndo = false;
        if (redoStack.Count == count)
          UndoHelper.CanRedo = true;
      }

      if (lastTask != null)
      {
        lastTask.LaunchUI();
        return true;
      }
      return false;
    }

    public static bool RedoMultiple(int count)
    {
      if (count > redoStack.Count)
        return false;

      UndoableTask lastTask = null;

      MarkForUndo = false;
      for (int i = 0; i < count; i++)
      {
        lastTask = RedoImpl();
        if (lastTask == null)
          break;
      }
      MarkForUndo = true;

      if (UndoHelper != null)
      {
        if (undoStack.Count == count)
          UndoHelper.CanUndo = true;
        if (redoStack.Count == 0)
          UndoHelper.CanRedo = false;
      }

      if (lastTask != null)
      {
        lastTask.LaunchUI();
        return true;
      }

      return false;
    }

    /// <summary>
    /// Stack enumeration starts at the top, so the most recent task comes first.
    /// </summary>
    public static IEnumerable<string> UndoDescriptions
    {
      get
      {
        foreach (UndoableTask task in undoStack)
          yield return task.ToString();
      }
    }

    public static IEnumerable<string> RedoDescriptions
    {
      get
      {
        foreach (UndoableTask task in redoStack)
          yield return task.ToString();
      }
    }

    public static void Reset()
    {
      redoStack.Clear();
      undoStack.Clear();
      if (UndoHelper != null)
      {
        UndoHelper.CanUndo = false;
        UndoHelper.CanRedo = false;
      }
    }

    public static string  NextUndoTaskDescription
    {
      get
      {
        if (undoStack.Count > 0)
          return undoStack.Peek().ToString();
        else
          return null;
      }
    }

    public static string NextRedoTaskDescription
    {
      get
      {
        if (redoStack.Count > 0)
          return redoStack.Peek().ToString();
        else
          return null;
      }
    }
  }
}
