/*
 * Queues conversion jobs from files or DVD titles on one converter object, runs them as a batch,
 * and passes the converter's start, progress and stop events to the control from the most recent
 * Add call. Each Add method picks a free output name, builds a job with the profile and cut range,
 * and records whether the converter refused it. Run turns a refusal, or a failure to start, into
 * bErrorConvert. Abort sets bAbortConvert and asks the converter to stop. Events arrive on the
 * converter's own thread, so progress and stop are posted to the control's Dispatcher.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using HDX4MediaConverter2;
using HDX4AudioRecorder2;
using HDX4MediaPlayer2;
using System.Runtime.InteropServices;

namespace aConverter
{
	public class BatchEncoder
	{
        /// <summary>
        /// Overwritten by each Add call; the progress and stop handlers post to this control, so
        /// events reach whichever control queued the latest job.
        /// </summary>
        private ctrlConvertVideo ucConvertVideo;
        HDX4MediaConverter2.CHDX4MediaConverterImpl oBatchEncoder;
        public bool bAbortConvert;
        public bool bErrorConvert;
        public string sCurrentInputFile;
        public int iCurrentConvertIndex;
        string sCurrentOutputFile;
        // Set when the converter refuses a job; Run reports it as an error.
        bool bJobRefused;
        // Output files of the jobs queued since the last Run, not yet on disk.
        System.Collections.Generic.List<string> queuedOutputFiles = new System.Collections.Generic.List<string>();

        public BatchEncoder()
        {
            InitializeBatchEncoder();
        }
        /// <summary>
        /// outputpath is joined to the name directly, so it must already end with a directory
        /// separator. A cut applies only when cutstop is positive and after cutstart: for example,
        /// 10 and 25 convert from 10 to 25, while a cutstop of 0 converts the whole source, from
        /// 0.0 to -1.0.
        /// </summary>
        public void AddVideoFile(ctrlConvertVideo ctrl, string inputfile, string filename, string outputpath, string fileextension, string profilestring, double cutstart, double cutstop)
        {
            this.ucConvertVideo = ctrl;

            string outputfile = outputpath + filename + "." + fileextension;
            FileInfo fiOutput = new FileInfo(outputfile);
            int nFileNr = 0;
            // Counts up until a free name is found: "clip.mp4", then "clip 1.mp4", "clip 2.mp4"
            // and so on. Files on disk and the outputs of jobs queued for the same run are taken.
            while (fiOutput.Exists || queuedOutputFiles.Contains(outputfile))
            {
                nFileNr++;
                outputfile = outputpath + filename + " " + nFileNr + "." + fileextension;
                fiOutput = new FileInfo(outputfile);
            }

            HDX4MediaConverter2.CHDX4MediaConverterJobImpl job = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();
            job.SetProfile(profilestring);
            double dStart = 0.0;
            double dStop = -1.0; // stop == -1.0, mean stop at the end of the source file
            if (cutstop > 0.0 && (cutstop - cutstart) > 0.0)
            {
                dStart = cutstart; dStop = cutstop;
            }
            job.CreateFileJob(outputfile, inputfile, dStart, dStop);
            // Stream index 0 is taken for both video and audio; for files no stream choice is
            // offered.
            job.AddVideoStream(0, 0);
            job.AddAudioStream(0, 0);
            // Progress reports name this file, so after several Add calls they all show the last
            // queued output.
            this.sCurrentOutputFile = outputfile;
            // If AddJob throws, the job is dropped and the next Run reports an error.
            try
            {
                this.oBatchEncoder.AddJob(job);
                queuedOutputFiles.Add(outputfile);
            }
            catch
            {
                this.bJobRefused = true;
            }
        }
        /// <summary>
        /// Uses the same free-name search and cut rule as AddVideoFile. Without a valid cut, the
        /// given start and stop of the title are used as they are.
        /// </summary>
        public void AddVideoDVD(ctrlConvertVideo ctrl, string inputpath, int title, string outputpath, double start, double stop, int langIndex, int subpicIndex,  string filename, string fileextension, string profilestring, double cutstart, double cutstop)
        {
            this.ucConvertVideo = ctrl;

            string outputfile = outputpath + filename + "." + fileextension;
            FileInfo fiOutput = new FileInfo(outputfile);
            int nFileNr = 0;
            while (fiOutput.Exists || queuedOutputFiles.Contains(outputfile))
            {
                nFileNr++;
                outputfile = outputpath + filename + " " + nFileNr + "." + fileextension;
                fiOutput = new FileInfo(outputfile);
            }

            HDX4MediaConverter2.CHDX4MediaConverterJobImpl job = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();
            job.SetProfile(profilestring);
            double dStart = start;
            double dStop = stop;
            if (cutstop > 0.0 && (cutstop - cutstart) > 0.0)
            {
                dStart = cutstart; dStop = cutstop;
            }
            job.CreateDVDJob(outputfile, inputpath, title, dStart, dStop);
            job.AddVideoStream(0, 0);
            // A negative language or subpicture index leaves that stream out of the job.
            if (langIndex >= 0)
                job.AddAudioStream(langIndex, 0);
            if(subpicIndex >= 0)
                job.AddSubpictureStream(subpicIndex, 0);
            this.sCurrentOutputFile = outputfile;
            try
            {
                this.oBatchEncoder.AddJob(job);
                queuedOutputFiles.Add(outputfile);
            }
            catch
            {
                this.bJobRefused = true;
            }
        }
        public void Run()
        {
            // Both flags are cleared at the start of every run; Abort sets bAbortConvert again. A
            // job refused since the last run, or a run that cannot start, is an error.
            this.bAbortConvert = false;
            this.bErrorConvert = this.bJobRefused;
            this.bJobRefused = false;
            // Queued outputs now belong to the converter, so later name checks rely on the disk
            // alone.
            queuedOutputFiles.Clear();

            try
            {
                this.oBatchEncoder.EncRun();
            }
            catch
            {
                this.bErrorConvert = true;
            }
        }
        /// <summary>
        /// The flag is set before the stop request, so code that reads it during the stop already
        /// sees it. Failures of EncStop, including a missing converter, are ignored.
        /// </summary>
        public void Abort()
        {
            this.bAbortConvert = true;
            try
            {
                this.oBatchEncoder.EncStop();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Only the flag is kept; the error code and its description are dropped.
        /// </summary>
        public void OnBatchEncoderError(int hrCode, string strDescription)
        {
            this.bErrorConvert = true;
        }

        /// <summary>
        /// Reports progress 0 so that the control starts each run from an empty bar.
        /// </summary>
        public void OnBatchEncoderStart()
        {
            OnBatchEncoderProgress(0);
         }

        // The converter reports from its own thread; the control is called on its Dispatcher.
        void OnBatchEncoderProgress(int iProgressValue)
        {
            // sCurrentOutputFile is read when the delegate runs on the UI thread, not when it is
            // posted; iProgressValue is captured at posting time.
            ucConvertVideo.Dispatcher.BeginInvoke(new Action<Action>(InvokeMethod), new Action(delegate { ucConvertVideo.OnConvertProgress(iProgressValue, sCurrentOutputFile); }));
        }

        void OnBatchEncoderStop()
        {
            ucConvertVideo.Dispatcher.BeginInvoke(new Action<Action>(InvokeMethod), new Action(ucConvertVideo.OnConvertStop));
        }

        void InvokeMethod(Action method)
        {
            method();
        }
        void InvokeInitializeBatchEncoder()
        {
            // If both attempts fail, oBatchEncoder stays null. The try blocks around AddJob,
            // EncRun and EncStop then catch the resulting exceptions.
            try
            {
                oBatchEncoder = new HDX4MediaConverter2.CHDX4MediaConverterImpl();
                oBatchEncoder.OnEncStart += OnBatchEncoderStart;
                oBatchEncoder.OnEncProgress += OnBatchEncoderProgress;
                oBatchEncoder.OnEncStop += OnBatchEncoderStop;
                oBatchEncoder.OnEncError += OnBatchEncoderError;
            }
            catch (Exception)
            {
                try
                {
                    if (oBatchEncoder != null)
                        oBatchEncoder.Uninitialize();
                    oBatchEncoder = null;
                    oBatchEncoder = new HDX4MediaConverter2.CHDX4MediaConverterImpl();
                }
                catch { }
            }

        }
        void InitializeBatchEncoder()
        {
            this.InvokeInitializeBatchEncoder();
        }

        #region unmanaged
        /// <summary>
        /// Flags for the COM execution context; the last three values combine the bits above them.
        /// </summary>
        [Flags]
        enum CLSCTX : uint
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
        /// With PreserveSig false, a failing HRESULT is thrown as an exception and the interface
        /// pointer comes back as the return value.
        /// </summary>
        [DllImport("ole32", CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        static extern object CoGetClassObject(
            [In,
            MarshalAs(UnmanagedType.LPStruct)]
            Guid rclsid,
            CLSCTX dwClsContext,
            IntPtr pServerInfo,
            [In, MarshalAs(UnmanagedType.LPStruct)]
            Guid riid);

        /// <summary>
        /// Because it is declared as IUnknown-based, the methods must stay in this order to match
        /// the COM vtable of IClassFactory2.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance(
                [In, MarshalAs(UnmanagedType.Interface)]
                object unused,
                [In, MarshalAs(UnmanagedType.LPStruct)]
                Guid iid);
            void LockServer(int fLock);
            IntPtr GetLicInfo();
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey(
                [In, MarshalAs(UnmanagedType.U4)]
                int reserved);
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic(
                [In, MarshalAs(UnmanagedType.Interface)]
                object pUnkOuter,
                [In, MarshalAs(UnmanagedType.Interface)]
                object pUnkReserved,
                [In, MarshalAs(UnmanagedType.LPStruct)]
                Guid iid,
                [In, MarshalAs(UnmanagedType.BStr)]
                string bstrKey);
        }
        #endregion

	}
}
