/*
 * Reads a disc from a chosen reader drive and saves it as an image file, showing the disc type,
 * progress, errors and completion in a task page. The constructor fills the reader list and
 * creates the engine, whose drive events keep DiscTypeInfo current for the selected drive. It then
 * creates the create-image task and hooks its lifecycle events. Clicking the burn button disables
 * the controls and runs StartJob, which sets the drive and path, locks the drive path and starts
 * the task. Startup errors and task events then move TaskUIState between Normal, Progress, Error
 * and Done, and the error and done command bindings re-enable the controls. Settings remember the
 * last browse folder and the last reader used.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using RCEngineLib;
using Valletra.PluginFramework;
using Valletra.RCPlugin.RcBurnSupport;
using Valletra.RCPlugin.Copy.Properties;
using Valletra.WPF.Utils;
using Valletra.WPF.Windows;
using ValletraCentralFx;
using ValletraCentralFx.Framework;
using UTrace = Valletra.Utils.UTrace;
using DriveType = Valletra.RCPlugin.RcBurnSupport.DriveType;
using DiscPhysicalType = RCEngineLib.PhysicalMediaType;
using System.IO;
using System.Windows.Media.Animation;

namespace Valletra.RCPlugin.Copy
{
    /// <summary>
    /// Interaction logic for SaveImageTask.xaml
    /// </summary>
    public partial class SaveImageTask : RcTaskUI
    {
        private string _DiscTypeInfo;
        /// <summary>
        /// Setting this raises NotifyPropertyChanged so bound text refreshes; it holds the reading
        /// message, a disc type string, or an empty string.
        /// </summary>
        public string DiscTypeInfo
        {
            get { return _DiscTypeInfo; }
            set { _DiscTypeInfo = value; NotifyPropertyChanged("DiscTypeInfo"); }
        }

        /// <summary>
        /// Set true by the progress Cancel binding and reset to false by ConfigureJob; while true,
        /// progress events show the cancelling text instead of the phase text.
        /// </summary>
        public bool _cancelBurn = false;
        private EnginePx _engine = null;
        /// <summary>
        /// Refers to the same object as _createImageTask, seen through its disc-task type, which
        /// carries the drive and the lifecycle events.
        /// </summary>
        public DiscTaskPx _discTask = null;
        private CreateImageTaskPx _createImageTask = null;
        /// <summary>
        /// Reader-capable drives, bound to the drive combo box and asked for the selected item or
        /// drive throughout the page.
        /// </summary>
        private DriveList _DriveList;

        public SaveImageTask()
        {
            InitializeComponent();

            _DriveList = new DriveList(this, DriveType.Reader);
            _DriveSelection.ItemsSource = _DriveList;

            bool created;
            _engine = EnginePx.Create(out created);
            // Call EnumDevices so we get our connect notifications
            int count = 0;
            _engine.EnumDevices(CapabilityPx.kRead, out count);
            _engine.OnReading += _engine_OnReading;
            _engine.OnNewMedia += _engine_OnNewMedia;
            _engine.OnNoMedia += _engine_OnNoMedia;

            // The task is created by name and then cast to DiscTaskPx, so both fields point at one
            // instance; ImageFilePath and NeededKB are read through the create-image view, Start
            // and cancel through the disc-task view.
            _createImageTask = RcPluginHelper.CreateInstance("Valletra.RCCreateImageTask") as CreateImageTaskPx;
            _discTask = _createImageTask as DiscTaskPx;
            _discTask.OnStart += _discTask_OnStart;
            _discTask.OnCheckMedia += _discTask_OnCheckMedia;
            _discTask.OnInsertMedia += discTask_OnInsertMedia;
            _discTask.OnProgress += discTask_OnProgress;
            _discTask.OnError += discTask_OnError;
            _discTask.OnComplete += discTask_OnComplete;
            _discTask.OnCancelled += discTask_OnCancelled;
            _discTask.OnEnd += _discTask_OnEnd;

            // Both run after every handler is attached, so the default path and the remembered
            // reader are in place before the user acts.
            UpdateDefaultImageName();
            SelectDefaultDrive();
        }

        #region UI

        private void _DriveSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDiscTypeInfo();
        }

        /// <summary>
        /// Only the selected drive is reflected, matched by index, so reading activity on any other
        /// reader leaves DiscTypeInfo unchanged.
        /// </summary>
        private void _engine_OnReading(DrivePx drive)
        {
            if (_DriveList != null && _DriveList.GetSelectedDrive() != null)
            {
                if (drive.index == _DriveList.GetSelectedDrive().index)
                {
                    DiscTypeInfo = ValletraCentralFx.Properties.Resources.RcsReadingDisc;
                }
            }
        }

        /// <summary>
        /// Media arrival and removal both rerun the type lookup, so the text follows disc changes
        /// in the selected drive.
        /// </summary>
        private void _engine_OnNewMedia(DrivePx drive)
        {
            UpdateDiscTypeInfo(drive);
        }

        private void _engine_OnNoMedia(DrivePx drive)
        {
            UpdateDiscTypeInfo(drive);
        }

        private void UpdateDiscTypeInfo()
        {
            if (_DriveList != null)
            {
                UpdateDiscTypeInfo(_DriveList.GetSelectedDrive());
            }
        }

        /// <summary>
        /// When the event drive is a different drive from the selected one, nothing changes. When
        /// the selected drive or the event drive is null, the text is cleared.
        /// </summary>
        private void UpdateDiscTypeInfo(DrivePx drive)
        {
            if (_DriveList != null && _DriveList.GetSelectedDrive() != null && drive != null)
            {
                if (drive.index == _DriveList.GetSelectedDrive().index)
                {
                    // The disc state is read from the selected drive, which has the same index as
                    // the event drive; the please-insert-disc string is passed along for the
                    // no-disc case.
                    DiscPx discPx = _DriveList.GetSelectedDrive().get_Disc(DiscInfoType.dinStateData);
                    DiscTypeInfo = DiscTaskHelper.GetDiscTypeString(discPx, ValletraCentralFx.Properties.Resources.RcsPleaseInsertDisc);
                }
            }
            else
            {
                DiscTypeInfo = string.Empty;
            }
        }


        // Help
        private void cmdBindingHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Handled records whether the help launch succeeded, so the caller knows the request
            // was served.
            if (e.Parameter != null && e.Parameter is HelpArgs)
                (e.Parameter as HelpArgs).Handled = Help.LaunchHelp("Imagefiles.chm::/rc_image_save_steps.html");
        }

        // Tutorial
        private void cmdBindingTutorial_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null && e.Parameter is HelpArgs)
                (e.Parameter as HelpArgs).Handled = Help.LaunchTutorial("Save_image.htm");
        }

        private void cmdBindingActivate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command is marked handled before anything else, so the activation is consumed
            // even when animations are off.
            e.Handled = true;

            // Play the activation animation if animations are enabled
            if (PluginMgr.Current.EnableAnimations)
            {
                // TryFindResource returns null when no Activation storyboard exists, so the
                // animation is optional; Begin with true makes it controllable.
                Storyboard activationStoryboard = this.TryFindResource("Activation") as Storyboard;
                if (activationStoryboard != null)
                    activationStoryboard.Begin(this, true);
            }

            _DriveSelection.Focus();
        }

        /// <summary>
        /// Builds the default path as folder, one separator, then year-month-day_hourminute.iso,
        /// using the last browse folder or else the user's Documents folder.
        /// </summary>
        private void UpdateDefaultImageName()
        {
            string folder = Settings.Default.LastBrowseDir;
            if (string.IsNullOrEmpty(folder))
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // {6} is the separator, and TrimEnd keeps it single when the folder already ends with
            // one. Month 3, day 5, hour 9 and minute 5 give -03-05_0905, because D2 pads each part
            // to two digits.
            _SelectImage.Text = string.Format("{0}{6}{1:D2}-{2:D2}-{3:D2}_{4:D2}{5:D2}.iso", folder.TrimEnd(Path.DirectorySeparatorChar), DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, Path.DirectorySeparatorChar);
        }
        private void EjectButton_Click(object sender, RoutedEventArgs e)
        {
            if (_DriveList != null)
            {
                DrivePx currentDrive = _DriveList.GetSelectedDrive();
                // The selected drive may be null here; the shared helper receives it as is.
                CommonBurnDlg.HandleEjectButtonClick(currentDrive, this);
            }
        }

        private void SelectDefaultDrive()
        {
            // Matches the saved reader by Description text and takes the first match; with no
            // match or no saved reader, the current selection stays.
            if (!string.IsNullOrEmpty(Settings.Default.LastReader))
            {
                if (_DriveList != null)
                {
                    foreach (var item in _DriveList)
                    {
                        if (item.Description == Settings.Default.LastReader)
                        {
                            _DriveSelection.SelectedItem = item;
                            break;
                        }
                    }
                }
            }

        }

        private void _SaveImageOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            PluginMgr.Current.ShowOptionsDlg(this.TaskInfo);
        }

        private void _BrowseForImage_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            StringBuilder sbFilter = new StringBuilder();
            // Build filter string from Resources
            sbFilter.Append(Properties.Resources.Copy_ImgISO);
            sbFilter.Append(Properties.Resources.Copy_ImgGI);


            // The resource filters are concatenated, and a trailing | would leave an unpaired
            // filter entry, so it is removed.
            if (sbFilter.ToString().EndsWith("|"))
                sbFilter.Remove(sbFilter.Length - 1, 1);

            string initialDirectory = Settings.Default.LastBrowseDir;
            // Without a saved folder, the dialog opens in the folder of the current image path.
            if (string.IsNullOrEmpty(initialDirectory))
                initialDirectory = Path.GetDirectoryName(_SelectImage.Text);

            saveFileDialog.FileName = Path.GetFileNameWithoutExtension(_SelectImage.Text);
            saveFileDialog.InitialDirectory = initialDirectory;
            saveFileDialog.Filter = sbFilter.ToString();
            // Choosing an existing file brings no overwrite confirmation from the dialog.
            saveFileDialog.OverwritePrompt = false;
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.ValidateNames = true;

            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no choice.
            if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                _SelectImage.Text = saveFileDialog.FileName;
                // The saved folder is also what UpdateDefaultImageName and the next browse start
                // from.
                Settings.Default.LastBrowseDir = Path.GetDirectoryName(saveFileDialog.FileName);
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Besides enabling inputs, this clears Busy and releases path locks taken by TryLockPath;
        /// DisableControls sets Busy but takes no lock.
        /// </summary>
        private void EnableControls()
        {
            _SelectImage.IsEnabled = true;
            _DriveSelection.IsEnabled = true;
            _BurnButton.IsEnabled = true;
            _BrowseForImage.IsEnabled = true;
            _EjectButton.IsEnabled = true;
            this.Busy = false;
            this.UnlockPaths();
        }

        private void DisableControls()
        {
            _SelectImage.IsEnabled = false;
            _DriveSelection.IsEnabled = false;
            _BurnButton.IsEnabled = false;
            _BrowseForImage.IsEnabled = false;
            _EjectButton.IsEnabled = false;
            this.Busy = true;

        }

        #endregion UI

        #region Engine Methods

        private void _discTask_OnEnd()
        {
        }

        private void _BurnButton_Click(object sender, RoutedEventArgs e)
        {
            // With no selected drive, an error box is shown and the controls stay enabled.
            if (_DriveList != null && _DriveList.GetSelectedDrive() == null)
            {
                MessageBoxWindow.Show(RxCertificates.ProductName, ValletraCentralFx.Properties.Resources.RcsNoDriveDetected, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Inputs are disabled before the job starts so the drive and path cannot change
            // mid-run; StartJobCore re-enables them on any early failure.
            DisableControls();

            StartJob();
        }

        /// <summary>
        /// Hands the create-image task the selected reader and the image path for a new run, and
        /// remembers the reader; false when there is no reader or no path.
        /// </summary>
        private bool ConfigureJob()
        {
            DriveItem reader = _DriveList.GetSelectedItem();
            if (reader == null || string.IsNullOrEmpty(_SelectImage.Text))
            {
                return false;
            }

            // The engine drive comes from the selected drive, while the selected item only
            // supplies the Description remembered below.
            _discTask.drive = _DriveList.GetSelectedDrive();
            _createImageTask.ImageFilePath = _SelectImage.Text;
            // Clearing the flag for the new run lets progress events show phase text again after a
            // previous cancel.
            _cancelBurn = false;
            Settings.Default.LastReader = reader.Description;
            Settings.Default.Save();
            return true;
        }

        private void StartJob()
        {
            // The host UI is locked only while the task is being started, not for the whole run.
            PluginMgr.Current.LockUI(true);
            StartJobCore();
            PluginMgr.Current.LockUI(false);
        }

        private void StartJobCore()
        {
            if (!ConfigureJob())
            {
                this.EnableControls();
                return;
            }

            // The drive path must be locked before Start; on failure the controls come back and
            // the job does not start.
            if (!CommonBurnDlg.TryLockPath(this._discTask.drive, this))
            {
                this.EnableControls();
                return;
            }

            // Attempt to start the writing process. If an error occurs show 
            // the appropriate message.
            ProjectResultType err = this._discTask.Start(StartDiscTaskType.kStartOverwrite);
            // Any result other than kNoErr is a startup failure; the run itself reports later
            // through the task events.
            if (err != ProjectResultType.kNoErr)
            {
                switch (err)
                {
                    case ProjectResultType.kEngErrNotEnoughDiskSpace:
                        // The engine reports too little room on the disk for the image: the
                        // disk-space text is filled with the KB the image needs; it offers Retry
                        // and Cancel.
                        ErrorData.Reset();
                        ErrorData.ErrorButtons = ErrorButtons.RetryCancel;
                        ErrorData.Text = String.Format(ValletraCentralFx.Properties.Resources.ResourceManager.GetString("RcsErrDiskSpace"), DiscTaskHelper.FormatKB(_createImageTask.NeededKB));
                        TaskUIState = TaskUIState.Error;
                        break;
                    default:
                        CopyHelper.ShowStartupError(err, this, _discTask);
                        break;
                }
                // Controls come back only if the error handling left the page in Normal state; in
                // Error state the error bindings re-enable them.
                if (TaskUIState == TaskUIState.Normal)
                    EnableControls();
            }
        }

        /// <summary>
        /// The check reads the selected drive rather than the drive parameter. It prompts only for
        /// a valid DVD9 disc when that drive is not a DVD-9 recorder, and answering No cancels.
        /// </summary>
        private void _discTask_OnCheckMedia(DrivePx drive, out bool cancel)
        {
            cancel = false;
            if (_DriveList != null)
            {
                DrivePx drivePx = _DriveList.GetSelectedDrive();
                DiscPx discpx = drivePx.get_Disc(DiscInfoType.dinStateData);
                if (discpx.Valid && discpx.PhysicalType == DiscPhysicalType.kDiscDVD && discpx.DVD9 && !drivePx.DVDMinus9Recorder)
                {
                    if (System.Windows.MessageBoxResult.No == PluginMgr.Current.ShowMessageBox(this, Properties.Resources.Copy_NeedDashRDLRecorder, MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
                        cancel = true;
                    else
                        cancel = false;
                }
            }
        }


        public void discTask_OnInsertMedia(DrivePx drive, NeedMediaType mediaType, out bool cancel)
        {
            // Only OK continues; any other result cancels the task.
            System.Windows.MessageBoxResult res = CommonBurnDlg.PromptForMedia(this, drive, mediaType);
            if (res == System.Windows.MessageBoxResult.OK)
            {
                cancel = false;
            }
            else
            {
                cancel = true;
            }
        }


        public void discTask_OnError(TaskErrorPx Error)
        {
            // display an error window
            CopyHelper.ShowSaveImageErrorInfo(Error, this, _discTask, false);
        }

        public void discTask_OnComplete()
        {
            // The Done state is set before the image is added to the collection, so a failed add
            // is only traced and does not change the result shown.
            CompleteData.ShowDone = true;
            CompleteData.Text = ValletraCentralFx.Properties.Resources.RcsTaskCompleteSuccess;
            TaskUIState = TaskUIState.Done;
            try
            {
                CopyHelper.AddImageFileToImageCollection(_createImageTask.ImageFilePath);
            }
            catch (Exception ex)
            {
                UTrace.TraceOut.Error(ex);
            }
        }

        public void discTask_OnCancelled()
        {
            // A cancelled run returns to Normal and restores the inputs and path locks released by
            // EnableControls.
            TaskUIState = TaskUIState.Normal;
            EnableControls();
        }

        private void _discTask_OnStart()
        {
            // Hide the speed UI values
            ProgressData.SpeedValuesVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Every progress event refreshes all progress values, and the first one switches the page
        /// into the Progress state.
        /// </summary>
        public void discTask_OnProgress(TaskProgressPx progress)
        {
            // No matter what phase we're in, show the Percent and Drive values and continue processing
            ProgressData.Percent = progress.Percent;
            ProgressData.SecondsLeft = progress.TimeLeft;
            ProgressData.AdditionalText = DiscTaskHelper.FormatProgressTextKB(progress);
            ProgressData.DriveText = _discTask.drive.GetDescription(PluginMgr.Current.Language);

            if (TaskUIState != TaskUIState.Progress)
                TaskUIState = TaskUIState.Progress;

            // Update Status Bar message based on phase; 
            // When _cancelBurn is true, we're waiting for the copy to cancel
            if (_cancelBurn)
            {
                // The cancelling text wins over phase text until the task reports OnCancelled.
                ProgressData.Text = ValletraCentralFx.Properties.Resources.RcsCanceling;
            }
            else
            {
                // Only the save-image phase sets text; other phases keep the previous message.
                switch (progress.Phase)
                {
                    case ProgressPhaseType.kProgressPhaseSaveImage:
                        ProgressData.Text = ValletraCentralFx.Properties.Resources.RcsSavingImage;
                        break;
                }
            }
        }

        // the UI binding, to make the Cancel button work
        private void cmdBindingProgressCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The flag is set before cancel so later progress events already show the cancelling
            // text.
            _cancelBurn = true;
            _discTask.cancel();
        }

        // These are the UI bindings used in the error state
        private void cmdBindingErrorRetry_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Retry goes back through StartJob, so configuration, the path lock and Start all run
            // again; the controls stay disabled since the error state never re-enabled them.
            TaskUIState = TaskUIState.Normal;
            StartJob();
        }

        private void cmdBindingErrorExplain_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Help.LaunchHelp("RC_Online_Help.chm::/rc_main_copy_error.html");
        }

        private void cmdBindingErrorOk_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // OK and Cancel in the error state both end at Normal with the controls restored.
            TaskUIState = TaskUIState.Normal;
            EnableControls();
        }
        private void cmdBindingErrorCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EnableControls();

            TaskUIState = TaskUIState.Normal;
        }
        private void cmdBindingDone_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EnableControls();

            // Update the image so it has the correct time
            UpdateDefaultImageName();


            TaskUIState = TaskUIState.Normal;
        }


        #endregion Engine Methods
    }
}
