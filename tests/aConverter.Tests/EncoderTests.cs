/*
 * Runs the video BatchEncoder and the AudioEncoder end to end in a new temporary folder. Jobs are
 * queued with AddVideoFile or AddAudioFile, Run starts them, and WaitForFile polls for outputs
 * written on another thread. The asserts expect each output to carry its source's bytes and to
 * take the next free name, such as "clip 1" when "clip" exists. They also check bErrorConvert for
 * a missing source and for a converter that was never made, and the FormatException for a CD track
 * name without a number.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace aConverter.Tests
{
    // The control is null: no WPF control can be built here, so every call to it fails, and the
    // converter goes on as a COM server does when its event sink fails.
    public class EncoderTests : IDisposable
    {
        /// <summary>
        /// Ends in a separator so file names can simply be appended; xUnit builds a new instance
        /// for each test, so each test gets its own folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "aConverterEncoderTests" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public EncoderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Deletes recursively, so any outputs a test leaves behind go with the folder.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void BatchEncoderConvertsToTheNextFreeName()
        {
            File.WriteAllBytes(dir + "source.avi", new byte[] { 1, 2, 3 });
            File.WriteAllBytes(dir + "clip.mp4", new byte[] { 9 });

            BatchEncoder encoder = new BatchEncoder();
            encoder.AddVideoFile(null, dir + "source.avi", "clip", dir, "mp4", "<profile/>", 0.0, 0.0);
            encoder.Run();

            // clip.mp4 already exists, so the source's three bytes must land in "clip 1.mp4" while
            // the old one-byte file stays as it was.
            Assert.Equal(new byte[] { 1, 2, 3 }, WaitForFile(dir + "clip 1.mp4", 3));
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(dir + "clip.mp4"));
        }

        [Fact]
        public void AudioEncoderConvertsAnAudioCdTrack()
        {
            File.WriteAllBytes(dir + "Track05.cda", new byte[] { 5, 6 });

            AudioEncoder encoder = new AudioEncoder();
            encoder.AddAudioFile(null, dir + "Track05.cda", "Track05", dir, "mp3", "<profile/>", "Title", "Artist", "Album", "Comment");
            encoder.Run();

            Assert.Equal(new byte[] { 5, 6 }, WaitForFile(dir + "Track05.mp3", 2));
        }

        [Fact]
        public void AudioEncoderRefusesATrackNameThatIsNotANumber()
        {
            File.WriteAllBytes(dir + "TrackAB.cda", new byte[] { 5, 6 });

            // The track name must parse as a number, and AddAudioFile throws before any Run.
            Assert.Throws<FormatException>(() => new AudioEncoder().AddAudioFile(null, dir + "TrackAB.cda", "TrackAB", dir, "mp3", "<profile/>", null, null, null, null));
        }

        // The converter's error event reaches each encoder, as the audio tab reads it.
        [Fact]
        public void EncodersFlagAMissingSourceAsAnError()
        {
            BatchEncoder video = new BatchEncoder();
            video.AddVideoFile(null, dir + "missing.avi", "clip", dir, "mp4", "<profile/>", 0.0, 0.0);
            video.Run();
            AudioEncoder audio = new AudioEncoder();
            audio.AddAudioFile(null, dir + "missing.wav", "song", dir, "mp3", "<profile/>", null, null, null, null);
            audio.Run();

            // Polls up to 500 times at 10 ms, about 5 s, until both flags are set, because the
            // errors arrive from the converter's thread.
            for (int i = 0; i < 500 && !(video.bErrorConvert && audio.bErrorConvert); i++)
                Thread.Sleep(10);
            Assert.True(video.bErrorConvert);
            Assert.True(audio.bErrorConvert);
            // No output file may be created for a source that does not exist.
            Assert.Empty(Directory.GetFiles(dir));
        }

        // A run the converter cannot start, here because it was never made, is an error.
        [Fact]
        public void EncodersFlagARunThatFails()
        {
            BatchEncoder video = new BatchEncoder();
            // Reflection clears the private converter field, so Run has nothing to start.
            typeof(BatchEncoder).GetField("oBatchEncoder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(video, null);
            video.Run();
            AudioEncoder audio = new AudioEncoder();
            typeof(AudioEncoder).GetField("oAudioEncoder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(audio, null);
            audio.Run();

            // The flags are checked right after Run with no wait, so they must be set before Run
            // returns.
            Assert.True(video.bErrorConvert);
            Assert.True(audio.bErrorConvert);
        }

        // Jobs queued before one run each get a free name, though none of them is on disk yet.
        [Fact]
        public void EncodersGiveJobsQueuedTogetherTheirOwnNames()
        {
            Directory.CreateDirectory(dir + "a");
            Directory.CreateDirectory(dir + "b");
            File.WriteAllBytes(dir + "a" + Path.DirectorySeparatorChar + "clip.avi", new byte[] { 1 });
            File.WriteAllBytes(dir + "b" + Path.DirectorySeparatorChar + "clip.avi", new byte[] { 2, 2 });

            BatchEncoder video = new BatchEncoder();
            video.AddVideoFile(null, dir + "a" + Path.DirectorySeparatorChar + "clip.avi", "clip", dir, "mp4", "<profile/>", 0.0, 0.0);
            video.AddVideoFile(null, dir + "b" + Path.DirectorySeparatorChar + "clip.avi", "clip", dir, "mp4", "<profile/>", 0.0, 0.0);
            video.Run();
            AudioEncoder audio = new AudioEncoder();
            audio.AddAudioFile(null, dir + "a" + Path.DirectorySeparatorChar + "clip.avi", "clip", dir, "mp3", "<profile/>", null, null, null, null);
            audio.AddAudioFile(null, dir + "b" + Path.DirectorySeparatorChar + "clip.avi", "clip", dir, "mp3", "<profile/>", null, null, null, null);
            audio.Run();

            // Both sources are named "clip" and share one output folder. Their lengths of one and
            // two bytes show which job got the plain name and which got "clip 1". The MP4 and MP3
            // names are counted separately.
            Assert.Equal(new byte[] { 1 }, WaitForFile(dir + "clip.mp4", 1));
            Assert.Equal(new byte[] { 2, 2 }, WaitForFile(dir + "clip 1.mp4", 2));
            Assert.Equal(new byte[] { 1 }, WaitForFile(dir + "clip.mp3", 1));
            Assert.Equal(new byte[] { 2, 2 }, WaitForFile(dir + "clip 1.mp3", 2));
        }

        // The converter writes on its own thread; the file is read once it is complete and closed.
        static byte[] WaitForFile(string path, long length)
        {
            for (int i = 0; i < 500; i++)
            {
                try
                {
                    // Comparing the length with the expected one keeps a partly written file from
                    // being read. FileInfo.Length throws FileNotFoundException, an IOException,
                    // while the file does not exist yet.
                    if (new FileInfo(path).Length == length)
                        return File.ReadAllBytes(path);
                }
                catch (IOException)
                {
                }
                Thread.Sleep(10);
            }
            // After about 5 s null is returned, so the caller's Assert.Equal fails.
            return null;
        }
    }
}
