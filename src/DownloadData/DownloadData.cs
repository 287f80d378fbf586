/*
 * Holds the bindable data for a list of downloadable videos: FlashVideo stores a name, link, input
 * URL, extension, selection, download state, progress and status text, and FlashVideoData is an
 * observable list of them. Every setter except IsDownloaded stores its value and then raises
 * PropertyChanged with the property's name, so bound views refresh themselves. The collection
 * reports its own adds and removes, and each item reports changes to its own properties.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace DownloadData
{
    public class FlashVideo : INotifyPropertyChanged
    {
        private string filename;
        private string filelink;
        private string m_sFileExtension;
        private string inputurl;
        private bool isselected;
        private bool isdownloaded;
        private double progressvalue;
        private string status;


        public FlashVideo()
        {
        }
        /// <summary>
        /// Sets only the name and link; every other field keeps its default (null, false or 0.0)
        /// until its property is set.
        /// </summary>
        public FlashVideo(string name, string url)
        {
            filename = name;  filelink = url;
        }
        public override string ToString()
        {
            // Null after the parameterless constructor until FileName is set.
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

        public string InputUrl
        {
            get { return inputurl; }
            set
            {
                inputurl = value;
                OnPropertyChanged("InputUrl");
            }
        }

        public string FileExtension
        {
            get { return m_sFileExtension; }
            set
            {
                m_sFileExtension = value;
                OnPropertyChanged("FileExtension");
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
        /// This setter raises no PropertyChanged, so a bound view is not told when the value
        /// changes.
        /// </summary>
        public bool IsDownloaded
        {
            get { return isdownloaded; }
            set
            {
                isdownloaded = value;
            }
        }

        /// <summary>
        /// Stored as given with no range check; the scale is whatever the caller uses.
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
        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The string must match the property name exactly, because WPF bindings look up the
        /// property by this name. Copying the event to a local first means the null check and the
        /// call use the same delegate, even if a handler is removed in between.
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
    /// ObservableCollection raises CollectionChanged for adds, removes and moves, but not when a
    /// property of an item changes; those changes arrive through each item's own PropertyChanged.
    /// </summary>
    public class FlashVideoData : ObservableCollection<FlashVideo>
    {
    }
}
