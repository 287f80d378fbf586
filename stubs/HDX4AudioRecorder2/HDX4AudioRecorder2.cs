// Stand-in for the HDX4AudioRecorder2 COM type library, which hands files to the iTunes library
// (iTunes is a host program), shaped as its interop assembly. It only records the files it got.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HDX4AudioRecorder2
{
    [ComImport, Guid("8E2F4A1C-3B7D-4C95-A6E0-1D9B5F7C2A43")]
    public interface IHDX4AudioRecorder2
    {
        void AddFile(string file);
    }

    [ComImport, Guid("8E2F4A1C-3B7D-4C95-A6E0-1D9B5F7C2A43"), CoClass(typeof(HDX4AudioRecorder2ImplClass))]
    public interface HDX4AudioRecorder2Impl : IHDX4AudioRecorder2
    {
    }

    [Guid("3C6A9D15-E2B4-47F8-9A1E-5B0D8C2F6E97"), ClassInterface(ClassInterfaceType.None)]
    public class HDX4AudioRecorder2ImplClass : HDX4AudioRecorder2Impl
    {
        public List<string> Files = new List<string>();

        public void AddFile(string file) { Files.Add(file); }
    }
}
