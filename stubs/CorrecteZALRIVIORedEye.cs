// Stand-in for the eZALRIVIO red-eye SDK (ZALRIVIORsdkTools): finds the red-eye regions of a
// picture, pixels whose red stands far above their green and blue, joined to their neighbours,
// brings their red down to the level of the other two and writes the picture in its own format.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace ZALRIVIORsdkTools
{
    public static class CorrecteZALRIVIORedEye
    {
        /// <summary>
        /// Corrects sourcePath into targetPath and counts the regions corrected. A TIFF keeps the
        /// given TIFF compression. False when the source can't be read.
        /// </summary>
        public static bool processRedEyeCorrection(string sourcePath, string targetPath, out int noOfRedEyeCorrected, int compressionLevel)
        {
            noOfRedEyeCorrected = 0;
            MemoryStream source;
            Bitmap bitmap;
            try
            {
                source = new MemoryStream(File.ReadAllBytes(sourcePath));
                bitmap = new Bitmap(source);
            }
            catch (Exception)
            {
                return false;
            }

            using (source)
            using (bitmap)
            {
                Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                BitmapData bitmapData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                byte[] pixels = new byte[bitmapData.Stride * bitmap.Height];
                Marshal.Copy(bitmapData.Scan0, pixels, 0, pixels.Length);
                noOfRedEyeCorrected = CorrectRedRegions(pixels, bitmap.Width, bitmap.Height, bitmapData.Stride);
                Marshal.Copy(pixels, 0, bitmapData.Scan0, pixels.Length);
                bitmap.UnlockBits(bitmapData);

                ImageFormat format = bitmap.RawFormat;
                if (format.Guid == ImageFormat.Tiff.Guid)
                {
                    EncoderValue compression = compressionLevel == 3 ? EncoderValue.CompressionCCITT3
                        : compressionLevel == 4 ? EncoderValue.CompressionCCITT4
                        : compressionLevel == 5 ? EncoderValue.CompressionLZW
                        : EncoderValue.CompressionNone;
                    EncoderParameters encoderParams = new EncoderParameters(1);
                    encoderParams.Param[0] = new EncoderParameter(Encoder.Compression, (long)compression);
                    bitmap.Save(targetPath, Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Tiff.Guid), encoderParams);
                }
                else
                {
                    bitmap.Save(targetPath, format);
                }
            }
            return true;
        }

        /// <summary>
        /// Joins the red pixels of BGR rows into 4-connected regions, corrects each and returns
        /// how many there were.
        /// </summary>
        private static int CorrectRedRegions(byte[] pixels, int width, int height, int stride)
        {
            bool[] isRed = new bool[width * height];
            for (int i = 0; i < isRed.Length; i++)
            {
                int offset = (i / width) * stride + (i % width) * 3;
                int other = Math.Max(pixels[offset], pixels[offset + 1]);
                isRed[i] = pixels[offset + 2] > 100 && pixels[offset + 2] > 2 * other;
            }

            int regions = 0;
            Stack<int> pending = new Stack<int>();
            for (int start = 0; start < isRed.Length; start++)
            {
                if (!isRed[start])
                {
                    continue;
                }
                regions++;
                isRed[start] = false;
                pending.Push(start);
                while (pending.Count > 0)
                {
                    int i = pending.Pop();
                    int x = i % width, y = i / width;
                    int offset = y * stride + x * 3;
                    pixels[offset + 2] = (byte)((pixels[offset] + pixels[offset + 1]) / 2);

                    foreach (int next in new[] { x > 0 ? i - 1 : -1, x < width - 1 ? i + 1 : -1, i - width, i + width })
                    {
                        if (next >= 0 && next < isRed.Length && isRed[next])
                        {
                            isRed[next] = false;
                            pending.Push(next);
                        }
                    }
                }
            }
            return regions;
        }
    }
}
