/*
 * Holds one row of a video/DVD title list for WPF data binding, plus a collection type for such
 * rows. VideoDVDListItem is a plain property bag: each property reads or writes one private field,
 * and most setters then raise PropertyChanged so bound controls refresh. VideoDVDList is an
 * ObservableCollection of these items. Adding or removing rows notifies bound lists, while edits
 * to a row reach the UI through that row's own events. Nothing in these types computes or
 * validates values; their meaning is set by whoever fills them.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections;
using System.ComponentModel;


namespace VideoDVDListData
{
    public class VideoDVDListItem : INotifyPropertyChanged
    {
        private String filename;
        private String filelink;
        private String fileduration;
        /// <summary>
        /// Backing field of lDuration, set independently of the string FileDuration; neither setter
        /// updates the other.
        /// </summary>
        private long lfileduration;
        private String bitrate;
        private String screensize;
        private String framerate;

        /// <summary>
        /// The four lists start empty rather than null, so a new item can be read or appended to
        /// without a setter call. A setter can still replace any of them with another list, or with
        /// null.
        /// </summary>
        private ArrayList colLanguages = new ArrayList();
        private ArrayList colLanguageIDs = new ArrayList();
        private ArrayList colSubpictures = new ArrayList();
        private ArrayList colSubpictureIDs = new ArrayList();

        private String node;
        private bool isselected;
        private bool isconverted;
        private System.Windows.Visibility visiblestate;

        private String title;
        private String artist;
        private String album;
        private String comment;
        private String coverlink;

        /// <summary>
        /// These accept any double through their setters; no range and no ordering between start
        /// and stop is checked here.
        /// </summary>
        private double cutStartPosition;
        private double cutStopPosition;

        private int sellangindex;
        private int selsubpindex;

        private int ititle;
        private int inumberofchapters;
        private int ichapter;
        private long lstarttime;
        private long lduration;

        /// <summary>
        /// Leaves every string field null and every number zero or false until the caller sets
        /// them.
        /// </summary>
        public VideoDVDListItem()
        {
        }

        /// <summary>
        /// FileName must be set before this is called, since the field is dereferenced directly.
        /// </summary>
        public override String ToString()
        {
            return this.filename.ToString();
        }

        /// <summary>
        /// Typed as WPF's System.Windows.Visibility, so it can be bound straight to an element's
        /// Visibility; setting it raises PropertyChanged.
        /// </summary>
        public System.Windows.Visibility Visibility
        {
            set
            {
                this.visiblestate = value;

                OnPropertyChanged("Visibility");
            }
            get
            {
                return this.visiblestate;
            }

        }

        public String FileName
        {
            set
            {
                this.filename = value;

                OnPropertyChanged("FileName");
            }
            get
            {
                return this.filename;
            }
        }

        public String FileLink
        {
            set
            {
                this.filelink = value;

                OnPropertyChanged("FileLink");
            }
            get
            {
                return this.filelink;
            }
        }

        public String FileDuration
        {
            set
            {
                this.fileduration = value;

                OnPropertyChanged("FileDuration");
            }
            get
            {
                return this.fileduration;
            }
        }

        /// <summary>
        /// FileBitrate, lDuration, FileScreensize, FileFramerate and the two cut positions raise no
        /// PropertyChanged. A control bound to them shows the value read at binding time and misses
        /// later changes.
        /// </summary>
        public String FileBitrate
        {
            set
            {
                this.bitrate = value;
            }
            get
            {
                return this.bitrate;
            }
        }

        /// <summary>
        /// Reads and writes lfileduration, not lduration.
        /// </summary>
        public long lDuration
        {
            set
            {
                this.lfileduration = value;
            }

            get
            {
                return this.lfileduration;
            }
        }

        public String FileScreensize
        {
            set
            {
                this.screensize = value;
            }
            get
            {
                return this.screensize;
            }
        }

        public String FileFramerate
        {
            set
            {
                this.framerate = value;
            }
            get
            {
                return this.framerate;
            }
        }

        public double dCutStartPosition
        {
            set
            {
                this.cutStartPosition = value;
            }
            get
            {
                return this.cutStartPosition;
            }
        }

        public double dCutStopPosition
        {
            set
            {
                this.cutStopPosition = value;
            }
            get
            {
                return this.cutStopPosition;
            }
        }

        public String TitleNode
        {
            set
            {
                this.node = value;

                OnPropertyChanged("TitleNode");
            }
            get
            {
                return this.node;
            }
        }

        /// <summary>
        /// iTitle, iNumberOfChapters, iChapter and lStartTime notify on every set, even when the
        /// value is unchanged, as every notifying setter here does.
        /// </summary>
        public int iTitle
        {
            set
            {
                this.ititle = value;

                OnPropertyChanged("iTitle");
            }
            get
            {
                return this.ititle;
            }
        }

        public int iNumberOfChapters
        {
            set
            {
                this.inumberofchapters = value;

                OnPropertyChanged("iNumberOfChapters");
            }
            get
            {
                return this.inumberofchapters;
            }
        }

        public int iChapter
        {
            set
            {
                this.ichapter = value;

                OnPropertyChanged("iChapter");
            }
            get
            {
                return this.ichapter;
            }
        }
        /// <summary>
        /// Plain ints with no bounds check here; any value, including negative ones, is stored and
        /// announced.
        /// </summary>
        public int iSelectedLanguage
        {
            set
            {
                this.sellangindex = value;

                OnPropertyChanged("iSelectedLanguage");
            }
            get
            {
                return this.sellangindex;
            }
        }

        public int iSelectedSubpicture
        {
            set
            {
                this.selsubpindex = value;

                OnPropertyChanged("iSelectedSubpicture");
            }
            get
            {
                return this.selsubpindex;
            }
        }

        public long lStartTime
        {
            set
            {
                this.lstarttime = value;

                OnPropertyChanged("lStartTime");
            }
            get
            {
                return this.lstarttime;
            }
        }
        /// <summary>
        /// IsSelected notifies, so a bound check box follows changes made in code; IsConverted
        /// below does not notify.
        /// </summary>
        public bool IsSelected
        {
            set
            {
                this.isselected = value;

                OnPropertyChanged("IsSelected");
            }
            get
            {
                return this.isselected;
            }
        }
        public bool IsConverted
        {
            set
            {
                this.isconverted = value;
            }
            get
            {
                return this.isconverted;
            }
        }

        /// <summary>
        /// The Meta* properties and CoverLink are free strings that notify on change; no trimming
        /// or null check is done.
        /// </summary>
        public String MetaTitle
        {
            set
            {
                this.title = value;

                OnPropertyChanged("MetaTitle");
            }
            get
            {
                return this.title;
            }
        }

        public String MetaArtist
        {
            set
            {
                this.artist = value;

                OnPropertyChanged("MetaArtist");
            }
            get
            {
                return this.artist;
            }
        }

        public String MetaAlbum
        {
            set
            {
                this.album = value;

                OnPropertyChanged("MetaAlbum");
            }
            get
            {
                return this.album;
            }
        }


        public String MetaComment
        {
            set
            {
                this.comment = value;

                OnPropertyChanged("MetaComment");
            }
            get
            {
                return this.comment;
            }
        }


        public String CoverLink
        {
            set
            {
                this.coverlink = value;

                OnPropertyChanged("CoverLink");
            }
            get
            {
                return this.coverlink;
            }
        }


        /// <summary>
        /// Replacing a list swaps the reference without notification. Because ArrayList raises no
        /// change events, adding to it or removing from it is not seen by bindings either.
        /// </summary>
        public ArrayList ColLanguages
        {
            set
            {
                this.colLanguages = value;
            }
            get
            {
                return this.colLanguages;
            }
        }

        public ArrayList ColSubpictures
        {
            set
            {
                this.colSubpictures = value;
            }
            get
            {
                return this.colSubpictures;
            }
        }

        public ArrayList ColLanguageIDs
        {
            set
            {
                this.colLanguageIDs = value;
            }
            get
            {
                return this.colLanguageIDs;
            }
        }

        public ArrayList ColSubpictureIDs
        {
            set
            {
                this.colSubpictureIDs = value;
            }
            get
            {
                return this.colSubpictureIDs;
            }
        }


        // Declare the event 
        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event 
        protected void OnPropertyChanged(string info)
        {
            // The null test skips raising when no handler is attached. The info string is passed
            // through unchanged and must match the property name exactly for a binding to react.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    /// <summary>
    /// Adds no members to ObservableCollection&lt;VideoDVDListItem&gt;, so its behaviour is that
    /// base class's: Add, Remove and Clear raise CollectionChanged for bound lists.
    /// </summary>
    public class VideoDVDList : ObservableCollection<VideoDVDListItem>
    {
        public VideoDVDList()
        {

        }


    }
}
