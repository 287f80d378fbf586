/*
 * Wraps a COM media converter that turns audio files, audio CD tracks and DVD titles into audio
 * files. Callers queue jobs with AddAudioFile or AddAudioDVD, start them with Run and may end them
 * with Abort. The converter's events either set the error flag or are forwarded to the
 * ctrlConvertAudio control passed to the last Add call, so an Add call must come before any
 * progress or stop event. queuedOutputFiles and bJobRefused carry state from the Add calls to the
 * next Run, which consumes and resets both.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

#endregion

namespace aConverter
{
    public partial class AudioEncoder
    {
        /// <summary>
        /// Set by each Add call, and the last one wins; it receives all progress and stop notices.
        /// </summary>
        private ctrlConvertAudio ucConvertAudio;

        /// <summary>
        /// Stays null if creation fails in InitializeAudioEncoder.
        /// </summary>
        private HDX4MediaConverter2.CHDX4MediaConverterImpl oAudioEncoder;

        /// <summary>
        /// Callers read these flags after a run, and Run resets both.
        /// </summary>
        public bool bAbortConvert = false;
        public bool bErrorConvert = false;
        public string sCurrentInputFile;
        public int iCurrentConvertIndex;
        /// <summary>
        /// Output path of the most recently queued job; every progress report names this file,
        /// whichever job is running.
        /// </summary>
        private string sCurrentOutputFile;
        // Set when the converter refuses a job; Run reports it as an error.
        private bool bJobRefused;
        // Output files of the jobs queued since the last Run, not yet on disk.
        private List<string> queuedOutputFiles = new List<string>();

        /// <summary>
        /// With PreserveSig false, a failing HRESULT surfaces as an exception instead of a return
        /// code, and the result is marshalled as an interface object.
        /// </summary>
        [DllImport("ole32.dll",
            EntryPoint = "CoGetClassObject",
            ExactSpelling = true,
            CharSet = CharSet.Unicode,
            PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]

        private static extern Object CoGetClassObject(
            [In, MarshalAs(UnmanagedType.LPStruct)]Guid rclsid,
            CLSCTX dwClsContext,
            IntPtr pServerInfo,
            [In, MarshalAs(UnmanagedType.LPStruct)]Guid riid);

        /// <summary>
        /// The composite members are ORs of single bits: CLSCTX_INPROC is 0x1 | 0x2 = 0x3,
        /// CLSCTX_SERVER is 0x1 | 0x4 | 0x10 = 0x15, and CLSCTX_ALL adds 0x2 for 0x17.
        /// </summary>
        [Flags]
        private enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }

        /// <summary>
        /// COM calls these methods by vtable slot, so the declaration order must stay as it is; the
        /// first two come from IClassFactory and the last three add license handling.
        /// </summary>
        [ComImport]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            Object CreateInstance([In, MarshalAs(UnmanagedType.Interface)]Object unused, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            void LockServer(

                int fLock);

            IntPtr GetLicInfo();

            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)]int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            Object CreateInstanceLic(
                [In, MarshalAs(UnmanagedType.Interface)]Object pUnkOuter,
                [In, MarshalAs(UnmanagedType.Interface)]Object pUnkReserved,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                [In, MarshalAs(UnmanagedType.BStr)]string bstrKey);
        }
        
        public AudioEncoder()
        {
            InitializeAudioEncoder();
        }

        /// <summary>
        /// Creates the converter as BatchEncoder does; if that fails, oAudioEncoder stays null and
        /// the try blocks around AddJob, EncRun and EncStop catch the exceptions.
        /// </summary>
        private void InitializeAudioEncoder()
        {
            try
            {
                // The handlers are attached at creation, so every job queued later reports through
                // them.
                oAudioEncoder = new HDX4MediaConverter2.CHDX4MediaConverterImpl();
                oAudioEncoder.OnEncStart += OnAudioEncoderStart;
                oAudioEncoder.OnEncProgress += OnAudioEncoderProgress;
                oAudioEncoder.OnEncStop += OnAudioEncoderStop;
                oAudioEncoder.OnEncError += OnAudioEncoderError;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds one converter job from a file and queues it; nothing is encoded until Run. Null
        /// metadata arguments are skipped, while empty strings are still written as tags.
        /// </summary>
        public void AddAudioFile(ctrlConvertAudio ctrl, string inputfile, string filename, string outputpath, string fileextension, 
            string profilestring, string metatitle, string metaartist, string metaalbum, string metacomment)
        {
            this.ucConvertAudio = ctrl;
            // outputpath is joined without a separator, so it must end with a backslash. If
            // "song.mp3" exists, the loop tries "song 1.mp3", "song 2.mp3" and so on until a name
            // is free. Existence is checked when the job is queued, not when it runs, so the
            // outputs of jobs queued for the same run count as taken too.
            string sPath = outputpath + filename + "." + fileextension;
            FileInfo fiOutput = new FileInfo(sPath);

            int count = 0;
            while (fiOutput.Exists || queuedOutputFiles.Contains(sPath))
            {
                count++;
                sPath = outputpath + filename + " " + count + "." + fileextension;
                fiOutput = new FileInfo(sPath);
            }

            HDX4MediaConverter2.CHDX4MediaConverterJobImpl oAudioEncoderJob = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();
            oAudioEncoderJob.SetProfile(profilestring);

            FileInfo fiInput = new FileInfo(inputfile);
            string sInputExt = fiInput.Extension;

            // CD tracks are files with "cda" in the extension and "Track" before the number. For
            // "D:\Track05.cda" the two removals leave "05", which parses as 5 and is passed as
            // index 4, so the converter counts from zero. Text after the last "Track" that is not
            // a number throws FormatException, which nothing here catches.
            if (sInputExt.Contains("cda"))
            {
                string sTrackNo = inputfile;
                sTrackNo = sTrackNo.Remove(0, sTrackNo.LastIndexOf("Track") + 5);
                sTrackNo = sTrackNo.Remove(sTrackNo.LastIndexOf("."));
                int iTrack = Convert.ToInt32(sTrackNo, 10);
                
                // m4r outputs are limited to the span from 0.0 to 30.0; other formats pass -1.0 as
                // the stop.
                if (fileextension.Contains("m4r"))
                {
                    oAudioEncoderJob.CreateAudioCDJob(sPath, inputfile, iTrack-1, 0.0, 30.0);
                }
                else
                {
                    oAudioEncoderJob.CreateAudioCDJob(sPath, inputfile, iTrack-1, 0.0, -1.0);
                }
            }
            else
            {
                if (fileextension.Contains("m4r"))
                {
                    oAudioEncoderJob.CreateFileJob(sPath, inputfile, 0.0, 30.0);
                }
                else
                {
                    oAudioEncoderJob.CreateFileJob(sPath, inputfile, 0.0, -1.0);
                }
            }

            // Cleared first so the job carries only the tags passed to this call.
            oAudioEncoderJob.ClearMetaInfo();
            
            if (metatitle != null)
                oAudioEncoderJob.AddMetaInfo("title", metatitle);
            
            if (metaartist != null)
                oAudioEncoderJob.AddMetaInfo("artist", metaartist);
            
            if (metaalbum != null)
                oAudioEncoderJob.AddMetaInfo("album", metaalbum);
            
            if (metacomment != null)                
                oAudioEncoderJob.AddMetaInfo("comment", metacomment);
            
            oAudioEncoderJob.AddAudioStream(0, 0);
            this.sCurrentOutputFile = sPath;

            // If AddJob throws, the file is not queued and the next Run reports an error.
            try
            {
                oAudioEncoder.AddJob(oAudioEncoderJob);
                queuedOutputFiles.Add(sPath);
            }
            catch
            {
                this.bJobRefused = true;
            }
        }

        /// <summary>
        /// Follows the same naming and queueing rules as AddAudioFile, for one DVD title between a
        /// start and a stop time.
        /// </summary>
        public void AddAudioDVD(ctrlConvertAudio ctrl, string inputpath, int title, string outputpath, double start, double stop, int langIndex, 
            int subpicIndex, string filename, string fileextension, string profilestring, double cutstart, double cutstop)
        {
            this.ucConvertAudio = ctrl;

            string sPath = outputpath + filename + "." + fileextension;
            FileInfo fiOutput = new FileInfo(sPath);

            int count = 0;
            while (fiOutput.Exists || queuedOutputFiles.Contains(sPath))
            {
                count++;
                sPath = outputpath + filename + " " + count + "." + fileextension;
                fiOutput = new FileInfo(sPath);
            }

            HDX4MediaConverter2.CHDX4MediaConverterJobImpl oAudioEncoderJob = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();
            oAudioEncoderJob.SetProfile(profilestring);

            double newStart = start;
            double newStop = stop;


            // A cut range replaces start and stop only when cutstop is positive and after
            // cutstart. Example: start 0, stop 600, cut 60 to 200 gives 60 to 200; for m4r the
            // 140-second span exceeds 30, so the stop becomes 90.
            if (cutstop > 0.0 && cutstop - cutstart > 0.0)
            {
                newStart = cutstart;
                newStop = cutstop;
            }

            if (fileextension.Contains("m4r") && newStop - newStart > 30.0)
            {
                newStop = newStart + 30.0;
            }

            oAudioEncoderJob.CreateDVDJob(sPath, inputpath, title, newStart, newStop);



            // A negative index adds no audio stream; the same rule applies to subpictures below.
            if (langIndex >= 0)
            {
                oAudioEncoderJob.AddAudioStream(langIndex, 0);
            }

            if (subpicIndex >= 0)
            {
                oAudioEncoderJob.AddSubpictureStream(subpicIndex, 0);
            }
            this.sCurrentOutputFile = sPath;

            try
            {
                oAudioEncoder.AddJob(oAudioEncoderJob);
                queuedOutputFiles.Add(sPath);
            }
            catch
            {
                this.bJobRefused = true;
            }
        }

        /// <summary>
        /// Both flags are reset before each run. A job refused since the last run, or an exception
        /// from EncRun, sets bErrorConvert.
        /// </summary>
        public void Run()
        {
            this.bAbortConvert = false;
            this.bErrorConvert = this.bJobRefused;
            this.bJobRefused = false;
            // Names reserved for this run are released, so jobs queued afterwards are checked only
            // against files on disk.
            queuedOutputFiles.Clear();
            try
            {
                oAudioEncoder.EncRun();
            }
            catch
            {
                this.bErrorConvert = true;
            }
        }

        /// <summary>
        /// The flag is set before EncStop so it holds even when EncStop throws, for example when no
        /// converter was created.
        /// </summary>
        public void Abort()
        {
            this.bAbortConvert = true;
            try
            {
                oAudioEncoder.EncStop();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The code and description are not kept; only the flag records that an error occurred.
        /// </summary>
        public void OnAudioEncoderError(int hrCode, string strDescription)
        {
            this.bErrorConvert = true;
        }

        /// <summary>
        /// A job start is shown as progress 0.
        /// </summary>
        public void OnAudioEncoderStart()
        {
            OnAudioEncoderProgress(0);
        }

        // The converter reports from its own thread; the control is called on its Dispatcher.
        private void OnAudioEncoderProgress(int iProgressValue)
        {
            // iProgressValue is captured now, but sCurrentOutputFile is read only when the
            // Dispatcher runs the delegate, so a job queued in between changes the reported name.
            // BeginInvoke returns without waiting.
            ucConvertAudio.Dispatcher.BeginInvoke(new Action(delegate { ucConvertAudio.OnConvertProgress(iProgressValue, sCurrentOutputFile); }));
        }

        private void OnAudioEncoderStop()
        {
            // Posted the same way as progress, so the control's thread runs it after any progress
            // updates already queued.
            ucConvertAudio.Dispatcher.BeginInvoke(new Action(ucConvertAudio.OnConvertStop));
        }
    }
}
