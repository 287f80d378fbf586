/*
 * Holds the data shown for one video in a file list, and the list itself. VideoFileListItem keeps
 * file facts, selection and conversion flags, cut positions, metadata tags, progress and a cover
 * link. Most of its setters raise PropertyChanged so that bound views refresh. VideoFileList is an
 * ObservableCollection of these items, so adding or removing items notifies bindings, while
 * changes inside an item come through that item's own event.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace VideoFileListData
{
    /// <summary>
    /// This class represent a single item in the file list
    /// PropertyChanged directive is needed for updating after property changes
    /// </summary>
    public class VideoFileListItem : INotifyPropertyChanged
    {
        #region Private Members
        private string filename;
        private string filelink;

        private string fileduration;
        private string fileformat;
        private string bitrate;
        private string screensize;
        private string framerate;

        private bool isselected;
        private bool isconverted;
        
        private string title;
        private string artist;
        private string album;
        private string comment;

        private double cutStartPosition;
        private double cutStopPosition;

        private double progressvalue;

        private string coverlink;

        
        #endregion

        #region Constructor
       
        // default construtor
        public VideoFileListItem()
        {
        }
        
        /// <summary>
        /// Sets only name, link and duration, straight into the fields, so no PropertyChanged is
        /// raised; every other member keeps its default of null, false or 0.
        /// </summary>
        public VideoFileListItem(string name, string path, string duration)
        {
            filename = name;
            filelink = path;
            fileduration = duration;
        }

        // makes a string from the object
        public override string ToString()
        {
            // Controls that show an item without a template display this text, the file name; a
            // null name gives null.
            return filename;
        }

        #endregion

        #region INotifyPropertyChanged Members and Functions

        /// <summary>
        /// Raised with the property name as a string; the names passed by the setters must match
        /// the property names exactly, or bindings will not update.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // calls the property changed function
        protected void OnPropertyChanged(string info)
        {
            // Copying the delegate to a local first keeps the null check and the call on the same
            // value, even if the last handler is removed on another thread in between.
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
                // Like every notifying setter here, this raises PropertyChanged on each
                // assignment, even when the new value equals the old one.
                filename = value;
                OnPropertyChanged("FileName");
            }
        }
        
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
        /// This setter, and those of FileScreensize, FileFramerate, IsConverted and both cut
        /// positions, raises no PropertyChanged, so a bound view shows a new value only when it
        /// reads the property again.
        /// </summary>
        public string FileBitrate
        {
            get { return bitrate; }
            set { bitrate = value; }
        }
       
        public string FileScreensize
        {
            get { return screensize; }
            set { screensize = value; }
        }
        
        public string FileFramerate
        {
            get { return framerate; }
            set { framerate = value; }
        }

        public bool IsSelected
        {
            get { return isselected; }
            set
            {
                isselected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsConverted
        {
            get { return isconverted; }
            set { isconverted = value; }
        }
        
        public double dCutStartPosition
        {
            get { return cutStartPosition; }
            set { cutStartPosition = value; }
        }
        
        public double dCutStopPosition
        {
            get { return cutStopPosition; }
            set { cutStopPosition = value; }
        }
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

        /// <summary>
        /// Stored as given, with no range check; any limits are up to whoever reads or binds it.
        /// </summary>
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
    // Creates an ObservableCollection of VideoFileListItem, specialized for our need.
    public class VideoFileList : ObservableCollection<VideoFileListItem>
    {
        /// <summary>
        /// Adds no members; the base ObservableCollection raises CollectionChanged on Add, Remove
        /// and Clear for bound lists.
        /// </summary>
        public VideoFileList()
        {
        }
    }
}
