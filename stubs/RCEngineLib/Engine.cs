// Stand-in for the disc-burning engine (RCEngineLib): a plain replacement that keeps a few drives
// and discs of its own in memory, so that the plug-in's pages run without the engine and without
// real drives. Tasks.cs beside it runs the burning tasks on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: InternalsVisibleTo("RcBurnSupport")]

namespace RCEngineLib
{
    public enum CapabilityPx { kRead, kWrite }

    public enum DiscInfoType { kDIT_FullInfo, dinStateData, DiscInfoType_Start }

    public enum PhysicalMediaType
    {
        kPMTypeCD_ROM, kDiscDVD, kPMTypeDVD_R, PHYSICAL_TYPE_DVD_RW, PHYSICAL_TYPE_DVD_DL_MINUS,
        kPMTypeDVD_PLUS_R_DL, kPMTypeBD_R, kPMTypeBD_RE
    }

    public enum MediaLogicalType
    {
        kMLTypeBlank,
        kMLTypeAudio, LOGICAL_TYPE_AUDIO = kMLTypeAudio,
        kMLTypeISO9660, LOGICAL_TYPE_ISO9660 = kMLTypeISO9660,
        kMLTypeISO9660_UDF, kMLTypeJoliet_UDF, kMLTypeVideo,
        LOGICAL_TYPE_UDF, LOGICAL_TYPE_CDUDF11, LOGICAL_TYPE_CD_DIGITAL_VIDEO, LOGICAL_TYPE_DVD_DIGITAL_VIDEO,
        LOGICAL_TYPE_DVD_FMT_NO_MENU, LOGICAL_TYPE_DVD_FMT_WITH_MENU
    }

    public enum TrackType { TRACKTYPE_DATA, TRACKTYPE_CDDA }

    public delegate void DriveEventHandler(DrivePx drive);

    public interface IDriveMediaActions
    {
        /// <summary>false opens the tray and takes the disc out; true closes it with that disc.</summary>
        void Eject(bool closeTray);
    }

    /// <summary>
    /// The engine: one per process, holding the drives.
    /// </summary>
    public class EnginePx
    {
        private static EnginePx _current;
        internal readonly List<DrivePx> Drives = new List<DrivePx>();

        public event DriveEventHandler OnReading;
        public event DriveEventHandler OnNewMedia;
        public event DriveEventHandler OnNoMedia;

        private EnginePx()
        {
            // Readers hold a data CD, an audio CD and two dual-layer video DVDs (an open DVD-R DL
            // and a pressed one); the recorders hold blank DVD-Rs, one of them can't write DL.
            AddDrive("D:", "DVD-ROM", false, false, false, DiscPx.Data(PhysicalMediaType.kPMTypeCD_ROM, MediaLogicalType.LOGICAL_TYPE_ISO9660, "PHOTOS_2009", 286000, 0));
            AddDrive("E:", "CD-ROM", false, false, false, DiscPx.Audio());
            AddDrive("F:", "DVD-ROM", false, false, false, DiscPx.Data(PhysicalMediaType.PHYSICAL_TYPE_DVD_DL_MINUS, MediaLogicalType.LOGICAL_TYPE_DVD_FMT_WITH_MENU, "FAMILY_VIDEO", 2600000, 1500000));
            AddDrive("H:", "DVD-ROM", false, false, false, DiscPx.Data(PhysicalMediaType.kDiscDVD, MediaLogicalType.LOGICAL_TYPE_DVD_FMT_WITH_MENU, "", 3900000, 0));
            AddDrive("G:", "DVD+-RW DL Recorder", true, true, false, DiscPx.Blank(false, false));
            AddDrive("I:", "DVD+-RW Recorder", true, false, false, DiscPx.Blank(false, false));
        }

        private void AddDrive(string path, string name, bool canWrite, bool dvd9, bool dvdMinus9, DiscPx disc)
        {
            Drives.Add(new DrivePx(this, Drives.Count, path, name, canWrite, dvd9, dvdMinus9, disc));
        }

        public static EnginePx Create(out bool created)
        {
            created = (_current == null);
            if (created)
            {
                _current = new EnginePx();
            }
            return _current;
        }

        public void EnumDevices(CapabilityPx capability, out int count)
        {
            count = 0;
            foreach (DrivePx drive in Drives)
            {
                if (capability == CapabilityPx.kRead || drive.CanWrite)
                {
                    count++;
                }
            }
        }

        private static void Raise(DriveEventHandler handler, DrivePx drive)
        {
            if (handler != null)
            {
                handler(drive);
            }
        }

        internal void MediaChanged(DrivePx drive)
        {
            if (drive.get_Disc(DiscInfoType.kDIT_FullInfo).Valid)
            {
                Raise(OnReading, drive);
                Raise(OnNewMedia, drive);
            }
            else
            {
                Raise(OnNoMedia, drive);
            }
        }
    }

    /// <summary>
    /// A drive with the disc in it (or none) and the one taken out to its open tray.
    /// </summary>
    public class DrivePx : IDriveMediaActions
    {
        private readonly EnginePx _engine;
        private readonly string _name;
        private DiscPx _disc;
        private DiscPx _trayDisc;

        public readonly int index;
        public readonly bool DVD9Recorder;
        public readonly bool DVDMinus9Recorder;
        internal readonly bool CanWrite;
        internal readonly string Path;

        internal DrivePx(EnginePx engine, int driveIndex, string path, string name, bool canWrite, bool dvd9, bool dvdMinus9, DiscPx disc)
        {
            _engine = engine;
            index = driveIndex;
            Path = path;
            _name = name;
            CanWrite = canWrite;
            DVD9Recorder = dvd9;
            DVDMinus9Recorder = dvdMinus9;
            _disc = disc;
        }

        /// <summary>The disc in the drive; an invalid one when the drive is empty.</summary>
        public DiscPx get_Disc(DiscInfoType infoType)
        {
            return _disc ?? DiscPx.None;
        }

        public string GetDescription(string language)
        {
            return Path + " " + _name;
        }

        public void Eject(bool closeTray)
        {
            if (closeTray)
            {
                if (_disc == null && _trayDisc != null)
                {
                    Insert(_trayDisc);
                }
            }
            else if (_disc != null)
            {
                _trayDisc = _disc;
                _disc = null;
                _engine.MediaChanged(this);
            }
        }

        /// <summary>The user puts a disc in (a blank one, or the one on the tray).</summary>
        internal void Insert(DiscPx disc)
        {
            _trayDisc = null;
            _disc = disc;
            _engine.MediaChanged(this);
        }
    }

    public class TrackPx
    {
        public TrackType TrackType;
        /// <summary>Sectors.</summary>
        public long Length;
        public string title;
        public string artist;
        internal string CDTextTitle;
        internal string CDTextArtist;

        internal TrackPx(TrackType type, long length, string tocTitle, string tocArtist, string cdTextTitle, string cdTextArtist)
        {
            TrackType = type;
            Length = length;
            title = tocTitle;
            artist = tocArtist;
            CDTextTitle = cdTextTitle;
            CDTextArtist = cdTextArtist;
        }

        public void GetCDText(out string cdTitle, out string cdArtist, out string isrc)
        {
            cdTitle = CDTextTitle;
            cdArtist = CDTextArtist;
            isrc = string.Empty;
        }
    }

    /// <summary>
    /// A disc: its media, its format and its content, as the engine reads it. Sizes are sectors of
    /// 2048 bytes. The content stands for the data on the disc; it is what verify compares.
    /// </summary>
    public class DiscPx
    {
        private const long SingleLayerSectors = 2295104;
        private const long DualLayerSectors = 4173824;
        private const string ImageMagic = "RCENGINE-IMAGE-1";

        internal static readonly DiscPx None = new DiscPx();

        public bool Valid;
        public PhysicalMediaType PhysicalType;
        public MediaLogicalType LogicalType;
        public long Used;
        public string VolumeLabel = string.Empty;
        public string WMPTitle = string.Empty;
        internal long Capacity;
        internal bool Finalized;
        internal string CDTextTitle = string.Empty;
        internal string CDTextArtist = string.Empty;
        internal List<TrackPx> Tracks = new List<TrackPx>();
        internal byte[] Content = new byte[0];

        public bool IsRecordable
        {
            get
            {
                return Valid && Used == 0 && PhysicalType != PhysicalMediaType.kPMTypeCD_ROM && PhysicalType != PhysicalMediaType.kDiscDVD;
            }
        }

        public bool DVD9 { get { return Capacity > SingleLayerSectors; } }

        public bool BD { get { return PhysicalType == PhysicalMediaType.kPMTypeBD_R || PhysicalType == PhysicalMediaType.kPMTypeBD_RE; } }

        public long Free { get { return Finalized ? 0 : Capacity - Used; } }

        public int TrackCount { get { return Tracks.Count; } }

        /// <summary>1-based, as on the disc.</summary>
        public TrackPx get_Track(int number)
        {
            return Tracks[number - 1];
        }

        public void GetCDText(out string cdTitle, out string cdArtist, out string isrc)
        {
            cdTitle = CDTextTitle;
            cdArtist = CDTextArtist;
            isrc = string.Empty;
        }

        internal static DiscPx Blank(bool dualLayer, bool dashR)
        {
            DiscPx disc = new DiscPx();
            disc.Valid = true;
            disc.PhysicalType = !dualLayer ? PhysicalMediaType.kPMTypeDVD_R : (dashR ? PhysicalMediaType.PHYSICAL_TYPE_DVD_DL_MINUS : PhysicalMediaType.kPMTypeDVD_PLUS_R_DL);
            disc.LogicalType = MediaLogicalType.kMLTypeBlank;
            disc.Capacity = dualLayer ? DualLayerSectors : SingleLayerSectors;
            return disc;
        }

        /// <summary>A written disc; <paramref name="free"/> sectors left open, 0 for a finalized one.</summary>
        internal static DiscPx Data(PhysicalMediaType physicalType, MediaLogicalType logicalType, string label, long used, long free)
        {
            DiscPx disc = new DiscPx();
            disc.Valid = true;
            disc.PhysicalType = physicalType;
            disc.LogicalType = logicalType;
            disc.VolumeLabel = label;
            disc.Used = used;
            disc.Capacity = used + free;
            disc.Finalized = (free == 0);
            disc.Content = Encoding.UTF8.GetBytes(label + used);
            return disc;
        }

        internal static DiscPx Audio()
        {
            DiscPx disc = Data(PhysicalMediaType.kPMTypeCD_ROM, MediaLogicalType.LOGICAL_TYPE_AUDIO, string.Empty, 0, 0);
            disc.CDTextTitle = "Songs of the Harbour";
            disc.CDTextArtist = "The Lanterns";
            disc.WMPTitle = "Songs of the Harbour";
            string[] titles = { "Low Tide", "Rope and Anchor", "", "Gulls", "Home Port" };
            for (int i = 0; i < titles.Length; i++)
            {
                // The third track has no CD-Text and no TOC title: the label names it by number.
                long length = 75 * (180 + 17 * i);
                disc.Tracks.Add(new TrackPx(TrackType.TRACKTYPE_CDDA, length, titles[i], titles[i].Length > 0 ? "The Lanterns" : "", titles[i], i == 3 ? "" : "The Lanterns"));
                disc.Used += length;
            }
            disc.Capacity = disc.Used;
            disc.Content = Encoding.UTF8.GetBytes(disc.CDTextTitle + disc.Used);
            return disc;
        }

        /// <summary>Writes this disc's format and content to an image file.</summary>
        internal void WriteImage(string path)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes(ImageMagic));
                writer.Write((int)PhysicalType);
                writer.Write((int)LogicalType);
                writer.Write(DVD9);
                writer.Write(Finalized);
                writer.Write(Used);
                writer.Write(VolumeLabel);
                writer.Write(WMPTitle);
                writer.Write(CDTextTitle);
                writer.Write(CDTextArtist);
                writer.Write(Tracks.Count);
                foreach (TrackPx track in Tracks)
                {
                    writer.Write((int)track.TrackType);
                    writer.Write(track.Length);
                    writer.Write(track.title);
                    writer.Write(track.artist);
                    writer.Write(track.CDTextTitle);
                    writer.Write(track.CDTextArtist);
                }
                writer.Write(Content.Length);
                writer.Write(Content);
            }
        }

        /// <summary>
        /// Reads an image file back as the disc it was made from. A file that the engine did not
        /// write is read as a finalized ISO 9660 data image of its size.
        /// </summary>
        internal static DiscPx ReadImage(string path)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                byte[] head = reader.ReadBytes(4096);
                if (Encoding.ASCII.GetString(head, 0, Math.Min(head.Length, ImageMagic.Length)) != ImageMagic)
                {
                    DiscPx data = Data(PhysicalMediaType.kPMTypeCD_ROM, MediaLogicalType.LOGICAL_TYPE_ISO9660, System.IO.Path.GetFileNameWithoutExtension(path), (reader.BaseStream.Length + 2047) / 2048, 0);
                    data.Content = head;
                    return data;
                }
                reader.BaseStream.Position = ImageMagic.Length;
                DiscPx disc = new DiscPx();
                disc.Valid = true;
                disc.PhysicalType = (PhysicalMediaType)reader.ReadInt32();
                disc.LogicalType = (MediaLogicalType)reader.ReadInt32();
                bool dvd9 = reader.ReadBoolean();
                disc.Finalized = reader.ReadBoolean();
                disc.Used = reader.ReadInt64();
                disc.Capacity = dvd9 ? DualLayerSectors : disc.Used;
                disc.VolumeLabel = reader.ReadString();
                disc.WMPTitle = reader.ReadString();
                disc.CDTextTitle = reader.ReadString();
                disc.CDTextArtist = reader.ReadString();
                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    disc.Tracks.Add(new TrackPx((TrackType)reader.ReadInt32(), reader.ReadInt64(), reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString()));
                }
                disc.Content = reader.ReadBytes(reader.ReadInt32());
                return disc;
            }
        }

        /// <summary>Records <paramref name="source"/> on this blank disc; the media stays as it is.</summary>
        internal void Record(DiscPx source)
        {
            LogicalType = source.LogicalType;
            Used = source.Used;
            Finalized = source.Finalized;
            VolumeLabel = source.VolumeLabel;
            WMPTitle = source.WMPTitle;
            CDTextTitle = source.CDTextTitle;
            CDTextArtist = source.CDTextArtist;
            Tracks = new List<TrackPx>(source.Tracks);
            Content = (byte[])source.Content.Clone();
        }

        /// <summary>True when this disc holds what <paramref name="source"/> holds.</summary>
        internal bool SameContent(DiscPx source)
        {
            return Valid && LogicalType == source.LogicalType && Used == source.Used && Convert.ToBase64String(Content) == Convert.ToBase64String(source.Content);
        }
    }
}
