/*
 * Keeps two report lists of field or record entries: a full list and a UI list that leaves out
 * HiddenStatic fields. The register and unregister methods keep both lists in step and raise
 * PropertyChanged for the Fields, UiFields and UiCount bindings. A separate FieldsReportChanged
 * flag raises NotifyFieldsReportChangedEvent unless display is suppressed, and PostFieldsReport
 * sets it after a 100 ms DispatcherTimer delay, so a burst of posts yields one notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Threading;

namespace SeldeTro.FieldsReport
{
  public class FieldsReportManager : INotifyPropertyChanged
  {
    List<FieldsReportInfo>  fieldsReport    = new List<FieldsReportInfo>();
    List<FieldsReportInfo>  uifieldsReport  = new List<FieldsReportInfo>();
    bool fieldsReportChanged;

    public event NotifyFieldsReportChangedEventHandler NotifyFieldsReportChangedEvent;

    public void Clear()
    {
      fieldsReport.Clear();
      uifieldsReport.Clear();
      FirePropertyChanged("Fields");
      FirePropertyChanged("UiFields");
      FirePropertyChanged("UiCount");
      FieldsReportChanged = true;
    }

    public bool HasFields
    {
      get { return fieldsReport.Count > 0; }
    }
    public bool UiHasFields
    {
      get { return uifieldsReport.Count > 0; }
    }
    public int Count
    {
      get { return fieldsReport.Count; }
    }
    public int UiCount
    {
      get { return uifieldsReport.Count; }
    }

    public bool ContainsField(IAcpField field)
    {
      return field == null
             ? false
             : fieldsReport.Exists(x => x.Field == field);
    }
    public bool ContainsUIField(IAcpField field)
    {
      return field == null
             ? false
             : uifieldsReport.Exists(x => x.Field == field);
    }
    public bool ContainsField(IAcpFeatureNode node)
    {
      return node == null
             ? false
             : fieldsReport.Exists(x => x.Node == node);
    }

    /// <summary>
    /// Yields new FieldsReportInfo objects rebuilt from each stored field or record and its
    /// message, so callers never hold the stored entries; an entry of neither type is skipped.
    /// </summary>
    public IEnumerable<FieldsReportInfo> Fields
    {
      get
      {
        foreach (FieldsReportInfo fi in fieldsReport)
        {
          if (fi.FieldType == FieldInfoType.Field)
            yield return new FieldsReportInfo(fi.Field, fi.Message);
          else if (fi.FieldType == FieldInfoType.Record)
            yield return new FieldsReportInfo(fi.Node, fi.Message);
        }
      }
    }  
    public IEnumerable<FieldsReportInfo> UiFields
    {
      get
      {
        foreach (FieldsReportInfo fi in uifieldsReport)
        {
          if (fi.FieldType == FieldInfoType.Field)
            yield return new FieldsReportInfo(fi.Field, fi.Message);
          else if (fi.FieldType == FieldInfoType.Record)
            yield return new FieldsReportInfo(fi.Node, fi.Message);
        }
      }
    }
    /// <summary>
    /// Yields only entries that hold a field; record entries are skipped.
    /// </summary>
    public IEnumerable<IAcpField>   AllFields
    {
      get 
      {
        foreach (FieldsReportInfo fi in fieldsReport)
          if (fi.Field != null)
            yield return fi.Field;
      }
    }

    /// <summary>
    /// With checkValidity, a field whose parent record is deleted is not registered. A HiddenStatic
    /// field, or a null field with checkValidity off, goes only into the full list. Duplicates are
    /// not checked, so registering a field twice gives two entries.
    /// </summary>
    public void RegisterFieldInReport(IAcpField field, string message, bool checkValidity)
    {
      if (checkValidity && field.ParentNode != null && field.ParentNode.Deleted)
        return;
      if (field != null && !field.HiddenStatic)
        uifieldsReport.Add(new FieldsReportInfo(field, message));
      fieldsReport.Add(new FieldsReportInfo(field, message));
      FirePropertyChanged("Fields");
      FirePropertyChanged("UiFields");
      FirePropertyChanged("UiCount");
    }
    /// <summary>
    /// Deleted records are skipped; a null record is added to both lists.
    /// </summary>
    public void RegisterFieldInReport(IAcpFeatureNode node, string message)
    {
      if (node != null && node.Deleted)
        return;
      fieldsReport.Add(new FieldsReportInfo(node, message));
      uifieldsReport.Add(new FieldsReportInfo(node, message));
      FirePropertyChanged("Fields");
      FirePropertyChanged("UiFields");
      FirePropertyChanged("UiCount");
    }

    /// <summary>
    /// Removes only the first matching entry from each list, so a field registered twice needs two
    /// calls; each list fires its notifications only when something was removed from it.
    /// </summary>
    public void UnregisterFieldInReport(IAcpField field)
    {
      int index   = fieldsReport.FindIndex(x => x.Field == field);
      int uiIndex = uifieldsReport.FindIndex(y => y.Field == field);
      if (index >= 0)
      {
        fieldsReport.RemoveAt(index);
        FirePropertyChanged("Fields");
      }
      if (uiIndex >= 0)
      {
        uifieldsReport.RemoveAt(uiIndex);
        FirePropertyChanged("UiFields");
        FirePropertyChanged("UiCount");
      }
    }
    public void UnregisterFieldInUIReport(IAcpField field)
    {
      int uiIndex = uifieldsReport.FindIndex(y => y.Field == field);
      if (uiIndex >= 0)
      {
        uifieldsReport.RemoveAt(uiIndex);
        FirePropertyChanged("UiFields");
        FirePropertyChanged("UiCount");
      }
    }
    public void UnregisterFieldInReport(IAcpFeatureNode node)
    {
      int index = fieldsReport.FindIndex(x => x.Node == node);
      int uiIndex = uifieldsReport.FindIndex(y => y.Node == node);
      if (index >= 0)
      {
        fieldsReport.RemoveAt(index);
        FirePropertyChanged("Fields");
      }
      if (uiIndex >= 0)
      {
        uifieldsReport.RemoveAt(uiIndex);
        FirePropertyChanged("UiFields");
        FirePropertyChanged("UiCount");
      }
    }


    /// <summary>
    /// Matches a substring of either the entry's path or its message; an empty path matches any
    /// entry with a non-null path or message.
    /// </summary>
    public bool ContainsPath(string path)
    {
      foreach (FieldsReportInfo fi in this.Fields)
      {
        if (fi.Path != null && fi.Path.Contains(path))
          return true;
        else if (fi.Message != null && fi.Message.Contains(path))
          return true;
      }
      return false;
    }

    public bool FieldsReportChanged
    {
      get 
      { return fieldsReportChanged; }
      // Assigning either true or false raises the event, with a null sender, unless display is
      // suppressed.
      set 
      { 
        fieldsReportChanged = value;
        if (!SuppressReportDisplay && NotifyFieldsReportChangedEvent != null)
          NotifyFieldsReportChangedEvent(null, new NotifyFieldsReportChangedEventArgs());
      }
    }


    bool bSuppressReportDisplay;
    public bool SuppressReportDisplay
    {
      get { return bSuppressReportDisplay; }
      set { bSuppressReportDisplay = value; }
    }

    DispatcherTimer timer;
    /// <summary>
    /// Each call restarts the same 100 ms timer, so posts at 0, 40 and 80 ms give one notification
    /// at about 180 ms. The timer is created on first use, and nothing happens while display is
    /// suppressed.
    /// </summary>
    public void PostFieldsReport()
    {
      if (!SuppressReportDisplay)
      {
        if (timer == null)
        {
          timer = new DispatcherTimer(DispatcherPriority.Normal);
          timer.Tick += new EventHandler(OnPopupTimeOut);
        }
        else
          timer.Stop();

        timer.Interval = TimeSpan.FromMilliseconds(100);
        timer.Start();
      }
    }
    /// <summary>
    /// Stopping after one tick means each burst of posts produces a single notification.
    /// </summary>
    private void OnPopupTimeOut(object sender, EventArgs e)
    {
      FieldsReportChanged = true;
      if (timer != null)
      {
        timer.Stop();
      }
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;
    public void FirePropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }  

    #endregion
  }

  public class NotifyFieldsReportChangedEventArgs : EventArgs
  {
    public NotifyFieldsReportChangedEventArgs()
    {
    }
  }
}
