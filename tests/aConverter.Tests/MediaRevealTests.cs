/*
 * Checks MediaReveal against files built byte by byte in a new temporary folder. These are a
 * tagged WAV for AnalyzeFile, a file with no media, a two-title DVD layout for ReadVideoDVD, and a
 * pair of VOB packs for IsCSS. Put writes the listed values as single bytes at an offset, which
 * keeps each structure's layout next to its numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace aConverter.Tests
{
    public class MediaRevealTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "MediaReveal" + Guid.NewGuid().ToString("N"));

        public MediaRevealTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        static void Put(byte[] b, int o, params int[] bytes)
        {
            // Each int is cast to byte, so a value above 255 would keep only its low byte; the
            // values here stay within 0..255.
            for (int i = 0; i < bytes.Length; i++) b[o + i] = (byte)bytes[i];
        }

        [Fact]
        public void AnalyzeFileReadsDurationFormatAndTags()
        {
            // 2 s of 8 kHz mono 8-bit PCM, tagged through TagLib.
            string wav = Path.Combine(dir, "tone.wav");
            // The file is 44 header bytes followed by 16000 data bytes. At 8000 one-byte samples
            // per second that is 2 s, and 8000 × 8 bits gives 64 kbps.
            byte[] b = new byte[44 + 16000];
            Put(b, 0, 'R', 'I', 'F', 'F', 0xA4, 0x3E, 0, 0, 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ', 16, 0, 0, 0,
                1, 0, 1, 0, 0x40, 0x1F, 0, 0, 0x40, 0x1F, 0, 0, 1, 0, 8, 0, 'd', 'a', 't', 'a', 0x80, 0x3E, 0, 0);
            File.WriteAllBytes(wav, b);
            // TagLib saves an ID3v2 tag into the file, and AnalyzeFile must read it back.
            using (TagLib.File f = TagLib.File.Create(wav))
            {
                TagLib.Tag tag = f.GetTag(TagLib.TagTypes.Id3v2, true);
                tag.Title = "Tone";
                tag.Performers = new[] { "Artist" };
                tag.Album = "Album";
                tag.Comment = "Comment";
                f.Save();
            }

            MediaReveal media = new MediaReveal();
            media.AnalyzeFile(wav);

            Assert.Equal("00:00:02", media.sFileDuration);
            Assert.Equal("8000 Hz", media.sSamplerate);
            Assert.Equal("1", media.sChannels);
            Assert.Equal("64 kbps", media.sFileBitrate);
            // A file with audio alone gives an empty screen size, not null.
            Assert.Equal("", media.sScreenSize);
            Assert.Equal(new[] { "Tone", "Artist", "Album", "Comment" }, new[] { media.sMetaTitle, media.sMetaArtist, media.sMetaAlbum, media.sMetaComment });
        }

        [Fact]
        public void AnalyzeFileLeavesAnUnreadableFileEmpty()
        {
            string file = Path.Combine(dir, "clip.flv");
            File.WriteAllText(file, "no media");
            MediaReveal media = new MediaReveal();
            media.AnalyzeFile(file);
            // The two kinds of field differ here: the duration becomes an empty string while the
            // title stays null.
            Assert.Equal("", media.sFileDuration);
            Assert.Null(media.sMetaTitle);
        }

        [Fact]
        public void ReadVideoDVDGivesTitlesChaptersAndStreams()
        {
            // VIDEO_TS.IFO: TT_SRPT in sector 1 with two titles, both in title set 1.
            byte[] vmg = new byte[4096];
            Put(vmg, 0xC4, 0, 0, 0, 1);
            // Offsets 2048 and 4096 are the starts of sectors 1 and 2, at 2048 bytes each, as the
            // comments number them.
            Put(vmg, 2048, 0, 2);
            Put(vmg, 2048 + 8 + 6, 1, 1);
            Put(vmg, 2048 + 20 + 6, 1, 2);
            File.WriteAllBytes(Path.Combine(dir, "VIDEO_TS.IFO"), vmg);

            // VTS_01_0.IFO: PAL 720 wide, audio "en", subpicture "de"; VTS_PTT_SRPT in sector 1,
            // VTS_PGCITI in sector 2. Title 1 = PGC 1 with chapters 1 and 2, title 2 = PGC 2.
            byte[] vts = new byte[8192];
            Put(vts, 0xC8, 0, 0, 0, 1, 0, 0, 0, 2);
            Put(vts, 0x200, 0x50, 0, 0, 1, 0x04, 0, 'e', 'n');
            Put(vts, 0x254, 0, 1, 0x01, 0, 'd', 'e');
            Put(vts, 2048, 0, 2, 0, 0, 0, 0, 0, 27, 0, 0, 0, 16, 0, 0, 0, 24, 0, 1, 0, 1, 0, 1, 0, 2, 0, 2, 0, 1);
            Put(vts, 4096 + 8, 0x81, 0, 0, 0, 0, 0, 0, 0x20, 0x82, 0, 0, 0, 0, 0, 2, 0);
            // PGC 1: 2 programs starting at cells 1 and 2; cells 2 and 3 are an angle block.
            int pgc = 4096 + 0x20;
            Put(vts, pgc + 2, 2, 4);
            Put(vts, pgc + 0xE6, 0, 0xF0, 1, 0);
            Put(vts, pgc + 0xF0, 1, 2);
            Put(vts, pgc + 0x100 + 4, 0x00, 0x00, 0x10, 0x40);
            Put(vts, pgc + 0x118, 0x50, 0, 0, 0, 0x00, 0x01, 0x00, 0x40);
            Put(vts, pgc + 0x130, 0xD0, 0, 0, 0, 0x00, 0x01, 0x00, 0x40);
            Put(vts, pgc + 0x148 + 4, 0x00, 0x00, 0x30, 0x52);
            pgc = 4096 + 0x200;
            Put(vts, pgc + 2, 1, 1);
            Put(vts, pgc + 0xE6, 0, 0xF0, 1, 0);
            Put(vts, pgc + 0xF0, 1);
            Put(vts, pgc + 0x100 + 4, 0x01, 0x02, 0x03, 0x40);
            File.WriteAllBytes(Path.Combine(dir, "VTS_01_0.IFO"), vts);

            // ReadVideoDVD receives only the VIDEO_TS.IFO path and must find VTS_01_0.IFO beside
            // it in the same folder.
            List<DVDTitleInfo> titles = new MediaReveal().ReadVideoDVD(Path.Combine(dir, "VIDEO_TS.IFO"));

            Assert.Equal(2, titles.Count);
            // Title 1 has the two chapters of PGC 1, and its duration is their sum: 100000000 +
            // 904800000 = 1004800000.
            Assert.Equal(new long[] { 100000000, 904800000 }, titles[0].lChapterDurations);
            Assert.Equal(1004800000, titles[0].lDuration);
            Assert.Equal(new long[] { 37230000000 }, titles[1].lChapterDurations);
            Assert.Equal(2, titles[1].iTitle);
            Assert.Equal("720 x 576", titles[0].sScreenSize);
            Assert.Equal("25", titles[0].sFramerate);
            Assert.Equal(new object[] { "en" }, titles[0].ColLanguages.ToArray());
            Assert.Equal(new object[] { 0 }, titles[0].ColLanguageIDs.ToArray());
            // The subpicture list begins with a "-" entry paired with ID -1, ahead of the "de"
            // stream with ID 0; the audio list has no such entry.
            Assert.Equal(new object[] { "-", "de" }, titles[0].ColSubpictures.ToArray());
            Assert.Equal(new object[] { -1, 0 }, titles[0].ColSubpictureIDs.ToArray());
        }

        [Fact]
        public void IsCSSTellsAScrambledVobFromAClearOne()
        {
            // A navigation pack (system header, whose bytes are no PES flags) and a video pack.
            byte[] vob = new byte[4096];
            Put(vob, 0, 0, 0, 1, 0xBA);
            Put(vob, 13, 0xF8, 0, 0, 1, 0xBB, 0, 0, 0xFF);
            Put(vob, 2048, 0, 0, 1, 0xBA);
            Put(vob, 2048 + 13, 0xF8, 0, 0, 1, 0xE0, 0x07, 0xEC, 0x81);
            string vobPath = Path.Combine(dir, "VTS_01_1.VOB");
            string ifoPath = Path.Combine(dir, "VIDEO_TS.IFO");
            File.WriteAllBytes(vobPath, vob);
            // IsCSS receives the path of an IFO that is never written. The only file in the folder
            // is VTS_01_1.VOB, so the answer must come from it.
            Assert.False(new MediaReveal().IsCSS(ifoPath));

            // Overwrites the last byte that was written at 2048 + 13 in the video pack, which is
            // the only change between the two calls.
            vob[2048 + 20] = 0xA1;
            File.WriteAllBytes(vobPath, vob);
            Assert.True(new MediaReveal().IsCSS(ifoPath));
        }
    }
}
