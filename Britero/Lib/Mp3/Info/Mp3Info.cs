#region usings

using System;
using System.IO;
using System.Text;
using Britero.Lib.Mp3.Info.ID3;
using Britero.Lib.Mp3.Info.Mpeg;

#endregion

namespace Britero.Lib.Mp3.Info
{
    #region public interface IMp3Info

    /// <summary>
    /// Read only information about Mp3 file
    /// </summary>
    public interface IMp3Info
    {
        #region IDTag V1
        bool HasID3v1Tag {get ;}

        /// <summary>
        /// Either 0 or 128, depending on whether an ID3v1 tag is present.
        /// </summary>
        int TailingDataSize {get ;}
        #endregion

        #region ID3v2

        /// <summary>
        /// Does Mp3 file has ID3v2 tag
        /// </summary>
        bool HasID3v2Tag {get ; }

        /// <summary>
        /// does MP3 file uses VBR (Variable Bit Rate)
        /// </summary>
        bool UsesVBR { get; }
        /// <summary>
        /// start of Mpeg Frames = length of ID3v2 tag
        /// </summary>
        int MpegFramesFileOffset { get; } 
        #endregion

        #region ID3TAG
        /// <summary>
        /// from ID3Tag
        /// </summary>
        string Id3Title {get; }

        /// <summary>
        /// from ID3Tag
        /// </summary>
        string Id3Artist { get; }
        
        /// <summary>
        /// from ID3Tag
        /// </summary>
        string Id3Album { get; }
        /// <summary>
        /// from ID3Tag
        /// </summary>
        int Id3Year { get; }

        /// <summary>
        /// from ID3Tag
        /// </summary>
        string Id3Comment { get; }

        /// <summary>
        /// from ID3Tag
        /// </summary>
        int Id3TrackNumber { get; }

        /// <summary>
        /// from ID3Tag -1 if not set
        /// See also MP3Genre
        /// </summary>
        int Id3Genre { get; }

        /// <summary>
        /// From ID3v2 tag
        /// </summary>
        string Id3v2Genre { get; }
        #endregion

        #region ID3TAG V2

        /// <summary>
        /// From ID3v2 tag
        /// </summary>
        string Id3Composer { get; set; }
        /// <summary>
        /// Header size
        /// </summary>
        int Id3v2HeaderLength { get; }
        #endregion
        #region MP3 
        /// <summary>
        /// bit rate of Mp3
        /// </summary>
        int MpegBitRate { get; }

        float MpegFrequency { get; }

        double MpegSeconds { get; }

        /// <summary>
        /// Defaults to Stereo when no scan has run, so the value does not show whether channel data
        /// was actually read.
        /// </summary>
        MpegChannels MpegChannels { get; }

        long MpegDataCRC32 { get; }
        /// <summary>
        /// How many frames does the track contain
        /// </summary>
        int MpegFrameCount  {get; }

        string Filename { get; }

        /// <summary>
        /// Size of whole file
        /// </summary>
        int FileSize { get;  }
        
        /// <summary>
        /// Defaults to Mpeg1 with layer 1 until a scan sets them.
        /// </summary>
        MpegVersion MpegVersion { get;  }

        /// <summary>
        /// 1, 2 or 3
        /// </summary>
        int MpegLayer { get;  }
        #endregion
        /// <summary>
        /// Reads Mp3 Tag Info from file again and replaces stored values
        /// </summary>
        void Refresh();
        
        /// <summary>
        /// Refresh values but does not preform full scan of mpegframes
        /// </summary>
        /// <param name="mpegFullScan"></param>
        void Refresh(bool mpegFullScan);

        /// <summary>
        /// returns data size in bytes. Size of Mpeg Frames if you do not include tagsize
        /// </summary>
        /// <returns></returns>
        int GetMpegDataSize();
    }

    #endregion

    #region Implementation
    /// <summary>
    /// Implementation of IMp3Info interface
    /// </summary>
    public class Mp3Info : IMp3Info
    {
        #region General
        /// <summary>
        /// Get how much space MPEG data takes (total - ID3 tag - ID3V2 header)
        /// </summary>
        /// <returns></returns>
        public int GetMpegDataSize()
        {
            // The result is the byte count between the ID3v2 block at the front and the 128-byte
            // ID3v1 block at the end. For example, with a 5,000,000-byte file, a 4,096-byte offset
            // and a v1 tag, it is 5,000,000 - 4,096 - 128 = 4,995,776. With neither tag present it
            // equals FileSize.
            return FileSize - MpegFramesFileOffset - TailingDataSize;
        }
        #endregion
        #region ID3v1 tag info

        private bool m_HasID3v1Tag;
        /// <summary>
        /// is ID3v1 tag present
        /// </summary>
        public bool HasID3v1Tag
        {
            get { return m_HasID3v1Tag; }
            set { m_HasID3v1Tag = value; }
        }

        public int TailingDataSize
        {
            get
            {
                // An ID3v1 tag always occupies the final 128 bytes of the file, so those bytes are
                // excluded from the MPEG data size.
                if (!HasID3v1Tag)
                    return 0;
                else
                    // 128 bytes of ID3 V1 TAG is fixed
                    return 128;
            }
        }
        #endregion

        #region ID3v2

        /// <summary>
        /// if file contains v2 tag this is set to true
        /// </summary>
        private bool m_HasID3v2Tag;

        /// <summary>
        /// is ID3v2 present
        /// </summary>
        public bool HasID3v2Tag
        {
            get { return m_HasID3v2Tag; }
            set { m_HasID3v2Tag = value; }
        }

        /// <summary>
        /// used if file uses Variable Bit Rate
        /// </summary>
        private bool m_UsesVBR;

        public bool UsesVBR
        {
            get { return m_UsesVBR; }
            set { m_UsesVBR = value; }
        }

        /// <summary>
        /// some MP3 files have ID3v2 tags at the BEGENNING of file,
        /// Mpeg data starts after ID3v2 tag
        /// !!!! if Mp3 file does not contain ID3v2 tag this is 0
        /// </summary>
        private int m_MpegFramesFileOffset;

        public int MpegFramesFileOffset
        {
            get { return m_MpegFramesFileOffset; }
            set { m_MpegFramesFileOffset = value; }
        }
        #endregion

        #region ID3v1 Tag

        private string m_Id3Title;

        public string Id3Title
        {
            get { return m_Id3Title; }
            set
            {
                if (value == null)
                    throw EF.ArgumentNullException("value");
                m_Id3Title = value;
            }
        }

        private string m_Id3Artist;

        public string Id3Artist
        {
            get { return m_Id3Artist; }
            set
            {
                if (value == null)
                    throw EF.ArgumentNullException("value");
                m_Id3Artist = value;
            }
        }

        private string m_Id3Album;

        public string Id3Album
        {
            get { return m_Id3Album; }
            set
            {
                if (value == null)
                    throw EF.ArgumentNullException("value");
                m_Id3Album = value;
            }
        }

        private int m_Id3Year;

        public int Id3Year
        {
            get { return m_Id3Year; }
            set { m_Id3Year = value; }
        }

        private string m_Id3Comment;

        public string Id3Comment
        {
            get { return m_Id3Comment; }
            set
            {
                if (value == null)
                    throw EF.ArgumentNullException("value");
                m_Id3Comment = value;
            }
        }
        
        private int m_Id3TrackNumber;

        public int Id3TrackNumber
        {
            get { return m_Id3TrackNumber; }
            set { m_Id3TrackNumber = value; }
        }

        private int m_Id3Genre;

        public int Id3Genre
        {
            get { return m_Id3Genre; }
            set { m_Id3Genre = value; }
        }

        private string m_Id3v2Genre;
        /// <summary>
        /// From ID3v2 tag TCON field
        /// </summary>
        public string Id3v2Genre
        {
            get { return m_Id3v2Genre; }
            set
            {
                if (value == null)
                    throw EF.ArgumentNullException("value");
                m_Id3v2Genre = value;
            }
        }
        #endregion
        #region ID3v2 tag
        private string m_Id3Composer;
        /// <summary>
        /// From ID3v2
        /// </summary>
        public string Id3Composer
        {
            get { return m_Id3Composer; }
            set
            {
                if (value == null)
                    throw EF.ArgumentNullException("value");
                m_Id3Composer = value;
            }
        }
        private int m_Id3v2HeaderLength;

        /// <summary>
        /// Header size
        /// </summary>
        public int Id3v2HeaderLength
        {
            get {return m_Id3v2HeaderLength;}
            set { m_Id3v2HeaderLength = value; }
        }
        #endregion
        #region MPEG Frame info
        private int m_MpegBitRate;

        public int MpegBitRate
        {
            get { return m_MpegBitRate; }
            set { m_MpegBitRate = value; }
        }

        private float m_MpegFrequency;

        public float MpegFrequency
        {
            get { return m_MpegFrequency; }
            set { m_MpegFrequency = value; }
        }

        private double m_MpegSeconds;

        public double MpegSeconds
        {
            get { return m_MpegSeconds; }
            set { m_MpegSeconds = value; }
        }

        private MpegChannels m_MpegChannels;

        public MpegChannels MpegChannels
        {
            get { return m_MpegChannels; }
            set { m_MpegChannels = value; }
        }


        /// <summary>
        /// CRC32 long value calculated from entire MPEG data, excluding ID3 tags,
        /// EVEN FOR VBR
        /// </summary>
        private long m_MpegDataCRC32;

        public long MpegDataCRC32
        {
            get { return m_MpegDataCRC32; }
            set { m_MpegDataCRC32 = value; }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Full path to file
        /// </summary>
        private readonly string m_Filename;

        public string Filename
        {
            get { return m_Filename; }
        }

        /// <summary>
        /// file size in bytes
        /// </summary>
        private int m_FileSize;

        public int FileSize
        {
            get { return m_FileSize; }
        }

        private MpegVersion m_MpegVersion;

        public MpegVersion MpegVersion
        {
            get { return m_MpegVersion; }
            set { m_MpegVersion = value; }
        }

        private int m_MpegLayer;
        public int MpegLayer
        {
            get { return m_MpegLayer; }
            set { m_MpegLayer = value; }
        }
        private int m_MpegFrameCount;

        public int MpegFrameCount
        {
            get { return m_MpegFrameCount; }
            set { m_MpegFrameCount = value; }
        }
        #endregion
        #region Character Encoding
        /// <summary>
        /// Encoder to be used to parse Mp3 file with ID3v1 tag information
        /// </summary>
        private readonly Encoding m_Id3V1Encoding;

        public Encoding Id3V1Encoding
        {
            get { return m_Id3V1Encoding; }
        }

        /// <summary>
        /// Encoder to be used to parse Mp3 file with ID3v2 tag information
        /// if tag is not unicoder
        /// </summary>
        private readonly Encoding m_Id3V2NotUnicodeEncoding;
        
        public Encoding Id3V2NotUnicodeEncoding
        {
            get { return m_Id3V2NotUnicodeEncoding; }
        }
        #endregion

        #region Object overrides

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("MP3:");
            result.Append(" " + Filename);
            result.Append(string.Format(" BitRate:{0}", MpegBitRate));
            result.Append(string.Format(" Freq:{0}", MpegFrequency));
            result.Append(string.Format(" Channels:{0}", MpegChannels));
            result.Append(string.Format(" Frame:{0}", MpegFrameCount));
            // The duration is truncated to whole seconds before formatting. Because the format
            // shows only minutes and seconds, the hours part of the TimeSpan is dropped: 3,725
            // seconds prints as 02:05.
            result.Append(string.Format(@" Duration:{0:mm\:ss}", new TimeSpan(0, 0, 0, (int)MpegSeconds)));

            if (UsesVBR)
                result.Append(" VBR");
            // Tag fields are printed only when at least one tag was found. Without a tag they
            // would only hold the empty defaults.
            if (HasID3v1Tag || HasID3v2Tag)
            {
                result.Append(string.Format(" Title:'{0}'", Id3Title));
                result.Append(string.Format(" Artist:'{0}'", Id3Artist));
                result.Append(string.Format(" Album:'{0}'", Id3Album));
                result.Append(string.Format(" Track:{0}", Id3TrackNumber));
                result.Append(string.Format(" Year:{0}", Id3Year));
                result.Append(string.Format(" Genre:{0}", Id3Genre));
                result.Append(string.Format(" V2Genre:'{0}'", Id3v2Genre));
                result.Append(string.Format(" Comment:'{0}'", Id3Comment));
            }
            return result.ToString();
        }
        #endregion

        #region Factory
        /// <summary>
        /// Factory method for reading
        /// </summary>
        public static IMp3Info Get(string filename,
                                   Encoding id3v1Encoding,
                                   Encoding id3v2notUnicodeEncoding,
                                   bool readFile)
        {
            return new Mp3Info(filename, id3v1Encoding, id3v2notUnicodeEncoding, readFile);
        }


        /// <summary>
        /// Constructor for reading
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="id3v1Encoding"></param>
        /// <param name="id3v2notUnicodeEncoding"></param>
        /// <param name="readFile"></param>
        protected Mp3Info(string filename,
                         Encoding id3v1Encoding,
                         Encoding id3v2notUnicodeEncoding,
                         bool readFile)
        {
            if (filename == null)
                throw EF.ArgumentNullException("filename");
            // The ID3v2 non-Unicode encoding is not checked for null here, unlike the ID3v1
            // encoding. Whatever is passed goes through to the ID3v2 reader as given.
            if (id3v1Encoding == null)
                throw EF.ArgumentNullException("id3v1Encoding");
            // Relative paths are resolved against the current directory now, so a later change of
            // working directory does not change which file Refresh reads.
            m_Filename = Path.GetFullPath(filename);
            m_Id3V1Encoding = id3v1Encoding;
            m_Id3V2NotUnicodeEncoding = id3v2notUnicodeEncoding;
            SetDefault();
            // When readFile is false the object holds only defaults, with FileSize 0, until
            // Refresh is called.
            if (readFile)
                Refresh();
        }
    
        #endregion

        private void SetDefault()
        {
            m_FileSize = 0;
            m_HasID3v1Tag = false;
            m_HasID3v2Tag = false;
            m_UsesVBR = false;
            m_MpegFramesFileOffset = 0;
            // The string tags start empty rather than null, so formatting and comparisons work
            // without null checks. The setters reject null, which keeps this rule in place.
            m_Id3Title = "";
            m_Id3Artist = "";
            m_Id3Album = "";
            m_Id3Year = 0;
            m_Id3Comment = "";
            m_Id3TrackNumber = 0;
            // -1 marks the genre as not set, as the interface states. 0 is a valid genre index, so
            // it cannot serve as the default.
            m_Id3Genre = -1;
            m_Id3v2Genre = "";
            // v2
            m_Id3Composer = "";
            m_Id3v2HeaderLength = 0;
            // MPEG
            m_MpegBitRate = 0;
            m_MpegFrequency = 0;
            m_MpegSeconds = 0.0;
            m_MpegChannels = MpegChannels.Stereo;
            m_MpegFrameCount = 0;
            m_MpegVersion = MpegVersion.Mpeg1;
            m_MpegLayer = 1;
            // -1 means no CRC has been computed yet, for example when no frame scan ran.
            m_MpegDataCRC32 = -1;

        }

        /// <summary>
        /// Read ID3 tag and update internal structure
        /// </summary>
        public void Refresh()
        {
            // A plain refresh always includes the full frame scan.
            Refresh(true);
        }

        public void Refresh(bool mpegScan)
        {
            // reset structure before refreshing
            SetDefault();
            FileStream fs = null;
            try
            {
                // FileShare.Read lets other readers open the file at the same time but blocks
                // writers while the tags and frames are read.
                fs = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                // get file size
                m_FileSize = (int)fs.Length;
                // an attempt has been made to read ID3 v1 tag
                ID3v1Reader.Get(this, fs, Id3V1Encoding);
                // attempt to read ID3V2 tag
                ID3v2Reader.Get(this, fs,  Id3V2NotUnicodeEncoding);
                // now scan entire CBR/VBR file
                if (mpegScan)
                    Mp3Scanner.Get(this, fs, Filename);
            }
            catch (Exception e)
            {
                // Rethrowing the caught object this way resets its stack trace to this line, so
                // callers only see the original throw site through the exception type and message.
                // The finally block still closes the stream on every path.
                throw e;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }
    } // class Mp3Info
    #endregion // class Mp3Info

    #region public class NotMp3FormatException
    /// <summary>
    /// Derives from ApplicationException, so catch blocks for that base type also catch it.
    /// </summary>
    public class NotMp3FormatException : ApplicationException
    {
        /// <summary>
        /// Constructure
        /// </summary>
        /// <param name="message">Exception message</param>
        public NotMp3FormatException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="e">previous exception oject</param>
        public NotMp3FormatException(string message, Exception e)
            : base(message, e)
        {
        }
    }// NotMp3FormatException
    #endregion // NotMp3FormatException
}

namespace Britero.Lib.Mp3.Info.Mpeg
{
    #region MpegChannels
    /* from specification
     *    chan mode bits  description
        ---- ----------  ------------------------------
     00  stereo
     01  joint stereo
     10  dual channel (2 mono channels)
     11  single channel (mono) */

    /// <summary>
    /// Types of MpegChannels (mode in MPEG frame header)
    /// </summary>
    public enum MpegChannels
    {
        /// <summary>
        /// Unknown channel configuration
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// ChannelsStereo-Not mono
        /// </summary>
        Stereo = 0,
        /// <summary>
        /// Joint stereo
        /// </summary>
        JointStereo = 1,
        /// <summary>
        /// Dual mono
        /// </summary>
        DualChannel = 2,
        /// <summary>
        /// Mono
        /// </summary>
        SingleChannel = 3
    } // enum MpegChannels

    #endregion 

    #region public enum MpegVersion
    /// <summary>
    /// Various versions of Mpeg specification
    /// </summary>
    public enum MpegVersion
    {
       /// <summary>
        /// Cannot read version
        /// </summary>
        Unknown=-1,
        /// <summary>
        /// Mpeg standard version 1
        /// </summary>
        Mpeg1 = 0,
        /// <summary>
        /// Mpeg standard version 2
        /// </summary>
        Mpeg2 =1,
        /// <summary>
        /// Mpeg 2.5 extension for low sampling rates
        /// </summary>
        Mpeg25 = 2   
	} // enum MpeVersion
    #endregion

}
