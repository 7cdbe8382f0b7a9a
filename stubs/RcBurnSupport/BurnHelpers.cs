// Stand-in for the burn-support library's dialogs and helpers (Valletra.RCPlugin.RcBurnSupport):
// prompts through the host's message box, drive locks through the host's task page, and the
// texts that the pages show for discs and progress.
using System.Windows;
using RCEngineLib;
using Valletra.PluginFramework;
using ValletraCentralFx.Framework;

namespace Valletra.RCPlugin.RcBurnSupport
{
    public static class CommonBurnDlg
    {
        /// <summary>Opens the drive's tray, or closes it again with its disc when it is open.</summary>
        public static void HandleEjectButtonClick(DrivePx drive, RcTaskUI page)
        {
            if (drive == null)
            {
                PluginMgr.Current.ShowMessageBox(page, ValletraCentralFx.Properties.Resources.RcsNoDriveDetected, MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            ((IDriveMediaActions)drive).Eject(!drive.get_Disc(DiscInfoType.kDIT_FullInfo).Valid);
        }

        public static MessageBoxResult PromptForMedia(RcTaskUI page, DrivePx drive, NeedMediaType mediaType)
        {
            return PromptForMediaWithText(page, drive, string.Empty, mediaType);
        }

        /// <summary>Asks for the media that a pass needs, after <paramref name="text"/>; OK when it is in.</summary>
        public static MessageBoxResult PromptForMediaWithText(RcTaskUI page, DrivePx drive, string text, NeedMediaType mediaType)
        {
            string media = "a blank disc";
            if (mediaType == NeedMediaType.kNeedDisc)
            {
                media = "the disc to read";
            }
            else if ((mediaType & NeedMediaType.kNeedDL) != 0)
            {
                media = "a blank dual-layer disc";
            }
            string prompt = string.Format("{0}{1}: {2}, in {3}.", text, ValletraCentralFx.Properties.Resources.RcsPleaseInsertDisc, media, drive.GetDescription(PluginMgr.Current.Language));
            return PluginMgr.Current.ShowMessageBox(page, prompt, MessageBoxButton.OKCancel, MessageBoxImage.Information);
        }

        /// <summary>Locks the drive's path for the page until its UnlockPaths; refuses one that another page holds.</summary>
        public static bool TryLockPath(DrivePx drive, RcTaskUI page)
        {
            if (page.LockPath(drive.Path))
            {
                return true;
            }
            PluginMgr.Current.ShowMessageBox(page, drive.GetDescription(PluginMgr.Current.Language) + " is in use by another task.", MessageBoxButton.OK, MessageBoxImage.Stop);
            return false;
        }
    }

    public static class DiscTaskHelper
    {
        /// <summary>Media names, in the order of PhysicalMediaType.</summary>
        private static readonly string[] MediaNames = { "CD-ROM", "DVD-ROM", "DVD-R", "DVD-RW", "DVD-R DL", "DVD+R DL", "BD-R", "BD-RE" };

        /// <summary>Describes the disc, or answers <paramref name="noDiscText"/> when there is none.</summary>
        public static string GetDiscTypeString(DiscPx disc, string noDiscText)
        {
            if (disc == null || !disc.Valid)
            {
                return noDiscText;
            }
            string media = MediaNames[(int)disc.PhysicalType];
            if (disc.IsRecordable)
            {
                return string.Format("{0}, blank, {1} free", media, FormatKB(disc.Free * 2));
            }
            string content = "data";
            if (disc.LogicalType == MediaLogicalType.LOGICAL_TYPE_AUDIO)
            {
                content = string.Format("audio, {0} tracks", disc.TrackCount);
            }
            else if (disc.LogicalType == MediaLogicalType.LOGICAL_TYPE_DVD_FMT_WITH_MENU || disc.LogicalType == MediaLogicalType.LOGICAL_TYPE_DVD_FMT_NO_MENU)
            {
                content = "DVD video";
            }
            if (!string.IsNullOrEmpty(disc.VolumeLabel))
            {
                content += " " + disc.VolumeLabel;
            }
            return string.Format("{0}, {1}, {2}", media, content, FormatKB(disc.Used * 2));
        }

        public static string FormatKB(long kb)
        {
            if (kb < 1024)
            {
                return string.Format("{0} KB", kb);
            }
            if (kb < 1024 * 1024)
            {
                return string.Format("{0:0.0} MB", kb / 1024.0);
            }
            return string.Format("{0:0.00} GB", kb / (1024.0 * 1024.0));
        }

        public static string FormatProgressTextKB(TaskProgressPx progress)
        {
            return string.Format("{0} of {1}", FormatKB(progress.DoneKB), FormatKB(progress.TotalKB));
        }

        /// <summary>CD sectors play at 75 a second.</summary>
        public static long SectorsToSeconds(long sectors)
        {
            return sectors / 75;
        }
    }

    public static class BurnTaskHelper
    {
        public static void PlaybackDINGSound()
        {
            System.Media.SystemSounds.Asterisk.Play();
        }
    }
}
