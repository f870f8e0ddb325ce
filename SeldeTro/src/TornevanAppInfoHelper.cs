/*
 * Exposes AppInfoManager's application state as bindable properties. Getters read straight from
 * AppInfoManager, while the internal setters ignore the assigned value and only raise
 * PropertyChanged. After AppInfoManager changes, assigning any value to the matching property
 * makes bound views re-read it.
 */
using System.ComponentModel;

namespace SeldeTro
{
  public class TornevanAppInfoHelper : INotifyPropertyChanged
  {
    internal TornevanAppInfoHelper()
    { }

    public DifferentiatedUserViewType AppView
    {
      get { return AppInfoManager.AppView; }
      // The assigned value is discarded, so AppInfoManager must already hold the new view before
      // this is set.
      internal set { FirePropertyChanged("AppView"); }
    }

    public ApplicationMode AppMode
    {
      get { return AppInfoManager.AppMode; }
      internal set { FirePropertyChanged("AppMode"); }
    }

    public bool AppHideMatches
    {
      get { return AppInfoManager.AppHideMatches; }
      internal set { FirePropertyChanged("AppHideMatches"); }
    }

    public bool ShowRtdButtons
    {
      get { return AppInfoManager.ShowRtdButtons; }
      internal set { FirePropertyChanged("ShowRtdButtons"); }
    }

    public bool ClonePageNotLoaded
    {
      get 
      {
        return AppInfoManager.ClonePageNotLoaded;
      }
      internal set { FirePropertyChanged("ClonePageNotLoaded"); }
    }

    public bool DndOperationCompleted
    {
      get
      {
        return AppInfoManager.DndOperationCompleted;
      }
      internal set { FirePropertyChanged("DndOperationCompleted"); }
    }

    public bool ImportOperationCompleted
    {
      get
      {
        return AppInfoManager.ImportOperationCompleted;
      }
      internal set { FirePropertyChanged("ImportOperationCompleted"); }
    }


    #region INotifyPropertyChanged Members

    /// <summary>
    /// Raised only from the setters or a direct FirePropertyChanged call, carrying just the
    /// property name.
    /// </summary>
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
}
