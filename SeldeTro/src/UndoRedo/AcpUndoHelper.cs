/*
 * Bindable bridge to UndoManager. Constructing it registers the instance as
 * UndoManager.UndoHelper, and its properties read undo state straight from UndoManager. The
 * internal CanUndo and CanRedo setters ignore the value and only raise PropertyChanged, so
 * assigning either makes bound views re-read the current state.
 */
using System.ComponentModel;
using System.Collections.Generic;

namespace SeldeTro.UndoRedo
{
    public class AcpUndoHelper : INotifyPropertyChanged
    {
        public AcpUndoHelper()
        {
           UndoManager.UndoHelper = this;
        }

        public bool CanUndo
        {
            get { return UndoManager.CanUndo; }
            internal set { FirePropertyChanged("CanUndo"); }
        }

        public bool CanRedo
        {
            get { return UndoManager.CanRedo; }
            internal set { FirePropertyChanged("CanRedo"); }
        }

        public IEnumerable<string> RedoDescriptions
        {
            // Re-enumerates UndoManager's descriptions on each iteration rather than keeping a
            // copy.
            get { foreach (string action in UndoManager.RedoDescriptions) yield return action; }
        }

        public IEnumerable<string> UndoDescriptions
        {
            get { foreach (string action in UndoManager.UndoDescriptions) yield return action; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        public void FirePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
