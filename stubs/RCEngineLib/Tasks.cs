// Stand-in for the disc-burning engine's tasks (RCEngineLib): each pass runs on the UI thread's
// timer over the engine stand-in's drives and discs, and really writes and reads back image files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace RCEngineLib
{
    [Flags]
    public enum NeedMediaType
    {
        kNeedSL = 1, kNeedDL = 2, NeedMediaType_DVD9 = kNeedDL, kNeedBDR = 4, kNeedBDRE = 8, kNeedBDROM = 16,
        NeedMediaType_DVDPlusRW = 32, NeedMediaType_DVD9Minus = 64, NeedMediaType_DVDMinusRW = 128,
        /// <summary>The disc to read (not a blank one).</summary>
        kNeedDisc = 256
    }

    [Flags]
    public enum StartDiscTaskType
    {
        kStart_CheckMediaAtStart = 1, kStart_VerifyDataAfterRecord = 2, kStart_SkipVerify = 4, kStartOverwrite = 8,
        STDT_RECORD = 16, STDT_VERIFY = 32, STDT_COPY = 64
    }

    public enum ProjectResultType
    {
        kSuccess, kNoErr = kSuccess, ENDED_SUCCESSFULLY = kSuccess,
        kEngErrNoDrive, kEngErrImageFileMissing, kEngErrNotEnoughDiskSpace
    }

    public enum ProgressPhaseType
    {
        kPROGRESS_PHASE_RECORD, PHASE_BURNING = kPROGRESS_PHASE_RECORD,
        kPROGRESS_PHASE_VERIFY, PHASE_VERIFY = kPROGRESS_PHASE_VERIFY,
        kPROGRESS_PHASE_SAVEIMAGE, kProgressPhaseSaveImage = kPROGRESS_PHASE_SAVEIMAGE, PHASE_WRITING_IMAGE = kPROGRESS_PHASE_SAVEIMAGE
    }

    public delegate void TaskEventHandler();
    public delegate void CheckMediaEventHandler(DrivePx drive, out bool cancel);
    public delegate void InsertMediaEventHandler(DrivePx drive, NeedMediaType mediaType, out bool cancel);
    public delegate void ProgressEventHandler(TaskProgressPx progress);
    public delegate void TaskErrorEventHandler(TaskErrorPx error);

    public class TaskProgressPx
    {
        public ProgressPhaseType Phase;
        public int Percent;
        /// <summary>Speeds as multiples of the media's 1x rate.</summary>
        public double CurrentSpeed;
        public double TargetSpeed;
        /// <summary>Seconds.</summary>
        public int TimeLeft;
        public long DoneKB;
        public long TotalKB;
    }

    public class TaskErrorPx
    {
        public readonly string Description;

        internal TaskErrorPx(string description)
        {
            Description = description;
        }
    }

    public interface IDiscTaskPx
    {
        DrivePx drive { get; set; }
    }

    /// <summary>
    /// A task's pass. Start raises OnStart, OnInsertMedia until the drives hold what the pass needs
    /// and OnCheckMedia before it returns (so the pages read the source's type after Start); a
    /// cancel there raises OnCancelled. Then, on the UI thread's timer, each phase's work and its
    /// progress in steps, then OnEnd and, unless an OnEnd handler started this task again,
    /// OnComplete. cancel() ends it at its next step: OnEnd, then OnCancelled.
    /// </summary>
    public abstract class DiscTaskPx : IDiscTaskPx
    {
        private const int StepPercent = 5;
        private readonly DispatcherTimer _timer = new DispatcherTimer(DispatcherPriority.Normal);
        private DrivePx _drive;
        private DiscPx _discAtStart;
        private List<ProgressPhaseType> _phases;
        private int _phaseIndex;
        private int _percent;
        private int _pass;
        private bool _cancel;
        private bool _cancelShown;
        protected StartDiscTaskType Flags;

        public event TaskEventHandler OnStart;
        public event CheckMediaEventHandler OnCheckMedia;
        public event InsertMediaEventHandler OnInsertMedia;
        public event ProgressEventHandler OnProgress;
        public event TaskErrorEventHandler OnError;
        public event TaskEventHandler OnEnd;
        public event TaskEventHandler OnComplete;
        public event TaskEventHandler OnCancelled;

        protected DiscTaskPx()
        {
            _timer.Interval = TimeSpan.FromMilliseconds(150);
            _timer.Tick += OnTick;
        }

        public DrivePx drive
        {
            get { return _drive; }
            set { _drive = value; }
        }

        public DiscPx DiscAtStart
        {
            get { return _discAtStart; }
        }

        public ProjectResultType Start(StartDiscTaskType startType)
        {
            Flags = startType;
            if (_drive == null)
            {
                return ProjectResultType.kEngErrNoDrive;
            }
            ProjectResultType result = CheckStart();
            if (result != ProjectResultType.kSuccess)
            {
                return result;
            }
            _discAtStart = _drive.get_Disc(DiscInfoType.kDIT_FullInfo);
            _phases = Phases();
            _phaseIndex = 0;
            _percent = 0;
            _cancel = false;
            _cancelShown = false;
            _pass++;
            if (BeginPass())
            {
                _timer.Start();
            }
            else
            {
                Raise(OnCancelled);
            }
            return ProjectResultType.kSuccess;
        }

        public void cancel()
        {
            _cancel = true;
        }

        /// <summary>What Start refuses before a pass begins.</summary>
        protected abstract ProjectResultType CheckStart();

        protected abstract List<ProgressPhaseType> Phases();

        /// <summary>True when the pass reads its source disc and checks it at start.</summary>
        protected abstract bool ChecksMediaAtStart();

        /// <summary>The drives the pass uses and what each must hold.</summary>
        protected abstract Dictionary<DrivePx, NeedMediaType> Needs();

        /// <summary>Does a phase's work; answers a fault's text, or null.</summary>
        protected abstract string RunPhase(ProgressPhaseType phase);

        /// <summary>KB that a phase moves.</summary>
        protected abstract long PhaseKB();

        private void OnTick(object sender, EventArgs e)
        {
            // Stopped while the handlers run, so that a message box they show doesn't tick again.
            _timer.Stop();
            int pass = _pass;
            if (_cancel)
            {
                if (!_cancelShown)
                {
                    _cancelShown = true;
                    RaiseProgress();
                    _timer.Start();
                    return;
                }
                Raise(OnEnd);
                Raise(OnCancelled);
                return;
            }

            if (_percent == 0)
            {
                string fault = RunPhase(_phases[_phaseIndex]);
                if (fault != null)
                {
                    if (OnError != null)
                    {
                        OnError(new TaskErrorPx(fault));
                    }
                    return;
                }
            }

            _percent = Math.Min(100, _percent + StepPercent);
            RaiseProgress();
            if (_percent == 100 && ++_phaseIndex < _phases.Count)
            {
                _percent = 0;
            }
            if (_percent < 100)
            {
                _timer.Start();
                return;
            }
            Raise(OnEnd);
            if (pass == _pass)
            {
                Raise(OnComplete);
            }
        }

        /// <summary>OnStart, the insert prompts and the media check; false when the user cancels.</summary>
        private bool BeginPass()
        {
            Raise(OnStart);
            bool cancel = false;
            foreach (KeyValuePair<DrivePx, NeedMediaType> need in Needs())
            {
                while (!cancel && !Holds(need.Key, need.Value))
                {
                    cancel = true;
                    if (OnInsertMedia != null)
                    {
                        OnInsertMedia(need.Key, need.Value, out cancel);
                    }
                    if (!cancel)
                    {
                        // The user put the media in: the disc from the open tray, or a blank one.
                        if (need.Value == NeedMediaType.kNeedDisc)
                        {
                            need.Key.Eject(true);
                        }
                        else
                        {
                            need.Key.Insert(DiscPx.Blank((need.Value & NeedMediaType.kNeedDL) != 0, need.Key.DVDMinus9Recorder));
                        }
                    }
                }
            }
            if (!cancel && ChecksMediaAtStart() && OnCheckMedia != null)
            {
                OnCheckMedia(_drive, out cancel);
            }
            return !cancel;
        }

        /// <summary>A disc to read holds data; a disc to record is blank (its size is checked as it is recorded).</summary>
        private static bool Holds(DrivePx drive, NeedMediaType need)
        {
            DiscPx disc = drive.get_Disc(DiscInfoType.kDIT_FullInfo);
            if (need == NeedMediaType.kNeedDisc)
            {
                return disc.Valid && disc.Used > 0;
            }
            return disc.IsRecordable;
        }

        private void RaiseProgress()
        {
            if (OnProgress == null)
            {
                return;
            }
            // A DVD's 1x is 1385 KB/s; the drive runs up to its top speed over the first steps.
            TaskProgressPx progress = new TaskProgressPx();
            progress.Phase = _phases[Math.Min(_phaseIndex, _phases.Count - 1)];
            progress.Percent = _percent;
            progress.TotalKB = PhaseKB();
            progress.DoneKB = progress.TotalKB * _percent / 100;
            progress.TargetSpeed = (progress.Phase == ProgressPhaseType.kPROGRESS_PHASE_RECORD) ? 16 : 8;
            progress.CurrentSpeed = progress.TargetSpeed * Math.Min(1.0, 0.25 + _percent / 40.0);
            progress.TimeLeft = (int)((progress.TotalKB - progress.DoneKB) / (progress.CurrentSpeed * 1385));
            OnProgress(progress);
        }

        private static void Raise(TaskEventHandler handler)
        {
            if (handler != null)
            {
                handler();
            }
        }
    }

    /// <summary>
    /// A task that records the recorder's blank disc from a source, and verifies it against that
    /// source.
    /// </summary>
    public abstract class RecordDiscTaskPx : DiscTaskPx
    {
        private bool _enableBDVerifyNotRequired;

        /// <summary>BD media are verified by the drive as they are written unless this is set.</summary>
        public bool EnableBDVerifyNotRequired
        {
            get { return _enableBDVerifyNotRequired; }
            set { _enableBDVerifyNotRequired = value; }
        }

        /// <summary>Data discs can be verified; audio can't.</summary>
        public bool CanVerify { get { return Source().LogicalType != MediaLogicalType.LOGICAL_TYPE_AUDIO; } }

        /// <summary>The disc or image that is recorded.</summary>
        protected abstract DiscPx Source();

        /// <summary>What the recorder must hold: the written disc to verify, or a blank one of the source's kind.</summary>
        protected NeedMediaType RecorderNeed()
        {
            if ((Flags & StartDiscTaskType.STDT_VERIFY) != 0)
            {
                return NeedMediaType.kNeedDisc;
            }
            return Source().DVD9 ? NeedMediaType.kNeedDL : NeedMediaType.kNeedSL;
        }

        protected override long PhaseKB()
        {
            return Source().Used * 2;
        }

        protected override string RunPhase(ProgressPhaseType phase)
        {
            DiscPx source = Source();
            DiscPx target = drive.get_Disc(DiscInfoType.kDIT_FullInfo);
            if (phase == ProgressPhaseType.kPROGRESS_PHASE_VERIFY)
            {
                return target.SameContent(source) ? null : "The disc does not match its source.";
            }
            if (target.DVD9 && !drive.DVD9Recorder)
            {
                return "The drive cannot record dual-layer discs.";
            }
            if (source.Used > target.Free)
            {
                return "The disc is too small for the source.";
            }
            target.Record(source);
            drive.Insert(target); // the drive re-reads the disc it has written
            return null;
        }
    }

    /// <summary>Records an image file. Its properties describe the image at ImageFilePath.</summary>
    [ProgId("Valletra.RCRecordImageTask")]
    public class RecordImageTaskPx : RecordDiscTaskPx
    {
        private string _imageFilePath;

        public string ImageFilePath
        {
            get { return _imageFilePath; }
            set { _imageFilePath = value; }
        }

        public MediaLogicalType ImageLogicalType { get { return Source().LogicalType; } }

        public bool ImageDVD9 { get { return Source().DVD9; } }

        public bool Finalized { get { return Source().Finalized; } }

        /// <summary>Images in .c2d, .bin and .cue files are read as the engine writes them.</summary>
        public bool IsDragonInstalled { get { return true; } }

        protected override DiscPx Source()
        {
            return File.Exists(_imageFilePath) ? DiscPx.ReadImage(_imageFilePath) : DiscPx.None;
        }

        protected override ProjectResultType CheckStart()
        {
            return File.Exists(_imageFilePath) ? ProjectResultType.kSuccess : ProjectResultType.kEngErrImageFileMissing;
        }

        protected override List<ProgressPhaseType> Phases()
        {
            List<ProgressPhaseType> phases = new List<ProgressPhaseType>();
            if ((Flags & StartDiscTaskType.STDT_VERIFY) == 0)
            {
                phases.Add(ProgressPhaseType.kPROGRESS_PHASE_RECORD);
            }
            if ((Flags & (StartDiscTaskType.STDT_VERIFY | StartDiscTaskType.kStart_VerifyDataAfterRecord)) != 0)
            {
                phases.Add(ProgressPhaseType.kPROGRESS_PHASE_VERIFY);
            }
            return phases;
        }

        protected override bool ChecksMediaAtStart()
        {
            return (Flags & StartDiscTaskType.kStart_CheckMediaAtStart) != 0;
        }

        protected override Dictionary<DrivePx, NeedMediaType> Needs()
        {
            Dictionary<DrivePx, NeedMediaType> needs = new Dictionary<DrivePx, NeedMediaType>();
            needs[drive] = RecorderNeed();
            return needs;
        }
    }

    /// <summary>Copies the disc in SourceDrive to the recorder's disc.</summary>
    [ProgId("Valletra.RCDirectDiscCopyTask")]
    public class DirectDiscCopyTaskPx : RecordDiscTaskPx
    {
        private DrivePx _sourceDrive;

        public DrivePx SourceDrive
        {
            get { return _sourceDrive; }
            set { _sourceDrive = value; }
        }

        protected override DiscPx Source()
        {
            return (_sourceDrive != null) ? _sourceDrive.get_Disc(DiscInfoType.kDIT_FullInfo) : DiscPx.None;
        }

        protected override ProjectResultType CheckStart()
        {
            return (_sourceDrive != null) ? ProjectResultType.kSuccess : ProjectResultType.kEngErrNoDrive;
        }

        protected override List<ProgressPhaseType> Phases()
        {
            return new List<ProgressPhaseType>(new ProgressPhaseType[] { ((Flags & StartDiscTaskType.STDT_VERIFY) != 0) ? ProgressPhaseType.kPROGRESS_PHASE_VERIFY : ProgressPhaseType.kPROGRESS_PHASE_RECORD });
        }

        protected override bool ChecksMediaAtStart()
        {
            return (Flags & StartDiscTaskType.STDT_VERIFY) == 0;
        }

        protected override Dictionary<DrivePx, NeedMediaType> Needs()
        {
            Dictionary<DrivePx, NeedMediaType> needs = new Dictionary<DrivePx, NeedMediaType>();
            needs[_sourceDrive] = NeedMediaType.kNeedDisc;
            needs[drive] = RecorderNeed();
            return needs;
        }
    }

    /// <summary>Writes the image file of the disc in the task's drive to ImageFilePath.</summary>
    [ProgId("Valletra.RCCreateImageTask")]
    public class CreateImageTaskPx : DiscTaskPx
    {
        private string _imageFilePath;

        public string ImageFilePath
        {
            get { return _imageFilePath; }
            set { _imageFilePath = value; }
        }

        /// <summary>The room the image needs: the disc's used sectors of 2 KB.</summary>
        public long NeededKB
        {
            get { return (drive != null) ? drive.get_Disc(DiscInfoType.kDIT_FullInfo).Used * 2 : 0; }
        }

        protected override ProjectResultType CheckStart()
        {
            DriveInfo disk = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(_imageFilePath)));
            return (disk.AvailableFreeSpace / 1024 < NeededKB) ? ProjectResultType.kEngErrNotEnoughDiskSpace : ProjectResultType.kSuccess;
        }

        protected override List<ProgressPhaseType> Phases()
        {
            return new List<ProgressPhaseType>(new ProgressPhaseType[] { ProgressPhaseType.kPROGRESS_PHASE_SAVEIMAGE });
        }

        protected override bool ChecksMediaAtStart()
        {
            return true;
        }

        protected override Dictionary<DrivePx, NeedMediaType> Needs()
        {
            Dictionary<DrivePx, NeedMediaType> needs = new Dictionary<DrivePx, NeedMediaType>();
            needs[drive] = NeedMediaType.kNeedDisc;
            return needs;
        }

        protected override long PhaseKB()
        {
            return NeededKB;
        }

        protected override string RunPhase(ProgressPhaseType phase)
        {
            try
            {
                drive.get_Disc(DiscInfoType.kDIT_FullInfo).WriteImage(_imageFilePath);
                return null;
            }
            catch (IOException exc)
            {
                return exc.Message;
            }
            catch (UnauthorizedAccessException exc)
            {
                return exc.Message;
            }
        }
    }
}
