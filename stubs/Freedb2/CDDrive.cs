// Stands in for the Freedb2 library's CD drive access: a disc is seen as Windows shows an audio CD,
// TrackNN.cda files in the drive's root, each holding its track's start sector and length.
using System;
using System.Collections.Generic;
using System.IO;

namespace Freedb2
{
    public class CDDrive
    {
        private string m_sRoot;
        // Start sector and length in sectors of each track, in track order.
        private SortedList<int, int[]> m_tracks = new SortedList<int, int[]>();

        // False when the drive holds no audio disc.
        public bool Open(char driveLetter)
        {
            m_sRoot = driveLetter + ":\\";
            return Directory.Exists(m_sRoot) && Directory.GetFiles(m_sRoot, "Track*.cda").Length > 0;
        }

        // Reads the table of contents: a .cda file is a RIFF "CDDA" file whose "fmt " chunk holds
        // the track number (offset 22, 16 bit), the start sector (28) and the length in sectors (32).
        public void Refresh()
        {
            m_tracks.Clear();
            foreach (string file in Directory.GetFiles(m_sRoot, "Track*.cda"))
            {
                byte[] data = File.ReadAllBytes(file);
                m_tracks[BitConverter.ToUInt16(data, 22)] = new int[] { BitConverter.ToInt32(data, 28), BitConverter.ToInt32(data, 32) };
            }
        }

        // "discid ntrks offset1 ... offsetN nsecs": offsets in frames (75 a second) from the disc's
        // start including its 150-frame lead-in, nsecs the length up to the lead-out.
        public string GetCDDBQuery()
        {
            string sOffsets = "";
            int n = 0;
            foreach (int[] track in m_tracks.Values)
            {
                sOffsets += " " + (track[0] + 150);
                for (int seconds = (track[0] + 150) / 75; seconds > 0; seconds /= 10)
                    n += seconds % 10;
            }
            int[] last = m_tracks.Values[m_tracks.Count - 1];
            int nLeadOut = (last[0] + last[1] + 150) / 75;
            int t = nLeadOut - (m_tracks.Values[0][0] + 150) / 75;
            uint discid = ((uint)(n % 0xff) << 24) | ((uint)t << 8) | (uint)m_tracks.Count;
            return discid.ToString("x8") + " " + m_tracks.Count + sOffsets + " " + nLeadOut;
        }
    }
}
