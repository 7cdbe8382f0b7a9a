// Stand-in for the burn-support library (Valletra.RCPlugin.RcBurnSupport): a small working
// replacement of the drive lists that the plug-in's pages show, over the engine stand-in's drives.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using RCEngineLib;
using Valletra.PluginFramework;
using ValletraCentralFx.Framework;

namespace Valletra.RCPlugin.RcBurnSupport
{
    public enum DriveType { Reader, Recorder }

    /// <summary>A drive as a drive combo shows it.</summary>
    public class DriveItem
    {
        private readonly DrivePx _drive;

        internal DriveItem(DrivePx drive)
        {
            _drive = drive;
        }

        public string Description
        {
            get { return _drive.GetDescription(PluginMgr.Current.Language); }
        }

        public int EngineIndex
        {
            get { return _drive.index; }
        }

        public DiscPx Disc
        {
            get { return _drive.get_Disc(DiscInfoType.kDIT_FullInfo); }
        }

        internal DrivePx Drive
        {
            get { return _drive; }
        }
    }

    /// <summary>
    /// The engine's drives of one kind (readers: all; recorders: those that write) that pass
    /// Filter, as the items of a page's drive combo.
    /// </summary>
    public class DriveList : ObservableCollection<DriveItem>
    {
        private readonly RcTaskUI _page;
        private readonly DriveType _driveType;
        private Predicate<DriveItem> _filter;

        public DriveList(RcTaskUI page, DriveType driveType)
        {
            _page = page;
            _driveType = driveType;
            Fill();
        }

        public Predicate<DriveItem> Filter
        {
            get { return _filter; }
            set { _filter = value; Fill(); }
        }

        private void Fill()
        {
            bool created;
            Clear();
            foreach (DrivePx drive in EnginePx.Create(out created).Drives)
            {
                DriveItem item = new DriveItem(drive);
                if ((_driveType == DriveType.Reader || drive.CanWrite) && (_filter == null || _filter(item)))
                {
                    Add(item);
                }
            }
        }

        /// <summary>The selection of the page's combo that shows this list.</summary>
        public DriveItem GetSelectedItem()
        {
            Selector combo = FindCombo(_page);
            return (combo != null) ? combo.SelectedItem as DriveItem : null;
        }

        public DrivePx GetSelectedDrive()
        {
            DriveItem item = GetSelectedItem();
            return (item != null) ? item.Drive : null;
        }

        private Selector FindCombo(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                Selector combo = child as Selector;
                if (combo != null && combo.ItemsSource == this)
                {
                    return combo;
                }
                DependencyObject element = child as DependencyObject;
                combo = (element != null) ? FindCombo(element) : null;
                if (combo != null)
                {
                    return combo;
                }
            }
            return null;
        }
    }
}
