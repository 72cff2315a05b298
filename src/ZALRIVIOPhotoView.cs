/*
 * Drives the main photo window. A background worker loads saved settings while a splash screen
 * shows. A timer tick on the UI thread then waits for that work, checks the licence, restores
 * panes and folders, and handles a command-line path or opens the wizard; only after that are
 * queued command-line jobs accepted. The folder list holds one ListBoxItem per ImageDirectory, and
 * selecting one fills the photo list. Selecting a single photo binds its undo stack and a
 * before/after ImageViewEntity to two paired pan-and-zoom viewers whose zoom and pan mirror each
 * other. Edit buttons act on that stack or on every selected photo, and closing prompts for
 * unsaved work, persists pane and folder settings and empties the temp image folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

using WinForms = System.Windows.Forms ;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Management;
using System.ServiceModel;
using ZALRIVIO.CustomEntities;
using ZALRIVIORsdkTools;
using ZALRIVIO.SingleInstanceCommandArgs;
using System.Windows.Interop;
using ZALRIVIO.Utilities;
using CustomWindowDialog;
using ZALRIVIO.Licence;
using ZALRIVIO.Schema;
using ZALRIVIO.Wizard;
using System.Windows.Threading;

namespace ZALRIVIO
{
    /// <summary>
    /// Interaction logic for ZALRIVIOPhotoView.xaml
    /// </summary>
    public partial class ZALRIVIOPhotoView : Window
    {
        /// <summary>
        /// Whether the start-up wizard opens when no command-line path was given. The worker reads
        /// it from saved settings, each wizard run updates it from the wizard's hide option, and
        /// OnClosing writes it back.
        /// </summary>
        private bool _isShowWizard = true;
        /// <summary>
        /// Context help model bound to the help panel. The worker creates it from the resolved
        /// visibility flag, so it is not usable until _isPrerequisitesLoaded is true; the wizard,
        /// the help link and the hover handlers all change this same object.
        /// </summary>
        private ZALRIVIOContextHelpManagerEntity _zalrivioContextHelpManager;
        //represents how many images the main editior can show at a given time
        private int _imageThumbNailSizeWidth = 100;
        /// <summary>
        /// How many thumbnails fit across the window, recomputed in Window_Loaded from the window
        /// width divided by _imageThumbNailSizeWidth.
        /// </summary>
        private int _noOfImages = 1;
        /// <summary>
        /// Shown by the constructor and hidden and closed in InitialiseContext once the worker has
        /// finished.
        /// </summary>
        private ZALRIVIOSplashScreen _splashScreen;
        /// <summary>
        /// Before/after pair for the one photo being viewed. It is null when no photo or several
        /// photos are selected, and rotate, undo, redo and single red-eye all check it before
        /// acting.
        /// </summary>
        ImageViewEntity _imageViewEntity;
        /// <summary>
        /// Undo/redo stack of the viewed photo. Its SelectedEntityChanged event is hooked when a
        /// single photo is shown and unhooked at the start of the next photo selection change, so
        /// only one stack feeds the view.
        /// </summary>
        ImageStackManagerEntity _stackManagerForCurrentImageStateEntity;
        private List<CommandLineArgJob> _commandLinejobs = new List<CommandLineArgJob>();
        private WizardControl _wizControl;
        private ZalrivioProgress _zalrivioProgressDialog;
        /// <summary>
        /// Command-line image path to select once the photo list finishes scanning.
        /// SelectArgsSelectedFileInPhotoList clears it after one attempt.
        /// </summary>
        string _imagePathToSelect = string.Empty;
        /// <summary>
        /// Written by the worker as its last step and polled by InitialiseContext before any loaded
        /// setting is read.
        /// </summary>
        private bool _isPrerequisitesLoaded;
        /// <summary>
        /// Settings resolved by the worker from the saved configuration plus defaults. The UI
        /// thread then reads them to restore panes, view mode and folders.
        /// </summary>
        private ZALRIVIOConfigSchemaEntity _configSchemaEntity = new ZALRIVIOConfigSchemaEntity();

        /// <summary>
        /// Has the same signature as RecieveCommandLineJob, so a path can be queued to the
        /// dispatcher with BeginInvoke.
        /// </summary>
        delegate void RecieveCommandLineJobDel(string args);

        /// <summary>
        /// Wires the zoom and pan events so the two viewers stay in step. It then starts, in order,
        /// a 4000 ms timer that calls InitialiseContext, the splash screen, and a background worker
        /// that loads settings. The window is not shown here; InitialiseContext shows it after the
        /// worker signals readiness.
        /// </summary>
        public ZALRIVIOPhotoView()
        {
            InitializeComponent();
            ((App)App.Current).RecievedCommandLineArgs += new EventHandler<CommandLineArgsEventArgs>(ZALRIVIOPhotoView_RecievedCommandLineArgs);
            ((App)App.Current).WindHandleForZALRIVIO = new WindowInteropHelper(this).Handle;
            // Starts in single mode; InitialiseContext switches to side-by-side later if that was
            // saved.
            _uiSingleMode.IsChecked = true;
            _uiZoomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(_uiZoomSlider_ValueChanged);
            // Both viewers share one zoom handler and one pan handler. Each handler uses the
            // sender to decide which viewer to mirror.
            _uiPanZoomViewerMain.ZoomChanged += new EventHandler<ZALRIVIO.Utilities.ZoomEventArgs>(_uiPanZoomViewer_ZoomChanged);
            _uiPanZoomViewerChange.ZoomChanged += new EventHandler<ZALRIVIO.Utilities.ZoomEventArgs>(_uiPanZoomViewer_ZoomChanged);
            _uiPanZoomViewerMain.PanChanged += new EventHandler<PanningSyncEventArgs>(_uiPanZoomViewer_PanChanged);
            _uiPanZoomViewerChange.PanChanged += new EventHandler<PanningSyncEventArgs>(_uiPanZoomViewer_PanChanged);

            // A Windows Forms timer raises Tick on the thread that created it. InitialiseContext
            // therefore runs on the UI thread, where it may touch controls.
            var timer = new WinForms.Timer();
            timer.Interval = 4000;
            timer.Tick += new EventHandler(InitialiseContext);
            timer.Start();

            _splashScreen = new ZALRIVIOSplashScreen();
            _splashScreen.Show();

            // Only DoWork is attached and no RunWorkerCompleted handler is used. Completion is
            // observed solely through the _isPrerequisitesLoaded flag.
            BackgroundWorker workerProcess = new BackgroundWorker();
            workerProcess.WorkerReportsProgress = true;
            workerProcess.WorkerSupportsCancellation = true;

            workerProcess.DoWork +=new DoWorkEventHandler(workerProcess_DoWork);
            workerProcess.RunWorkerAsync();           
        }

        /// <summary>
        /// This runs on a worker thread and must not touch UI elements. It only fills
        /// _configSchemaEntity and _zalrivioContextHelpManager, and sets _isPrerequisitesLoaded last
        /// so the UI thread waits for everything above.
        /// </summary>
        private void workerProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            //initialise simple information to be used throughout the app
                ((App)App.Current).InitialiseGlobalVariables();

            //open previous folders settings
            //decorators for the image presenter windows

            bool isContextHelpVisible = true;
            bool isFolderpaneVisible = true;
            bool isExifPaneVisible = true;
            bool isPicWorkingCabinetVisible = true;
            bool isSingleSideMode = true;

            _isShowWizard = true ;

            _configSchemaEntity.Folders = new List<ZALRIVIO.Utilities.FolderEntity>();
            // When a saved configuration exists, each missing value falls back to a default. The
            // EXIF pane falls back to collapsed here, while with no saved file at all it keeps the
            // visible default declared above.
            ZALRIVIOConfigSchemaEntity prevConfigSchemaEntity = ConfigurationToSave.ReadConfigurationFileFromIsolatedStorage();
            if (prevConfigSchemaEntity != null)
            {
                isContextHelpVisible = prevConfigSchemaEntity.IsContextHelpShown.HasValue ? prevConfigSchemaEntity.IsContextHelpShown.Value : true;
                isFolderpaneVisible = prevConfigSchemaEntity.IsFolderPaneExpanded.HasValue ? prevConfigSchemaEntity.IsFolderPaneExpanded.Value : true ;
                isExifPaneVisible = prevConfigSchemaEntity.IsExifPropertyPaneExpanded.HasValue ? prevConfigSchemaEntity.IsExifPropertyPaneExpanded.Value : false ;
                isPicWorkingCabinetVisible = prevConfigSchemaEntity.IsPhotoCollectionPaneExpanded.HasValue ? prevConfigSchemaEntity.IsPhotoCollectionPaneExpanded.Value : true ;
                // Single mode is stored as the inverse of the saved side-by-side flag. Saved true
                // gives false, while saved false or a missing value both give true, so only an
                // explicit true restores side-by-side.
                isSingleSideMode = prevConfigSchemaEntity.IsSideBySideModeSelected.HasValue && prevConfigSchemaEntity.IsSideBySideModeSelected.Value ? !prevConfigSchemaEntity.IsSideBySideModeSelected.Value : true ;
                _isShowWizard = prevConfigSchemaEntity.IsShowWizard.HasValue ? prevConfigSchemaEntity.IsShowWizard.Value : true ;
                // Saved folders are copied as they are; whether each still exists is checked later
                // on the UI thread.
                if (prevConfigSchemaEntity.Folders != null && prevConfigSchemaEntity.Folders.Count > 0)
                {
                    _configSchemaEntity.Folders.AddRange(prevConfigSchemaEntity.Folders);
                }
            }
            // The resolved values are written back as non-null, so the UI thread can read .Value
            // on each without a HasValue check.
            _configSchemaEntity.IsContextHelpShown = isContextHelpVisible;
            _configSchemaEntity.IsFolderPaneExpanded = isFolderpaneVisible;
            _configSchemaEntity.IsExifPropertyPaneExpanded = isExifPaneVisible;
            _configSchemaEntity.IsPhotoCollectionPaneExpanded = isPicWorkingCabinetVisible;
            _configSchemaEntity.IsSideBySideModeSelected = !isSingleSideMode;

            _configSchemaEntity.IsShowWizard = _isShowWizard;

            // Built from the resolved help flag; ProcessWizard and the help link later toggle
            // IsContextHelpShown on this same object.
            _zalrivioContextHelpManager = new ZALRIVIOContextHelpManagerEntity(_configSchemaEntity.IsContextHelpShown.Value);
            // Must stay the last step, because the UI thread starts reading _configSchemaEntity
            // and _zalrivioContextHelpManager as soon as it sees this flag.
            _isPrerequisitesLoaded = true;
        }

        /// <summary>
        /// waits for the prerequisites to be loaded, closes the splash screen
        /// and initialises and shows the main window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void InitialiseContext(object sender ,EventArgs e)
        {
            // Stopping the timer first makes this run only once; otherwise it would tick again
            // every 4000 ms.
            WinForms.Timer timer = (WinForms.Timer)sender;
            timer.Stop();
            // Polls every 250 ms for up to 200 attempts. The UI thread therefore blocks for at
            // most about 200 × 250 ms = 50 seconds, after the initial 4 second timer delay, before
            // it reports the error and shuts the application down.
            int noOfAttempt = 0;
            while (!_isPrerequisitesLoaded)
            {
                noOfAttempt++;
                if (noOfAttempt > 200)
                {
                    CustomMessageBox.ShowError(null, "Unable to load any prerequisites.");
                    ((App)App.Current).Shutdown();
                    return;
                }
                Thread.Sleep(250);                
            }
            //due to the background worker allow the main function to terminate 
            //normally , hence close the splash screen manually here before the main 
            //ui
            _splashScreen.Hide();
            _splashScreen.Close();

            // Without offline licence approval or a successful registration, the window closes
            // before it is ever shown.
            bool canRun = CanApplicationLaunchInOfflineMode();
            if (!canRun)
            {
                Close();
                return;
            }

            // Restores pane expansion from the resolved settings; OnClosing reads these same
            // expanders back.
            _uidirListExpander.IsExpanded = _configSchemaEntity.IsFolderPaneExpanded.Value;
            _uiimgPropertiesExpander.IsExpanded = _configSchemaEntity.IsExifPropertyPaneExpanded.Value;
            _uilstImgsExpander.IsExpanded = _configSchemaEntity.IsPhotoCollectionPaneExpanded.Value;
            //Initialise the toggle mode here to make the app remember the toggle setting
            if (!_configSchemaEntity.IsSideBySideModeSelected.Value)
            {
                _uiSingleMode.IsChecked = true;
                _uiSideBySideMode.IsChecked = false;
            }
            else
            {
                _uiSingleMode.IsChecked = false;
                _uiSideBySideMode.IsChecked = true;
            }
            //open previous folders 
            foreach (var folder in _configSchemaEntity.Folders)
            {
                if (Directory.Exists(folder.FolderPath))
                {
                    AddNewDirectory(folder.FolderPath, false, false ,null);
                }
            }
            // Bound only here, because the manager is created on the worker and is known to exist
            // only after the poll above.
            _uiContextHelp.DataContext = _zalrivioContextHelpManager;
            //make the app be loaded and shown 
            Show();
            //need to place it here , owing to threading constraint
            //can only be initialise in the ui thread
            //need to initialise after the main screen is ready for rendering with show() being called
            ((App)App.Current).InitialiseGlobalWindows();
            //get the reference to the created global progress bar
            _zalrivioProgressDialog = ((App)App.Current).GlobalZalrivioProgressDialog;
            // The owner keeps the progress dialog with this window. The save, load and red-eye
            // paths all use this reference, so it has to be set before any of them can run.
            _zalrivioProgressDialog.Owner = this;

            // These two flags stop the default wizard from opening when the command line has
            // already chosen a file or a folder.
            bool isWizardLaunched = false;

            bool isDirectoryPassedInCommandLine = false;

            //this is what the user wants to see when the user passes a file path
            //to the command line

            if (Environment.GetCommandLineArgs().Length > 1)
            {
                string[] appArgs = Environment.GetCommandLineArgs();
                if (appArgs.Length > 1)
                {
                    // Only the first argument after the executable is used. A file path adds its
                    // folder, selected, with a job that loads that file, and stays in
                    // _imagePathToSelect so the finished scan can select it. A folder path opens
                    // the wizard for that folder instead.
                    _imagePathToSelect = appArgs[1];
                    if (File.Exists(_imagePathToSelect))
                    {
                        FileInfo fInfo = new FileInfo(_imagePathToSelect);
                        AddNewDirectory(fInfo.DirectoryName, true , false, new CommandLineArgJob(_imagePathToSelect));
                        isDirectoryPassedInCommandLine = true;
                    }
                    else if (Directory.Exists(_imagePathToSelect))
                    {
                        ProcessWizard(_imagePathToSelect);
                        isWizardLaunched = true;
                    }
                }
            }

            //alway show the launch wizard if there is no argument passed 
            if (_isShowWizard && !isWizardLaunched && !isDirectoryPassedInCommandLine)
            {
                // With no usable argument, the wizard opens only if the saved setting still asks
                // for it.
                ProcessWizard(string.Empty);
            }

            // Runs one load and 90° rotation on a throwaway copy of the Error resource image in
            // the temp folder before commands are accepted. Any exception is swallowed, so this
            // step never stops start-up.
            string tempFilePath = string.Empty, actualInputFilePath4SampleJpgFileName = string.Empty;
            ImageDirectory imgDir = null;
            try
            {
                string converterInputDirectoryPath = Path.GetTempPath();
                // GetTempFileName creates an empty file. Its name is reused with a .jpg extension
                // for the saved image, so there are two files and finally deletes both.
                tempFilePath = Path.GetTempFileName();
                string converterInputFileName = Path.GetFileNameWithoutExtension(tempFilePath) + ".jpg";
                actualInputFilePath4SampleJpgFileName = Path.Combine(converterInputDirectoryPath, converterInputFileName);
                Properties.Resources.Error.Save(actualInputFilePath4SampleJpgFileName);

                string redEyeRemovalErrMsg = string.Empty;
                // The directory wraps the temp folder with auto-correction off. The sample is then
                // loaded through a job, the same way a command-line file is opened, and the first
                // thumbnail's stack rotates it by 90 degrees.
                imgDir = new ImageDirectory(System.IO.Path.GetTempPath(), false, null);
                imgDir.LoadSelectedImage(new CommandLineArgJob(actualInputFilePath4SampleJpgFileName));
                imgDir.ThumbNailImages[0].StackManagerImageStateEntity.RotateByAngle(new ImageViewEntity(new ActualPhoto(actualInputFilePath4SampleJpgFileName, string.Empty), null), 90, out redEyeRemovalErrMsg);
            }
            catch
            { 
                
            }
            finally
            {
                // The directory and both throwaway files go, whether or not the rotation worked.
                if (imgDir != null)
                    imgDir.Dispose();
                string deleteErrMsg;
                // Delete failures only fill deleteErrMsg, which is not read.
                FileUtility.DeleteFile(tempFilePath, out deleteErrMsg);
                FileUtility.DeleteFile(actualInputFilePath4SampleJpgFileName, out deleteErrMsg);
            }

            ((App)App.Current).IsApplicationReadyToRecieveCommands = true;
            // Replays, in list order, the paths that App gathered in GlobalCommandLineArgsList,
            // now that the window is ready to handle them.
            CheckGlobalCommandLineArgList();
        }

        /// <summary>
        /// Each entry goes through the same handler as a live command: a file is added and
        /// selected, and a folder opens the wizard.
        /// </summary>
        private void CheckGlobalCommandLineArgList()
        {
            var commandLineArgs = ((App)App.Current).GlobalCommandLineArgsList;
            foreach (var commandLineArg in commandLineArgs)
            {
                RecieveCommandLineJob(commandLineArg);
            }
        }

        /// <summary>
        /// Queues the job on this window's dispatcher at Background priority instead of calling it
        /// directly. It therefore runs on the UI thread after pending input and render work,
        /// whichever thread raised the event.
        /// </summary>
        void ZALRIVIOPhotoView_RecievedCommandLineArgs(object sender, CommandLineArgsEventArgs e)
        {
            Dispatcher.BeginInvoke(new RecieveCommandLineJobDel(RecieveCommandLineJob), DispatcherPriority.Background, e.CommandLineArgs);
        }

        /// <summary>
        /// A path that is neither an existing file nor an existing folder loads nothing, but the
        /// window is still restored from minimised and activated.
        /// </summary>
        private void RecieveCommandLineJob(string imageFilePath)
        {
            if (File.Exists(imageFilePath))
            {
                FileInfo fInfo = new FileInfo(imageFilePath);
                AddNewDirectory(fInfo.Directory.FullName, true, false, new CommandLineArgJob(imageFilePath));
            }
            else if (Directory.Exists(imageFilePath))
            {
                ProcessWizard(imageFilePath);
            }
            //need to bring the windows that was sent a command to back to normal state 
            //and show it on the forder front
            WindowState = WindowState.Normal;
            Activate();
            this.BringIntoView();
        }
        

        /// <summary>
        /// to sync the panning of pan and zooming viewers 
        /// this method gets called for sync the panning event s 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _uiPanZoomViewer_PanChanged(object sender, PanningSyncEventArgs e)
        {
            // Only the two known viewers are mirrored, and any other sender is ignored. The moving
            // viewer's screen start point, start offset and physical point are passed to
            // SyncPanning on the other viewer.
            PanAndZoomViewer panView = sender as PanAndZoomViewer;
            if (panView == null)
            {
                return;
            }
            if (panView == _uiPanZoomViewerMain)
            {
                _uiPanZoomViewerChange.SyncPanning(e.ScreenStartPoint, e.StartOffset, e.PhysicalPoint);
            }
            else if (panView == _uiPanZoomViewerChange)
            {
                _uiPanZoomViewerMain.SyncPanning(e.ScreenStartPoint, e.StartOffset, e.PhysicalPoint);
            }            
        }

        /// <summary>
        /// process the wizard
        /// </summary>
        /// <param name="directoryPath"></param>
        private void ProcessWizard(string directoryPath)
        {
            // Context help is hidden while the wizard is open and restored to its earlier state
            // once the dialog has been handled.
            bool? launchWiz = null;
            bool currentContextHelpState = _zalrivioContextHelpManager.IsContextHelpShown;
            _zalrivioContextHelpManager.IsContextHelpShown = false;
            // A second call while the dialog is still open only points the open wizard at the new
            // folder and returns. This can be a command-line job that the dispatcher runs during
            // ShowDialog. The first call finishes the rest when the dialog closes.
            if (_wizControl == null)
            {
                _wizControl = string.IsNullOrEmpty(directoryPath) ? new WizardControl() : new WizardControl(directoryPath); 
                _wizControl.Owner = this;
                launchWiz = _wizControl.ShowDialog();
            }
            else
            {
                _wizControl.ResetWizard(directoryPath);
                return;
            }
            // Only a true dialog result loads the chosen folder, selected. A FixOption of FixAll
            // also switches on correction of every image as it loads.
            if (launchWiz.HasValue && launchWiz.Value)
            {
                WizardFixOption fixOption = _wizControl.FixOption;
                if (fixOption == WizardFixOption.FixAll)
                {
                    AddNewDirectory(_wizControl.DirectoryFullPath, true, true, null);
                }
                else
                {
                    AddNewDirectory(_wizControl.DirectoryFullPath, true, false, null);
                }
            }
            // The wizard's hide option becomes the persisted start-up choice. The field is then
            // cleared so the next call builds a fresh wizard.
            _isShowWizard = _wizControl != null ? !_wizControl.IsHideWizard : true;
            _wizControl = null;
            _zalrivioContextHelpManager.IsContextHelpShown = currentContextHelpState;
        }

        /// <summary>
        /// select the images that needs to be selected from the arg passed
        /// </summary>
        private void SelectArgsSelectedFileInPhotoList()
        {
            // With a pending command-line path, the photo whose ImageFullPath matches it exactly
            // is selected; string == compares ordinally and case-sensitively. If none matches,
            // nothing is selected.
            if (!string.IsNullOrEmpty(_imagePathToSelect))
            {
                if (_uiPhotosListBox.Items != null)
                {
                    foreach (PhotoSnapShot psnap in _uiPhotosListBox.Items)
                    {
                        if (psnap.ImageFullPath == _imagePathToSelect)
                        {
                            _uiPhotosListBox.SelectedItem = psnap;
                            _imagePathToSelect = string.Empty;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Otherwise the first photo is selected, but only when nothing is selected yet, so
                // an existing selection survives a rescan.
                if (_uiPhotosListBox.Items != null && _uiPhotosListBox.Items.Count > 0 && _uiPhotosListBox.SelectedItem == null)
                {
                    _uiPhotosListBox.SelectedIndex = -1;
                    _uiPhotosListBox.SelectedIndex = 0;
                }
            }            
            // Cleared on every path, so a command-line file gets one selection attempt, at the
            // first finished scan after it arrived.
            _imagePathToSelect = string.Empty;            
        }
        
        #region Zoom handling code and events for the image pan and zoom viewer
        /// <summary>
        /// when user zooms on the image ....calls this to zoom
        /// in all the paired zoom boxes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _uiPanZoomViewer_ZoomChanged(object sender, Utilities.ZoomEventArgs e)
        {
            // The slider follows whichever viewer zoomed. The other viewer is zoomed to the same
            // percentage about the same mouse and physical positions.
            _uiZoomSlider.Value = e.NewZoom;
            PanAndZoomViewer panView = sender as PanAndZoomViewer;
            if (panView == null)
            {
                return;
            }
            if (panView == _uiPanZoomViewerMain)
            {
                _uiPanZoomViewerChange.DoZoomPercent(e.NewZoom, e.MousePosition, e.PhysicalPosition);
            }
            else if (panView == _uiPanZoomViewerChange)
            {
                _uiPanZoomViewerMain.DoZoomPercent(e.NewZoom, e.MousePosition, e.PhysicalPosition);
            }
        }

        void _uiZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Skipped while either viewer reports a zoom in progress. Otherwise both viewers take
            // the slider value and zoom about the centre of the image grid; an 800 × 600 grid, for
            // example, zooms about (400, 300).
            if (!_uiPanZoomViewerMain.isZoomInProcess && !_uiPanZoomViewerChange.isZoomInProcess)
            {
                _uiPanZoomViewerMain.ZoomLevel = _uiZoomSlider.Value;
                _uiPanZoomViewerChange.ZoomLevel = _uiZoomSlider.Value;
                ZoomToValue(_uiZoomSlider.Value, new Point(_uiImageInFocuGrid.ActualWidth / 2, _uiImageInFocuGrid.ActualHeight / 2));
            }
        }

        /// <summary>
        /// zooms the two paired image presenters to a specific zoom
        /// value and a set center point
        /// </summary>
        /// <param name="zoomValue"></param>
        /// <param name="centerPoint"></param>
        private void ZoomToValue(double zoomValue, Point centerPoint)
        {
            // Viewers not yet loaded are skipped. The same centre point is passed as both the
            // screen and the physical position.
            if (_uiPanZoomViewerMain.IsLoaded)
            {
                _uiPanZoomViewerMain.DoZoomPercent(zoomValue, centerPoint, centerPoint);
            }
            if (_uiPanZoomViewerChange.IsLoaded)
            {
                _uiPanZoomViewerChange.DoZoomPercent(zoomValue, centerPoint, centerPoint);
            }
        }
        #endregion

        #region Save modified images
        /// <summary>
        /// Returns true as soon as one listed directory reports unsaved changes. Every folder
        /// item's DataContext is cast directly to ImageDirectory.
        /// </summary>
        private bool IsImageModifiedInDirectories()
        {
            foreach (ListBoxItem item in _uiFolderList.Items)
            {
                if (((ImageDirectory)item.DataContext).IsDirty())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the messages in a modal report owned by this window, blocking until the user
        /// closes it.
        /// </summary>
        private void ShowZalrivioErrorReport(List<string> errMsgsToShow)
        {
            ZALRIVIOErrorReport errReport = new ZALRIVIOErrorReport();
            errReport.InitialiseContext(errMsgsToShow);
            errReport.Owner = this;
            errReport.ShowDialog();  
        }

        /// <summary>
        /// Unsaved work is handled first, then settings are written, then the temp folder is
        /// emptied and the application shut down. Cancel keeps the window open. Yes saves every
        /// directory, and if any save fails it shows the errors and keeps the window open. Any
        /// other answer closes without saving.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            //first save all unsaved images 
            //these can possibly change the directories variable
            if (IsImageModifiedInDirectories())
            {
                MessageBoxResult messageAnswer = CustomMessageBox.ShowWarningCancel(this, Properties.Resources.UnSavedData_Warning);
                if (messageAnswer == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                else if (messageAnswer == MessageBoxResult.Yes)
                {
                    List<string> errMsgsToSend = new List<string>();
                    if (!SaveAllDirectoryChanges(out errMsgsToSend))
                    {
                        ShowZalrivioErrorReport(errMsgsToSend);
                        e.Cancel = true;
                        return;
                    }
                }
            }
            // Settings are written only once the window has loaded. They come from the live
            // controls, not from _configSchemaEntity, so pane and mode changes made during the
            // session are kept.
            if (this.IsLoaded)
            {
                ZALRIVIOConfigSchemaEntity persistConfigSchemaEntity = new ZALRIVIOConfigSchemaEntity();
                persistConfigSchemaEntity.IsContextHelpShown = _zalrivioContextHelpManager.IsContextHelpShown;
                persistConfigSchemaEntity.IsFolderPaneExpanded = _uidirListExpander.IsExpanded;
                persistConfigSchemaEntity.IsExifPropertyPaneExpanded = _uiimgPropertiesExpander.IsExpanded;
                persistConfigSchemaEntity.IsPhotoCollectionPaneExpanded = _uilstImgsExpander.IsExpanded;
                persistConfigSchemaEntity.IsSideBySideModeSelected = _uiSideBySideMode.IsChecked.HasValue && _uiSideBySideMode.IsChecked.Value;
                persistConfigSchemaEntity.IsShowWizard = _isShowWizard;
                persistConfigSchemaEntity.Folders = new List<ZALRIVIO.Utilities.FolderEntity>();
                // Every listed folder is stored in list order, and InitialiseContext reopens those
                // that still exist on the next start.
                foreach (ListBoxItem item in _uiFolderList.Items)
                {
                    ImageDirectory imgDir = item.DataContext as ImageDirectory;
                    if (imgDir != null)
                    {
                        ZALRIVIO.Utilities.FolderEntity folder = new ZALRIVIO.Utilities.FolderEntity(imgDir.DirectoryFullPath);
                        persistConfigSchemaEntity.Folders.Add(folder);
                    }
                }
                ConfigurationToSave.WriteConfigurationToIsolatedStorage(persistConfigSchemaEntity);
                // Removing a freshly created delegate works because delegates compare equal by
                // target and method.
                _uiZoomSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(_uiZoomSlider_ValueChanged);
                _uiPanZoomViewerMain.ZoomChanged -= new EventHandler<ZALRIVIO.Utilities.ZoomEventArgs>(_uiPanZoomViewer_ZoomChanged);
                _uiPanZoomViewerChange.ZoomChanged -= new EventHandler<ZALRIVIO.Utilities.ZoomEventArgs>(_uiPanZoomViewer_ZoomChanged);
                _uiPanZoomViewerMain.PanChanged -= new EventHandler<PanningSyncEventArgs>(_uiPanZoomViewer_PanChanged);
                _uiPanZoomViewerChange.PanChanged -= new EventHandler<PanningSyncEventArgs>(_uiPanZoomViewer_PanChanged);
            }

            //just clean out all the temp files from the app settings temp folder specified
            string directoryToDelete = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Properties.Settings.Default.TempDirToSaveImages);

            // Only files directly inside the settings-named temp subfolder are deleted; subfolders
            // and the folder itself remain, and delete failures are ignored.
            if (Directory.Exists(directoryToDelete))
            {
                string deleteErrMsg = string.Empty;
                string[] tempImageFilesToDelete = Directory.GetFiles(directoryToDelete);
                foreach (string tempImageFileToDelete in tempImageFilesToDelete)
                {
                    FileUtility.DeleteFile(tempImageFileToDelete, out deleteErrMsg);
                }
            }
            ((App)App.Current).Shutdown();
            base.OnClosing(e);
        }

        /// <summary>
        /// Saves each listed directory in turn and keeps going after a failure, so one folder's
        /// error does not skip the others. All messages are gathered into one list, and the result
        /// is false if any directory failed.
        /// </summary>
        private bool SaveAllDirectoryChanges(out List<string> errMsgsToSend)
        {
            bool isAllDirectoriesSaved = true;
            errMsgsToSend = new List<string>();
            List<string> currErrMsgs = new List<string>();
            _zalrivioProgressDialog.ShowProgressDialogCrossThread("Saving...");
            foreach (ListBoxItem item in _uiFolderList.Items)
            {
                currErrMsgs = new List<string>();
                ImageDirectory imgDir = item.DataContext as ImageDirectory;
                if (imgDir != null)
                {
                    if (!SaveSelectedDirectoryChanges(imgDir, out currErrMsgs))
                    {
                        isAllDirectoriesSaved = false;
                        if (currErrMsgs.Count > 0)
                        {
                            errMsgsToSend.AddRange(currErrMsgs);
                        }
                    }
                }
            }
            _zalrivioProgressDialog.HideProgressDialogCrossThread();
            return isAllDirectoriesSaved;
        }

        /// <summary>
        /// A clean directory returns true at once with no messages. A dirty one is saved under its
        /// own progress message, which is hidden again on both success and failure.
        /// </summary>
        private bool SaveSelectedDirectoryChanges(ImageDirectory imgDir,out List<string> errMsgsToSend)
        {
            errMsgsToSend = new List<string>();
            if (imgDir.IsDirty())
            {
                _zalrivioProgressDialog.ShowProgressDialogCrossThread("Saving...");
                List<string> currErrMsgs = new List<string>();
                if (!SaveOnCloseAllProcessedUnSavedImages(imgDir, out currErrMsgs))
                {
                    if (currErrMsgs.Count > 0)
                    {
                        errMsgsToSend.AddRange(currErrMsgs);
                    }
                    _zalrivioProgressDialog.HideProgressDialogCrossThread();
                    return false;
                }
                _zalrivioProgressDialog.HideProgressDialogCrossThread();
            }
            return true;
        }

        /// <summary>
        /// Overwrites the originals of dirty photos only. The first pass counts them so each status
        /// line can show processed out of total, such as 3 of 7. A failure whose messages mention
        /// space stops the remaining saves, but the photos already saved stay saved.
        /// </summary>
        private bool SaveOnCloseAllProcessedUnSavedImages(ImageDirectory imgDir, out List<string> errMsgsToSend)
        {
            errMsgsToSend = new List<string>();
            int noOfImgsProcessed = 0;
            int totalNoOfImgsToProcess = 0;
            bool isAllImagesSaved = true;
            foreach (PhotoSnapShot photo in imgDir.ThumbNailImages)
            {
                if (photo.IsDirty())
                {
                    totalNoOfImgsToProcess = totalNoOfImgsToProcess + 1;
                }
            }
            foreach (PhotoSnapShot photo in imgDir.ThumbNailImages)
            {
                if (photo.IsDirty())
                {
                    noOfImgsProcessed = noOfImgsProcessed + 1;
                    _zalrivioProgressDialog.UpdateStatusCrossThread(string.Format(Properties.Resources.Progressbar_SavingImages, noOfImgsProcessed.ToString(), totalNoOfImgsToProcess.ToString()));
                    List<string> currErrMsgs = new List<string>();
                    if (!SaveOrOverwritePics(photo, true, string.Empty, ImageSaveOptions.AllModifiedPictures, out currErrMsgs))
                    {
                        isAllImagesSaved = false;
                        errMsgsToSend.AddRange(currErrMsgs);
                        if (CheckIfNotEnoughSpace(currErrMsgs))
                        {
                            break;
                        }
                    }
                }
            }
            return isAllImagesSaved;
        }
        #endregion       

        /// <summary>
        /// Launch is allowed when the licence manager accepts offline use. Otherwise it is allowed
        /// only when the registration dialog ends with a true result; a false or missing result
        /// refuses launch.
        /// </summary>
        private bool CanApplicationLaunchInOfflineMode()
        {
            bool canApplicationlaunch = false;
            if (!((App)App.Current).GlobalLicenceManager.CanApplicationLaunchInOfflineMode())
            {
                RegistrationDialog registrationDialog = new RegistrationDialog();
                registrationDialog.InitialiseAndShowDialog(null);
                if (registrationDialog.DialogResult.HasValue)
                {
                    if (registrationDialog.DialogResult.Value)
                    {
                        canApplicationlaunch = true;
                    }
                }
            }
            else
            {
                canApplicationlaunch = true;
            }
            return canApplicationlaunch;
        }
        
        /// <summary>
        /// defines the number of images which can be shown in the 
        /// main presenter at a given width
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A 1024-pixel window, for example, gives 1024 / 100 = 10.24, which rounds up to 11
            // thumbnails.
            double windowWidth = this.Width;
            _noOfImages = (int)Math.Ceiling(windowWidth / _imageThumbNailSizeWidth);
        }

        void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_uiPanZoomViewerMain.IsLoaded)
            {
                Point centerPoint = new Point(_uiImageInFocuGrid.ActualWidth / 2, _uiImageInFocuGrid.ActualHeight / 2);
                // Re-zooms about the new centre after a resize, at the slider's own value.
                _uiPanZoomViewerMain.DoZoomPercent(_uiZoomSlider.Value, centerPoint, centerPoint);
            }
            if (_uiPanZoomViewerChange.IsLoaded)
            {
                Point centerPoint = new Point(_uiImageInFocuGrid.ActualWidth / 2, _uiImageInFocuGrid.ActualHeight / 2);
                _uiPanZoomViewerChange.DoZoomPercent(_uiZoomSlider.Value, centerPoint, centerPoint);
            }

            // Places the settings panel in the photo-list header from the new window width. A
            // registered machine, with both key and id present, gets margin width − 500, width 300
            // and a hidden registration link. Otherwise the panel gets margin width − 570, width
            // 370 and an 80-wide link. At 1200 wide, the left margin is therefore 700 or 630.
            string licencekey = ((App)App.Current).GlobalLicenceManager.CurrentMachineRegistration.LicenceKey;
            string machineId = ((App)App.Current).GlobalLicenceManager.CurrentMachineRegistration.MachineId;

            if (!string.IsNullOrEmpty(licencekey) && !string.IsNullOrEmpty(machineId))
            {
                // FindName looks up stkSettings through the expander header's BulletDecorator.
                StackPanel stkPanel = ((System.Windows.Controls.Primitives.BulletDecorator)_uilstImgsExpander.Header).FindName("stkSettings") as StackPanel;
                stkPanel.Margin = new Thickness(e.NewSize.Width - 500, 0, 0, 0);
                stkPanel.Width = 300;
                _uiRegistration.Width = 0;
            }
            else
            {
                StackPanel stkPanel = ((System.Windows.Controls.Primitives.BulletDecorator)_uilstImgsExpander.Header).FindName("stkSettings") as StackPanel;
                stkPanel.Margin = new Thickness(e.NewSize.Width - (500 + 70), 0, 0, 0);
                stkPanel.Width = 370;
                _uiRegistration.Width = 80;
            }
        }

        /// <summary>
        /// opens a new folder and add it to the folder list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _uidirAddButton_Click(object sender, RoutedEventArgs e)
        {
            // Only an OK result with a non-empty path adds the folder, selected, with no job and
            // no auto-correction. The using block disposes the dialog.
            using (WinForms.FolderBrowserDialog folderSelectDialog = new WinForms.FolderBrowserDialog())
            {
                folderSelectDialog.Description = "Select a folder";
                folderSelectDialog.ShowNewFolderButton = true;
                folderSelectDialog.ShowNewFolderButton = false;
                WinForms.DialogResult dialogResult = folderSelectDialog.ShowDialog();
                if (dialogResult == WinForms.DialogResult.OK)
                {
                    string selectedFolder = folderSelectDialog.SelectedPath;
                    if (!string.IsNullOrEmpty(selectedFolder))
                    {
                        AddNewDirectory(selectedFolder, true, false, null);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the folder if it is not yet listed, then loads each chosen file into it through a
        /// job and updates the progress text per file. A missing folder only shows and hides the
        /// progress dialog.
        /// </summary>
        private void AddImageFilesFromFolder(string dirFullPath ,List<string> imageFiles)
        {
            _zalrivioProgressDialog.ShowProgressDialogCrossThread("Loading...");
            int noOfImgsProcessed = 0;
            if (Directory.Exists(dirFullPath))
            {
                _zalrivioProgressDialog.UpdateStatusCrossThread(Properties.Resources.Progressbar_LoadImagesStart);
                ListBoxItem newListBoxItem = AddNewDirectory(dirFullPath, false , false, null);
                if (newListBoxItem != null && newListBoxItem.DataContext is ImageDirectory)
                {
                    ImageDirectory imgDir = (ImageDirectory)newListBoxItem.DataContext;
                    foreach (string imageFile in imageFiles)
                    {
                        noOfImgsProcessed = noOfImgsProcessed + 1;
                        _zalrivioProgressDialog.UpdateStatusCrossThread(string.Format(Properties.Resources.Progressbar_LoadingImages, noOfImgsProcessed.ToString(), imageFiles.Count.ToString()));
                        imgDir.LoadSelectedImage(new CommandLineArgJob(imageFile));
                    }
                    // Toggling IsSelected off and on makes the folder list raise SelectionChanged
                    // even if this entry was already selected, so the photo list rebinds and
                    // rescans.
                    newListBoxItem.IsSelected = false;
                    newListBoxItem.IsSelected = true;                        
                }
            }
            _zalrivioProgressDialog.HideProgressDialogCrossThread();
        }

        /// <summary>
        /// opens an existing folder file or multiple files to add to the folder list
        /// and show them in the application .. if there is only a file from this folder
        /// it will be shown in isolation .. if only a folder is chosen then all the images
        /// within the folder will be displayed
        /// </summary>
        private void LoadImgeFolderAndFiles()
        {
            // Opens a multi-select picker limited to BMP, JPEG, TIFF and PNG extensions.
            using (System.Windows.Forms.OpenFileDialog folderSelectDialog = new System.Windows.Forms.OpenFileDialog())
            {
                folderSelectDialog.Title = "Load Images";
                folderSelectDialog.Filter = @"Image Files(*.BMP;*.JPG;*.JPEG;*.TIF;*.TIFF;*.PNG)|*.BMP;*.JPG;*.JPEG;*.TIF;*.TIFF;*.PNG";
                folderSelectDialog.RestoreDirectory = true;
                folderSelectDialog.Multiselect = true;

                if (folderSelectDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && folderSelectDialog.FileNames.Count() > 0)
                {
                    string[] fileNames = folderSelectDialog.FileNames;
                    // The directory comes from the first chosen file, and all chosen files are
                    // loaded into that folder's entry.
                    string firstFileName = fileNames[0];
                    FileInfo fInfo = new FileInfo(firstFileName);
                    string directoryPath = fInfo.DirectoryName;
                    AddImageFilesFromFolder(directoryPath, fileNames.ToList());
                }
            }
        }

        /// <summary>
        /// Returns the folder's ListBoxItem, or null when the path is empty or does not exist.
        /// Paths compare case-insensitively, so Photos and photos share one entry, and a new entry
        /// is created only when there is no match. A job loads its image into the entry whether it
        /// is new or existing.
        /// </summary>
        private ListBoxItem AddNewDirectory(string dirFullPath, bool selectNewDirectory, bool correctAllImagesWhenLoaded , CommandLineArgJob job)
        {
            if (!string.IsNullOrEmpty(dirFullPath))
            {
                if (Directory.Exists(dirFullPath))
                {
                    ListBoxItem listBoxItemImagedir = null;
                    ImageDirectory imgDirExisting = null;
                    foreach (ListBoxItem item in _uiFolderList.Items)
                    {
                        // A direct cast is used because items are only ever added to the folder
                        // list here, each carrying an ImageDirectory.
                        ImageDirectory listImgDir = (ImageDirectory)item.DataContext;
                        if (string.Compare(listImgDir.DirectoryFullPath, dirFullPath, true) == 0)
                        {
                            listBoxItemImagedir = item;
                            imgDirExisting = listImgDir;
                        }                                               
                    }
                    if (listBoxItemImagedir == null && imgDirExisting == null)
                    {
                        imgDirExisting = new ImageDirectory(dirFullPath, correctAllImagesWhenLoaded, job);
                        listBoxItemImagedir = new ListBoxItem();
                        listBoxItemImagedir.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
                        listBoxItemImagedir.DataContext = imgDirExisting;
                        listBoxItemImagedir.ToolTip = dirFullPath;
                        _uiFolderList.Items.Add(listBoxItemImagedir);
                    }
                    if (job != null)
                    {
                        imgDirExisting.LoadSelectedImage(job);
                    }
                    // Toggling IsSelected forces the folder list's selection handler to run even
                    // when this entry is already selected.
                    if (selectNewDirectory)
                    {
                        listBoxItemImagedir.IsSelected = false;
                        listBoxItemImagedir.IsSelected = true;
                    }
                    // Auto-correction can be switched on for an existing entry, but is never
                    // switched off here.
                    if (!imgDirExisting.CorrectAllImagesWhenLoaded)
                    {
                        if (correctAllImagesWhenLoaded)
                        {
                            imgDirExisting.CorrectAllImagesWhenLoaded = true;
                        }
                    }
                    return listBoxItemImagedir;
                }
            }
            return null;
        }        

        /// <summary>
        /// Walks up from the clicked delete shape to its parent StackPanel, then to that panel's
        /// templated parent, which is the folder's ListBoxItem. A click on anything other than a
        /// Path is ignored.
        /// </summary>
        private void _uiCrossDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {            
            System.Windows.Shapes.Path pathDelete = e.OriginalSource as System.Windows.Shapes.Path;
            if(pathDelete != null)
            {
                System.Windows.Controls.StackPanel stkpnl = pathDelete.Parent as StackPanel ;
                if(stkpnl != null)
                {
                    System.Windows.Controls.ListBoxItem selectedListBoxImageDirectory = stkpnl.TemplatedParent as ListBoxItem;
                    if (selectedListBoxImageDirectory != null)
                    {
                        RemoveImageDirectoryItem(selectedListBoxImageDirectory);
                    }
                }
            }
        }
        
        /// <summary>
        /// select image files and add their folder to the folder list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _uidirRemovebutton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the image file picker and loads the chosen files into their folder's entry.
            LoadImgeFolderAndFiles();
        }


        /// <summary>
        /// Decides whether a folder may be dropped; a null or clean folder always may. For a dirty
        /// folder, Cancel refuses. Yes saves first and refuses if saving fails, showing the errors.
        /// No allows removal, and the unsaved changes are lost.
        /// </summary>
        private bool CanRemoveImageDirectory(ImageDirectory imgDir)
        {
            bool canRemove = true;
            if (imgDir != null)
            {
                if (imgDir.IsDirty())
                {
                    MessageBoxResult messageAnswer = CustomMessageBox.ShowWarningCancel(this, Properties.Resources.UnSavedData_Warning);
                    if (messageAnswer == MessageBoxResult.Cancel)
                    {
                        canRemove = false;
                    }
                    else if (messageAnswer == MessageBoxResult.Yes)
                    {
                        List<string> errMsgsToShow = new List<string>();
                        if (!SaveSelectedDirectoryChanges(imgDir, out errMsgsToShow))
                        {
                            canRemove = false;
                            ShowZalrivioErrorReport(errMsgsToShow);
                        }
                        else
                        {
                            canRemove = true;
                        }
                    }
                    else if (messageAnswer == MessageBoxResult.No)
                    {
                        canRemove = true;
                    }
                }
            }
            return canRemove;
        }

        /// <summary>
        /// Disposes the folder and removes its item only when CanRemoveImageDirectory allows it. It
        /// then clears the photo list, image grid and metadata bindings and deselects every
        /// remaining folder, so nothing is shown until the user picks one. Returns false only when
        /// removal is refused; an item without an ImageDirectory returns true untouched.
        /// </summary>
        private bool RemoveImageDirectoryItem(ListBoxItem selectedListBoxImageDirectory)
        {
            bool removed = true;
            ImageDirectory imgDirToDelete = selectedListBoxImageDirectory.DataContext as ImageDirectory;
            if (imgDirToDelete != null)
            {
                removed = CanRemoveImageDirectory(imgDirToDelete);
                if (removed)
                {
                    imgDirToDelete.Dispose();
                    _uiFolderList.Items.Remove(selectedListBoxImageDirectory);
                    //because the delete keeps a reference to it
                    _uiPhotosListBox.ItemsSource = null;
                    _uiImageGrid.DataContext = null;
                    _uistkpnlMetaDataProperties.DataContext = null;
                    _uiFolderList.SelectedValuePath = string.Empty;
                    if (_uiFolderList.Items.Count > 0)
                    {
                        foreach (ListBoxItem item in _uiFolderList.Items)
                        {
                            item.IsSelected = false;
                        }
                    }
                    return true;
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// refreshes the file list in the right
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _uiFolderList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Save, Previous and Next stay disabled until imgDirectory_PhotoListUpdated reports
            // that the new folder's scan has finished.
            _uiSaveButton.IsEnabled = _uiPreviousButton.IsEnabled = _uiNextButton.IsEnabled = false;
            _uiPhotosListBox.ItemsSource = null;
            _uistkpnlMetaDataProperties.DataContext = null;
            // Handlers are unhooked from the folder being left, so only the selected folder can
            // update the buttons.
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                ListBoxItem lbi = e.RemovedItems[0] as ListBoxItem;
                if (lbi != null)
                {
                    ImageDirectory imgDir = lbi.DataContext as ImageDirectory;
                    if (imgDir != null)
                    {
                        imgDir.ImageStackModified -= new EventHandler(imgDirectory_ImageStackModified);
                        imgDir.PhotoListUpdated -= new EventHandler<ThreadProgressEventArgs>(imgDirectory_PhotoListUpdated);
                    }
                }
            }
            // The selected item is read from the list itself, so a selection that ends with no
            // folder leaves the photo list unbound.
            if (e.AddedItems != null )
            {
                ListBoxItem lbi = _uiFolderList.SelectedItem as ListBoxItem;
                if (lbi != null)
                {
                    ImageDirectory imgDir = lbi.DataContext as ImageDirectory;
                    if (imgDir != null)
                    {
                        _uiPhotosListBox.ItemsSource = null;
                        // The scan is asynchronous; its results and final state arrive through
                        // PhotoListUpdated, which is hooked just below.
                        imgDir.ThumbNailImages.ScanDirectoryForImagesAsyn();
                        _uiPhotosListBox.ItemsSource = imgDir.ThumbNailImages;
                        imgDir.ImageStackModified += new EventHandler(imgDirectory_ImageStackModified);
                        imgDir.PhotoListUpdated += new EventHandler<ThreadProgressEventArgs>(imgDirectory_PhotoListUpdated);                        
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on a scan's final update. Save is enabled when any photo has IsChanged true,
        /// and Previous and Next when the folder has any photo. Then the command-line file or the
        /// first photo is selected, and the select-all box is cleared under the guard flag so no
        /// photos are unselected by it.
        /// </summary>
        void imgDirectory_PhotoListUpdated(object sender, ThreadProgressEventArgs e)
        {
            if (e.InProgress == false)
            {
                ListBoxItem lbi = _uiFolderList.SelectedItem as ListBoxItem;
                ImageDirectory imgDir = lbi.DataContext as ImageDirectory;
                if (imgDir != null)
                {
                    _uiSaveButton.IsEnabled = imgDir.ThumbNailImages.Any(d => d.IsChanged == true);
                    _uiPreviousButton.IsEnabled = _uiNextButton.IsEnabled = imgDir.ThumbNailImages.Count > 0;
                }
                SelectArgsSelectedFileInPhotoList();
                _selectUnSelectImagesInProgress = true;
                _uiSelectAllSnapShots.IsChecked = false;
                _selectUnSelectImagesInProgress = false;
            }           
        }


        /// <summary>
        /// Guard set around code-driven changes to the select-all box, so
        /// _uiSelectAllSnapShots_CheckChanged does not select or unselect every photo in response.
        /// </summary>
        bool _selectUnSelectImagesInProgress = false ;

        /// <summary>
        /// Keeps Save in step with edits: it is enabled while any photo in the folder that raised
        /// the event has IsChanged true.
        /// </summary>
        void imgDirectory_ImageStackModified(object sender, EventArgs e)
        {
            ImageDirectory imgDir = sender as ImageDirectory;
            if (imgDir != null)
            {
                _uiSaveButton.IsEnabled = imgDir.ThumbNailImages.Any(d => d.IsChanged == true);
            }
        }

        /// <summary>
        /// removes the red eyes of the selected image or images
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _uiRedEyeButton_Click(object sender, RoutedEventArgs e)
        {
            ((App)App.Current).WindHandleForZALRIVIO = new WindowInteropHelper(this).Handle;
            
                // A single selected photo is corrected through the current stack when either
                // correction flag is still false, and the After image is brought forward. Several
                // selected photos are each corrected in turn under the progress dialog, with the
                // selection count passed to RemoveRedEye instead of 1. The using block restores
                // the cursor, including on the early return.
                using (CursorSession cursor = new CursorSession(this, Cursors.Wait))
                {
                    if (_uiPhotosListBox.SelectedItems.Count > 0)
                    {
                        if (_uiPhotosListBox.SelectedItems.Count == 1)
                        {  
                            if (_imageViewEntity != null && _stackManagerForCurrentImageStateEntity != null
                                && (!_stackManagerForCurrentImageStateEntity.IsBuild77Corrected || !_stackManagerForCurrentImageStateEntity.IseZALRIVIOCorrected))
                            {
                                string correctionErrMsg = string.Empty;
                                int noOfRedEyeCorrected = 0;
                                _stackManagerForCurrentImageStateEntity.RemoveRedEye(out correctionErrMsg, out noOfRedEyeCorrected, 1);
                                EnforeChangedImageFrontInSingleMode();
                                if (!string.IsNullOrEmpty(correctionErrMsg))
                                {
                                    List<string> errMsgs = new List<string>();
                                    errMsgs.Add(correctionErrMsg);
                                    ShowZalrivioErrorReport(errMsgs);
                                }
                            }
                        }
                        else
                        {
                            List<string> errMsgs = new List<string>();
                            string correctionErrMsg = string.Empty;
                            int noOfRedEyeCorrected = 0;
                            // More than 20 selected photos need confirmation, and only a No answer
                            // stops. So 21 photos ask first, while 20 go straight ahead.
                            if (_uiPhotosListBox.SelectedItems.Count > 20)
                            {
                                MessageBoxResult messageChoice = CustomMessageBox.ShowWarning(this, string.Format(Properties.Resources.RedEyesCorrectionImageCountConfirmation, _uiPhotosListBox.SelectedItems.Count));
                                if (messageChoice == MessageBoxResult.No)
                                {
                                    return;
                                }
                            }
                            _zalrivioProgressDialog.ShowProgressDialogCrossThread("Processing...");
                            int noOfImgsProcessed = 0;
                            // Each progress line shows processed out of the selection count, such
                            // as 4 of 12. Photos with both correction flags set are counted but
                            // skipped.
                            foreach (PhotoSnapShot snapShot in _uiPhotosListBox.SelectedItems)
                            {
                                noOfImgsProcessed = noOfImgsProcessed + 1;
                                _zalrivioProgressDialog.UpdateStatusCrossThread(string.Format(Properties.Resources.Progressbar_ProcessingImages ,noOfImgsProcessed.ToString(), _uiPhotosListBox.SelectedItems.Count.ToString()));
                                if (snapShot.StackManagerImageStateEntity != null)
                                {
                                    if (!snapShot.StackManagerImageStateEntity.IsBuild77Corrected || !snapShot.StackManagerImageStateEntity.IseZALRIVIOCorrected)
                                    {
                                        correctionErrMsg = string.Empty;
                                        // A message is collected only when a correction fails and
                                        // supplies text; all collected messages are shown together
                                        // after the loop.
                                        if (!snapShot.StackManagerImageStateEntity.RemoveRedEye(out correctionErrMsg, out noOfRedEyeCorrected , _uiPhotosListBox.SelectedItems.Count) && !string.IsNullOrEmpty(correctionErrMsg))
                                        {
                                            errMsgs.Add(correctionErrMsg);
                                        }
                                    }
                                }
                            }
                            if (errMsgs.Count > 0)
                            {
                                ShowZalrivioErrorReport(errMsgs);
                            }
                            _zalrivioProgressDialog.HideProgressDialogCrossThread();
                        }
                    }                   
                }
        }
        
        private void _uiRotateRightButton_Click(object sender, RoutedEventArgs e)
        {
            // Rotates the viewed photo 90 degrees through its stack, so the turn can be undone,
            // and shows the stack's message on failure. Nothing happens unless a single photo is
            // being viewed.
            using (CursorSession cursor = new CursorSession(this, Cursors.Wait))
            {
                if (_imageViewEntity != null && _stackManagerForCurrentImageStateEntity != null)
                {
                    string correctionErrMsg = string.Empty;
                    if (!_stackManagerForCurrentImageStateEntity.RotateByAngle(_imageViewEntity, 90, out correctionErrMsg))
                    {
                        CustomMessageBox.ShowError(this,correctionErrMsg);
                    }
                }
            }
        }

        private void _uiRotateLeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Same as rotate right, but by −90 degrees.
            using (CursorSession cursor = new CursorSession(this, Cursors.Wait))
            {
                if (_imageViewEntity != null && _stackManagerForCurrentImageStateEntity != null)
                {
                    string correctionErrMsg = string.Empty;
                    if (!_stackManagerForCurrentImageStateEntity.RotateByAngle(_imageViewEntity, -90, out correctionErrMsg))
                    {
                        CustomMessageBox.ShowError(this, correctionErrMsg);
                    }
                }
            }
        }

        /// <summary>
        /// Steps the stack back one state, then brings the After image to the front in single mode
        /// so the undone result is what shows.
        /// </summary>
        private void _uiUndoButton_Click(object sender, RoutedEventArgs e)
        {
            using (CursorSession cursor = new CursorSession(this, Cursors.Wait))
            {
                if (_imageViewEntity != null && _stackManagerForCurrentImageStateEntity != null)
                {
                    _stackManagerForCurrentImageStateEntity.Undo();
                    EnforeChangedImageFrontInSingleMode();
                }
            }
        }

        /// <summary>
        /// Mirrors undo, stepping the stack forward one state.
        /// </summary>
        private void _uiRedoButton_Click(object sender, RoutedEventArgs e)
        {
            using (new CursorSession(this, Cursors.Wait))
            {
                if (_imageViewEntity != null && _stackManagerForCurrentImageStateEntity != null)
                {
                    _stackManagerForCurrentImageStateEntity.Redo();
                    EnforeChangedImageFrontInSingleMode();
                }
            }
        }



        /// <summary>
        /// The two radio buttons drive the layout, and both paths end by passing the mode to the
        /// bound ImageViewEntity.
        /// </summary>
        private void _uiSingleMode_Checked(object sender, RoutedEventArgs e)
        {
            ToggleSideBySideViewMode(false);
        }

        private void _uiSideBySideMode_Checked(object sender, RoutedEventArgs e)
        {
            ToggleSideBySideViewMode(true);
            ToggleIsSetSideBySideViewMode(true);
        }

        /// <summary>
        /// Disabling forces single mode, turns off the side-by-side option and the toggle, and
        /// resets the toggle to show After with the label Before. Enabling turns both controls back
        /// on with the same reset. Callers disable whenever the viewed photo's stack cannot undo.
        /// </summary>
        private void EnableUserToToggleViewMode(ToggleEnableMode toggleMode)
        {
            if (toggleMode == ToggleEnableMode.DisableBeforeAfterSideMode)
            {                
                // Setting IsChecked can raise _uiSingleMode_Checked, which applies the single
                // layout; the explicit call below still applies it when the box was already
                // checked.
                _uiSingleMode.IsChecked = true;
                _uiSideBySideMode.IsEnabled = false;
                _uiToggle.IsEnabled = false;
                _uiToggle.Content = "Before";
                _uiToggle.Tag = ToggleCurrentBeforeAfter.After;
                ToggleSideBySideViewMode(false);
            }
            else if(toggleMode == ToggleEnableMode.EnableBeforeAfterSideMode)
            {
                _uiSideBySideMode.IsEnabled = true;
                _uiToggle.IsEnabled = true;
                _uiToggle.Content = "Before";
                _uiToggle.Tag = ToggleCurrentBeforeAfter.After;
            } 
        }



        /// <summary>
        /// Side-by-side puts the two image panes in grid columns 0 and 2, one column each, both
        /// visible, and hides the toggle. Single mode stacks both in column 0 spanning three
        /// columns and shows only the changed image. The toggle is enabled only when the viewed
        /// photo's stack can undo.
        /// </summary>
        private void ToggleSideBySideViewMode(bool sideBySideMode)
        {
            if (sideBySideMode)
            {
                _uiToggle.Content = "Before";
                _uiToggle.Visibility = Visibility.Hidden;
                _uiToggle.Tag = ToggleCurrentBeforeAfter.After;
                _uiMainImageInFocus.Visibility = Visibility.Visible;
                _uiChangedImageInFocus.Visibility = Visibility.Visible;
                _uiMainImageInFocus.SetValue(Grid.ColumnProperty, 0);
                _uiMainImageInFocus.SetValue(Grid.ColumnSpanProperty, 1);
                _uiChangedImageInFocus.SetValue(Grid.ColumnProperty, 2);
                _uiChangedImageInFocus.SetValue(Grid.ColumnSpanProperty, 1);
            }
            else
            {
                _uiToggle.Content = "Before";
                _uiToggle.Visibility = Visibility.Visible;
                _uiToggle.Tag = ToggleCurrentBeforeAfter.After;
                _uiMainImageInFocus.Visibility = Visibility.Hidden;
                _uiChangedImageInFocus.Visibility = Visibility.Visible;
                _uiMainImageInFocus.SetValue(Grid.ColumnProperty, 0);
                _uiMainImageInFocus.SetValue(Grid.ColumnSpanProperty, 3);
                _uiChangedImageInFocus.SetValue(Grid.ColumnProperty, 0);
                _uiChangedImageInFocus.SetValue(Grid.ColumnSpanProperty, 3);
                if (_stackManagerForCurrentImageStateEntity != null)
                {
                    _uiToggle.IsEnabled = _stackManagerForCurrentImageStateEntity.CanUndo;
                }
                else
                {
                    _uiToggle.IsEnabled = false;
                }
            }            
            ToggleIsSetSideBySideViewMode(sideBySideMode);
        }

        /// <summary>
        /// Passes the mode to the ImageViewEntity bound to the image grid, if there is one.
        /// </summary>
        private void ToggleIsSetSideBySideViewMode(bool isSideBySideMode)
        {
            ImageViewEntity imgView = _uiImageGrid.DataContext as ImageViewEntity;
            if (imgView != null)
            {
                imgView.SetIsSideBySideMode(isSideBySideMode);
            }
        }

        /// <summary>
        /// Tag records which image is showing, and a missing Tag counts as After, so the first
        /// click shows Before. The label always names the image that the next click will show.
        /// </summary>
        private void _uiToggle_Click(object sender, RoutedEventArgs e)
        {
            ToggleCurrentBeforeAfter currentListedMode = ToggleCurrentBeforeAfter.After;
            ToggleCurrentBeforeAfter nextToggleState = ToggleCurrentBeforeAfter.Before;
            if (_uiToggle.Tag != null)
            {
                currentListedMode = (ToggleCurrentBeforeAfter)_uiToggle.Tag;
            }
            if (currentListedMode == ToggleCurrentBeforeAfter.After)
            {
                nextToggleState = ToggleCurrentBeforeAfter.Before;
            }
            else
            {
                nextToggleState = ToggleCurrentBeforeAfter.After;
            }
            ToggleBeforeAfterViewInSingleMode(nextToggleState);
        }

        private void ToggleBeforeAfterViewInSingleMode(ToggleCurrentBeforeAfter nextToggleState)
        {
            if (nextToggleState == ToggleCurrentBeforeAfter.Before)
            {
                _uiMainImageInFocus.Visibility = Visibility.Visible;
                _uiChangedImageInFocus.Visibility = Visibility.Hidden;
                _uiToggle.Tag = ToggleCurrentBeforeAfter.Before;
                _uiToggle.Content = "After";
            }
            else if (nextToggleState == ToggleCurrentBeforeAfter.After)
            {
                _uiMainImageInFocus.Visibility = Visibility.Hidden;
                _uiChangedImageInFocus.Visibility = Visibility.Visible;
                _uiToggle.Tag = ToggleCurrentBeforeAfter.After;
                _uiToggle.Content = "Before";
            }
        }

        /// <summary>
        /// In single mode, puts the After image in front after an edit, undo or redo; side-by-side
        /// already shows both.
        /// </summary>
        private void EnforeChangedImageFrontInSingleMode()
        {
            if (_uiSingleMode.IsChecked != null)
            {
                if (_uiSingleMode.IsChecked.Value)
                {
                    ToggleBeforeAfterViewInSingleMode(ToggleCurrentBeforeAfter.After);
                }
            } 
        }
         
        /// <summary>
        /// called when selection of the sel pictures changes
        /// selction can change when user selects a left pane in listview 
        /// or selects one from the right pane
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _uiPhotoListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resets zoom to 1 and moves the stack and override hooks to the new selection. It
            // keeps the select-all box in line with whether every photo is selected, then rebuilds
            // the before/after view. One image is shown when this change added exactly one photo,
            // even with others still selected, or when exactly one remains selected; otherwise the
            // view clears.
            using (CursorSession cursor = new CursorSession(this, Cursors.Wait))
            {
                //dont allow zoom to be activated while inside the handler for image chnage event
                _uiZoomSlider.Value = 1;
                //reset the event hook for state changed after every selection change

                if (_stackManagerForCurrentImageStateEntity != null)
                {
                    // The old stack is unhooked before a new one is hooked, so only one stack
                    // feeds the view.
                    _stackManagerForCurrentImageStateEntity.SelectedEntityChanged -= new EventHandler<StackEntityEventArgs>(_stackManagerForCurrentImageStateEntity_SelectedEntityChanged);
                }

                if (_uiPhotosListBox.SelectedItems.Count == 0 )
                {
                    _selectUnSelectImagesInProgress = true;
                    _uiSelectAllSnapShots.IsChecked = false;
                    _selectUnSelectImagesInProgress = false;
                }
                else
                {
                    // Select-all is ticked only when every photo is selected. The guard flag stops
                    // the checkbox handler from reselecting or clearing the list.
                    if(_uiPhotosListBox.SelectedItems.Count == _uiPhotosListBox.Items.Count)
                    {
                        _selectUnSelectImagesInProgress = true;
                        _uiSelectAllSnapShots.IsChecked = true;
                        _selectUnSelectImagesInProgress = false;
                    }
                    if(_uiPhotosListBox.SelectedItems.Count != _uiPhotosListBox.Items.Count)
                    {
                        _selectUnSelectImagesInProgress = true;
                        _uiSelectAllSnapShots.IsChecked = false;
                        _selectUnSelectImagesInProgress = false;
                    }
                }
                if (e.RemovedItems.Count > 0)
                {
                    // Override hooks are removed from every photo leaving the selection.
                    foreach (PhotoSnapShot sp in e.RemovedItems)
                    {
                        sp.OriginalImageOverrided -= new EventHandler(selPic_OriginalImageOverrided);
                    }
                }
                if (e.AddedItems.Count == 1 || _uiPhotosListBox.SelectedItems.Count == 1)
                {
                    string imagePathOriginal = string.Empty;
                    string imagePathChanged = string.Empty;
                    PhotoSnapShot snapShot = null;
                    // AddedItems is empty when the selection shrinks to one photo, so the
                    // remaining SelectedItem is used instead.
                    if (e.AddedItems.Count > 0)
                    {
                        snapShot = e.AddedItems[0] as PhotoSnapShot;
                    }
                    else
                    {
                        snapShot = _uiPhotosListBox.SelectedItem as PhotoSnapShot ;
                    }
                    snapShot.OriginalImageOverrided += new EventHandler(selPic_OriginalImageOverrided);
                    _stackManagerForCurrentImageStateEntity = snapShot.StackManagerImageStateEntity;
                    //use the hook to change state from code 
                    _stackManagerForCurrentImageStateEntity.SelectedEntityChanged += new EventHandler<StackEntityEventArgs>(_stackManagerForCurrentImageStateEntity_SelectedEntityChanged);
                    // A photo with no selected state shows its original file on both sides.
                    // Otherwise, the before side is the state's original path and the after side
                    // is its edited path.
                    if (snapShot.StackManagerImageStateEntity.SelectedEntity != null)
                    {
                        imagePathOriginal = snapShot.StackManagerImageStateEntity.SelectedEntity.OriginalImageFilePath;
                        imagePathChanged = snapShot.StackManagerImageStateEntity.SelectedEntity.ImageFilePath;
                    }
                    else
                    {
                        imagePathOriginal = snapShot.StackManagerImageStateEntity.OriginalImageStateEntity.ImageFilePath;
                        imagePathChanged = snapShot.StackManagerImageStateEntity.OriginalImageStateEntity.ImageFilePath;
                    }
                    ActualPhoto originalPhoto = new ActualPhoto(imagePathOriginal, Properties.Resources.PhotoCaptionBefore);
                    ActualPhoto changedPhoto = new ActualPhoto(imagePathChanged, Properties.Resources.PhotoCaptionAfter);
                    _imageViewEntity = new ImageViewEntity(originalPhoto, changedPhoto);
                    _uistkpnlMetaDataProperties.DataContext =  snapShot;
                    _uiImageGrid.DataContext = _imageViewEntity;
                    // Before/after comparison is offered only when the stack has something to
                    // undo.
                    if (_stackManagerForCurrentImageStateEntity != null && _stackManagerForCurrentImageStateEntity.CanUndo)
                    {
                        EnableUserToToggleViewMode(ToggleEnableMode.EnableBeforeAfterSideMode);
                    }
                    else
                    {
                        EnableUserToToggleViewMode(ToggleEnableMode.DisableBeforeAfterSideMode); 
                    }
                }
                else
                {
                     _imageViewEntity = null;
                     _uiImageGrid.DataContext = _imageViewEntity;
                     EnableUserToToggleViewMode(ToggleEnableMode.DisableBeforeAfterSideMode); 
                    //have selected more than 1 photo at a time
                }
                EnforeChangedImageFrontInSingleMode();
                // Both viewers return to their default pan and zoom for the new image, in line
                // with the slider reset to 1 above.
                _uiPanZoomViewerMain.Reset();
                _uiPanZoomViewerChange.Reset();
            }            
        }

        /// <summary>
        /// Runs after a photo's original file has been overridden; both sides of the view are
        /// rebuilt from the original path, with the before and after captions.
        /// </summary>
        void selPic_OriginalImageOverrided(object sender, EventArgs e)
        {
            if (_imageViewEntity != null)
            {
                string originalImagePath = _imageViewEntity.OriginalImagePath;
                ExifMetadata exif = _imageViewEntity.ExifData;
                ActualPhoto originalPhoto = new ActualPhoto(originalImagePath, Properties.Resources.PhotoCaptionBefore);
                ActualPhoto changedPhoto = new ActualPhoto(originalImagePath, Properties.Resources.PhotoCaptionAfter);
                _imageViewEntity = new ImageViewEntity(originalPhoto, changedPhoto);                
                //to trigger the event that user has switched from one image to another
                _uiImageGrid.DataContext = null;
                _uiImageGrid.DataContext = _imageViewEntity;
            }
        }
  
        /// <summary>
        /// updates the shown images when the selected state of the image stack changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _stackManagerForCurrentImageStateEntity_SelectedEntityChanged(object sender, StackEntityEventArgs e)
        {
            // Refreshes the existing view entity from the stack's new state, or from the untouched
            // original when the event carries no state. The DataContextChanged handler is called
            // by hand, because assigning the same object to DataContext raises no change, and that
            // handler rebinds the panes and buttons.
            ImageStateEntity imgEntity = e.Value as ImageStateEntity;
            if (imgEntity != null)
            {
                    _imageViewEntity.OriginalPhoto = new ActualPhoto(imgEntity.OriginalImageFilePath, Properties.Resources.PhotoCaptionBefore);
                    _imageViewEntity.ChangedPhoto = new ActualPhoto(imgEntity.ImageFilePath, Properties.Resources.PhotoCaptionAfter);
                    _uiImageGrid.DataContext = _imageViewEntity;
                    _uiImageGrid_DataContextChanged(_uiImageGrid, new DependencyPropertyChangedEventArgs());
            }
            else
            {
                if (_stackManagerForCurrentImageStateEntity.OriginalImageStateEntity != null)
                {
                    _imageViewEntity.OriginalPhoto = new ActualPhoto(_stackManagerForCurrentImageStateEntity.OriginalImageStateEntity.ImageFilePath, Properties.Resources.PhotoCaptionBefore);
                    _imageViewEntity.ChangedPhoto = new ActualPhoto(_stackManagerForCurrentImageStateEntity.OriginalImageStateEntity.ImageFilePath, Properties.Resources.PhotoCaptionAfter);
                    _uiImageGrid.DataContext = _imageViewEntity;
                    _uiImageGrid_DataContextChanged(_uiImageGrid, new DependencyPropertyChangedEventArgs());
                }
            }

        }

        /// <summary>
        /// Asks each selected photo to re-check itself through LookForChange, or every listed photo
        /// when the argument is false.
        /// </summary>
        private void LookForChangeInSelectedImages(bool selectedItems)
        {
            if (selectedItems)
            {
                foreach (PhotoSnapShot item in _uiPhotosListBox.SelectedItems)
                {
                    item.LookForChange();
                }
            }
            else
            {
                foreach (PhotoSnapShot item in _uiPhotosListBox.Items)
                {
                    item.LookForChange();
                }
            }
        }

        /// <summary>
        /// handles the data context change of the grid to populate the images
        /// with its corresponding new data context in case its changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _uiImageGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // With a view bound, the panes get the before and after photos, and the edit buttons
            // follow the current stack: undo and redo from CanUndo and CanRedo. The red-eye button
            // shows the improve text once either correction flag is set, and is disabled when both
            // are.
            if (_uiImageGrid.DataContext != null && _uiImageGrid.DataContext is ImageViewEntity)
            {
                ImageViewEntity imgViewEntity = _uiImageGrid.DataContext as ImageViewEntity;
                _uiMainImageInFocus.DataContext = imgViewEntity.OriginalPhoto;
                _uiChangedImageInFocus.DataContext = imgViewEntity.ChangedPhoto;
                _uiRotateRightButton.IsEnabled = _uiRotateLeftButton.IsEnabled = _uiRedEyeButton.IsEnabled = true;
                _uiUndoButton.IsEnabled = _stackManagerForCurrentImageStateEntity.CanUndo;
                _uiRedoButton.IsEnabled = _stackManagerForCurrentImageStateEntity.CanRedo;                
                if (_stackManagerForCurrentImageStateEntity.IsBuild77Corrected && _stackManagerForCurrentImageStateEntity.IseZALRIVIOCorrected)
                {
                    _uiRedEyeButton.IsEnabled = false;
                    _uiRedEyeButton.Content = Properties.Resources.ImageStatusImprove;
                }
                else if (_stackManagerForCurrentImageStateEntity.IsBuild77Corrected || _stackManagerForCurrentImageStateEntity.IseZALRIVIOCorrected)
                {
                    _uiRedEyeButton.Content = Properties.Resources.ImageStatusImprove;
                }
                else if (!_stackManagerForCurrentImageStateEntity.IsBuild77Corrected || !_stackManagerForCurrentImageStateEntity.IseZALRIVIOCorrected)
                {
                    _uiRedEyeButton.Content = Properties.Resources.ImageStatusCorrectRedEye;
                }

                // The before/after controls are enabled only when there is something to undo. The
                // side-by-side radio's state, treated as off when null, is then passed to the view
                // entity.
                if (_stackManagerForCurrentImageStateEntity != null && _stackManagerForCurrentImageStateEntity.CanUndo)
                {
                    EnableUserToToggleViewMode(ToggleEnableMode.EnableBeforeAfterSideMode);
                }
                else
                {
                    EnableUserToToggleViewMode(ToggleEnableMode.DisableBeforeAfterSideMode);
                }
                if (_uiSideBySideMode.IsChecked != null)
                {
                    if (_uiSideBySideMode.IsChecked.Value)
                    {
                        ToggleIsSetSideBySideViewMode(true);
                    }
                    else
                    {
                        ToggleIsSetSideBySideViewMode(false);
                    }
                }
                else
                {
                    ToggleIsSetSideBySideViewMode(false);
                }
            }
            else
            {
                // With no view bound, the panes clear, and rotate, undo and redo are disabled.
                // Red-eye stays available for a multiple selection, is disabled for an empty list,
                // and otherwise keeps its current enabled state.
                _uiMainImageInFocus.DataContext = _uiChangedImageInFocus.DataContext = null;
                _uiRotateRightButton.IsEnabled = _uiRotateLeftButton.IsEnabled = _uiRedoButton.IsEnabled = _uiUndoButton.IsEnabled = false;
                _uiRedEyeButton.Content = Properties.Resources.ImageStatusCorrectRedEye; 
                if (_uiPhotosListBox.Items.Count == 0)
                {
                    _uiRedEyeButton.IsEnabled = false;
                }
                else
                {
                    if (_uiPhotosListBox.SelectedItems.Count > 1)
                    {
                        _uiRedEyeButton.IsEnabled = true;
                    }
                }

                    EnableUserToToggleViewMode(ToggleEnableMode.DisableBeforeAfterSideMode);
            }
        }

        /// <summary>
        /// Passes the link's absolute URI to Process.Start so the system's handler opens it, then
        /// marks the event handled so the hyperlink does not navigate by itself.
        /// </summary>
        void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string navigateUri = e.Uri.AbsoluteUri;

            Process p = new Process();
            ProcessStartInfo psi = new ProcessStartInfo(navigateUri);
            p.StartInfo = psi;
            p.Start();

            e.Handled = true;
        }

        /// <summary>
        /// Save images
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _uiSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Saves only when the dialog returns true. Overwrite replaces originals and passes an
            // empty folder; any other choice writes into the dialog's folder path. The save option
            // picks the photos: dirty ones in the list, dirty selected ones, or every listed
            // photo.
            ReplaceOriginalWindow replaceOriginalWin = new ReplaceOriginalWindow();
            replaceOriginalWin.Owner = this;
            bool? saveAsked = replaceOriginalWin.ShowDialog();
            List<String> errMsgs = new List<string>();
            if (saveAsked.HasValue && saveAsked.Value)
            {
                ImageSaveSelectionOption folderSaveOption = replaceOriginalWin.FolderOption;
                ImageSaveOptions saveOption = replaceOriginalWin.SaveOption;
                bool isOverwrite = folderSaveOption == ImageSaveSelectionOption.Overwrite;
                string folderPathToWrite = !isOverwrite ? replaceOriginalWin.SaveInFolderPath : string.Empty;
                _zalrivioProgressDialog.ShowProgressDialogCrossThread("Saving...");
                _zalrivioProgressDialog.UpdateStatusCrossThread(Properties.Resources.Progressbar_SavingImagesStart);
                int noOfImgsProcessed = 0;
                int totalNoOfImgsToProcess = 0;
                switch (saveOption)
                {
                    case ImageSaveOptions.AllModifiedPictures:
                        // Counting first gives the total shown in each progress update.
                        foreach (PhotoSnapShot snapShot in _uiPhotosListBox.Items)
                        {
                            if (snapShot.IsDirty())
                            {
                                totalNoOfImgsToProcess = totalNoOfImgsToProcess + 1;
                            }
                        }
                        foreach (PhotoSnapShot snapShot in _uiPhotosListBox.Items)
                        {
                            if (snapShot.IsDirty())
                            {
                                noOfImgsProcessed = noOfImgsProcessed + 1;
                                _zalrivioProgressDialog.UpdateStatusCrossThread(string.Format(Properties.Resources.Progressbar_SavingImages ,noOfImgsProcessed.ToString(), totalNoOfImgsToProcess.ToString()));
                                List<string> currErrMsgs = new List<string>();
                                if (!SaveOrOverwritePics(snapShot, isOverwrite, folderPathToWrite, ImageSaveOptions.AllModifiedPictures, out currErrMsgs))
                                {
                                    errMsgs.AddRange(currErrMsgs);
                                    if (CheckIfNotEnoughSpace(currErrMsgs))
                                    {
                                        // This break leaves only the foreach after a space error;
                                        // the case's own break then leaves the switch.
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    case ImageSaveOptions.SelectedModifiedPictures:
                        foreach (PhotoSnapShot snapShot in _uiPhotosListBox.SelectedItems)
                        {
                            if (snapShot.IsDirty())
                            {
                                totalNoOfImgsToProcess = totalNoOfImgsToProcess + 1;
                            }
                        }
                        foreach (PhotoSnapShot snapShot in _uiPhotosListBox.SelectedItems)
                        {
                            if (snapShot.IsDirty())
                            {
                                noOfImgsProcessed = noOfImgsProcessed + 1;
                                _zalrivioProgressDialog.UpdateStatusCrossThread(string.Format(Properties.Resources.Progressbar_SavingImages, noOfImgsProcessed.ToString(), totalNoOfImgsToProcess.ToString()));
                                List<string> currErrMsgs = new List<string>();
                                if (!SaveOrOverwritePics(snapShot, isOverwrite, folderPathToWrite, ImageSaveOptions.SelectedModifiedPictures, out currErrMsgs))
                                {
                                    errMsgs.AddRange(currErrMsgs);
                                    if (CheckIfNotEnoughSpace(currErrMsgs))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    case ImageSaveOptions.AllPictures:
                        // Every listed photo counts here, dirty or not, so each is saved.
                        totalNoOfImgsToProcess = _uiPhotosListBox.Items.Count;
                        foreach (PhotoSnapShot snapShot in _uiPhotosListBox.Items)
                        {
                            noOfImgsProcessed = noOfImgsProcessed + 1;
                            _zalrivioProgressDialog.UpdateStatusCrossThread(string.Format(Properties.Resources.Progressbar_SavingImages, noOfImgsProcessed.ToString(), totalNoOfImgsToProcess.ToString()));
                            List<string> currErrMsgs = new List<string>();
                            if (!SaveOrOverwritePics(snapShot, isOverwrite, folderPathToWrite, ImageSaveOptions.AllPictures, out currErrMsgs))
                            {
                                errMsgs.AddRange(currErrMsgs);
                                if (CheckIfNotEnoughSpace(currErrMsgs))
                                {
                                    break;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
                _zalrivioProgressDialog.HideProgressDialogCrossThread();
            }

            // Errors from any mode are shown together, in a report created without an owner.
            if (errMsgs.Count > 0)
            {
                ZALRIVIOErrorReport errReport = new ZALRIVIOErrorReport();
                errReport.InitialiseContext(errMsgs);
                errReport.ShowDialog();                                      
            }
        }

        /// <summary>
        /// True when any message contains the substring space, compared case-sensitively. Each save
        /// loop uses it to stop after that failure.
        /// </summary>
        private bool CheckIfNotEnoughSpace(List<string> errMsgs)
        {
            return errMsgs.Any(s => s.Contains("space"));          
        }

        /// <summary>
        /// Returns the stack manager's own result, and errMsgs ends up as the list that the chosen
        /// stack call produced.
        /// </summary>
        private bool SaveOrOverwritePics(PhotoSnapShot snapShot, bool isOverwrite, string folderPathToWrite, ImageSaveOptions saveOption, out List<string> errMsgs)
        {
            errMsgs = new List<string>();
            if (isOverwrite)
            {
                if (!snapShot.StackManagerImageStateEntity.OverrideOriginalImageWithCurrentChangedImage(saveOption, out errMsgs))
                {
                    return false;
                }
                return true;
            }
            else
            {
                if (!snapShot.StackManagerImageStateEntity.SaveImageInDiffFolder(folderPathToWrite, saveOption, out errMsgs))
                {
                    return false;
                }
                return true; 
            }
        }

        /// <summary>
        /// Wraps around: from the first photo, or with nothing selected in a non-empty list, it
        /// jumps to the last. With 5 photos, index 0 becomes 4 and index 3 becomes 2.
        /// </summary>
        private void _uiPreviousButton_Click(object sender, RoutedEventArgs e)
        {
            if (_uiPhotosListBox.SelectedIndex == 0 || (_uiPhotosListBox.SelectedIndex == -1 && _uiPhotosListBox.Items.Count > 0))
            {
                _uiPhotosListBox.SelectedIndex = _uiPhotosListBox.Items.Count - 1;
            }
            else if (_uiPhotosListBox.SelectedIndex > 0)
            {
                _uiPhotosListBox.SelectedIndex = _uiPhotosListBox.SelectedIndex - 1;
            }
            _uiPhotosListBox.ScrollIntoView(_uiPhotosListBox.SelectedItem);
        }

        /// <summary>
        /// Wraps forward: with 5 photos, index 2 becomes 3 and the last index, 4, becomes 0. With
        /// nothing selected, −1 is below 4, so index 0 is chosen.
        /// </summary>
        private void _uiNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (_uiPhotosListBox.SelectedIndex < _uiPhotosListBox.Items.Count - 1)
            {
                _uiPhotosListBox.SelectedIndex = _uiPhotosListBox.SelectedIndex + 1;
            }
            else if (_uiPhotosListBox.SelectedIndex == _uiPhotosListBox.Items.Count - 1 || (_uiPhotosListBox.SelectedIndex == -1 && _uiPhotosListBox.Items.Count > 0))
            {
                _uiPhotosListBox.SelectedIndex = 0;
            }            
            _uiPhotosListBox.ScrollIntoView(_uiPhotosListBox.SelectedItem);
        }

        /// <summary>
        /// Acts only on user changes, because code that sets the box sets
        /// _selectUnSelectImagesInProgress first; an indeterminate state does nothing.
        /// </summary>
        private void _uiSelectAllSnapShots_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (_uiSelectAllSnapShots.IsChecked == true && _selectUnSelectImagesInProgress == false)
            {
                _uiPhotosListBox.SelectAll();                
            }
            if (_uiSelectAllSnapShots.IsChecked == false && _selectUnSelectImagesInProgress == false)
            {
                _uiPhotosListBox.UnselectAll();                
            }
        }

        #region Context Keyboard handling EventsAndUIs

        /// <summary>
        /// to capture the keydown event to toggle the context help (F1)
        /// and to launch the wizard (F2)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 and F2 call the link handlers with null arguments, which those handlers never
            // read.
            if (e.IsDown)
            {
                if (e.Key == Key.F1)
                {
                    _uiHelphyperlink_Click(null, null);
                }
                else if (e.Key == Key.F2)
                {
                    _uiWizardhyperlink_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Maps the hovered area to a help topic. The red-eye area picks its topic from the current
        /// photo's correction state, and unlisted senders leave the text unchanged.
        /// </summary>
        private void _uiContextHelp_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender == _uidirListExpander || sender == _uiimgPropertiesExpander)
            {
                _zalrivioContextHelpManager.ShowContextHelp(ContextHelpId.SidePanes);
            }
            else if (sender == _uiImageGrid)
            {
                _zalrivioContextHelpManager.ShowContextHelp(ContextHelpId.PicturePane);
            }
            else if (sender == _uiModestk || sender == _uiTogglestk)
            {
                _zalrivioContextHelpManager.ShowContextHelp(ContextHelpId.DisplaySelection);
            }
            else if (sender == _uiZoomStk)
            {
                _zalrivioContextHelpManager.ShowContextHelp(ContextHelpId.Zoom);
            }
            else if (sender == _uiRotateAngleStk)
            {
                _zalrivioContextHelpManager.ShowContextHelp(ContextHelpId.Rotate);
            }
            else if (sender == _uiCorrectEyestk)
            {
                _zalrivioContextHelpManager.ShowContextHelp(GetCurrentCorrectedRedEyeContextHelp());
            }
            else if (sender == _uiUndoRedoAngleStk)
            {
                _zalrivioContextHelpManager.ShowContextHelp(ContextHelpId.UndoRedo);
            }
            else if (sender == _uiSavestk)
            {
                _zalrivioContextHelpManager.ShowContextHelp(ContextHelpId.Save);
            }
            else if (sender == _uiNextPreviousStk)
            {
                _zalrivioContextHelpManager.ShowContextHelp(ContextHelpId.NextPrevious);
            }
            else if (sender == _uilstImgsExpander)
            {
                _zalrivioContextHelpManager.ShowContextHelp(ContextHelpId.WorkingPictures);
            }
        }

        /// <summary>
        /// Returns the improve topic once either correction flag is set for the current stack, and
        /// otherwise the remove-red-eyes topic, including when no stack is held.
        /// </summary>
        private ContextHelpId GetCurrentCorrectedRedEyeContextHelp()
        {            
            if (_stackManagerForCurrentImageStateEntity != null)
            {
                if (_stackManagerForCurrentImageStateEntity.IsBuild77Corrected || _stackManagerForCurrentImageStateEntity.IseZALRIVIOCorrected)
                {
                    return ContextHelpId.Improve;
                }
            }
            return ContextHelpId.RemoveRedEyes;
        }

        /// <summary>
        /// Leaving any area returns the panel to the default topic.
        /// </summary>
        private void _uiContextHelp_MouseLeave(object sender, MouseEventArgs e)
        {
            _zalrivioContextHelpManager.ShowContextHelp(ContextHelpId.ZALRIVIODefaultHelp);
        }       

        private void _uiHelphyperlink_Click(object sender, RoutedEventArgs e)
        {
            //if folder expanded picture image and help menu
            //are not expanded ...tp start with shwo the default help 
            //and get hte folder expanded
            if (_uidirListExpander.IsExpanded == false)
            {
                _uidirListExpander.IsExpanded = true;
                _zalrivioContextHelpManager.IsContextHelpShown = true;
            }
            else 
            {
                // With the folder pane already open, the link simply flips help visibility.
                _zalrivioContextHelpManager.IsContextHelpShown = !_zalrivioContextHelpManager.IsContextHelpShown;
            }
        }

        private void _uiWizardhyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the wizard with no folder; if one is already open, it is reset instead.
            ProcessWizard(string.Empty);
        }

        private void _uiRegistrationlink_Click(object sender, RoutedEventArgs e)
        {
            // Opened from the link with this window as owner, and its result is not checked here.
            RegistrationDialog registrationDialog = new RegistrationDialog();
            registrationDialog.InitialiseAndShowDialog(this);
        }
        #endregion       
    }
}
