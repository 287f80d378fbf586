// Replacement for the LibPPImageProcessor COM type library (image processing), shaped as its
// interop assembly: an image that loads from and saves to a file in its format, and a natural
// enhancer that stretches the colour channels to the full range, scaled by its strength.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace LibPPImageProcessor
{
    public enum EVPLImageFileFormat
    {
        VPLIFF_BMP = 0,
        VPLIFF_JPEG = 1,
        VPLIFF_GIF = 2,
        VPLIFF_PNG = 3,
        VPLIFF_TIFF = 4
    }

    [ComImport, Guid("261940F9-397E-471A-9DE5-49A0A6D590A1")]
    public interface IPPImage
    {
        void LoadFromFile(string path, out EVPLImageFileFormat format);
        void SaveToFile(string path, EVPLImageFileFormat format, uint quality);
    }

    [ComImport, Guid("BBBD837C-9CAE-488B-B099-221B3925A866")]
    public interface IPPImageNaturalEnhancer
    {
        void SetParams(uint strength, uint flags, uint reserved1, uint reserved2, uint reserved3, uint reserved4);
        void Process(IPPImage image);
    }

    [ComImport, Guid("76673AA8-77B9-4EE7-A70F-D18072F431D9")]
    public interface IPPImageProcessor
    {
        void CreateFilter(Guid filterIid, out IntPtr pUnk);
        void CreateImage(out IPPImage image);
    }

    [ComImport, Guid("76673AA8-77B9-4EE7-A70F-D18072F431D9"), CoClass(typeof(CPPImageProcessorClass))]
    public interface CPPImageProcessor : IPPImageProcessor
    {
    }

    [Guid("8835C709-FBF1-47C2-9DB8-547A907F25F1"), ClassInterface(ClassInterfaceType.None)]
    public class CPPImageProcessorClass : CPPImageProcessor
    {
        /// <summary>
        /// The only filter is the natural enhancer; pUnk is its IUnknown pointer.
        /// </summary>
        public virtual void CreateFilter(Guid filterIid, out IntPtr pUnk)
        {
            if (filterIid != typeof(IPPImageNaturalEnhancer).GUID)
                throw new COMException("No such filter", unchecked((int)0x80004002));
            pUnk = Marshal.GetIUnknownForObject(new CPPImageNaturalEnhancerClass());
        }

        public virtual void CreateImage(out IPPImage image)
        {
            image = new CPPImageClass();
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    public class CPPImageClass : IPPImage
    {
        // Indexed by EVPLImageFileFormat.
        private static readonly ImageFormat[] formats = { ImageFormat.Bmp, ImageFormat.Jpeg, ImageFormat.Gif, ImageFormat.Png, ImageFormat.Tiff };
        internal Bitmap bitmap;

        public virtual void LoadFromFile(string path, out EVPLImageFileFormat format)
        {
            // The pixels are copied, so the file is not held open and can be saved over.
            using (Image image = Image.FromFile(path))
            {
                int index = Array.IndexOf(formats, image.RawFormat);
                if (index < 0)
                    throw new NotSupportedException("Unsupported image format: " + path);
                format = (EVPLImageFileFormat)index;
                bitmap = new Bitmap(image);
            }
        }

        /// <summary>
        /// quality (0..100) applies to JPEG only.
        /// </summary>
        public virtual void SaveToFile(string path, EVPLImageFileFormat format, uint quality)
        {
            if (format != EVPLImageFileFormat.VPLIFF_JPEG)
            {
                bitmap.Save(path, formats[(int)format]);
                return;
            }
            ImageCodecInfo codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
            bitmap.Save(path, codec, parameters);
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    public class CPPImageNaturalEnhancerClass : IPPImageNaturalEnhancer
    {
        private const uint AutoColor = 0x20;
        private uint strength, flags;

        public virtual void SetParams(uint strength, uint flags, uint reserved1, uint reserved2, uint reserved3, uint reserved4)
        {
            this.strength = strength;
            this.flags = flags;
        }

        /// <summary>
        /// Stretches the used range of each colour to 0..255 and moves every value that way by
        /// strength percent. With AutoColor each channel gets its own range (this also balances
        /// a colour cast); without it all three share one range, so only the contrast changes.
        /// </summary>
        public virtual void Process(IPPImage image)
        {
            Bitmap bitmap = ((CPPImageClass)image).bitmap;
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            byte[] pixels = new byte[data.Stride * data.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);

            int[] low = { 255, 255, 255 }, high = { 0, 0, 0 };
            for (int i = 0; i < pixels.Length; i += 4)
                for (int c = 0; c < 3; c++)
                {
                    low[c] = Math.Min(low[c], pixels[i + c]);
                    high[c] = Math.Max(high[c], pixels[i + c]);
                }
            if ((flags & AutoColor) == 0)
            {
                int l = Math.Min(low[0], Math.Min(low[1], low[2])), h = Math.Max(high[0], Math.Max(high[1], high[2]));
                low = new int[] { l, l, l };
                high = new int[] { h, h, h };
            }
            for (int i = 0; i < pixels.Length; i += 4)
                for (int c = 0; c < 3; c++)
                    if (high[c] > low[c])
                    {
                        int v = pixels[i + c], stretched = (v - low[c]) * 255 / (high[c] - low[c]);
                        pixels[i + c] = (byte)(v + (stretched - v) * (int)strength / 100);
                    }

            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            bitmap.UnlockBits(data);
        }
    }
}
