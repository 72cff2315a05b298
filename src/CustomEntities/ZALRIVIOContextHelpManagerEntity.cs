/*
 * Holds a fixed list of twelve context-help entries, built from resource text at construction,
 * plus a selected index and a shown/hidden flag. Caption and HelpText are computed from these two
 * values. They return the selected entry's text only while help is shown and the index is in
 * range. ShowContextHelp selects an entry by id. Every change to the index or the flag raises
 * notifications for the dependent computed properties so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZALRIVIO.CustomEntities {
    public class ZALRIVIOContextHelpManagerEntity : INotifyPropertyChanged {

        /// <summary>
        /// This property has no storage of its own; it is the inverse of the shown flag. Its setter
        /// goes through IsContextHelpShown, so that setter raises all the notifications.
        /// </summary>
        public bool IsContextHelpHidden {
            get {
                return !_isContextHelpShown;
            }
            set {
                if (IsContextHelpHidden != value) {
                    IsContextHelpShown = !value;
                }
            }
        }

        private bool _isContextHelpShown;
        public bool IsContextHelpShown {
            get {
                return _isContextHelpShown;
            }
            set {
                if (_isContextHelpShown != value) {
                    _isContextHelpShown = value;

                    // Caption and HelpText are notified too, because hiding help makes both return
                    // empty strings.
                    OnPropertyChanged("IsContextHelpShown");
                    OnPropertyChanged("IsContextHelpHidden");
                    OnPropertyChanged("Caption");
                    OnPropertyChanged("HelpText");
                }
            }
        }

        private List<ZALRIVIOContextHelpEntity> _zalrivioContextHelps = new List<ZALRIVIOContextHelpEntity>();

        /// <summary>
        /// A value of -1 means no entry is selected, and Caption and HelpText then return empty.
        /// The constructor moves it to 0.
        /// </summary>
        private int _pointerToContextHelpEntity = -1;
        public int PointerToContextHelpEntity {
            get {
                return _pointerToContextHelpEntity;
            }
            set {
                if (_pointerToContextHelpEntity != value) {
                    _pointerToContextHelpEntity = value;
                    OnPropertyChanged("PointerToContextHelpEntity");
                    OnPropertyChanged("IsContextHelpHidden");
                    OnPropertyChanged("Caption");
                    OnPropertyChanged("HelpText");
                }
            }
        }

        public string Caption {
            get {
                // All three conditions must hold. For example, index 12 with twelve entries, or
                // any index while help is hidden, yields an empty string.
                if (_pointerToContextHelpEntity >= 0 && _pointerToContextHelpEntity < _zalrivioContextHelps.Count && _isContextHelpShown) {
                    return _zalrivioContextHelps[_pointerToContextHelpEntity].Caption;
                }

                return string.Empty;
            }
        }

        public string HelpText {
            get {
                if (_pointerToContextHelpEntity >= 0 && _pointerToContextHelpEntity < _zalrivioContextHelps.Count && _isContextHelpShown) {
                    return _zalrivioContextHelps[_pointerToContextHelpEntity].HelpText;
                }

                return string.Empty;
            }
        }

        public ZALRIVIOContextHelpManagerEntity(bool isContextHelpShown) {
            _zalrivioContextHelps.Clear();

            // Replace turns the two-character sequence backslash-n in the resource text into real
            // line breaks. Insertion order fixes each entry's index, so the default help entry is
            // index 0.
            _zalrivioContextHelps.Add(new ZALRIVIOContextHelpEntity(ContextHelpId.ZALRIVIODefaultHelp, "ZALRIVIO Red Eye Remover", ZALRIVIO.Properties.Resources.ContextHelpZALRIVIODefault.Replace("\\n", "\n")));
            _zalrivioContextHelps.Add(new ZALRIVIOContextHelpEntity(ContextHelpId.SidePanes, "Side Panes", ZALRIVIO.Properties.Resources.ContextHelpSidePanes.Replace("\\n", "\n")));
            _zalrivioContextHelps.Add(new ZALRIVIOContextHelpEntity(ContextHelpId.WorkingPictures, "Working Pictures", ZALRIVIO.Properties.Resources.ContextHelpWorkingPictures.Replace("\\n", "\n")));
            _zalrivioContextHelps.Add(new ZALRIVIOContextHelpEntity(ContextHelpId.PicturePane, "Picture Pane", ZALRIVIO.Properties.Resources.ContextHelpPicturePane.Replace("\\n", "\n")));
            _zalrivioContextHelps.Add(new ZALRIVIOContextHelpEntity(ContextHelpId.DisplaySelection, "Display Selection", ZALRIVIO.Properties.Resources.ContextHelpDisplaySelection.Replace("\\n", "\n")));
            _zalrivioContextHelps.Add(new ZALRIVIOContextHelpEntity(ContextHelpId.Zoom, "Zoom", ZALRIVIO.Properties.Resources.ContextHelpZoom.Replace("\\n", "\n")));
            _zalrivioContextHelps.Add(new ZALRIVIOContextHelpEntity(ContextHelpId.RemoveRedEyes, "Remove Red Eyes", ZALRIVIO.Properties.Resources.ContextHelpRemoveRedEyes.Replace("\\n", "\n")));
            _zalrivioContextHelps.Add(new ZALRIVIOContextHelpEntity(ContextHelpId.Improve, "Improve", ZALRIVIO.Properties.Resources.ContextHelpImprove.Replace("\\n", "\n")));
            _zalrivioContextHelps.Add(new ZALRIVIOContextHelpEntity(ContextHelpId.Rotate, "Rotate", ZALRIVIO.Properties.Resources.ContextHelpRotate.Replace("\\n", "\n")));
            _zalrivioContextHelps.Add(new ZALRIVIOContextHelpEntity(ContextHelpId.UndoRedo, "Undo / Redo", ZALRIVIO.Properties.Resources.ContextHelpUndoRedo.Replace("\\n", "\n")));
            _zalrivioContextHelps.Add(new ZALRIVIOContextHelpEntity(ContextHelpId.Save, "Save", ZALRIVIO.Properties.Resources.ContextHelpSave.Replace("\\n", "\n")));
            _zalrivioContextHelps.Add(new ZALRIVIOContextHelpEntity(ContextHelpId.NextPrevious, "Next / Previous", ZALRIVIO.Properties.Resources.ContextHelpNextPrevious.Replace("\\n", "\n")));

            // The field is assigned directly, so no notification is raised for it. It is set
            // before the index so that Caption and HelpText already reflect the final shown state.
            _isContextHelpShown = isContextHelpShown;

            // With the twelve entries above, this always holds, so the default help entry starts
            // selected.
            if (_zalrivioContextHelps.Count > 0) {
                PointerToContextHelpEntity = 0;
            }
        }

        public void ShowContextHelp(ContextHelpId contextHelpId) {
            // The Any check keeps an unknown id from setting the index to -1 through FindIndex. In
            // that case the current selection stays unchanged.
            if (_zalrivioContextHelps.Any(d => d.HelpId == contextHelpId)) {
                PointerToContextHelpEntity = _zalrivioContextHelps.FindIndex(d => d.HelpId == contextHelpId);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handlers are called synchronously with the property name as given.
        /// </summary>
        protected void OnPropertyChanged(string info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
