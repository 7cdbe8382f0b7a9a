// Stand-in for the host framework's task page (ValletraCentralFx.Framework): the base class of the
// plug-in's pages, with the state, texts and buttons that the host shows for them. Its look is
// Themes/Generic.xaml: the page's own content in the setup state, else a progress, complete or
// error page whose buttons execute TaskUICommands on the page.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace ValletraCentralFx.Framework
{
    public enum TaskUIState
    {
        Setup, Normal = Setup, READY = Setup,
        Progress, IN_PROGRESS = Progress,
        Complete, Done = Complete, COMPLETE = Complete,
        Error
    }

    public enum ErrorButtons { Ok, RetryCancel }

    public delegate void HandleFilesEventHandler(string[] files);

    /// <summary>
    /// The commands that the host's pages and window execute on a task page.
    /// </summary>
    public static class TaskUICommands
    {
        public static readonly RoutedUICommand ProgressCancel = Create("ProgressCancel", "Cancel");
        public static readonly RoutedUICommand Done = Create("Done", "Done");
        public static readonly RoutedUICommand Continue = Create("Continue", "Continue");
        public static readonly RoutedUICommand Cancel = Create("Cancel", "Cancel");
        public static readonly RoutedUICommand MakeAnother = Create("MakeAnother", "Make Another");
        public static readonly RoutedUICommand Save = Create("Save", "Save");
        public static readonly RoutedUICommand DiscLabeler = Create("DiscLabeler", "Disc Labeler");
        public static readonly RoutedUICommand ErrorExplain = Create("ErrorExplain", "Explain");
        public static readonly RoutedUICommand ErrorOk = Create("ErrorOk", "OK");
        public static readonly RoutedUICommand ErrorRetry = Create("ErrorRetry", "Retry");
        public static readonly RoutedUICommand ErrorCancel = Create("ErrorCancel", "Cancel");
        public static readonly RoutedUICommand Help = Create("Help", "Help");
        public static readonly RoutedUICommand Tutorial = Create("Tutorial", "Tutorial");
        public static readonly RoutedUICommand Activate = Create("Activate", "Activate");

        private static RoutedUICommand Create(string name, string text)
        {
            return new RoutedUICommand(text, name, typeof(TaskUICommands));
        }
    }

    /// <summary>Handed with Help and Tutorial; a page that shows the topic sets Handled.</summary>
    public class HelpArgs
    {
        public bool Handled;
    }

    /// <summary>
    /// The host's help viewer: shows the topic it is given.
    /// </summary>
    public static class Help
    {
        public static bool LaunchHelp(string topic)
        {
            MessageBox.Show(topic, "Help");
            return true;
        }

        public static bool LaunchTutorial(string topic)
        {
            MessageBox.Show(topic, "Tutorial");
            return true;
        }
    }

    /// <summary>An image file type that the host associates with a task, in the ".iso" form.</summary>
    public class FileAssociation
    {
        private readonly string _extension;

        public FileAssociation(string extension)
        {
            _extension = extension;
        }

        public string Extension
        {
            get { return _extension; }
        }

        public int CompareTo(string extension)
        {
            return string.Compare(_extension, extension, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>What the host hands a task page: its file types and its plug-in's options.</summary>
    public class TaskInfo
    {
        private readonly FileAssociation[] _fileAssociationList;
        private readonly System.Configuration.ApplicationSettingsBase _options;

        public TaskInfo(FileAssociation[] fileAssociationList, System.Configuration.ApplicationSettingsBase options)
        {
            _fileAssociationList = fileAssociationList;
            _options = options;
        }

        public FileAssociation[] FileAssociationList
        {
            get { return _fileAssociationList; }
        }

        /// <summary>The settings whose bool values the options dialog edits.</summary>
        public System.Configuration.ApplicationSettingsBase Options
        {
            get { return _options; }
        }
    }

    /// <summary>Data shown on one of the host's pages; each change is told to its bindings.</summary>
    public abstract class TaskUIData : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T Get<T>(string name)
        {
            object value;
            return _values.TryGetValue(name, out value) ? (T)value : default(T);
        }

        protected void Set(string name, object value)
        {
            _values[name] = value;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class ProgressData : TaskUIData
    {
        public string Text { get { return Get<string>("Text"); } set { Set("Text", value); } }
        public int Percent { get { return Get<int>("Percent"); } set { Set("Percent", value); } }
        public string DriveText { get { return Get<string>("DriveText"); } set { Set("DriveText", value); } }
        public string AdditionalText { get { return Get<string>("AdditionalText"); } set { Set("AdditionalText", value); } }
        public double CurrentSpeed { get { return Get<double>("CurrentSpeed"); } set { Set("CurrentSpeed", value); } }
        public double TargetSpeed { get { return Get<double>("TargetSpeed"); } set { Set("TargetSpeed", value); } }
        public int SecondsLeft { get { return Get<int>("SecondsLeft"); } set { Set("SecondsLeft", value); } }
        public Visibility SpeedValuesVisibility { get { return Get<Visibility>("SpeedValuesVisibility"); } set { Set("SpeedValuesVisibility", value); } }
    }

    public class CompleteData : TaskUIData
    {
        public string Text { get { return Get<string>("Text"); } set { Set("Text", value); } }
        public bool ShowDone { get { return Get<bool>("ShowDone"); } set { Set("ShowDone", value); } }
        public bool ShowContinue { get { return Get<bool>("ShowContinue"); } set { Set("ShowContinue", value); } }
        public bool ShowCancel { get { return Get<bool>("ShowCancel"); } set { Set("ShowCancel", value); } }
        public bool ShowMakeAnother { get { return Get<bool>("ShowMakeAnother"); } set { Set("ShowMakeAnother", value); } }
        public bool ShowDiscLabeler { get { return Get<bool>("ShowDiscLabeler"); } set { Set("ShowDiscLabeler", value); } }
        public bool ShowSave { get { return Get<bool>("ShowSave"); } set { Set("ShowSave", value); } }
    }

    public class ErrorData : TaskUIData
    {
        public string Text { get { return Get<string>("Text"); } set { Set("Text", value); } }
        public ErrorButtons ErrorButtons { get { return Get<ErrorButtons>("ErrorButtons"); } set { Set("ErrorButtons", value); } }

        public void Reset()
        {
            Text = string.Empty;
            ErrorButtons = ErrorButtons.Ok;
        }
    }

    /// <summary>
    /// A task page. The host shows the page for its TaskUIState and routes the commands to it.
    /// </summary>
    public class RcTaskUI : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty TaskUIStateProperty = DependencyProperty.Register("TaskUIState", typeof(TaskUIState), typeof(RcTaskUI), new PropertyMetadata(TaskUIState.Setup));

        /// <summary>Drive paths in use, each with the page that locked it.</summary>
        private static readonly Dictionary<string, RcTaskUI> LockedPaths = new Dictionary<string, RcTaskUI>();

        private readonly ProgressData _progressData = new ProgressData();
        private readonly CompleteData _completeData = new CompleteData();
        private readonly ErrorData _errorData = new ErrorData();
        private TaskInfo _taskInfo;
        private bool _busy;

        public event PropertyChangedEventHandler PropertyChanged;
        public event HandleFilesEventHandler OnHandleFiles;

        static RcTaskUI()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RcTaskUI), new FrameworkPropertyMetadata(typeof(RcTaskUI)));
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public TaskInfo TaskInfo
        {
            get { return _taskInfo; }
            set { _taskInfo = value; NotifyPropertyChanged("TaskInfo"); }
        }

        /// <summary>True while the page runs a task.</summary>
        public bool Busy
        {
            get { return _busy; }
            set { _busy = value; NotifyPropertyChanged("Busy"); }
        }

        public TaskUIState TaskUIState
        {
            get { return (TaskUIState)GetValue(TaskUIStateProperty); }
            set { SetValue(TaskUIStateProperty, value); }
        }

        public ProgressData ProgressData
        {
            get { return _progressData; }
        }

        public CompleteData CompleteData
        {
            get { return _completeData; }
        }

        public ErrorData ErrorData
        {
            get { return _errorData; }
        }

        /// <summary>Locks a drive path for this page; false when another page holds it.</summary>
        public bool LockPath(string path)
        {
            RcTaskUI owner;
            if (LockedPaths.TryGetValue(path, out owner) && owner != this)
            {
                return false;
            }
            LockedPaths[path] = this;
            return true;
        }

        /// <summary>Frees the drive paths that this page locked.</summary>
        public void UnlockPaths()
        {
            foreach (string path in new List<string>(LockedPaths.Keys))
            {
                if (LockedPaths[path] == this)
                {
                    LockedPaths.Remove(path);
                }
            }
        }

        /// <summary>The host hands the page files (a drop, the command line, a file association).</summary>
        public void HandleFiles(string[] files)
        {
            if (OnHandleFiles != null)
            {
                OnHandleFiles(files);
            }
        }
    }
}
