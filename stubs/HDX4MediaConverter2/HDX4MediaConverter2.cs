// Stand-in for the HDX4MediaConverter2 COM type library (the media conversion engine), shaped as
// its interop assembly. It is not an encoder: a run copies each job's source bytes to the job's
// output path (no transcoding) and reports start, progress and stop through the events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HDX4MediaConverter2
{
    [ComImport, Guid("16B3CEF0-80E9-4FE1-94BF-5CD415F9DB8B")]
    public interface IHDX4MediaConverterJob
    {
        void SetProfile(string profileXml);
        void CreateFileJob(string outFile, string inFile, double start, double stop);
        void CreateDVDJob(string outFile, string dvdPath, int title, double start, double stop);
        void CreateAudioCDJob(string outFile, string cdaFile, int track, double start, double stop);
        void AddVideoStream(int index, int flags);
        void AddAudioStream(int index, int flags);
        void AddSubpictureStream(int index, int flags);
        void ClearMetaInfo();
        void AddMetaInfo(string key, string value);
    }

    [ComImport, Guid("274E32EE-77D6-4809-B01F-09B9115BE7DF")]
    public interface IHDX4MediaConverter
    {
        void AddJob(IHDX4MediaConverterJob job);
        void EncRun();
        void EncStop();
        void Uninitialize();
    }

    public delegate void _IHDX4MediaConverterEvents_OnEncStartEventHandler();
    public delegate void _IHDX4MediaConverterEvents_OnEncProgressEventHandler(int percent);
    public delegate void _IHDX4MediaConverterEvents_OnEncStopEventHandler();
    public delegate void _IHDX4MediaConverterEvents_OnEncErrorEventHandler(int hrCode, string description);

    [ComVisible(false)]
    public interface _IHDX4MediaConverterEvents_Event
    {
        event _IHDX4MediaConverterEvents_OnEncStartEventHandler OnEncStart;
        event _IHDX4MediaConverterEvents_OnEncProgressEventHandler OnEncProgress;
        event _IHDX4MediaConverterEvents_OnEncStopEventHandler OnEncStop;
        event _IHDX4MediaConverterEvents_OnEncErrorEventHandler OnEncError;
    }

    [ComImport, Guid("274E32EE-77D6-4809-B01F-09B9115BE7DF"), CoClass(typeof(CHDX4MediaConverterImplClass))]
    public interface CHDX4MediaConverterImpl : IHDX4MediaConverter, _IHDX4MediaConverterEvents_Event
    {
    }

    [ComImport, Guid("16B3CEF0-80E9-4FE1-94BF-5CD415F9DB8B"), CoClass(typeof(CHDX4MediaConverterJobImplClass))]
    public interface CHDX4MediaConverterJobImpl : IHDX4MediaConverterJob
    {
    }

    /// <summary>
    /// Keeps what the job was given; only the source and output paths are used by the run.
    /// </summary>
    [Guid("391257C4-C142-4778-B8EA-BC2ECE74C39D"), ClassInterface(ClassInterfaceType.None)]
    public class CHDX4MediaConverterJobImplClass : CHDX4MediaConverterJobImpl
    {
        internal string sProfile, sOutFile, sSource;
        internal int iTitle;
        internal double dStart, dStop;
        internal List<int[]> streams = new List<int[]>();
        internal Dictionary<string, string> metaInfo = new Dictionary<string, string>();

        public virtual void SetProfile(string profileXml) { sProfile = profileXml; }
        public virtual void CreateFileJob(string outFile, string inFile, double start, double stop) { Create(outFile, inFile, 0, start, stop); }
        public virtual void CreateDVDJob(string outFile, string dvdPath, int title, double start, double stop) { Create(outFile, dvdPath, title, start, stop); }
        public virtual void CreateAudioCDJob(string outFile, string cdaFile, int track, double start, double stop) { Create(outFile, cdaFile, track, start, stop); }
        private void Create(string outFile, string source, int title, double start, double stop)
        {
            sOutFile = outFile; sSource = source; iTitle = title; dStart = start; dStop = stop;
        }
        // Stream kinds: 0 video, 1 audio, 2 subpicture.
        public virtual void AddVideoStream(int index, int flags) { streams.Add(new int[] { 0, index, flags }); }
        public virtual void AddAudioStream(int index, int flags) { streams.Add(new int[] { 1, index, flags }); }
        public virtual void AddSubpictureStream(int index, int flags) { streams.Add(new int[] { 2, index, flags }); }
        public virtual void ClearMetaInfo() { metaInfo.Clear(); }
        public virtual void AddMetaInfo(string key, string value) { metaInfo[key] = value; }
    }

    /// <summary>
    /// EncRun works through the queued jobs on a worker thread, as the engine does; events come
    /// from that thread. Like a COM server, it ignores failures of its event sinks.
    /// </summary>
    [Guid("A8A78452-F526-4921-93FB-801D075646E7"), ClassInterface(ClassInterfaceType.None)]
    public class CHDX4MediaConverterImplClass : CHDX4MediaConverterImpl
    {
        public event _IHDX4MediaConverterEvents_OnEncStartEventHandler OnEncStart;
        public event _IHDX4MediaConverterEvents_OnEncProgressEventHandler OnEncProgress;
        public event _IHDX4MediaConverterEvents_OnEncStopEventHandler OnEncStop;
        public event _IHDX4MediaConverterEvents_OnEncErrorEventHandler OnEncError;

        private Queue<CHDX4MediaConverterJobImplClass> jobs = new Queue<CHDX4MediaConverterJobImplClass>();
        private bool bRunning, bStop;

        public virtual void AddJob(IHDX4MediaConverterJob job)
        {
            lock (jobs) jobs.Enqueue((CHDX4MediaConverterJobImplClass)job);
        }

        public virtual void EncRun()
        {
            lock (jobs)
            {
                if (bRunning) return;
                bRunning = true;
                bStop = false;
            }
            Thread worker = new Thread(Work);
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Drops the queued jobs; the job being converted stops and reports stop.
        /// </summary>
        public virtual void EncStop()
        {
            lock (jobs)
            {
                jobs.Clear();
                bStop = true;
            }
        }

        public virtual void Uninitialize()
        {
            EncStop();
        }

        private void Work()
        {
            while (true)
            {
                CHDX4MediaConverterJobImplClass job;
                lock (jobs)
                {
                    if (bStop || jobs.Count == 0) { bRunning = false; return; }
                    job = jobs.Dequeue();
                }
                Convert(job);
            }
        }

        /// <summary>
        /// The source (a file job's file, an audio CD track file, or the VIDEO_TS.IFO file that a
        /// DVD job names) is copied byte for byte, in 100 steps. A missing source is reported as an
        /// error.
        /// </summary>
        private void Convert(CHDX4MediaConverterJobImplClass job)
        {
            Raise(OnEncStart);
            try
            {
                if (!File.Exists(job.sSource))
                    throw new FileNotFoundException("Source not found: " + job.sSource, job.sSource);
                byte[] data = File.ReadAllBytes(job.sSource);
                using (FileStream output = new FileStream(job.sOutFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    for (int i = 1; i <= 100 && !bStop; i++)
                    {
                        int from = (int)((long)data.Length * (i - 1) / 100);
                        output.Write(data, from, (int)((long)data.Length * i / 100) - from);
                        output.Flush();
                        Raise(OnEncProgress, i);
                    }
                }
            }
            catch (Exception e)
            {
                Raise(OnEncError, e.HResult, e.Message);
            }
            Raise(OnEncStop);
        }

        // Each sink is called on its own, as a connection point does, and its failure is ignored.
        private static void Raise(Delegate sinks, params object[] args)
        {
            if (sinks == null) return;
            foreach (Delegate sink in sinks.GetInvocationList())
            {
                try
                {
                    sink.DynamicInvoke(args);
                }
                catch
                {
                }
            }
        }
    }
}
