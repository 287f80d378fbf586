/*
 * Holds one row of the audio list: file name and path, format details, tags, check state,
 * conversion progress and cover, each in a private field behind a public property. Most setters
 * raise PropertyChanged with their property's own name through OnPropertyChanged, so bound views
 * refresh. The bitrate, channels, sample rate and DRM setters raise nothing. AudioFileList is an
 * ObservableCollection of these rows, which also reports added and removed rows to bound lists.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;


namespace AudioFileListData
{
    /// <summary>
    /// This class represent a single item in the audio file list
    /// PropertyChanged directive is needed for updating after property changes
    /// </summary>
    public class AudioFileListItem : INotifyPropertyChanged
    {
        #region Private Members
        private string filename;
        private string filelink;

        private string fileduration;
        private string fileformat;
        private string bitrate;
        private string channels;
        private string samplerate;
        /// <summary>
        /// Starts as "-" rather than null, so a row whose DRM state is never set still has text
        /// here.
        /// </summary>
        private string drm = "-";

        private bool isselected;
        private bool isconverted;

        private string title;
        private string artist;
        private string album;
        private string comment;

        /// <summary>
        /// ctrlConvertAudio.OnConvertProgress writes the encoder's value here and adds it to the
        /// batch total as a share of 100 steps per checked row.
        /// </summary>
        private double progressvalue;

        /// <summary>
        /// Set only when the freedb lookup found a cover; otherwise it stays null.
        /// </summary>
        private string coverlink;

        #endregion

        #region INotifyPropertyChanged Members and Functions

        public event PropertyChangedEventHandler PropertyChanged;

        // calls the property changed function
        protected void OnPropertyChanged(string info)
        {
            // The handler is copied first, so an unsubscribe on another thread between the null
            // check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region Public Properties
        // These properties have been made public to allow data binding
        public string FileName
        {
            get { return filename; }
            set
            {
                filename = value;
                // The string must match the property name exactly, because bindings ignore events
                // for names they do not know.
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// The full input path; the converter passes it to the encoder, and the context menu opens
        /// its folder.
        /// </summary>
        public string FileLink
        {
            get { return filelink; }
            set
            {
                filelink = value;
                OnPropertyChanged("FileLink");
            }
        }

        public string FileDuration
        {
            get { return fileduration; }
            set
            {
                fileduration = value;
                OnPropertyChanged("FileDuration");
            }
        }

        public string FileFormat
        {
            get { return fileformat; }
            set
            {
                fileformat = value;
                OnPropertyChanged("FileFormat");
            }
        }

        /// <summary>
        /// Unlike the others, these four setters raise no PropertyChanged; ctrlConvertAudio sets
        /// them before the row is added to the list.
        /// </summary>
        public string FileBitrate
        {
            get { return bitrate; }
            set { bitrate = value; }
        }

        public string FileChannels
        {
            get { return channels; }
            set { channels = value; }
        }

        public string FileSamplerate
        {
            get { return samplerate; }
            set { samplerate = value; }
        }

        public string FileDRM
        {
            get { return drm; }
            set { drm = value; }
        }

        /// <summary>
        /// Only checked rows are converted, and the menu commands set this on one row or on all of
        /// them.
        /// </summary>
        public bool IsSelected
        {
            get { return isselected; }
            set
            {
                isselected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Set to true by OnConvertStop only when the job was not canceled and the encoder reported
        /// no error; the shown code never resets it.
        /// </summary>
        public bool IsConverted
        {
            get { return isconverted; }
            set
            {
                isconverted = value;
                OnPropertyChanged("IsConverted");
            }
        }

        /// <summary>
        /// Taken from TagLib through MediaReveal, where an untagged file gives null, or from freedb
        /// for CD tracks. The four tag values are passed on to the encoder.
        /// </summary>
        public string MetaTitle
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("MetaTitle");
            }
        }

        public string MetaArtist
        {
            get { return artist; }
            set
            {
                artist = value;
                OnPropertyChanged("MetaArtist");
            }
        }

        public string MetaAlbum
        {
            get { return album; }
            set
            {
                album = value;
                OnPropertyChanged("MetaAlbum");
            }
        }

        public string MetaComment
        {
            get { return comment; }
            set
            {
                comment = value;
                OnPropertyChanged("MetaComment");
            }
        }

        public double ProgressValue
        {
            get { return progressvalue; }
            set
            {
                progressvalue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        public string CoverLink
        {
            get { return coverlink; }
            set
            {
                coverlink = value;
                OnPropertyChanged("CoverLink");
            }
        }

        #endregion

    }
    // Creates an ObservableCollection of AudioFileListItem, specialized for our need.
    public class AudioFileList : ObservableCollection<AudioFileListItem>
    {
        /// <summary>
        /// Rows are added through the inherited Add, so there is nothing to set up here.
        /// </summary>
        public AudioFileList()
        {
        }
    }
}
