// Stand-in for the HDX4MediaPlayer2 COM type library (the video player, a renderer), shaped as its
// interop assembly. It plays nothing and draws nothing: it only keeps the player's state.
using System;
using System.Runtime.InteropServices;

namespace HDX4MediaPlayer2
{
    [ComImport, Guid("5A0C3E61-2F4B-4C8E-9D27-7B1E0A6F3C52")]
    public interface IHDX4MediaPlayer2
    {
        void SetVideoWindow(int hWnd);
        void Open(string file);
        void OpenDVD(string path, int title);
        void Play();
        void Pause();
        void Stop();
        void Close();
        void SelectAudioStream(int streamId);
        void SetPlayPosition(double seconds);
        void SetVolume(int level);
    }

    [ComImport, Guid("5A0C3E61-2F4B-4C8E-9D27-7B1E0A6F3C52"), CoClass(typeof(HDX4MediaPlayer2ImplClass))]
    public interface HDX4MediaPlayer2Impl : IHDX4MediaPlayer2
    {
    }

    public enum PlayerState { Closed, Stopped, Playing, Paused }

    [Guid("C4D8B2E7-6A19-4F3D-8E50-2B7A9C1D4E86"), ClassInterface(ClassInterfaceType.None)]
    public class HDX4MediaPlayer2ImplClass : HDX4MediaPlayer2Impl
    {
        public int VideoWindow { get; private set; }
        public string Source { get; private set; }
        public int Title { get; private set; }
        public int AudioStream { get; private set; }
        public double Position { get; private set; }
        public int Volume { get; private set; }
        public PlayerState State { get; private set; }

        public void SetVideoWindow(int hWnd) { VideoWindow = hWnd; }
        public void Open(string file) { Source = file; Title = 0; Position = 0; State = PlayerState.Stopped; }
        public void OpenDVD(string path, int title) { Open(path); Title = title; }
        public void Play() { State = PlayerState.Playing; }
        public void Pause() { State = PlayerState.Paused; }
        public void Stop() { Position = 0; State = PlayerState.Stopped; }
        public void Close() { Source = null; State = PlayerState.Closed; }
        public void SelectAudioStream(int streamId) { AudioStream = streamId; }
        public void SetPlayPosition(double seconds) { Position = seconds; }
        public void SetVolume(int level) { Volume = level; }
    }
}
