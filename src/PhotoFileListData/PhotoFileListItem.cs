/*
 * Holds the bindable data for a photo list: PhotoFileListItem stores a photo's name, path, format,
 * size, resolution, dates, software, camera, selection, conversion and progress state, and
 * PhotoFileList is an observable list of these items. Most setters store the value and raise
 * PropertyChanged with the property's name; ExifLoaded and IsConverted only store it. Several
 * values exist in two forms that the class never links: byte count and size text, and width,
 * height and resolution text. Whoever fills an item sets both forms.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace PhotoFileListData
{
    public class PhotoFileListItem: INotifyPropertyChanged
    {
        private string filename;
        private string filelink;
        private string fileformat;
        /// <summary>
        /// Kept apart from the display string sfilesize; setting FileSizeInBytes does not change
        /// FileSize, or the other way round.
        /// </summary>
        private long fileSizeInBytes;
        private string sfilesize;
        /// <summary>
        /// A ready-made display string, separate from iwidth and iheight; changing nWidth or
        /// nHeight leaves this text as it was.
        /// </summary>
        private string fileresolution; // width x height
        private int iwidth;
        private int iheight;
        /// <summary>
        /// Dates are kept as text, exactly as they were set; they are not parsed or checked.
        /// </summary>
        private string fileDatePhotoMade;
        private string fileDateLastChanged;
        private string fileSoftware;
        private string fileCamera;
        /// <summary>
        /// Backs ExifLoaded, whose setter raises no change event.
        /// </summary>
        private bool bExifInfoLoaded;
        private bool isselected;
        private bool isconverted;
        private double progressvalue;

        public override string ToString()
        {
            // Null while FileName is unset.
            return filename;
        }


        public string FileName
        {
            get { return filename; }
            set
            {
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
        public string FileFormat
        {
            get { return fileformat; }
            set
            {
                fileformat = value;
                OnPropertyChanged("FileFormat");
            }
        }
        public string FileSize
        {
            get { return sfilesize; }
            set
            {
                sfilesize = value;
                OnPropertyChanged("FileSize");
            }
        }
        public long FileSizeInBytes
        {
            get { return fileSizeInBytes; }
            set
            {
                fileSizeInBytes = value;
                OnPropertyChanged("FileSizeInBytes");
            }
        }
        public string FileResolution
        {
            get { return fileresolution; }
            set
            {
                fileresolution = value;
                OnPropertyChanged("FileResolution");
            }
        }
        /// <summary>
        /// The event names "nWidth" and "nHeight" match these property names, which bindings need
        /// in order to refresh.
        /// </summary>
        public int nWidth
        {
            get { return iwidth; }
            set
            {
                iwidth = value;
                OnPropertyChanged("nWidth");
            }
        }
        public int nHeight
        {
            get { return iheight; }
            set
            {
                iheight = value;
                OnPropertyChanged("nHeight");
            }
        }
        public string FileCaptureDate
        {
            get { return fileDatePhotoMade; }
            set
            {
                fileDatePhotoMade = value;
                OnPropertyChanged("FileCaptureDate");
            }
        }

        public string FileDateLastChanged
        {
            get { return fileDateLastChanged; }
            set
            {
                fileDateLastChanged = value;
                OnPropertyChanged("FileDateLastChanged");
            }
        }
        public string FileSoftware
        {
            get { return fileSoftware; }
            set
            {
                fileSoftware = value;
                OnPropertyChanged("FileSoftware");
            }
        }
        public string FileCamera
        {
            get { return fileCamera; }
            set
            {
                fileCamera = value;
                OnPropertyChanged("FileCamera");
            }
        }
        /// <summary>
        /// Only stores the flag; no PropertyChanged is raised, so bound views are not refreshed by
        /// it.
        /// </summary>
        public bool ExifLoaded
        {
            get { return bExifInfoLoaded; }
            set
            {
                bExifInfoLoaded = value;
            }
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
        /// <summary>
        /// Like ExifLoaded, this setter stores the value without raising PropertyChanged.
        /// </summary>
        public bool IsConverted
        {
            get { return isconverted; }
            set
            {
                isconverted = value;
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

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the event to a local means the null check and the call use the same delegate,
        /// even if a handler is removed between them.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

    }


    /// <summary>
    /// Reports adds and removes through CollectionChanged; property changes of an item come only
    /// through that item's PropertyChanged.
    /// </summary>
    public class PhotoFileList : ObservableCollection<PhotoFileListItem>
    {
    }

}
