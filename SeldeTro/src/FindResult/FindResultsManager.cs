/*
 * Keeps a list of find results built from fields and raises the change event whenever the list is
 * cleared, added to or removed from. Lookups and removal match entries by Name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace SeldeTro.FindResult
{
  public class FindResultsManager
  {
    List<FindResultInfo> results = new List<FindResultInfo>();
    bool bResultChanged;

    /// <summary>
    /// Static event, so it is shared by every instance.
    /// </summary>
    public static event NotifyFindResultChangedEventHandler NotifyFindResultChangedEvent;

    public void Clear()
    {
      results.Clear();
      ResultChanged = true;
    }

    public bool HasResults
    {
      get { return results.Count > 0; }
    }

    public bool ContainsField(string fieldName)
    {
      // A null name returns false without scanning the list.
      return fieldName == null
             ? false
             : results.Exists(x => x.Name == fieldName);
    }

    /// <summary>
    /// Index is renumbered from 1 on each enumeration, so it follows list order after removals.
    /// </summary>
    public IEnumerable<FindResultInfo> Results
    {
      get
      {
        int count = 0;
        foreach (FindResultInfo fi in results)
        {
          fi.Index = ++count;
          yield return fi;
        }
      }
    }

    public void RegisterResult(IAcpField field)
    {
      results.Add(new FindResultInfo(field));
      ResultChanged = true;
    }

    public void UnregisterResult(string fieldName)
    {
      // Only the first entry with that name is removed, so a name registered twice needs two
      // calls.
      int index = results.FindIndex(x => x.Name == fieldName);
      if (index >= 0)
        results.RemoveAt(index);
      // This sits outside the if, so the event fires even when no entry matched.
      ResultChanged = true;
    }

    public bool ResultChanged
    {
      get { return bResultChanged; }
      set 
      { 
        bResultChanged = value;
        // The sender is null, so handlers cannot tell which instance changed; the event fires on
        // every set, even when the value is unchanged.
        if (NotifyFindResultChangedEvent != null)
          NotifyFindResultChangedEvent(null, new NotifyFindResultChangedEventArgs());
      }
    }
  }

  public class NotifyFindResultChangedEventArgs : EventArgs
  {
    public NotifyFindResultChangedEventArgs()
    {
    }
  }
}
