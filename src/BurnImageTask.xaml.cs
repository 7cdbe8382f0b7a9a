/*
 * Burns a disc image file to a recordable drive. The page keeps a drive list that holds only
 * recorder drives with a recordable disc. The user picks an image through the combo, the browse
 * dialog or drag and drop, and each accepted file goes into the shared image collection in
 * settings. The constructor creates the engine and the record-image task and subscribes to their
 * events. The Burn button disables the controls and calls RunJob, which configures the task, locks
 * the drive path and starts it. The task's insert-media, progress, error, complete and cancelled
 * events then move the page between the Progress, Complete and Setup states, and _currentCopyIndex
 * counts the copies of a multi-copy run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Valletra.RCPlugin.RcBurnSupport;
using Valletra.WPF.Utils;
using System.Windows.Input;
using Valletra.WPF.Windows;
using Valletra.PluginFramework;
using ValletraCentralFx.Framework;
using System.ComponentModel;
using RCEngineLib;
using DriveType = Valletra.RCPlugin.RcBurnSupport.DriveType;
using UTrace = Valletra.Utils.UTrace;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Valletra.RCPlugin.Copy
{
    /// <summary>
    /// Interaction logic for BurnImageTask.xaml
    /// </summary>
	public partial class BurnImageTask : RcTaskUI
	{
        /// <summary>
        /// Backs SupportedFileTypesText, which starts empty and is filled once on activation with a
        /// comma-separated list of wildcard extensions.
        /// </summary>
        public static DependencyProperty SupportedFileTypesTextProperty = DependencyProperty.Register("SupportedFileTypesText", typeof(String), typeof(BurnImageTask), new PropertyMetadata(String.Empty));

        /// <summary>
        /// Text describing the disc in the selected drive; it is only written through the
        /// DiscTypeInfo setter so that bindings get notified.
        /// </summary>
        private string _DiscTypeInfo;

        private EnginePx _engine;
        /// <summary>
        /// The record-image task. Its image path, image type, DVD9 and finalized flags are read and
        /// written directly on this object.
        /// </summary>
        private RecordImageTaskPx _recordImageTask;
        /// <summary>
        /// The same object as _recordImageTask seen as DiscTaskPx; it supplies the drive, the
        /// lifecycle events, Start and cancel.
        /// </summary>
        private DiscTaskPx _discTask;
        
		/// <summary>
		/// Set by the progress Cancel command and cleared in ConfigureJob; while it is set,
		/// progress updates show the canceling text instead of the phase text.
		/// </summary>
		private bool _cancelBurn;
        /// <summary>
        /// Result of IsVerifyNeeded for the current run; it chooses the start flags and the
        /// record-phase progress text.
        /// </summary>
        private bool _verifyEnabled;
        /// <summary>
        /// Set at check-media time when the image is DVD9 and not finalized; discTask_OnComplete
        /// then shows the unfinalized double-layer warning.
        /// </summary>
        private bool _IsOpenDVD9 = false;

        private DriveList _DriveList;
        /// <summary>
        /// Cache filled lazily by ValidFileAssociations; it stays null until TaskInfo and its
        /// association list are available.
        /// </summary>
        private FileAssociation[] _ValidFileAssociations;
        /// <summary>
        /// Number of copies finished in the current run. It is reset only by RunJob(true); Continue
        /// keeps it, and Retry resets it only when no copy has finished yet.
        /// </summary>
        private int _currentCopyIndex = 0;

		public BurnImageTask()
		{
			// Required to initialize variables
			InitializeComponent();

            // Drives whose disc is null, such as empty trays, are filtered out together with
            // non-recordable discs, so the combo only offers drives that can be written now.
            _DriveList = new DriveList(this, DriveType.Recorder);
            _DriveList.Filter = delegate(DriveItem drive)
            {
                DiscPx discPx = drive.Disc;
                if (discPx != null)
                {
                    return discPx.IsRecordable;
                }

                return false;
            };
            DataContext = _DriveList;
        
            bool created;
            _engine = EnginePx.Create(out created);
            _recordImageTask = RcPluginHelper.CreateInstance("Valletra.RCRecordImageTask") as RecordImageTaskPx;

            // Call EnumDevices so we get our connect notifications
            int count = 0;
			_engine.EnumDevices(CapabilityPx.kWrite, out count);
            _engine.OnReading += _engine_OnReading;
            _engine.OnNewMedia += _engine_OnNewMedia;
            _engine.OnNoMedia += _engine_OnNoMedia;

            // Every disc task event handler below is attached to this shared object, so the order
            // of subscription does not matter as long as it happens before the first Start.
            _discTask = _recordImageTask as DiscTaskPx;
            _discTask.OnCheckMedia += _discTask_OnCheckMedia;
            _discTask.OnInsertMedia += discTask_OnInsertMedia;
            _discTask.OnProgress += discTask_OnProgress;
            _discTask.OnError += discTask_OnError;
            _discTask.OnComplete += discTask_OnComplete;
            _discTask.OnCancelled += discTask_OnCancelled;

            // Every settings change arrives here, but only ImageCollection changes are acted on in
            // Default_PropertyChanged.
            Properties.Settings.Default.PropertyChanged += Default_PropertyChanged;
            // Keeps a selection in the image combo whenever it has items; see
            // Items_CurrentChanged.
            _SelectImage.Items.CurrentChanged += Items_CurrentChanged;
            // Files handed to the page, such as those passed by BurnImageTask_PreviewDrop to
            // HandleFiles, are checked and added in BurnImageTask_OnHandleFiles.
            OnHandleFiles += BurnImageTask_OnHandleFiles;
            // Runs after _DriveList is built because it searches that list for the last recorder
            // used.
            SelectDefaultDrive();
		}

        #region Image Source selection Combo
        /// <summary>
        /// The combo shows the shared image collection, so Items.Refresh makes it re-read that
        /// list; the browse overlay depends on the item count, so its visibility is notified again
        /// as well.
        /// </summary>
        void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ImageCollection")
            {
                _SelectImage.Items.Refresh();
                NotifyPropertyChanged("ComboBrowseOverlayVisibility");
            }
        }

        /// <summary>
        /// Accepts a drop only when every dropped path has a supported extension, so one bad file
        /// rejects the whole set; data that is not a file drop is rejected too. Handled is set in
        /// every case so that no other handler changes the effect.
        /// </summary>
        private void BurnImageTask_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                bool isValid = true;
                foreach (string file in files)
                {
                    if (!this.IsValidImageFileExt(file))
                    {
                        isValid = false;
                        break;
                    }
                }

                if (isValid)
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Path.GetExtension keeps the dot, so "D:\images\movie.iso" is compared as ".iso" against
        /// each association through FileAssociation.CompareTo. The loop stops at the first match,
        /// and a file without an extension or with an unlisted one gives false.
        /// </summary>
        private bool IsValidImageFileExt(string file)
        {
            bool fValid = false;
            foreach (FileAssociation fa in this.ValidFileAssociations)
            {
                if (fa.CompareTo(Path.GetExtension(file)) == 0)
                {
                    fValid = true;
                    break;
                }
            }
            return fValid;
        }

        private void BurnImageTask_PreviewDrop(object sender, DragEventArgs e)
        {
            // The drop does not check extensions again here; BurnImageTask_OnHandleFiles filters
            // each file itself.
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            HandleFiles(files);

            e.Handled = true;
        }

        /// <summary>
        /// Files with an unsupported extension are skipped silently. Supported files that are
        /// missing on disk raise a stop message box, one per file. Existing files are added to the
        /// shared collection. Afterwards the first combo item is selected if the combo has any, and
        /// exceptions are only traced.
        /// </summary>
        void BurnImageTask_OnHandleFiles(string[] files)
        {
            try
            {
                foreach (String file in files)
                {
                    if (this.IsValidImageFileExt(file))
                    {
                        if (File.Exists(file))
                        {
                            AddImageToSourceCombo(file);
                        }
                        else
                        {
                            PluginMgr.Current.ShowMessageBox(this, ValletraCentralFx.Properties.Resources.RcsErrFileMissing + ": " + file, MessageBoxButton.OK, MessageBoxImage.Stop);
                        }
                    }
                }

                if (_SelectImage.Items.Count > 0)
                {
                    _SelectImage.SelectedIndex = 0;
                }
            }
            catch (Exception exc)
            {
                UTrace.TraceOut.Error(exc);
            }
        }

        /// <summary>
        /// The browse overlay is shown only while the image combo is empty; Default_PropertyChanged
        /// and Items_CurrentChanged notify it again when the items change.
        /// </summary>
        public Visibility ComboBrowseOverlayVisibility
        {
            get 
            {
                if (_SelectImage.Items.Count > 0)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }
        #endregion

        #region Drive selection Combo
        private void _DriveSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDiscTypeInfo();
        }

        /// <summary>
        /// Engine notifications arrive for any drive, so the reading text is only shown when the
        /// drive index matches the selected drive.
        /// </summary>
        private void _engine_OnReading(DrivePx drive)
        {
            if (_DriveList != null && _DriveList.GetSelectedDrive() != null && drive.index == _DriveList.GetSelectedDrive().index)
            {
                DiscTypeInfo = ValletraCentralFx.Properties.Resources.RcsReadingDisc;
            }
        }


        /// <summary>
        /// New media and removed media both re-query the disc in that drive; the overload ignores
        /// drives other than the selected one.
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
                // Passes the selected drive itself, so the index check in the overload always
                // passes and the text is refreshed.
                UpdateDiscTypeInfo(_DriveList.GetSelectedDrive());
            }
        }

        /// <summary>
        /// With a selected drive, only a matching drive index triggers a full disc query, and
        /// GetDiscTypeString gets the please-insert text to use for an empty drive; a drive that
        /// does not match leaves the text unchanged. With no drive list or no selected drive, the
        /// text is cleared.
        /// </summary>
        private void UpdateDiscTypeInfo(DrivePx drive)
        {
            if (_DriveList != null && _DriveList.GetSelectedDrive() != null)
            {
                if (drive != null && drive.index == _DriveList.GetSelectedDrive().index)
                {
                    DiscPx disc = _DriveList.GetSelectedDrive().get_Disc(DiscInfoType.kDIT_FullInfo);
                    DiscTypeInfo = DiscTaskHelper.GetDiscTypeString(disc, ValletraCentralFx.Properties.Resources.RcsPleaseInsertDisc);
                }
            }
            else
            {
                DiscTypeInfo = String.Empty;
            }
        }
        #endregion

        #region Command handlers
        private void cmdBindingHelp_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            // Help requests are handled only when the parameter is a HelpArgs; Handled then
            // carries the result of launching the help page.
            if (e.Parameter != null && e.Parameter is ValletraCentralFx.Framework.HelpArgs)
            {
                (e.Parameter as HelpArgs).Handled = Help.LaunchHelp("Imagefiles.chm::/rc_image_burn_steps.html");
            }
        }

        private void cmdBindingTutorial_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            // Same pattern as the help command, but it opens the tutorial page.
            if (e.Parameter != null && e.Parameter is ValletraCentralFx.Framework.HelpArgs)
            {
                (e.Parameter as HelpArgs).Handled = Help.LaunchTutorial("Burn_image.htm");
            }
        }
        #endregion

        /// <summary>
        /// On activation the supported-types text is built once, for example ".iso" and ".nrg" give
        /// "*.iso, *.nrg". The text is skipped while no associations are available and retried on a
        /// later activation. The Activation storyboard plays only when animations are on and the
        /// resource exists, and focus then goes to the image combo.
        /// </summary>
        private void cmdBindingActivate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (String.IsNullOrEmpty(SupportedFileTypesText) && ValidFileAssociations != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (FileAssociation fa in ValidFileAssociations)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.AppendFormat("*{0}", fa.Extension);
                }
                SupportedFileTypesText = sb.ToString();
            }

            if (PluginMgr.Current.EnableAnimations)
            {
                System.Windows.Media.Animation.Storyboard storyboard = TryFindResource("Activation") as System.Windows.Media.Animation.Storyboard;
                if (storyboard != null)
                {
                    storyboard.Begin(this, true);
                }
            }

            _SelectImage.Focus();
        }

        /// <summary>
        /// LastRecorder is written by ConfigureJob on each run. The first drive whose Description
        /// matches it is selected; with no saved value or no match, the selection is left as it is.
        /// </summary>
        private void SelectDefaultDrive()
        {
            if (String.IsNullOrEmpty(Properties.Settings.Default.LastRecorder))
            {
                return;
            }

            if (_DriveList != null)
            {
                foreach (DriveItem item in _DriveList)
                {
                    if (item.Description == Properties.Settings.Default.LastRecorder)
                    {
                        _DriveSelection.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        #region Option button
        private void _BurnImageOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            PluginMgr.Current.ShowOptionsDlg(this.TaskInfo);
        }
        #endregion

        #region Eject drive button
        /// <summary>
        /// The selected drive may be null here; CommonBurnDlg.HandleEjectButtonClick receives it as
        /// it is.
        /// </summary>
        private void EjectButton_Click(object sender, RoutedEventArgs e)
        {
            if (_DriveList != null)
            {
                DrivePx drive = _DriveList.GetSelectedDrive();
                CommonBurnDlg.HandleEjectButtonClick(drive, this);
            }
        }

        #endregion

        #region Items collection changed event handler
        /// <summary>
        /// Keeps an image selected whenever the collection has any, so the Burn button always has a
        /// source once an image has been added.
        /// </summary>
        void Items_CurrentChanged(object sender, EventArgs e)
        {
            if ((_SelectImage.Items.Count > 0) && (_SelectImage.SelectedIndex < 0))
            {
                _SelectImage.SelectedIndex = 0;
            }
            NotifyPropertyChanged("ComboBrowseOverlayVisibility");
        }
        #endregion

        #region CheckMediaAtStart handler
        /// <summary>
        /// Called before the write when the task is started with kStart_CheckMediaAtStart; it never
        /// cancels and only records whether the image is an unfinalized DVD9.
        /// </summary>
        void _discTask_OnCheckMedia(DrivePx drive, out bool cancel)
        {
            cancel = false;
            _IsOpenDVD9 = _recordImageTask.ImageDVD9 && !_recordImageTask.Finalized;
        }
        #endregion

        #region Browse Source Button
        /// <summary>
        /// The filter joins the extensions with semicolons, for example "*.iso;*.nrg", and puts
        /// that text into both places of the Copy_AllImages format. The start folder is the
        /// selected image's folder, otherwise the last browse folder, otherwise My Documents. Only
        /// a supported extension is added and selected, and only then is its folder saved as
        /// LastBrowseDir.
        /// </summary>
        private void _BrowseForImage_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDlg = new System.Windows.Forms.OpenFileDialog();
            openFileDlg.ValidateNames = true;
            openFileDlg.Multiselect = false;

            StringBuilder fileFilters = new StringBuilder();
            foreach (FileAssociation fa in ValidFileAssociations)
            {
                if (fileFilters.Length > 0)
                {
                    fileFilters.Append(";");
                }
                fileFilters.AppendFormat("*{0}", fa.Extension);
            }
            openFileDlg.Filter = String.Format(Properties.Resources.Copy_AllImages, fileFilters.ToString(), fileFilters.ToString());
            openFileDlg.FilterIndex = 1;
            openFileDlg.RestoreDirectory = true;

            String folder = Properties.Settings.Default.LastBrowseDir;

            if (String.IsNullOrEmpty(folder))
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }

            if (_SelectImage.SelectedItem != null)
            {
                openFileDlg.FileName = _SelectImage.SelectedItem.ToString();
                folder = Path.GetDirectoryName(_SelectImage.SelectedItem.ToString());
            }

            openFileDlg.InitialDirectory = folder;

            if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (IsValidImageFileExt(openFileDlg.FileName))
                {
                    AddImageToSourceCombo(openFileDlg.FileName);
                    _SelectImage.SelectedItem = openFileDlg.FileName;

                    Properties.Settings.Default.LastBrowseDir = Path.GetDirectoryName(openFileDlg.FileName);
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// The combo does not own its list; images go into the shared collection through
        /// CopyHelper, and the settings change event refreshes the combo.
        /// </summary>
        private static void AddImageToSourceCombo(String fileName)
        {
            CopyHelper.AddImageFileToImageCollection(fileName);
        }
        #endregion

        /// <summary>
        /// Refuses to start when no drive is selected. Otherwise the controls are disabled before
        /// RunJob(true), which also resets the copy counter for a new run.
        /// </summary>
        private void _BurnButton_Click(object sender, RoutedEventArgs e)
        {
            if (_DriveList != null && _DriveList.GetSelectedDrive() == null)
            {
                MessageBoxWindow.Show(RxCertificates.ProductName, ValletraCentralFx.Properties.Resources.RcsNoDriveDetected, MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            DisableControls();
            RunJob(true);
        }

        /// <summary>
        /// LockUI brackets only the configuration and start of the job. isFirstCopy is true from
        /// the Burn button, false from Continue, and from Retry only when no copy has finished yet.
        /// </summary>
        private void RunJob(bool isFirstCopy)
        {
            PluginMgr.Current.LockUI(true);

            if (isFirstCopy)
            {
                _currentCopyIndex = 0;
            }

            RunJobCore();

            PluginMgr.Current.LockUI(false);
        }

        /// <summary>
        /// The order matters. ConfigureJob sets the drive and image before TryLockPath uses
        /// _discTask.drive, and before ConfigureVerify reads the image type. The start flags always
        /// ask for the media check and add either verify-after-record or skip-verify.
        /// </summary>
        private void RunJobCore()
        {
            ProgressData.Percent = 0;
            ConfigureJob();
            // If the drive path cannot be locked, the job is not started and the controls are
            // usable again.
            if (!CommonBurnDlg.TryLockPath(_discTask.drive, this))
            {
                EnableControls();
                return;
            }

            ConfigureVerify();
            StartDiscTaskType discType = StartDiscTaskType.kStart_CheckMediaAtStart | (_verifyEnabled ? StartDiscTaskType.kStart_VerifyDataAfterRecord : StartDiscTaskType.kStart_SkipVerify);

            ProjectResultType returnCode = _discTask.Start(discType);

            // A failed start is reported through CopyHelper, and the controls come back only if
            // the page is still in the Setup state afterwards.
            if (returnCode != ProjectResultType.kSuccess)
            {
                CopyHelper.ShowStartupError(returnCode, this, _discTask);
                if (TaskUIState == TaskUIState.Setup)
                {
                    EnableControls();
                }
            }
        }

        /// <summary>
        /// Hands the record task the selected recorder and image for a new run, and remembers the
        /// recorder.
        /// </summary>
        private void ConfigureJob()
        {
            _discTask.drive = _DriveList.GetSelectedDrive();
            _recordImageTask.ImageFilePath = _SelectImage.SelectedItem as string;
            _cancelBurn = false;
            // Saving the recorder's description here lets SelectDefaultDrive preselect it the next
            // time the page is built.
            Properties.Settings.Default.LastRecorder = _DriveList.GetSelectedItem().Description;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Stores the verify decision for the progress text and tells the record task that Blu-ray
        /// verify is not required when verify is off.
        /// </summary>
        private void ConfigureVerify()
        {
            _verifyEnabled = IsVerifyNeeded();

            RecordDiscTaskPx recordTask = _discTask as RecordDiscTaskPx;
            recordTask.EnableBDVerifyNotRequired = !_verifyEnabled;
        }

        /// <summary>
        /// Verify runs only when the VerifyEnabled setting is on and the image type is audio,
        /// ISO9660, ISO9660/UDF, Joliet/UDF or video. With the setting on and any other type, the
        /// result is false and the job starts with skip-verify.
        /// </summary>
        private bool IsVerifyNeeded()
        {
            bool fVerifyEnabled = false;

            if (Properties.Settings.Default.VerifyEnabled)
            {
                if (_recordImageTask.ImageLogicalType == MediaLogicalType.kMLTypeAudio ||
                    _recordImageTask.ImageLogicalType == MediaLogicalType.kMLTypeISO9660 ||
                    _recordImageTask.ImageLogicalType == MediaLogicalType.kMLTypeISO9660_UDF ||
                    _recordImageTask.ImageLogicalType == MediaLogicalType.kMLTypeJoliet_UDF ||
                    _recordImageTask.ImageLogicalType == MediaLogicalType.kMLTypeVideo)
                {
                    fVerifyEnabled = true;
                }
            }

            return fVerifyEnabled;
        }

        #region Burn status handlers
        #region local disc task event handlers
        /// <summary>
        /// Enables controls in the Task
        /// </summary>
		private void EnableControls()
		{
            _BurnButton.IsEnabled = true;
            _DriveSelection.IsEnabled = true;
            _SelectImage.IsEnabled = true;
            _BrowseForImage.IsEnabled = true;
            _EjectButton.IsEnabled = true;
            _MultipleCopySpinner.IsEnabled = true;
            // Clearing Busy and calling UnlockPaths happen every time the controls return, whether
            // after a cancel, an error or the Done button.
            Busy = false;
            UnlockPaths();
		}

        /// <summary>
        /// Disables controls in the Task
        /// </summary>
        private void DisableControls()
        {
            _BurnButton.IsEnabled = false;
            _DriveSelection.IsEnabled = false;
            _SelectImage.IsEnabled = false;
            _BrowseForImage.IsEnabled = false;
            _EjectButton.IsEnabled = false;
            _MultipleCopySpinner.IsEnabled = false;
            // Busy stays true for the whole burn until EnableControls runs again.
            Busy = true;
        }

        /// <summary>
        /// The disc is read from the task's own drive, not from the drive argument. A dual-layer
        /// request on a drive that is not a DVD9 recorder uses the plain prompt. The prompt with
        /// extra text is used only when the inserted disc's type clashes with the request: BD-RE
        /// single layer with a BD-RE inserted, BD-R dual layer with a BD-R inserted, or BD-ROM with
        /// a BD-R inserted. Only OK lets the task continue; any other answer cancels it.
        /// </summary>
        public void discTask_OnInsertMedia(DrivePx drive, NeedMediaType mediaType, out bool cancel)
        {
            MessageBoxResult utilResult;
            DiscPx discCurrent = _discTask.drive.get_Disc(DiscInfoType.kDIT_FullInfo);

            StringBuilder message = new StringBuilder();
            bool checkDriveCompatibility = false;
            if ((NeedMediaType.kNeedDL & mediaType) != 0 && !_discTask.drive.DVD9Recorder)
            {
                message.Append(Properties.Resources.Copy_NoDVDDLSupport);
                checkDriveCompatibility = false;
            }
            else if ((NeedMediaType.kNeedBDRE & mediaType) != 0 && (NeedMediaType.kNeedSL & mediaType) != 0 && discCurrent.PhysicalType == PhysicalMediaType.kPMTypeBD_RE ||
                (NeedMediaType.kNeedBDR & mediaType) != 0 && (NeedMediaType.kNeedDL & mediaType) != 0 && discCurrent.PhysicalType == PhysicalMediaType.kPMTypeBD_R ||
                (NeedMediaType.kNeedBDROM & mediaType) != 0 && discCurrent.PhysicalType == PhysicalMediaType.kPMTypeBD_R)
            {
                message.Append(ValletraCentralFx.Properties.Resources.RcsNotSupported);
                checkDriveCompatibility = true;
            }

            if (checkDriveCompatibility)
            {
                utilResult = CommonBurnDlg.PromptForMediaWithText(this, drive, message.ToString(), mediaType);
            }
            else
            {
                utilResult = CommonBurnDlg.PromptForMedia(this, drive, mediaType);
            }

            if (utilResult == MessageBoxResult.OK)
            {
                cancel = false;
            }
            else
            {
                cancel = true;
            }
        }

        /// <summary>
        /// After the error is shown, the controls come back only if the page is in the Setup state;
        /// otherwise they wait for the error page's buttons.
        /// </summary>
        public void discTask_OnError(TaskErrorPx Error)
        {
            CopyHelper.ShowErrorInfo(Error, this, _discTask, true);
            if (TaskUIState == TaskUIState.Setup)
            {
                EnableControls();
            }
        }

        /// <summary>
        /// With the spinner at 3, the first completion sets the index to 1 and shows Continue and
        /// Cancel with "1 of 3". The third completion sets it to 3 and shows only Done, plus the
        /// DVD9 warning when the image is unfinalized. A single copy shows Done and the success
        /// text. In both cases the image is added to the collection again, the state becomes
        /// Complete and the sound plays.
        /// </summary>
        public void discTask_OnComplete()
        {
            if (_MultipleCopySpinner.DecimalValue > 1)
            {
                ++_currentCopyIndex;
                CompleteData.ShowContinue = (_currentCopyIndex < _MultipleCopySpinner.DecimalValue);
                CompleteData.ShowCancel = (_currentCopyIndex < _MultipleCopySpinner.DecimalValue);
                CompleteData.ShowDone = (_currentCopyIndex == _MultipleCopySpinner.DecimalValue);
                CompleteData.ShowDiscLabeler = false;
                CompleteData.ShowMakeAnother = false;
                CompleteData.Text = String.Format(ValletraCentralFx.Properties.Resources.ResourceManager.GetString("RcsRecordingMultipleCopyCompleted"), _currentCopyIndex, _MultipleCopySpinner.DecimalValue);
                if (_MultipleCopySpinner.DecimalValue == _currentCopyIndex && _IsOpenDVD9)
                {
                    PluginMgr.Current.ShowMessageBox(this, ValletraCentralFx.Properties.Resources.RcsWarnDLUnfinalized, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                if (_IsOpenDVD9)
                {
                    PluginMgr.Current.ShowMessageBox(this, ValletraCentralFx.Properties.Resources.RcsWarnDLUnfinalized, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                CompleteData.ShowDone = true;
                CompleteData.Text = ValletraCentralFx.Properties.Resources.RcsTaskCompleteSuccess;
                CompleteData.ShowDiscLabeler = false;
                CompleteData.ShowMakeAnother = false;
                CompleteData.ShowCancel = false;
                CompleteData.ShowContinue = false;
            }
            AddImageToSourceCombo(_recordImageTask.ImageFilePath);
            TaskUIState = TaskUIState.Complete;
            BurnTaskHelper.PlaybackDINGSound();
        }

        /// <summary>
        /// A cancelled task returns straight to setup with usable controls.
        /// </summary>
        public void discTask_OnCancelled()
        {
		    EnableControls();
            TaskUIState = TaskUIState.Setup;
        }

        /// <summary>
        /// The progress values are copied on each update. The state switches to Progress on the
        /// first update only. The copy number shown is _currentCopyIndex + 1, so the first copy of
        /// three reads "1 of 3". The record-phase text mentions verifying only for a Blu-ray disc
        /// with verify on, and phases that are not listed leave the text as it was.
        /// </summary>
        public void discTask_OnProgress(TaskProgressPx progress)
        {
            ProgressData.CurrentSpeed = progress.CurrentSpeed;
            ProgressData.TargetSpeed = progress.TargetSpeed;
            ProgressData.Percent = progress.Percent;
            ProgressData.SecondsLeft = progress.TimeLeft;

            ProgressData.AdditionalText = DiscTaskHelper.FormatProgressTextKB(progress);

            ProgressData.DriveText = _discTask.drive.GetDescription(PluginMgr.Current.Language);

            if (TaskUIState != TaskUIState.Progress)
            {
                TaskUIState = TaskUIState.Progress;
            }

            if (_cancelBurn)
            {
                ProgressData.Text = ValletraCentralFx.Properties.Resources.RcsCanceling;
            }
            else
            {
                switch (progress.Phase)
                {
                    case ProgressPhaseType.kPROGRESS_PHASE_RECORD:
                        {
                            if (_verifyEnabled && _discTask.DiscAtStart.BD)
                            {
                                ProgressData.Text = _MultipleCopySpinner.DecimalValue > 1 ? String.Format(ValletraCentralFx.Properties.Resources.ResourceManager.GetString("RcsRecordingAndVerifyingMultipleCopy"), _currentCopyIndex + 1, _MultipleCopySpinner.DecimalValue) : ValletraCentralFx.Properties.Resources.RcsRecordingAndVerifying;
                            }
                            else
                            {
                                ProgressData.Text = _MultipleCopySpinner.DecimalValue > 1 ? String.Format(ValletraCentralFx.Properties.Resources.ResourceManager.GetString("RcsRecordingMultipleCopy"), _currentCopyIndex + 1, _MultipleCopySpinner.DecimalValue) : ValletraCentralFx.Properties.Resources.RcsRecording;
                            }
                        }
                        break;

                    case ProgressPhaseType.kPROGRESS_PHASE_VERIFY:
                        ProgressData.Text = ValletraCentralFx.Properties.Resources.RcsVerifying;
                        break;

                    case ProgressPhaseType.kPROGRESS_PHASE_SAVEIMAGE:
                        ProgressData.Text = ValletraCentralFx.Properties.Resources.RcsSavingImage;
                        break;
                }
            }
        }

        #endregion

        #region Progress window command handlers
        /// <summary>
        /// Cancel button clicked on the Progress page
        /// </summary>
        private void cmdBindingProgressCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
			// The flag is set before cancel so that progress updates that are still arriving show
			// the canceling text.
			_cancelBurn = true;
            _discTask.cancel();
        }
        #endregion

        #region Complete window command handlers
        /// <summary>
        /// Done button clicked on the Complete page
        /// </summary>
        private void cmdBindingDone_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Done returns to setup and re-enables the controls; the copy counter is reset by the
            // next Burn.
            TaskUIState = TaskUIState.Setup;
            EnableControls();
        }

        /// <summary>
        /// Continue button clicked on the Complete page
        /// </summary>
        private void cmdBindingContinue_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Continue starts the next copy without re-enabling the controls, and RunJob(false)
            // keeps the counter so that the next completion counts the next copy.
            TaskUIState = TaskUIState.Setup;
            RunJob(false);
        }

        /// <summary>
        /// Cancel button clicked on the Complete page
        /// </summary>
        private void cmdBindingCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TaskUIState = TaskUIState.Setup;
            EnableControls();
        }

        /// <summary>
        /// Disc labeler button clicked on the Complete page
        /// </summary>
        private void cmdBindingDiscLabeler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }
        #endregion

        #region Error window command handlers
        /// <summary>
        /// Ok button clicked on the Error page
        /// </summary>
        private void cmdBindingErrorOk_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TaskUIState = TaskUIState.Setup;
            EnableControls();
        }

        /// <summary>
        /// Explain button clicked on the Error page
        /// </summary>
        private void cmdBindingErrorExplain_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Help.LaunchHelp("RC_Online_Help.chm::/rc_main_copy_error.html");
        }
        
        /// <summary>
        /// Retry... button clicked on the Error page
        /// </summary>
        private void cmdBindingErrorRetry_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TaskUIState = TaskUIState.Setup;
            // Retries the failed copy; the counter is reset only if no copy had finished, so a
            // multi-copy run keeps its progress.
            RunJob(_currentCopyIndex == 0);
        }
        
        /// <summary>
        /// Cancel button clicked on the Error page
        /// </summary>
        private void cmdBindingErrorCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Returns to setup without restarting the job.
            EnableControls();
            TaskUIState = TaskUIState.Setup;
        }
        #endregion
        #endregion

        #region Public properties
        /// <summary>
        /// Bound text for the selected drive's disc; the setter always raises the change
        /// notification, even when the value is unchanged.
        /// </summary>
        public string DiscTypeInfo
        {
            get
            {
                return _DiscTypeInfo;
            }
            set
            {
                _DiscTypeInfo = value;
                NotifyPropertyChanged("DiscTypeInfo");
            }
        }

        /// <summary>
        /// Built on first access once TaskInfo and its association list exist, and cached even when
        /// empty. Extensions are compared in lower case, and .c2d, .bin and .cue are kept only when
        /// the record task reports IsDragonInstalled; all other associations are kept.
        /// </summary>
        private FileAssociation[] ValidFileAssociations
        {
            get
            {   
                if (_ValidFileAssociations == null && TaskInfo != null && TaskInfo.FileAssociationList != null)
                {
                    bool isSupported = false;
                    List<FileAssociation> validFAList = new List<FileAssociation>();
                    foreach (FileAssociation fa in TaskInfo.FileAssociationList)
                    {
                        isSupported = true;
                        if (fa.Extension.ToLower().CompareTo(".c2d") == 0 || fa.Extension.ToLower().CompareTo(".bin") == 0 || fa.Extension.ToLower().CompareTo(".cue") == 0)
                        {
                            isSupported = _recordImageTask.IsDragonInstalled;

                        }
                        if (isSupported)
                        {
                            validFAList.Add(fa);
                        }
                    }
                    _ValidFileAssociations = validFAList.ToArray();
                }
                return _ValidFileAssociations;
            }
        }

        /// <summary>
        /// Wraps the dependency property so that XAML bindings see changes made in
        /// cmdBindingActivate_Executed.
        /// </summary>
        public string SupportedFileTypesText
        {
            get
            {
                return (string)GetValue(SupportedFileTypesTextProperty);
            }
            set
            {
                SetValue(SupportedFileTypesTextProperty, value);
            }
        }
        #endregion
	}
}
