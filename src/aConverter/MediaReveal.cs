using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace aConverter
{
	/// <summary>
	/// One title of a DVD-Video disc as its IFO files describe it. Times are in 100 ns units. The
	/// stream lists hold a name and the stream number for each stream; ID -1 stands for none.
	/// </summary>
	public class DVDTitleInfo
	{
		public int iTitle;
		public long lDuration;
		public List<long> lChapterDurations = new List<long>();
		public String sScreenSize;
		public String sFramerate;
		public ArrayList ColLanguages = new ArrayList();
		public ArrayList ColLanguageIDs = new ArrayList();
		public ArrayList ColSubpictures = new ArrayList();
		public ArrayList ColSubpictureIDs = new ArrayList();
	}

	/// <summary>
	/// Media analyser. AnalyzeFile reads a file's properties and tags through TagLib; IsCSS and
	/// AnalyzeVideoDVD read a DVD-Video disc from its VOB and IFO files.
	/// </summary>
	public class MediaReveal
	{
		public String sFileDuration;
		public String sScreenSize;
		public String sFramerate;
		public String sFileBitrate;
		public String sSamplerate;
		public String sChannels;
		public String sMetaTitle;
		public String sMetaArtist;
		public String sMetaAlbum;
		public String sMetaComment;

		/// <summary>
		/// A file TagLib cannot read leaves every field empty and the tags null, as TagLib gives
		/// them for a file without tags. The frame rate is known for MPEG video only; the bitrate
		/// is the audio bitrate, or the whole file's for video files.
		/// </summary>
		public void AnalyzeFile(String file)
		{
			sFileDuration = sScreenSize = sFramerate = sFileBitrate = sSamplerate = sChannels = "";
			sMetaTitle = sMetaArtist = sMetaAlbum = sMetaComment = null;
			try
			{
				using (TagLib.File media = TagLib.File.Create(file))
				{
					TagLib.Properties p = media.Properties;
					sFileDuration = FormatTime(p.Duration.Ticks);
					int iBitrate = p.AudioBitrate;
					if (p.VideoWidth > 0)
					{
						sScreenSize = p.VideoWidth + " x " + p.VideoHeight;
						if (p.Duration.TotalSeconds > 0) iBitrate = (int)(new FileInfo(file).Length * 8 / p.Duration.TotalSeconds / 1000);
					}
					foreach (TagLib.ICodec codec in p.Codecs)
					{
						if (codec is TagLib.Mpeg.VideoHeader) sFramerate = ((TagLib.Mpeg.VideoHeader)codec).VideoFrameRate.ToString("0.##");
					}
					sFileBitrate = iBitrate + " kbps";
					sSamplerate = p.AudioSampleRate + " Hz";
					sChannels = p.AudioChannels.ToString();
					sMetaTitle = media.Tag.Title;
					sMetaArtist = media.Tag.FirstPerformer;
					sMetaAlbum = media.Tag.Album;
					sMetaComment = media.Tag.Comment;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Looks at the packs of the disc's first title VOB (VTS_01_1.VOB beside the IFO): a video,
		/// audio or private stream 1 PES packet with scrambling-control bits set means CSS.
		/// </summary>
		public bool IsCSS(String ifoPath)
		{
			String stdVob = Path.Combine(Path.GetDirectoryName(ifoPath), "VTS_01_1.VOB");
			if (!File.Exists(stdVob)) return false;
			byte[] pack = new byte[2048];
			using (FileStream fs = File.OpenRead(stdVob))
			{
				for (int counter = 0; counter < 1000 && fs.Read(pack, 0, 2048) == 2048; counter++)
				{
					// Pack header 00 00 01 BA, its stuffing, then the PES packet: start code, stream
					// id, length and the flags byte whose bits 5-4 are the scrambling control.
					int pes = 14 + (pack[13] & 7);
					int iStream = pack[pes + 3];
					if (pack[3] == 0xBA && (iStream == 0xBD || iStream >= 0xC0) && (pack[pes + 6] & 0x30) != 0) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Fills ctrl.listViewVideoDVD with a row per title followed by its chapter rows (collapsed;
		/// iNumberOfChapters 0, start and length inside the title). MetaTitle is the disc name.
		/// </summary>
		public void AnalyzeVideoDVD(ctrlConvertVideo ctrl, String ifoPath)
		{
			ObservableCollection<VideoDVDListData.VideoDVDListItem> items = ctrl.listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>;
			DirectoryInfo disc = new FileInfo(ifoPath).Directory.Parent;
			String sDiscName = (disc.Parent == null) ? new DriveInfo(disc.FullName).VolumeLabel : disc.Name;
			foreach (DVDTitleInfo ti in ReadVideoDVD(ifoPath))
			{
				String sTitle = "Title " + ti.iTitle;
				items.Add(NewDVDRow(ti, sTitle, sTitle, ifoPath, sDiscName, 0, 0, ti.lDuration, ti.lChapterDurations.Count));
				long lStart = 0;
				for (int counter = 0; counter < ti.lChapterDurations.Count; counter++)
				{
					VideoDVDListData.VideoDVDListItem vi = NewDVDRow(ti, sTitle + " - Chapter " + (counter + 1), sTitle, ifoPath, sDiscName, counter + 1, lStart, ti.lChapterDurations[counter], 0);
					vi.Visibility = Visibility.Collapsed;
					items.Add(vi);
					lStart += ti.lChapterDurations[counter];
				}
			}
		}

		private VideoDVDListData.VideoDVDListItem NewDVDRow(DVDTitleInfo ti, String sName, String sTitle, String ifoPath, String sDiscName, int iChapter, long lStart, long lDuration, int iChapters)
		{
			VideoDVDListData.VideoDVDListItem vi = new VideoDVDListData.VideoDVDListItem();
			vi.FileName = sName;
			vi.TitleNode = sTitle;
			vi.MetaTitle = sDiscName;
			vi.FileLink = ifoPath;
			vi.iTitle = ti.iTitle;
			vi.iChapter = iChapter;
			vi.iNumberOfChapters = iChapters;
			vi.lStartTime = lStart;
			vi.lDuration = lDuration;
			vi.FileDuration = FormatTime(lDuration);
			vi.FileScreensize = ti.sScreenSize;
			vi.FileFramerate = ti.sFramerate;
			vi.ColLanguages = ti.ColLanguages;
			vi.ColLanguageIDs = ti.ColLanguageIDs;
			vi.ColSubpictures = ti.ColSubpictures;
			vi.ColSubpictureIDs = ti.ColSubpictureIDs;
			return vi;
		}

		/// <summary>
		/// Reads the titles from VIDEO_TS.IFO (TT_SRPT) and, for each, its title set's
		/// VTS_xx_0.IFO: video and stream attributes, and the chapters (VTS_PTT_SRPT) with the
		/// length of their cells (VTS_PGCITI). Of an angle block only the first cell counts.
		/// </summary>
		public List<DVDTitleInfo> ReadVideoDVD(String ifoPath)
		{
			List<DVDTitleInfo> titles = new List<DVDTitleInfo>();
			byte[] vmg = File.ReadAllBytes(ifoPath);
			int tt = Read32(vmg, 0xC4) * 2048;
			for (int t = 0; t < Read16(vmg, tt); t++)
			{
				int iTitleSetTitle = vmg[tt + 8 + t * 12 + 7];
				byte[] vts = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(ifoPath), String.Format("VTS_{0:00}_0.IFO", vmg[tt + 8 + t * 12 + 6])));
				DVDTitleInfo ti = new DVDTitleInfo();
				ti.iTitle = t + 1;

				bool bPal = (vts[0x200] & 0x30) == 0x10;
				int iResolution = (vts[0x201] >> 3) & 3;
				ti.sScreenSize = new int[] { 720, 704, 352, 352 }[iResolution] + " x " + ((bPal ? 576 : 480) >> (iResolution == 3 ? 1 : 0));
				ti.sFramerate = bPal ? "25" : "29.97";

				for (int a = 0; a < Read16(vts, 0x202); a++)
				{
					ti.ColLanguages.Add(Language(vts, 0x204 + a * 8, "Audio " + (a + 1)));
					ti.ColLanguageIDs.Add(a);
				}
				if (ti.ColLanguageIDs.Count == 0) { ti.ColLanguages.Add("-"); ti.ColLanguageIDs.Add(-1); }
				ti.ColSubpictures.Add("-");
				ti.ColSubpictureIDs.Add(-1);
				for (int s = 0; s < Read16(vts, 0x254); s++)
				{
					ti.ColSubpictures.Add(Language(vts, 0x256 + s * 6, "Subpicture " + (s + 1)));
					ti.ColSubpictureIDs.Add(s);
				}

				// The title's chapter entries (PGC number, program number) run up to the next
				// title's table, or up to the end address after the last one.
				int ptt = Read32(vts, 0xC8) * 2048;
				int pgci = Read32(vts, 0xCC) * 2048;
				int iFirst = ptt + Read32(vts, ptt + 8 + (iTitleSetTitle - 1) * 4);
				int iEnd = ptt + (iTitleSetTitle < Read16(vts, ptt) ? Read32(vts, ptt + 8 + iTitleSetTitle * 4) : Read32(vts, ptt + 4) + 1);
				for (int ptr = iFirst; ptr < iEnd; ptr += 4)
				{
					int pgc = pgci + Read32(vts, pgci + 8 + (Read16(vts, ptr) - 1) * 8 + 4);
					int iProgram = Read16(vts, ptr + 2);
					int map = pgc + Read16(vts, pgc + 0xE6);
					int iCellFirst = vts[map + iProgram - 1];
					int iCellLast = (iProgram < vts[pgc + 2]) ? vts[map + iProgram] - 1 : vts[pgc + 3];
					long lChapter = 0;
					for (int c = iCellFirst; c <= iCellLast; c++)
					{
						int cell = pgc + Read16(vts, pgc + 0xE8) + (c - 1) * 24;
						if ((vts[cell] & 0xC0) < 0x80) lChapter += BcdTime(vts, cell + 4);
					}
					ti.lChapterDurations.Add(lChapter);
					ti.lDuration += lChapter;
				}
				titles.Add(ti);
			}
			return titles;
		}

		private static String Language(byte[] b, int o, String sNone)
		{
			return Char.IsLetter((char)b[o + 2]) ? "" + (char)b[o + 2] + (char)b[o + 3] : sNone;
		}

		private static int Read16(byte[] b, int o)
		{
			return (b[o] << 8) | b[o + 1];
		}

		private static int Read32(byte[] b, int o)
		{
			return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];
		}

		/// <summary>
		/// hh mm ss ff in BCD; the top two bits of the frame byte give the rate (1 = 25 fps,
		/// 3 = 29.97 fps).
		/// </summary>
		private static long BcdTime(byte[] b, int o)
		{
			long lSeconds = (Bcd(b[o]) * 60 + Bcd(b[o + 1])) * 60 + Bcd(b[o + 2]);
			double dFps = ((b[o + 3] >> 6) == 1) ? 25.0 : 29.97;
			return lSeconds * 10000000 + (long)(Bcd(b[o + 3] & 0x3F) * 10000000 / dFps);
		}

		private static int Bcd(int v)
		{
			return (v >> 4) * 10 + (v & 0x0F);
		}

		private static String FormatTime(long lTicks)
		{
			TimeSpan ts = TimeSpan.FromTicks(lTicks);
			return String.Format("{0:00}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
		}
	}
}
