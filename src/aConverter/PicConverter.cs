/*
 * Resizes one image file to a target width, height and format on a background thread and reports
 * to a ctrlConvertPhoto dialog. The constructor stores every setting. convertFile then picks a
 * target path that does not exist yet, wires a BackgroundWorker and starts it. The worker's DoWork
 * runs saveImageAs, which draws the source into a new bitmap of the requested size. Depending on
 * the flags, the source is stretched, letterboxed around the centre, or cropped around the centre.
 * The progress and completion handlers move onto the dialog's dispatcher thread before touching
 * it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace aConverter
{
	class PicConverter
	{
		string m_sTargetDirectory;
		string m_sTargetPath;
		int m_nWidth;
		int m_nHeight;
		System.Drawing.Imaging.ImageFormat m_format;
		string m_sFileExtension;
        string m_sSourcePath;
        int m_nPseudoProgress;
        private BackgroundWorker bgPicConverter;
        ctrlConvertPhoto m_convertDialog;
        bool m_bFill;
        bool m_bCut;
        bool m_bStretch;
        bool m_bKeepSize;
		public void convertFile()
		{
			System.IO.FileInfo fileSource = new FileInfo(m_sSourcePath);
            System.IO.FileInfo fileTarget = new FileInfo(m_sTargetPath);
            string directory = fileTarget.DirectoryName;

            // Takes the directory's final character, because a root such as C:\ already ends in a
            // backslash while other directories need one appended.
            string last_char = directory.Remove(0, directory.Length - 1);
            if (last_char != @"\")
                directory = directory + @"\";

            // Strips the extension from the name, so the target file name must contain a dot or
            // Remove receives -1 and throws.
            string file_name = fileTarget.Name.Remove(fileTarget.Name.LastIndexOf("."));
            string fullpath = directory + file_name + fileTarget.Extension;
            System.IO.FileInfo new_file = new FileInfo(fullpath);
            int nSuffix = 0;
            // Adds a space and a counter until the name is free, e.g. photo.jpg, then photo 1.jpg,
            // then photo 2.jpg.
            while (new_file.Exists)
            {
                nSuffix++;
                fullpath = directory + file_name + ' ' + nSuffix + fileTarget.Extension;
                new_file = new FileInfo(fullpath);
            }

            // The free path replaces the requested one, so the dialog updates and saveImageAs both
            // use it.
            m_sTargetPath = fullpath;
            bgPicConverter = new BackgroundWorker();
            bgPicConverter.DoWork += new DoWorkEventHandler(bgPicConverter_DoWork);
            bgPicConverter.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgPicConverter_RunWorkerCompleted);
            bgPicConverter.ProgressChanged += new ProgressChangedEventHandler(bgPicConverter_ProgressChanged);
            m_convertDialog.OnConvertProgress(m_nPseudoProgress, m_sTargetPath);
            bgPicConverter.RunWorkerAsync();
        }

        void bgPicConverter_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // On any thread other than the dialog's, CheckAccess is false, so the same call is
            // queued on the dialog's dispatcher with the same arguments; when it runs there, the
            // check passes.
            if (m_convertDialog.CheckAccess())
            {
                m_convertDialog.OnConvertProgress(e.ProgressPercentage, m_sTargetPath);
            }
            else
            {
                m_convertDialog.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ProgressChangedEventHandler(bgPicConverter_ProgressChanged), sender, e);
            }
        }

        /// <summary>
        /// The same dispatcher hop as the progress handler. It also runs when saveImageAs threw,
        /// because the worker still raises completion.
        /// </summary>
        void bgPicConverter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_convertDialog.CheckAccess())
            {
                m_convertDialog.OnConvertStop();
            }
            else
            {
                m_convertDialog.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new RunWorkerCompletedEventHandler(bgPicConverter_RunWorkerCompleted), sender, e);
            }
        }

        void bgPicConverter_DoWork(object sender, DoWorkEventArgs e)
        {
            saveImageAs();
        }

        private void saveImageAs()
        {
            // Disposed at the end, so the source file is not kept open.
            using (Image image = Image.FromFile(m_sSourcePath))
            {
                // Keep-size and stretch both draw the whole source into the full target rectangle
                // and ignore the aspect ratio.
                if (m_bKeepSize || m_bStretch)
                {
                    Bitmap newImg = new Bitmap(m_nWidth, m_nHeight);


                    using (Graphics gr = Graphics.FromImage(newImg))
                    {
                        gr.DrawImage(image, 0, 0, m_nWidth, m_nHeight);
                    }


                    newImg.Save(m_sTargetPath, m_format);
                    newImg.Dispose();
                }
                else
                {
                    double ratio_source = (double)image.Width / (double)image.Height;
                    double ratio_target = (double)m_nWidth / (double)m_nHeight;
                    // Above 1 the source is relatively wider than the target, below 1 it is
                    // relatively taller, and exactly 1 means the shapes match.
                    if (ratio_source / ratio_target > 1)
                    {//splash the higth 

                        Bitmap newImg = new Bitmap(m_nWidth, m_nHeight);

                        if (m_bFill)
                        {
                            // Fill letterboxes at full width with a reduced height centred
                            // vertically. For example, a 400x200 source (ratio 2) into 100x100
                            // (ratio 1) gives newHeight 50 and h 25, leaving 25-pixel bands above
                            // and below.
                            int newHeight = (int)(m_nHeight * (ratio_target / ratio_source));//h1*ratio_target/ratio_source= h2
                            int h = (m_nHeight - newHeight) / 2;
                            using (Graphics gr = Graphics.FromImage(newImg))
                            {
                                gr.DrawImage(image, 0, h, m_nWidth, newHeight);//h1-h2/2
                            }
                        }
                        else
                        {
                            // Without fill it crops: the image keeps full height and is drawn
                            // wider than the bitmap, shifted left by half the excess. For 400x200
                            // into 100x100, newWidth is 200 and w 50, so drawing starts at x -50
                            // and both sides are cut off equally.
                            int newWidth = (int)(m_nWidth * (ratio_source / ratio_target));
                            int w = (newWidth - m_nWidth) / 2;
                            using (Graphics gr = Graphics.FromImage(newImg))
                            {
                                gr.DrawImage(image, -w, 0, newWidth, m_nHeight);
                            }
                        }

                        newImg.Save(m_sTargetPath, m_format);
                        newImg.Dispose();
                    }
                    else if (ratio_source / ratio_target < 1)
                    {//splash width
                        Bitmap newImg = new Bitmap(m_nWidth, m_nHeight);

                        if (m_bFill)
                        {
                            // For a taller source, fill uses full height and a narrower width
                            // centred horizontally. For example, 200x400 into 100x100 gives
                            // newWidth 50 and w 25.
                            int newWidth = (int)(m_nWidth * (ratio_source / ratio_target));
                            int w = (m_nWidth - newWidth) / 2;
                            using (Graphics gr = Graphics.FromImage(newImg))
                            {
                                gr.DrawImage(image, w, 0, newWidth, m_nHeight);
                            }
                        }
                        else
                        {
                            // For a taller source without fill, it draws at full width and a
                            // larger height, shifted up by half the excess. For 200x400 into
                            // 100x100, newHeight is 200 and h 50, so top and bottom are cut
                            // equally.
                            int newHeight = (int)(m_nHeight * (ratio_target / ratio_source));
                            int h = (newHeight - m_nHeight) / 2;

                            using (Graphics gr = Graphics.FromImage(newImg))
                            {
                                gr.DrawImage(image, 0, -h, m_nWidth, newHeight);
                            }
                        }
                        newImg.Save(m_sTargetPath, m_format);
                        newImg.Dispose();
                    }
                    else//same width and height
                    {
                        // With matching ratios, drawing into the full rectangle keeps the
                        // proportions, so no offset is needed.
                        Bitmap newImg = new Bitmap(m_nWidth, m_nHeight);

                        using (Graphics gr = Graphics.FromImage(newImg))
                        {
                            gr.DrawImage(image, 0, 0, m_nWidth, m_nHeight);
                        }


                        newImg.Save(m_sTargetPath, m_format);
                        newImg.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The target directory is cut at the last backslash of sTargetPath, so that path needs one
        /// or Remove throws. The extension is everything after the last dot, or the whole path when
        /// there is no dot.
        /// </summary>
        public PicConverter(ctrlConvertPhoto convertDialog, string sSourcePath, string sTargetPath, int nWidth, int nHeight, System.Drawing.Imaging.ImageFormat format, int nPseudoProgress, bool bKeepSize, bool bFill, bool bCut, bool bStretch)
		{
            m_sSourcePath = sSourcePath;
			m_sTargetDirectory = sTargetPath.Remove(sTargetPath.LastIndexOf('\\'));
			m_sTargetPath = sTargetPath;
			m_nWidth = nWidth;
			m_nHeight = nHeight;
			m_format = format;
			m_sFileExtension = sTargetPath.Remove(0, sTargetPath.LastIndexOf('.') + 1);
            m_convertDialog = convertDialog;
            m_nPseudoProgress = nPseudoProgress;
            m_bKeepSize = bKeepSize;
            m_bFill = bFill;
            m_bCut = bCut;
            m_bStretch = bStretch;
		}
	}
}
