/*
 * Generic undo/redo history kept as a list with a movable selection index. Push appends a new
 * entry after discarding any entries above the selection, while Undo and Redo only move the index.
 * Entries leave the list only through top-down EntityDispose loops in
 * DeleteNodesAboveCurrentSelectedNode, DisposeStack and SaveStackToSelectedNode. Selection changes
 * fire SelectedEntityChanged and property notifications through the index setter, and content
 * changes fire StackContentChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace ZALRIVIO.CustomEntities
{
    public class StackManagerEntity<T> : INotifyPropertyChanged where T : StackEntity
    {
        /// <summary>
        /// Index 0 is the oldest entry. An index of -1 means no entry is selected: before the first
        /// push, after undoing past the first entry, or after a full dispose.
        /// </summary>
        protected List<T> _stack = new List<T>();
        protected int _selectedEntityIndex = -1;

        public event EventHandler<StackEntityEventArgs> SelectedEntityChanged;
        public event EventHandler StackContentChanged;
        
        /// <summary>
        /// The setter does nothing when the value is unchanged. Otherwise SelectedEntityChanged
        /// receives the entry at the new index, or null when the index is -1 or past the end.
        /// Notifications for StackCount, CanRedo, CanUndo and LatestChangedEntity follow.
        /// </summary>
        public int SelectedEntityIndex
        {
            get
            {
                return _selectedEntityIndex;
            }
            protected set
            {
                if (_selectedEntityIndex != value)
                {
                    _selectedEntityIndex = value;
                    if (SelectedEntityChanged != null)
                    {
                        if (_selectedEntityIndex >= 0 && _stack.Count > 0 && SelectedEntityIndex <= _stack.Count - 1)
                        {
                            SelectedEntityChanged(this, new StackEntityEventArgs(_stack[SelectedEntityIndex]));
                        }
                        else
                        {
                            SelectedEntityChanged(this, new StackEntityEventArgs(null));
                        }
                    }
                    OnPropertyChanged("StackCount");
                    OnPropertyChanged("CanRedo");
                    OnPropertyChanged("CanUndo");
                    OnPropertyChanged("LatestChangedEntity");
                }
            }
        }
        public int StackCount
        {
            get
            {
                return _stack.Count;
            }
        }
        public T SelectedEntity
        {
            get
            {
                if (_stack.Count >0 && SelectedEntityIndex >= 0 && SelectedEntityIndex <= _stack.Count - 1)
                {
                    return _stack[SelectedEntityIndex];
                }
                return null;
            }
        }
        public T PreviousEntity
        {
            get
            {
                if (_stack.Count > 0 && SelectedEntityIndex >= 1 && SelectedEntityIndex <= _stack.Count - 1)
                {
                    return _stack[SelectedEntityIndex - 1];
                }
                return null;
            }
        }
        /// <summary>
        /// Example: with three entries and index 1, both CanUndo and CanRedo are true. Redo moves
        /// to 2, where CanRedo turns false. Three Undo calls then bring the index to -1, where
        /// CanUndo turns false.
        /// </summary>
        public bool CanRedo
        {
            get {
                if (_stack.Count > 0 && SelectedEntityIndex < _stack.Count - 1)
                {
                    return true;
                }
                return false;
            }
            
        }
        public bool CanUndo
        {
            get
            {
                if (_stack.Count > 0 && SelectedEntityIndex >= 0)
                {
                    return true;
                }
                return false;
            }
        }
        
        public StackManagerEntity()
        {
        }

        /// <summary>
        /// Example: with entries A, B, C and index 0, pushing D disposes C and then B, leaving A, D
        /// with index 1. Dispose failures are ignored here, so the deletion always succeeds and
        /// Push returns false only for a null entry.
        /// </summary>
        public bool Push(T newStackEntity, out List<string> errMsgs)
        {
            errMsgs = new List<string>();
            if (newStackEntity != null && DeleteNodesAboveCurrentSelectedNode(out errMsgs, true))
            {
                _stack.Add(newStackEntity);
                SelectedEntityIndex = _stack.Count - 1;
                RaiseStackContentChanged();
                return true;
            }
            return false;
        }
        public bool Redo()
        {
            if (CanRedo)
            {
                SelectedEntityIndex += 1;
                return true;
            }
            return false;
        }
        public bool Undo()
        {
            if (CanUndo)
            {
                SelectedEntityIndex -= 1;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Invokes handlers synchronously on the application's dispatcher thread, so listeners may
        /// touch UI objects. DisposeStack instead calls them directly on the caller's thread.
        /// </summary>
        protected void RaiseStackContentChanged()
        {
            if (StackContentChanged != null)
            {
                ((App)Application.Current).Dispatcher.Invoke(new Action(() => { StackContentChanged(this, null); }), System.Windows.Threading.DispatcherPriority.Normal, null);
            }
        }
        /// <summary>
        /// Disposes entries from the top down. With ignoreDisposeFailure false, a failed entry
        /// stays in the list and the result is false. With true, it is removed anyway and only its
        /// message is kept. The selection is reset to -1 for any non-empty stack, and an empty
        /// stack is left alone with no events.
        /// </summary>
        public bool DisposeStack(out List<string> errMsgs, bool ignoreDisposeFailure)
        {
            bool retVal = true;
            errMsgs = new List<string>();
            if (_stack.Count > 0)
            {
                var delErr = string.Empty;

                for (var i = _stack.Count - 1; i >= 0; i--)
                {
                    delErr = string.Empty;
                    var oldStkEntity = _stack[i];
                    if (oldStkEntity.EntityDispose(out delErr))
                    {
                        _stack.RemoveAt(i);
                    }
                    else
                    {
                        errMsgs.Add(delErr);
                        if (ignoreDisposeFailure)
                        {
                            _stack.RemoveAt(i);
                        }
                        else
                        {
                            retVal = false;
                        }
                    }
                }
                SelectedEntityIndex = -1;

                if(StackContentChanged != null)
                    StackContentChanged(this, null);
            }

            return retVal;
        }
        /// <summary>
        /// Collapses the history to the selected entry. Every entry, the selected one included,
        /// goes through EntityDispose, and then the captured entry is pushed back. Example: with A,
        /// B, C, index 1 and every dispose succeeding, the push sees nothing above index 1 and
        /// leaves just B at index 0. With no selection and every dispose succeeding, the stack ends
        /// empty at -1. The result is true only if every dispose and the push succeeded.
        /// </summary>
        protected bool SaveStackToSelectedNode(out List<string> errMsgs, bool ignoreDisposeFailure)
        {
            bool retVal = true;
            bool isStackPushed = true;
            errMsgs = new List<string>();
            if (_stack.Count == 0)
            {
                return true;
            }
            if (_stack.Count > 0)
            {
                var selectedEntity = (SelectedEntityIndex < 0) ? null : SelectedEntity;

                var delErr = string.Empty;

                for (var i = _stack.Count - 1; i >= 0; i--)
                {
                    delErr = string.Empty;
                    var oldStkEntity = _stack[i];
                    if (oldStkEntity.EntityDispose(out delErr))
                    {
                        _stack.RemoveAt(i);
                    }
                    else
                    {
                        errMsgs.Add(delErr);
                        if (ignoreDisposeFailure)
                        {
                            _stack.RemoveAt(i);
                        }
                        else
                        {
                            retVal = false;
                        }
                    }
                }
                if (selectedEntity != null)
                {
                    var pushErr = new List<string>();
                    if (!Push(selectedEntity, out pushErr))
                    {
                        isStackPushed = false;
                        errMsgs.AddRange(pushErr);
                    }
                }
            }
            SelectedEntityIndex = (_stack.Count == 0) ? -1 : (_stack.Count - 1);
            RaiseStackContentChanged();
            return retVal && isStackPushed;
        }
        /// <summary>
        /// Removes entries above the selection from the top down; at index -1 that means every
        /// entry. When nothing lies above the selection, the list is left as is and true is
        /// returned.
        /// </summary>
        private bool DeleteNodesAboveCurrentSelectedNode(out List<string> errMsgs, bool ignoreDisposeFailure)
        {
            bool retVal = true;
            errMsgs = new List<string>();
            if (SelectedEntityIndex >= -1 && SelectedEntityIndex < _stack.Count - 1)
            {
                string delErr = string.Empty;
                for (var i = _stack.Count - 1; i > SelectedEntityIndex; i--)
                {
                    
                    delErr = string.Empty;
                    var oldStkEntity = _stack[i];
                    if (oldStkEntity.EntityDispose(out delErr))
                    {
                        _stack.RemoveAt(i);
                    }
                    else
                    {
                        errMsgs.Add(delErr);
                        if (ignoreDisposeFailure)
                        {
                            _stack.RemoveAt(i);
                        }
                        else
                        {
                            retVal = false;
                        }
                    }
                }
            }
            return retVal;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
