/*
 * Copies a disc from a selected reader drive to a selected recorder drive, either directly or
 * through an image file in the temporary folder, with an optional verify pass. The Burn button
 * leads to StartCopy, which starts either the create-image pass or the direct-copy pass. When the
 * create-image pass ends, the record-image pass starts. The end of a record pass may start a
 * verify pass. Completion, cancel and error pages then return the page to READY. The passes share
 * _currentDiscTask, _cancelBurn and _verifyEnabled: StartNewCopy resets them, ConfigureVerify
 * clears the verify flag, and every engine callback acts on whichever pass _currentDiscTask holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;

using Valletra.RCPlugin.RcBurnSupport;
using UTrace = Valletra.Utils.UTrace;
using Valletra.WPF.Windows;
using Valletra.WPF.Utils;

using System.Windows.Interop;
using Valletra.PluginFramework;
using Valletra.Utils;
using RCEngineLib;
using ValletraCentralFx.Framework;
using ValletraCentralFx.Properties;
using System.IO;
using MessageBoxResult = System.Windows.MessageBoxResult;
using PhysicalType = RCEngineLib.PhysicalMediaType;
using DriveType = Valletra.RCPlugin.RcBurnSupport.DriveType;

namespace Valletra.RCPlugin.Copy {
    /// <summary>
    /// Copy Disc task
    /// </summary>
    public partial class CopyDiscTask : RcTaskUI {
    #region constructor

        /// <summary>
        /// initialize
        /// </summary>
        public CopyDiscTask()
            : base() {
            // The named controls used just below, such as _DriveSelectionSource, are only assigned
            // inside InitializeComponent, so this call has to come first.
            InitializeComponent();

            // These go through the properties rather than the fields, so bindings are notified and
            // show empty text instead of null from the start.
            this.SourceDiscTypeInfo = string.Empty;
            this.DestDiscTypeInfo = string.Empty;

            // Readers fill the source list and recorders fill the destination list.
            // SingleDriveSelected later compares the selected items of these two lists by
            // EngineIndex to detect one physical drive chosen for both sides.
            _SourceDriveList = new DriveList(this, DriveType.Reader);
            _DestDriveList = new DriveList(this, DriveType.Recorder);
            _DriveSelectionSource.ItemsSource = _SourceDriveList;
            _DriveSelectionDest.ItemsSource = _DestDriveList;

            bool created;
            _engine = EnginePx.Create(out created);
            // Call EnumDevices so we get our connect notifications
            int count = 0;
            _engine.EnumDevices(CapabilityPx.kRead, out count);
            // These three engine events keep the source and destination disc text current for
            // whichever selected drive they concern.
            _engine.OnReading += _engine_OnReading;
            _engine.OnNewMedia += _engine_OnNewMedia;
            _engine.OnNoMedia += _engine_OnNoMedia;

            // The three tasks are the possible passes of a copy: direct disc-to-disc, record an
            // image, and create an image. Each is also kept below through the DiscTaskPx view,
            // which carries the shared events, the drive and Start.
            _discCopyTask = RcPluginHelper.CreateInstance("Valletra.RCDirectDiscCopyTask") as DirectDiscCopyTaskPx;
            _recordImageTask = RcPluginHelper.CreateInstance("Valletra.RCRecordImageTask") as RecordImageTaskPx;
            _createImageTask = RcPluginHelper.CreateInstance("Valletra.RCCreateImageTask") as CreateImageTaskPx;
            _discDiskCopy = _discCopyTask as DiscTaskPx;
            _discRecordImage = _recordImageTask as DiscTaskPx;
            _discCreateImage = _createImageTask as DiscTaskPx;

            // The create-image pass reports errors through the record-image handler and ends in
            // SaveImage_discTask_OnEnd instead of _discTask_OnEnd. OnComplete is subscribed only
            // on the two passes that write the destination disc.
            SubscribeTask(_discDiskCopy, diskCopyDiscTask_OnError, _discTask_OnEnd);
            SubscribeTask(_discRecordImage, recordImageDiscTask_OnError, _discTask_OnEnd);
            SubscribeTask(_discCreateImage, recordImageDiscTask_OnError, SaveImage_discTask_OnEnd);
            // The image is only the first pass of a staged copy: its end starts the record pass.
            _discDiskCopy.OnComplete += discTask_OnComplete;
            _discRecordImage.OnComplete += discTask_OnComplete;

            // Any change to the copy settings reloads the options and reruns the drive-selection
            // refresh, so the disc text and the staged-copy label follow the options dialog.
            Valletra.RCPlugin.Copy.Properties.Settings.Default.PropertyChanged += Default_PropertyChanged;
            // Options are loaded before the default drives are selected, so _stageEnabled and
            // _verifyEnabled already hold the saved settings by the time anything consults
            // StagedCopyEnabled.
            LoadOptions();
            SelectDefaultDrives();

            // _LabellerInstalled stays false when the service or the labeller is missing; the
            // completion page uses it to decide whether to offer the disc labeller.
            Service labellerService = PluginMgr.Current.ServiceList["RcLabeller"];
            if (labellerService != null) {
                Valletra.RCPlugin.RcLabellerSupport.DiscLabeller discLabeler = labellerService.GetService(typeof(Valletra.RCPlugin.RcLabellerSupport.DiscLabeller)) as Valletra.RCPlugin.RcLabellerSupport.DiscLabeller;
                _LabellerInstalled = (discLabeler != null && discLabeler.IsInstalled);
            }
        }

        /// <summary>
        /// The events that every pass reports to the same handlers, and its own error and end
        /// handlers.
        /// </summary>
        private void SubscribeTask(DiscTaskPx task, TaskErrorEventHandler onError, TaskEventHandler onEnd) {
            task.OnCheckMedia += OnCheckMedia;
            task.OnInsertMedia += discTask_OnInsertMedia;
            task.OnProgress += discTask_OnProgress;
            task.OnCancelled += discTask_OnCancelled;
            task.OnError += onError;
            task.OnEnd += onEnd;
        }
        #endregion Constructor

    #region public members
        private string _SourceDiscTypeInfo;
        
        /// <summary>
        /// Source disc info. Used by UI for display (binding).
        /// </summary>
        public string SourceDiscTypeInfo {
            get { 
                return _SourceDiscTypeInfo; 
            }
            set { 
                // The setter notifies every time it is assigned, even when the text is unchanged.
                _SourceDiscTypeInfo = value;
                NotifyPropertyChanged("SourceDiscTypeInfo");
            }
        }

        private string _DestDiscTypeInfo;
        /// <summary>
        /// Destination disc info. Used by UI for display (binding).
        /// </summary>
        public string DestDiscTypeInfo {
            get {
                return _DestDiscTypeInfo; 
            }

            set {
                // Same pattern as SourceDiscTypeInfo: every assignment raises a change
                // notification for the binding.
                _DestDiscTypeInfo = value;
                NotifyPropertyChanged("DestDiscTypeInfo");
            }
        }
    #endregion public members

    #region private members
        /// <summary>
        /// These three hold the same task objects as _discCopyTask, _recordImageTask and
        /// _createImageTask, seen through the common DiscTaskPx interface.
        /// </summary>
        private DiscTaskPx _discDiskCopy;
        private DiscTaskPx _discRecordImage;
        private DiscTaskPx _discCreateImage;
        /// <summary>
        /// The pass now running. It is set just before each Start, and the insert-media, progress,
        /// cancel and end handlers act on its drive.
        /// </summary>
        private DiscTaskPx _currentDiscTask;

        /// <summary>
        /// Set by the progress Cancel command and cleared by StartNewCopy; the end handlers read it
        /// to decide whether to go on to the next pass.
        /// </summary>
        private bool _cancelBurn;
        /// <summary>
        /// Starts from the VerifyEnabled setting, is recomputed by IsVerifyNeeded once a record
        /// pass has started, and is cleared by ConfigureVerify when a verify pass starts.
        /// </summary>
        private bool _verifyEnabled;
        private bool _stageEnabled;
        /// <summary>
        /// True when the source was a dual-layer disc with free space left; discTask_OnComplete
        /// then warns that the copy is not finalized.
        /// </summary>
        private bool _IsOpenDVD9;
        /// <summary>
        /// Captured in OnCheckMedia; IsVerifyNeeded uses it to judge a direct copy, since that copy
        /// has no image type of its own.
        /// </summary>
        private MediaLogicalType _SourceLogicalType;
        private LabellerData _LabellerData;
        private bool _LabellerInstalled;

        /// <summary>
        /// The specific task interfaces give access to SourceDrive, ImageFilePath, ImageLogicalType
        /// and CanVerify.
        /// </summary>
        private RCEngineLib.DirectDiscCopyTaskPx _discCopyTask;
        private RCEngineLib.RecordImageTaskPx _recordImageTask;
        private RCEngineLib.CreateImageTaskPx _createImageTask;
        private RCEngineLib.EnginePx _engine;

        private DriveList _SourceDriveList;
        private DriveList _DestDriveList;
    #endregion private members

    #region Engine event handlers
        //
        // Engine event handlers
        //
        private void _engine_OnReading(RCEngineLib.DrivePx drive) {
            // The source and destination checks are independent, so when one drive is selected on
            // both sides, both texts switch to the reading message.
            if ((_SourceDriveList != null) && (_SourceDriveList.GetSelectedDrive() != null)
                && (drive.index == _SourceDriveList.GetSelectedDrive().index)) {
                SourceDiscTypeInfo = ValletraCentralFx.Properties.Resources.RcsReadingDisc;
            }

            if ((_DestDriveList != null) && (_DestDriveList.GetSelectedDrive() != null)
                && (drive.index == _DestDriveList.GetSelectedDrive().index)) {
                DestDiscTypeInfo = ValletraCentralFx.Properties.Resources.RcsReadingDisc;
            }
        }

        private void _engine_OnNewMedia(RCEngineLib.DrivePx drive) {
            // Both a new disc and an emptied drive are handled by re-querying the disc, which
            // yields either its type text or the insert-disc prompt.
            UpdateDiscTypeInfo(drive);
        }

        private void _engine_OnNoMedia(RCEngineLib.DrivePx drive) {
            UpdateDiscTypeInfo(drive);
        }
    #endregion Engine event handlers

    #region main window event handlers

        private void UpdateDiscTypeInfo() {
            // Refreshes both sides from the current selections; a side with no selected drive gets
            // empty text.
            DrivePx readerDrive = (_SourceDriveList != null) ? _SourceDriveList.GetSelectedDrive() : null;
            DrivePx recorderDrive = (_DestDriveList != null) ? _DestDriveList.GetSelectedDrive() : null;

            if (readerDrive != null) {
                DiscPx discInDrive = readerDrive.get_Disc(DiscInfoType.DiscInfoType_Start);
                SourceDiscTypeInfo = DiscTaskHelper.GetDiscTypeString(discInDrive, ValletraCentralFx.Properties.Resources.RcsPleaseInsertDisc);
            }
            else {
                SourceDiscTypeInfo = string.Empty;
            }

            if (recorderDrive != null) {
                // When one drive is selected as both reader and recorder, the destination copies
                // the source text just computed above instead of querying the disc a second time.
                // The source must therefore be updated first.
                if (readerDrive == null || recorderDrive.index != readerDrive.index) {
                    DiscPx disc = recorderDrive.get_Disc(DiscInfoType.DiscInfoType_Start);
                    DestDiscTypeInfo = DiscTaskHelper.GetDiscTypeString(disc, ValletraCentralFx.Properties.Resources.RcsPleaseInsertDisc);
                }
                else {
                    DestDiscTypeInfo = SourceDiscTypeInfo;
                }
            }
            else {
                DestDiscTypeInfo = string.Empty;
            }
        }

        /// <summary>
        /// Updates only the side whose selected drive has the same index as the drive in the event.
        /// For example, with source drive 1 and destination drive 2, an event for drive 2 leaves
        /// the source text alone and re-queries the destination. If no drive is selected on a side,
        /// or the event carries no drive, that side is cleared.
        /// </summary>
        private void UpdateDiscTypeInfo(DrivePx drive) {
            DrivePx readerDrive = (_SourceDriveList != null) ? _SourceDriveList.GetSelectedDrive() : null;
            DrivePx recorderDrive = (_DestDriveList != null) ? _DestDriveList.GetSelectedDrive() : null;

            // source drive
            if (readerDrive != null && drive != null) {
                if (readerDrive.index == drive.index) {
                    DiscPx discInDrive = drive.get_Disc(DiscInfoType.DiscInfoType_Start);
                    SourceDiscTypeInfo = DiscTaskHelper.GetDiscTypeString(discInDrive, ValletraCentralFx.Properties.Resources.RcsPleaseInsertDisc);
                }
            }
            else {
                SourceDiscTypeInfo = string.Empty;
            }

            // destination drive
            if (recorderDrive != null && drive != null) {
                if (recorderDrive.index == drive.index) {
                    if (readerDrive == null || (recorderDrive.index != readerDrive.index)) {
                        DiscPx disc = drive.get_Disc(DiscInfoType.DiscInfoType_Start);
                        DestDiscTypeInfo = DiscTaskHelper.GetDiscTypeString(disc, ValletraCentralFx.Properties.Resources.RcsPleaseInsertDisc);
                    } else {
                        // This relies on the source branch above having already refreshed
                        // SourceDiscTypeInfo for this same drive.
                        DestDiscTypeInfo = SourceDiscTypeInfo;
                    }
                }
            }
            else {
                DestDiscTypeInfo = string.Empty;
            }
        }

        private void cmdBindingHelp_Executed(object sender, ExecutedRoutedEventArgs e) {
            // The help command is only marked handled when its parameter is a HelpArgs and the
            // help launch reports success.
            if ((e.Parameter != null) && e.Parameter is HelpArgs) {
                (e.Parameter as HelpArgs).Handled = Help.LaunchHelp("Copy.chm::/rc_copy_copying.html");
            }
        }

        private void cmdBindingTutorial_Executed(object sender, ExecutedRoutedEventArgs e) {
            if ((e.Parameter != null) && e.Parameter is HelpArgs) {
                (e.Parameter as HelpArgs).Handled = Help.LaunchTutorial("Exact_copy2.htm");
            }
        }

        private void cmdBindingActivate_Executed(object sender, ExecutedRoutedEventArgs e) {
            e.Handled = true;
            // The activation storyboard plays only when animations are enabled and the resource
            // exists; the source selector gets focus either way.
            if ((PluginMgr.Current.EnableAnimations == true)) {
                System.Windows.Media.Animation.Storyboard story = TryFindResource("Activation") as System.Windows.Media.Animation.Storyboard;
                if (story != null) {
                    story.Begin(this, true);
                }
            }

            _DriveSelectionSource.Focus();
        }

        private void SelectDefaultDrives() {
            // Restores the drives used last by matching their saved descriptions exactly. The
            // first matching item wins, and if nothing matches, the current selection is left as
            // it is.
            if (!string.IsNullOrEmpty(Valletra.RCPlugin.Copy.Properties.Settings.Default.LastReader)) {
                if (_SourceDriveList != null) {
                    foreach (DriveItem item in _SourceDriveList) {
                        if (item.Description == Valletra.RCPlugin.Copy.Properties.Settings.Default.LastReader) {
                            _DriveSelectionSource.SelectedItem = item;
                            break;
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(Valletra.RCPlugin.Copy.Properties.Settings.Default.LastRecorder)) {
                if (_DestDriveList != null) {
                    foreach (DriveItem item in _DestDriveList) {
                        if (item.Description == Valletra.RCPlugin.Copy.Properties.Settings.Default.LastRecorder) {
                            _DriveSelectionDest.SelectedItem = item;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handle the Burn button click event for the Copy Disc task UI.
        /// </summary>
        private void _BurnButton_Click(object sender, RoutedEventArgs e) {
            // Both lists and both selections must exist; otherwise only the no-drive message is
            // shown and nothing is started.
            if ((_SourceDriveList == null) || (_DestDriveList == null) || (_SourceDriveList.GetSelectedDrive() == null) || (_DestDriveList.GetSelectedDrive() == null)) {
                MessageBoxWindow.Show(RxCertificates.ProductName, ValletraCentralFx.Properties.Resources.RcsNoDriveDetected, MessageBoxButton.OK, MessageBoxImage.Hand);
            } else {
                // Controls are disabled before the copy starts. Every early return in the start
                // path calls EnableControls to undo this.
                DisableControls();
                // Options are reloaded so the copy uses the latest verify and stage settings.
                LoadOptions();
                StartCopy();
            }
        }

        /// <summary>
        /// Handle the Source drive Eject button click event for the Copy Disc task UI.
        /// </summary>
        private void SrcEjectButton_Click(object sender, RoutedEventArgs e) {
            if (_SourceDriveList != null) {
                DrivePx selectedDrive = _SourceDriveList.GetSelectedDrive();
                CommonBurnDlg.HandleEjectButtonClick(selectedDrive, this);
            }
        }

        private void DstEjectButton_Click(object sender, RoutedEventArgs e) {
            if (_DestDriveList != null) {
                DrivePx selectedDrive = _DestDriveList.GetSelectedDrive();
                CommonBurnDlg.HandleEjectButtonClick(selectedDrive, this);
            }
        }

        /// <summary>
        /// Changes made in the dialog come back through Default_PropertyChanged.
        /// </summary>
        private void _CopyOptionsButton_Click(object sender, RoutedEventArgs e) {
            Valletra.PluginFramework.PluginMgr.Current.ShowOptionsDlg(TaskInfo);
        }

        private void Default_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            LoadOptions();
            // The settings object is passed on as the sender with fresh event args; the handler
            // uses neither.
            _DriveSelectionChanged(sender, new RoutedEventArgs());
        }
    #endregion main window event handlers

    #region TaskHandler event handlers

    #region MediaCheck

        /// <summary>
        /// Runs before burning. It captures the source logical type and labeller data, and notes an
        /// open dual-layer source so completion can warn that the disc is not finalized. For a
        /// DVD-R DL dual-layer source, it asks the user to confirm when the destination drive is
        /// not a DVD-R DL recorder; answering No cancels.
        /// </summary>
        private void OnCheckMedia(DrivePx drive, out bool cancel) {
            bool cancelBurn = false;

            if (_SourceDriveList != null) {
                DrivePx readerDrive = _SourceDriveList.GetSelectedDrive();
                // The disc is read from the selected source drive; the drive passed in by the task
                // is not used for this.
                DiscPx disc = readerDrive.get_Disc(DiscInfoType.DiscInfoType_Start);
                _SourceLogicalType = disc.LogicalType;
                // Refreshes the labeller data, so the completion page describes the disc that was
                // actually checked.
                GetLabellerInfo();

                if (disc.Valid) {
                    // For example, a valid DVD9 disc with Free = 0 gives false, while the same
                    // disc with free space left gives true.
                    _IsOpenDVD9 = ((disc.Free > 0) && (disc.DVD9));
                } else {
                    _IsOpenDVD9 = false;
                }
                
                if (disc.Valid && (disc.PhysicalType == PhysicalType.PHYSICAL_TYPE_DVD_DL_MINUS)) {
                    if (disc.DVD9) {
                        // Only the destination drive's DVD-R DL capability is checked here; a Yes
                        // answer continues the copy anyway.
                        if ((_DestDriveList.GetSelectedDrive().DVDMinus9Recorder == false)) {
                            if ((MessageBoxResult.No == PluginMgr.Current.ShowMessageBox(this, Valletra.RCPlugin.Copy.Properties.Resources.Copy_NeedDashRDLRecorder, MessageBoxButton.YesNo, MessageBoxImage.Exclamation))) {
                                cancelBurn = true;
                            }
                        }
                    }
                }
            }
            
            cancel = cancelBurn;
        }

    #endregion

    #region UI
        private void DisableControls() {
            _DriveSelectionSource.IsEnabled = false;
            _DriveSelectionDest.IsEnabled = false;
            _BurnButton.IsEnabled = false;
            _DstEjectButton.IsEnabled = false;
            _SrcEjectButton.IsEnabled = false;

            // Busy is set after the controls are turned off; EnableControls reverses both and also
            // releases the path locks.
            Busy = true;
        }

        private void EnableControls() {
            _DriveSelectionSource.IsEnabled = true;
            _DriveSelectionDest.IsEnabled = true;
            _BurnButton.IsEnabled = true;
            _DstEjectButton.IsEnabled = true;
            _SrcEjectButton.IsEnabled = true;

            Busy = false;
            // Releases the drive path locks taken by CommonBurnDlg.TryLockPath, which is why every
            // failed start path calls EnableControls.
            UnlockPaths();
        }
    #endregion UI
        
    #region events
        private void _discTask_OnEnd() {
            // This runs when the direct-copy or record-image pass ends. If verify is still wanted,
            // the verify pass follows. When that verify pass ends, ConfigureVerify has already
            // cleared _verifyEnabled, so the chain stops there.
            if (_verifyEnabled && !_cancelBurn) {
                StartVerify();
            }
            else {
            if (_cancelBurn) {
                    // eject media if the task was canceled.
                    ((IDriveMediaActions)_currentDiscTask.drive).Eject(false);
                }
            }
        }

        /// <summary>
        /// Deletes the image at ImageFilePath and then any numbered siblings beside it. For
        /// "C:\tmp\copy.iso" it removes "copy.iso", then "copy (01).iso", "copy (02).iso" and so
        /// on, stopping at the first number with no file. Any failure is only traced, so cleanup
        /// never interrupts the task flow.
        /// </summary>
        private void CleanupImage() {
            try {
                // The record task's path equals the create task's path (see
                // ConfigureCreateImageJob), so this also finds an image left by a cancelled
                // create-image pass.
                if (String.IsNullOrEmpty(_recordImageTask.ImageFilePath) == false) {
                    // File.Delete does nothing when the file is absent, so cleanup still goes on
                    // to probe the numbered siblings when the main image was never written.
                    File.Delete(_recordImageTask.ImageFilePath);
                    // GetExtension includes the dot, so ".iso" is stripped and then added back
                    // after the number; with no extension, the whole path is the stem.
                    string extension = System.IO.Path.GetExtension(_recordImageTask.ImageFilePath);
                    string startImage = _recordImageTask.ImageFilePath.Substring(0, _recordImageTask.ImageFilePath.Length - extension.Length);
                    // Numbering starts at 1 and is padded to two digits by the D2 format, so the
                    // first sibling probed is " (01)".
                    int nextImage = 1;

                    string nextImageFilename = startImage + string.Format(" ({0:D2})", nextImage) + extension;
                    while (File.Exists(nextImageFilename)) {
                        File.Delete(nextImageFilename);
                        nextImage++;
                        nextImageFilename = startImage + string.Format(" ({0:D2})", nextImage) + extension;
                    }
                }
            } catch (Exception exc) {
                UTrace.TraceOut.Error(exc);
            }
        }

        private void SaveImage_discTask_OnEnd() {
            // When the image pass was cancelled, the record pass is not started, and the cancel
            // handler handles cleanup.
            if (!_cancelBurn) {
                // Setting READY before the record pass starts lets BurnImage re-enable the
                // controls if that start fails.
                TaskUIState = TaskUIState.READY;
                BurnImage(StartDiscTaskType.STDT_RECORD);
            }
        }

        /// <summary>
        /// Handles both the record and verify passes of a staged copy against the destination
        /// drive. Only the destination path is locked here, because the source is not read again.
        /// </summary>
        private void BurnImage(StartDiscTaskType discTaskType) {
            ConfigureBurnImageJob(discTaskType);
            
            if (CommonBurnDlg.TryLockPath(_discRecordImage.drive, this) == false) {
                EnableControls();
                return;
            }

            _currentDiscTask = _discRecordImage;

            RCEngineLib.RecordDiscTaskPx pRecordDiscTask = _currentDiscTask as RCEngineLib.RecordDiscTaskPx;
            // On a verify call, _verifyEnabled is still true at this point, since ConfigureVerify
            // clears it only after the start. The flag is therefore set to false; on a record call
            // with verify off it is set to true.
            pRecordDiscTask.EnableBDVerifyNotRequired = !_verifyEnabled;

            ProjectResultType error = _currentDiscTask.Start(discTaskType);

            if (error != ProjectResultType.ENDED_SUCCESSFULLY) {
                CopyHelper.ShowStartupError(error, this, _discRecordImage);
                // A failed start removes the image. This is why a later Retry, which checks that
                // the file exists, falls back to a full copy.
                CleanupImage();
                if (TaskUIState == TaskUIState.READY) {
                    EnableControls();
                }
            } else {
                if (discTaskType == StartDiscTaskType.STDT_RECORD) {
                    // Only a started record pass decides whether a verify pass will follow; a
                    // verify pass leaves the flag for ConfigureVerify to clear.
                    _verifyEnabled = IsVerifyNeeded();
                }
                ConfigureVerify(discTaskType);
            }
        }

        /// <summary>
        /// Returns true only when all of these hold: the verify option is on, the current pass is
        /// the direct copy or the image record, the logical type is in the list below, and that
        /// task reports CanVerify. For example, a direct copy of an ISO9660 data disc with verify
        /// on returns _discCopyTask.CanVerify.
        /// </summary>
        private bool IsVerifyNeeded() {
            bool bVerifyNeeded = false;
            if (_verifyEnabled) {
                MediaLogicalType logicalType;
                // _discCopyTask and _discDiskCopy refer to the same task, so this comparison and
                // the one below pick the same branch.
                if (_currentDiscTask == _discCopyTask) {
                    logicalType = _SourceLogicalType;
                }
                else if (_currentDiscTask == _discRecordImage) {
                    logicalType = _recordImageTask.ImageLogicalType;
                }
                else {
                    // Any other pass, such as the create-image pass, never verifies.
                    return false;
                }

                // Verify applies to Data, CD/DVD Video, and CD Audio Discs.
                if (logicalType == MediaLogicalType.LOGICAL_TYPE_UDF 
                    || logicalType == MediaLogicalType.LOGICAL_TYPE_CDUDF11
                    || logicalType == MediaLogicalType.LOGICAL_TYPE_DVD_DIGITAL_VIDEO
                    || logicalType == MediaLogicalType.LOGICAL_TYPE_CD_DIGITAL_VIDEO
                    || logicalType == MediaLogicalType.LOGICAL_TYPE_ISO9660
                    || logicalType == MediaLogicalType.LOGICAL_TYPE_DVD_FMT_WITH_MENU) {

                    if (_discDiskCopy == _currentDiscTask) {
                        bVerifyNeeded = _discCopyTask.CanVerify;
                    }
                    else {
                        bVerifyNeeded = _recordImageTask.CanVerify;
                    }
                }
            }

            return bVerifyNeeded;
        }

        private void StartVerify() {
            #region StagedCopy
            // A staged copy verifies the destination against the image file; a direct copy
            // verifies it against the source drive.
            if (StagedCopyEnabled()) {
                BurnImage(StartDiscTaskType.STDT_VERIFY);
            }
            #endregion
            #region DIRECT_COPY
            else {
                // Passing STDT_VERIFY skips StartNewCopy, so _verifyEnabled and _cancelBurn are
                // not reset between the record pass and the verify pass.
                ConfigureDirectCopyJob(StartDiscTaskType.STDT_VERIFY);
                
                ProjectResultType projError = _discDiskCopy.Start(StartDiscTaskType.STDT_VERIFY);
                if (projError != ProjectResultType.ENDED_SUCCESSFULLY) {
                    CopyHelper.ShowStartupError(projError, this, _discDiskCopy);
                    if (TaskUIState == TaskUIState.READY) {
                        EnableControls();
                    }
                } else {
                    ConfigureVerify(StartDiscTaskType.STDT_VERIFY);
                }
            }
            #endregion
        }

        private void StartCopy() {
            // The UI lock is released as soon as StartCopyCore returns, including through its
            // early returns after a failed path lock.
            PluginMgr.Current.LockUI(true);
            StartCopyCore();
            PluginMgr.Current.LockUI(false);
        }

        private void StartCopyCore() {
            ProjectResultType error;

            #region StageCopy v. DIRECT_COPY
            // A staged copy first reads the source into an image. Only the source path is locked
            // for that pass; the record pass locks the destination later in BurnImage.
            if (StagedCopyEnabled()) {
                GetLabellerInfo();
                ConfigureCreateImageJob();
                
                if (CommonBurnDlg.TryLockPath(_discCreateImage.drive, this) == false) {
                    EnableControls();
                    return;
                }

                _currentDiscTask = _discCreateImage;
                // Verify is not decided here. That happens when the record pass starts, after this
                // pass ends in SaveImage_discTask_OnEnd.
                error = _currentDiscTask.Start(StartDiscTaskType.STDT_COPY);
            } else {
                GetLabellerInfo();
                // STDT_RECORD makes the configuration call StartNewCopy, which resets the cancel
                // and verify flags and saves both drive choices.
                ConfigureDirectCopyJob(StartDiscTaskType.STDT_RECORD);
                
                // Both paths must be locked before starting. If the first lock succeeds and the
                // second fails, the method returns without starting; re-enabling the controls
                // releases the first lock.
                if ((CommonBurnDlg.TryLockPath(_discDiskCopy.drive, this) == false)
                    || (CommonBurnDlg.TryLockPath(_discCopyTask.SourceDrive, this) == false)) {
                    EnableControls();
                    return;
                }

                _currentDiscTask = _discDiskCopy;

                RCEngineLib.RecordDiscTaskPx pRecordDiscTask = _currentDiscTask as RCEngineLib.RecordDiscTaskPx;
                // With verify off, the record task is allowed to skip its own verification; with
                // verify on, that allowance is withheld.
                pRecordDiscTask.EnableBDVerifyNotRequired = !_verifyEnabled;

                error = _currentDiscTask.Start(StartDiscTaskType.STDT_RECORD);
                if (error == ProjectResultType.ENDED_SUCCESSFULLY) {
                    // need to recheck if verify is required as the logical type may have changed
                    _verifyEnabled = IsVerifyNeeded();
                    ConfigureVerify(StartDiscTaskType.STDT_RECORD);
                }
            }
            #endregion

            // This covers a failed start on either branch. A failed create-image start leaves no
            // cleanup to do here.
            if (error != ProjectResultType.ENDED_SUCCESSFULLY) {
                CopyHelper.ShowStartupError(error, this, _currentDiscTask);
                // Controls are re-enabled here only while the page is in the READY state;
                // otherwise the error page's Ok and Cancel commands re-enable them.
                if (TaskUIState == TaskUIState.READY) {
                    EnableControls();
                }
            }
        }

    #region Configure
        /// <summary>
        /// First pass of a staged copy: the image of the source disc, in the temporary folder.
        /// </summary>
        private void ConfigureCreateImageJob() {
            _discCreateImage.drive = _SourceDriveList.GetSelectedDrive();
            // The image name is fixed, so every staged copy uses the same file. The record task's
            // path is set to match, so recording, retry and cleanup all find it.
            _createImageTask.ImageFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CopyDisc.iso");
            _recordImageTask.ImageFilePath = _createImageTask.ImageFilePath;
            StartNewCopy();
        }

        /// <summary>
        /// Copies from the source drive to the destination, or verifies that copy.
        /// </summary>
        private void ConfigureDirectCopyJob(StartDiscTaskType discTaskType) {
            _discCopyTask.SourceDrive = _SourceDriveList.GetSelectedDrive();
            _discDiskCopy.drive = _DestDriveList.GetSelectedDrive();
            // A verify pass reuses the same drives without StartNewCopy, so the flags set for the
            // record pass survive into it.
            if (discTaskType == StartDiscTaskType.STDT_RECORD) {
                StartNewCopy();
            }
        }

        /// <summary>
        /// Records the staged image to the destination, or verifies the disc against it.
        /// </summary>
        private void ConfigureBurnImageJob(StartDiscTaskType discTaskType) {
            _discRecordImage.drive = _DestDriveList.GetSelectedDrive();
            // The path is copied again each time so that Make Another and Retry burn the file the
            // create pass wrote.
            _recordImageTask.ImageFilePath = _createImageTask.ImageFilePath;
            if (discTaskType == StartDiscTaskType.STDT_RECORD) {
                StartNewCopy();
            }
        }

        /// <summary>
        /// A new copy (also Make Another and Retry) is not cancelled, verifies as the options ask,
        /// and remembers both drives.
        /// </summary>
        private void StartNewCopy() {
            _cancelBurn = false;
            // Starts from the saved option; IsVerifyNeeded may turn it off once the record pass
            // has started.
            _verifyEnabled = Valletra.RCPlugin.Copy.Properties.Settings.Default.VerifyEnabled;
            // The saved descriptions are what SelectDefaultDrives matches when the page is created
            // again.
            Valletra.RCPlugin.Copy.Properties.Settings.Default.LastReader = _SourceDriveList.GetSelectedItem().Description;
            Valletra.RCPlugin.Copy.Properties.Settings.Default.LastRecorder = _DestDriveList.GetSelectedItem().Description;
            Valletra.RCPlugin.Copy.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Called once a pass has started. A record pass is followed by a verify pass when
        /// _verifyEnabled still holds; a verify pass is the last, so none follows it.
        /// </summary>
        private void ConfigureVerify(StartDiscTaskType discTaskType) {
            // A record pass leaves the flag for _discTask_OnEnd to read. Clearing it when verify
            // starts keeps the end of the verify pass from starting another verify.
            if (discTaskType == StartDiscTaskType.STDT_VERIFY) {
                _verifyEnabled = false;
            }
        }
    #endregion Configure

    #region _DriveSelectionChanged
        private void _DriveSelectionChanged(object sender, RoutedEventArgs e) {
            // The disc text is refreshed for the new selection, then the extra staged-copy step
            // label is shown only when the copy will go through an image.
            UpdateDiscTypeInfo();
            try {
                if (StagedCopyEnabled()) {
                    _Step3bLabel.Visibility = Visibility.Visible;
                } else {
                    _Step3bLabel.Visibility = Visibility.Hidden;
                }
            } catch (Exception exc) {
                // Any failure while updating the label is only traced, so a selection change never
                // throws out of this handler.
                UTrace.TraceOut.Error(exc);
            }
        }
    #endregion DriveSelectionChanged
    #endregion events
    #endregion
        /// <summary>
        /// Returns true when the source and destination selections have the same EngineIndex, that
        /// is, one physical drive chosen for both sides. For example, selecting the same recorder
        /// as reader and recorder gives true, and StagedCopyEnabled then forces the copy through
        /// the image file. A missing list or selection gives false.
        /// </summary>
        private bool SingleDriveSelected() {
            bool bSingleDrive = false;
            if (_SourceDriveList != null && _DestDriveList != null) {
                DriveItem sourceDrive = _SourceDriveList.GetSelectedItem();
                DriveItem destDrive = _DestDriveList.GetSelectedItem();
                if (sourceDrive != null && destDrive != null) {
                    bSingleDrive = (sourceDrive.EngineIndex == destDrive.EngineIndex);
                }
            }
            return bSingleDrive;
        }

    #region MessageBoxes
        /// <summary>
        /// Task Message Box
        /// </summary>
        public void discTask_OnInsertMedia(DrivePx drive, NeedMediaType mediaType, out bool cancel) {
            MessageBoxResult result;
            // The inserted disc is read from the current pass's drive, not from the drive passed
            // in; for the record passes these are both the destination.
            DiscPx disc = _currentDiscTask.drive.get_Disc(DiscInfoType.DiscInfoType_Start);
            System.Text.StringBuilder msg = new System.Text.StringBuilder();
            bool bInsertWithMsg = false;

            // NeedMediaType is a set of flags, so each test masks one flag. When dual-layer media
            // is needed but the drive cannot record DVD9, the plain prompt is used.
            if (((mediaType & NeedMediaType.NeedMediaType_DVD9) != 0) 
                && (_currentDiscTask.drive.DVD9Recorder == false)) {
                msg.Append(Valletra.RCPlugin.Copy.Properties.Resources.Copy_NoDVDDLSupport);
                bInsertWithMsg = false;
            } else if ((((mediaType & NeedMediaType.NeedMediaType_DVD9) != 0) 
                && ((mediaType & NeedMediaType.NeedMediaType_DVDPlusRW) != 0) 
                && disc.PhysicalType == PhysicalType.PHYSICAL_TYPE_DVD_RW)
                || (((mediaType & NeedMediaType.NeedMediaType_DVD9) != 0) 
                && ((mediaType & NeedMediaType.NeedMediaType_DVD9Minus) != 0) 
                && disc.PhysicalType == PhysicalType.PHYSICAL_TYPE_DVD_DL_MINUS && !_currentDiscTask.drive.DVDMinus9Recorder)
                || ((mediaType & NeedMediaType.NeedMediaType_DVDMinusRW) != 0 
                && disc.PhysicalType == PhysicalType.PHYSICAL_TYPE_DVD_DL_MINUS)) {
                msg.Append(ValletraCentralFx.Properties.Resources.RcsNotSupported);
                bInsertWithMsg = true;
            }

            // Display disc type specific error prompt
            if (bInsertWithMsg) {
                result = CommonBurnDlg.PromptForMediaWithText(this, drive, msg.ToString(), mediaType);
            }
            else {
                result = CommonBurnDlg.PromptForMedia(this, drive, mediaType);
            }

            // Only OK lets the pass continue; any other answer cancels it.
            if (result == MessageBoxResult.OK) {
                cancel = false;
            }
            else {
                cancel = true;
            }
        }

        public void recordImageDiscTask_OnError(RCEngineLib.TaskErrorPx Error) {
            // Both error handlers show the error against the pass now running, so they behave the
            // same whichever task raised the error.
            CopyHelper.ShowErrorInfo(Error, this, _currentDiscTask, true);
        }

        public void diskCopyDiscTask_OnError(RCEngineLib.TaskErrorPx Error) {
            CopyHelper.ShowErrorInfo(Error, this, _currentDiscTask, true);
        }
    #endregion MessageBoxes

    #region ProgressPages
        /// <summary>
        /// Task Complete.
        /// </summary>
        public void discTask_OnComplete() {
            // The unfinalized warning appears before the completion page, and only when
            // OnCheckMedia found an open dual-layer source.
            if (_IsOpenDVD9) {
                PluginMgr.Current.ShowMessageBox(this, ValletraCentralFx.Properties.Resources.RcsWarnDLUnfinalized, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            CompleteData.ShowDone = true;
            CompleteData.Text = ValletraCentralFx.Properties.Resources.RcsTaskCompleteSuccess;
            // The labeller button is offered only when the labeller was found in the constructor.
            // Save is hidden, and Make Another is always offered.
            CompleteData.ShowDiscLabeler = _LabellerInstalled;
            CompleteData.ShowSave = false;
            CompleteData.ShowMakeAnother = true;
            TaskUIState = TaskUIState.COMPLETE;

            BurnTaskHelper.PlaybackDINGSound();
        }

        /// <summary>
        /// Task Cancelled.
        /// </summary>
        public void discTask_OnCancelled() {
            // Only the staged passes leave an image file to remove; a cancelled direct copy has
            // nothing to clean up.
            if ((_currentDiscTask == _recordImageTask) || (_currentDiscTask == _createImageTask)) {
                CleanupImage();
            }

            EnableControls();
            // Unlike the end handlers, cancelling always returns the controls and the READY state
            // here.
            TaskUIState = TaskUIState.READY;
        }

        /// <summary>
        /// Task Progress event handler
        /// </summary>
        public void discTask_OnProgress(TaskProgressPx progress) {
        #region ProgressData
            ProgressData.CurrentSpeed = progress.CurrentSpeed;
            ProgressData.TargetSpeed = progress.TargetSpeed;

            ProgressData.Percent = progress.Percent;
            ProgressData.SecondsLeft = progress.TimeLeft;
            ProgressData.AdditionalText =DiscTaskHelper.FormatProgressTextKB(progress);
            // The drive text names the current pass's drive, so it changes from the source during
            // image creation to the destination during recording.
            ProgressData.DriveText = _currentDiscTask.drive.GetDescription(PluginMgr.Current.Language);

            // The state is assigned only on the first progress report of a pass, rather than on
            // every one.
            if (TaskUIState != TaskUIState.IN_PROGRESS) {
                TaskUIState = TaskUIState.IN_PROGRESS;
            }
        #endregion
            // Once cancel is requested, the canceling text replaces the phase text. Phases not
            // listed in the switch keep whatever text was shown before.
            if (_cancelBurn) {
                ProgressData.Text = ValletraCentralFx.Properties.Resources.RcsCanceling;
            }
            else {
                switch (progress.Phase) {
                case ProgressPhaseType.PHASE_BURNING:
                    ProgressData.Text = ValletraCentralFx.Properties.Resources.RcsRecording;
                    break;
                case ProgressPhaseType.PHASE_VERIFY:
                    ProgressData.Text = ValletraCentralFx.Properties.Resources.RcsVerifying;
                    break;
                case ProgressPhaseType.PHASE_WRITING_IMAGE:
                    ProgressData.Text = ValletraCentralFx.Properties.Resources.RcsSavingImage;
                    break;
                }
            }
        }

        //
        // ProgressPages button event handlers
        //
        private void cmdBindingProgressCancel_Executed(object sender, ExecutedRoutedEventArgs e) {
            // The flag is set before the cancel call, so the end handlers that follow see it and
            // do not start the next pass.
            _cancelBurn = true;
            _currentDiscTask.cancel();
        }

        private void cmdBindingDone_Executed(object sender, ExecutedRoutedEventArgs e) {
            // StagedCopyEnabled is evaluated again at this moment, so the image is removed when
            // the current options or drive choice call for staging.
            if (StagedCopyEnabled()) {
                CleanupImage();
            }
            TaskUIState = TaskUIState.READY;

            EnableControls();
        }

        private void cmdBindingMakeAnother_Executed(object sender, ExecutedRoutedEventArgs e) {
            // READY is set first so that a failed start inside BurnImage or StartCopy re-enables
            // the controls. The controls are still disabled from the previous run, since the
            // completion page does not re-enable them.
            TaskUIState = TaskUIState.READY;
            if (StagedCopyEnabled()) {
                // A staged copy burns the existing image again without reading the source; a
                // direct copy reads the source disc again.
                BurnImage(StartDiscTaskType.STDT_RECORD);
            } else {
                StartCopy();
            }
        }

        //
        // Disc Labeler
        //
        internal class LabellerData {
            public MediaLogicalType SourceLogicalType {
                get {
                    return _SourceLogicalType;
                }
                set {
                    _SourceLogicalType = value;
                }
            }
            public string VolumeLabel {
                get {
                    return _VolumeLabel;
                }
                set {
                    _VolumeLabel = value;
                }
            }
            public string DiscTitle {
                get {
                    return _DiscTitle;
                }
                set {
                    _DiscTitle = value;
                }
            }
            public string DiscPerformer {
                get {
                    return _DiscPerformer;
                }
                set {
                    _DiscPerformer = value;
                }
            }
            public List<Valletra.RCPlugin.RcLabellerSupport.Track> TrackInfo {
                get {
                    return _TrackInfo;
                }
            }

            public long UsedSectors {
                get {
                    return _UsedSectors;
                }
                set {
                    _UsedSectors = value;
                }
            }

            /// <summary>
            /// String fields start empty and the track list starts allocated, so an invalid or
            /// absent disc still leaves usable empty values for the labeller command.
            /// </summary>
            private MediaLogicalType _SourceLogicalType;
            private string _VolumeLabel = string.Empty;
            private string _DiscTitle = string.Empty;
            private string _DiscPerformer = string.Empty;
            private List<Valletra.RCPlugin.RcLabellerSupport.Track> _TrackInfo = new List<Valletra.RCPlugin.RcLabellerSupport.Track>();
            private long _UsedSectors = 0;
        }

        private void GetLabellerInfo() {
            // A fresh object is created on every call, so data from an earlier disc never carries
            // over, even when no valid disc is found.
            _LabellerData = new LabellerData();

            if (_SourceDriveList != null) {
                DrivePx readerDrive = _SourceDriveList.GetSelectedDrive();
                if (readerDrive != null) {
                    DiscPx disc = readerDrive.get_Disc(DiscInfoType.DiscInfoType_Start);
                    if (disc != null && disc.Valid) {
                        _LabellerData.SourceLogicalType = disc.LogicalType;
                        _LabellerData.VolumeLabel = disc.VolumeLabel;
                        _LabellerData.UsedSectors = disc.Used;

                        // ripping info for CDDA discs
                        if (disc.LogicalType == MediaLogicalType.LOGICAL_TYPE_AUDIO || disc.LogicalType == MediaLogicalType.LOGICAL_TYPE_CD_DIGITAL_VIDEO || disc.LogicalType == MediaLogicalType.LOGICAL_TYPE_DVD_DIGITAL_VIDEO) {
                            int trackCount = disc.TrackCount;
                            // Tracks are numbered from 1 up to TrackCount, and only CDDA tracks
                            // are added to the list.
                            for (int i = 1; i <= trackCount; i++) {
                                TrackPx track = disc.get_Track(i);
                                if (track.TrackType == TrackType.TRACKTYPE_CDDA) {
                                    Valletra.RCPlugin.RcLabellerSupport.Track labellerTrack = new Valletra.RCPlugin.RcLabellerSupport.Track();
                                    string cdTitle;
                                    string cdArtist;
                                    string cdIsrc;
                                    track.GetCDText(out cdTitle, out cdArtist, out cdIsrc);
                                    labellerTrack.Title = cdTitle;
                                    labellerTrack.Artist = cdArtist;
                                    // When CD-Text has no title, both the title and the artist
                                    // come from the TOC, even if CD-Text had an artist.
                                    if (string.IsNullOrEmpty(labellerTrack.Title)) {
                                        //if there is no CD-Text, fall back to TOC info
                                        labellerTrack.Title = track.title;
                                        labellerTrack.Artist = track.artist;
                                    }
                                    // Durations are converted from the track length in sectors to
                                    // seconds.
                                    labellerTrack.Duration = DiscTaskHelper.SectorsToSeconds(track.Length);
                                    _LabellerData.TrackInfo.Add(labellerTrack);
                                }
                            }

                            string cdDiscTitle;
                            string cdDiscArtist;
                            string cdDiscIsrc;
                            disc.GetCDText(out cdDiscTitle, out cdDiscArtist, out cdDiscIsrc);
                            _LabellerData.DiscTitle = cdDiscTitle;
                            _LabellerData.DiscPerformer = cdDiscArtist;
                            // Only the disc title falls back to another source; an empty performer
                            // is resolved later by the labeller command.
                            if (string.IsNullOrEmpty(_LabellerData.DiscTitle)) {
                                //if there is no CD-Text, fall back to TOC info
                                _LabellerData.DiscTitle = disc.WMPTitle;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the data captured by GetLabellerInfo into the labeller service. Audio and video
        /// CD/DVD types send a track list, DVD formats send a titled data label, and anything else
        /// sends a data label with size and date. Nothing happens when the labeller is missing or
        /// no data has been captured yet.
        /// </summary>
        private void cmdBindingDiscLabeler_Executed(object sender, ExecutedRoutedEventArgs e) {
            Service labellerService = PluginMgr.Current.ServiceList["RcLabeller"];
            if (labellerService != null) {
                Valletra.RCPlugin.RcLabellerSupport.DiscLabeller discLabeler = labellerService.GetService(typeof(Valletra.RCPlugin.RcLabellerSupport.DiscLabeller)) as Valletra.RCPlugin.RcLabellerSupport.DiscLabeller;
                if (discLabeler != null && discLabeler.IsInstalled) {
                    if (_LabellerData != null) {
                        // ripping info for CDDA discs
                        if (_LabellerData.SourceLogicalType == MediaLogicalType.LOGICAL_TYPE_AUDIO || _LabellerData.SourceLogicalType == MediaLogicalType.LOGICAL_TYPE_CD_DIGITAL_VIDEO || _LabellerData.SourceLogicalType == MediaLogicalType.LOGICAL_TYPE_DVD_DIGITAL_VIDEO) {
                            // The reference artist is the first track's artist after defaulting.
                            // For example, tracks with artists A, A, B give false, and the disc
                            // performer then becomes the unknown-artist text.
                            bool allTracksHaveSameArtist = true;
                            string referenceArtist = string.Empty;
                            int i = 1;
                            foreach(Valletra.RCPlugin.RcLabellerSupport.Track trk in _LabellerData.TrackInfo) {
                                if (string.IsNullOrEmpty(trk.Title)) {
                                    // Empty titles are numbered from the track's place in the
                                    // list, padded to two digits; for example, the third track
                                    // becomes the track text followed by "03".
                                    trk.Title = string.Format("{0} {1:D2}", ValletraCentralFx.Properties.Resources.RcsTrack, i);
                                }
                                if (string.IsNullOrEmpty(trk.Artist)) {
                                    trk.Artist = ValletraCentralFx.Properties.Resources.RcsUnknownArtist;
                                }
                                // Because empty artists were replaced just above, the reference is
                                // always taken from the first track.
                                if (string.IsNullOrEmpty(referenceArtist)) {
                                    referenceArtist = trk.Artist;
                                }
                                else if (referenceArtist != trk.Artist) {
                                    allTracksHaveSameArtist = false;
                                }
                                discLabeler.AddTrack(trk.Title, trk.Artist, trk.Duration);
                                i++;
                            }

                            // An existing CD-Text performer is kept; the derived one is used only
                            // when the performer is empty.
                            if (string.IsNullOrEmpty(_LabellerData.DiscPerformer)) {
                                if (allTracksHaveSameArtist) {
                                    _LabellerData.DiscPerformer = referenceArtist;
                                }
                                else {
                                    _LabellerData.DiscPerformer = ValletraCentralFx.Properties.Resources.RcsUnknownArtist;
                                }
                            }
                            discLabeler.DiscTitle = _LabellerData.DiscTitle;
                            discLabeler.Artist = _LabellerData.DiscPerformer;
                            // The disc duration comes from the used sectors of the whole disc, not
                            // from the sum of the tracks.
                            discLabeler.DiscDuration = DiscTaskHelper.SectorsToSeconds(_LabellerData.UsedSectors);
                            discLabeler.RunAudio();
                        }
                        else if (_LabellerData.SourceLogicalType == MediaLogicalType.LOGICAL_TYPE_DVD_FMT_NO_MENU || _LabellerData.SourceLogicalType == MediaLogicalType.LOGICAL_TYPE_DVD_FMT_WITH_MENU) {
                            // The default label is written back into _LabellerData, so a second
                            // click finds it already set.
                            if (string.IsNullOrEmpty(_LabellerData.VolumeLabel)) {
                                _LabellerData.VolumeLabel = Valletra.RCPlugin.Copy.Properties.Resources.Copy_VideoDisc;
                            }
                            discLabeler.DiscTitle = _LabellerData.VolumeLabel;
                            discLabeler.RunData();
                        }
                        else {
                            if (string.IsNullOrEmpty(_LabellerData.VolumeLabel)) {
                                _LabellerData.VolumeLabel = ValletraCentralFx.Properties.Resources.RcsDefaultVolumeLabel;
                            }
                            discLabeler.DiscTitle = _LabellerData.VolumeLabel;
                            // For example, 100,000 used sectors gives a DiscSize of 200,000.
                            discLabeler.DiscSize = _LabellerData.UsedSectors * 2; //numSectors * 2048 / 1024
                            // The description is the current local date and time in the default
                            // string format.
                            discLabeler.Description = System.DateTime.Now.ToString();
                            discLabeler.RunData();
                        }
                    }
                }
            }
        }

        private void cmdBindingSave_Executed(object sender, ExecutedRoutedEventArgs e) {
        }
        #endregion ProgressPages

        #region ErrorPages

        private void cmdBindingErrorOk_Executed(object sender, ExecutedRoutedEventArgs e) {
            // Ok and Cancel on the error page do the same thing: return to READY and give the
            // controls back.
            TaskUIState = TaskUIState.READY;
            EnableControls();
        }

        /// <summary>
        /// A retry after a failed staged record burns the existing image again. Any other failure,
        /// or one whose image a failed start has removed, restarts the whole copy.
        /// </summary>
        private void cmdBindingErrorRetry_Executed(object sender, ExecutedRoutedEventArgs e) {
            TaskUIState = TaskUIState.READY;
            // The staged branch is chosen only when staging still applies, the failed pass was the
            // record-image pass, and the image file still exists. For example, a failure while
            // creating the image restarts the whole copy from the source.
            if ((StagedCopyEnabled() == true) && (_currentDiscTask == _discRecordImage) && File.Exists(_recordImageTask.ImageFilePath)) {
                BurnImage(StartDiscTaskType.STDT_RECORD);
            } else {
                StartCopy();
            }
        }

        private void cmdBindingErrorCancel_Executed(object sender, ExecutedRoutedEventArgs e) {
            TaskUIState = TaskUIState.READY;
            EnableControls();
        }

        private void cmdBindingErrorExplain_Executed(object sender, ExecutedRoutedEventArgs e) {
            Help.LaunchHelp("RC_Online_Help.chm::/rc_main_copy_error.html");
        }
        #endregion ErrorPages

        #region Options
        /// <summary>
        /// Pull changes to the options from persistent state
        /// </summary>
        private void LoadOptions() {
            // If reading the settings fails, the error is only traced and both flags keep their
            // previous values.
            try {
                _verifyEnabled = Valletra.RCPlugin.Copy.Properties.Settings.Default.VerifyEnabled;
                _stageEnabled = Valletra.RCPlugin.Copy.Properties.Settings.Default.StageEnabled;
            } catch (Exception exc) {
                UTrace.TraceOut.Error(exc);
            }
        }

        /// <summary>
        /// Returns true when staging is turned on in the options or when one drive is selected for
        /// both sides; for example, staging off with one drive chosen for both still gives true.
        /// </summary>
        private bool StagedCopyEnabled() {
            return _stageEnabled || SingleDriveSelected();
        }

        #endregion
    }
}
