using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;
using ZALRIVIO.CustomEntities;
namespace ZALRIVIO.Utilities
{
    /// <summary>
    /// Wraps one native red-eye session for its lifetime. For manual correction the calls must run
    /// in order: ZALRIVIOSetBitmap, then ZALRIVIODetectRedEyeAtPoint, then ZALRIVIOCorrectDetectedRedEye,
    /// because the last one writes back into the bitmap the first one loaded and saves it to the
    /// path it is given.
    /// </summary>
    public class Build77Correction : IDisposable
    {
        #region DLL Export

        //Creates Zalrivio Session using window handle and license key with customer id.
        [DllImport("CyranorZALRIVIO011.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ZALRIVIOCreateSession(IntPtr wind, String InID, UInt64 InKey);

        //Deletes Zalrivio Session using the session pointer.
        [DllImport("CyranorZALRIVIO011.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ZALRIVIODeleteSession(IntPtr theZALRIVIOPointer);

        //Sets bitmap to the session using bitmap pointer. Allows inplace editing as well. Session uses reference pointer.
        [DllImport("CyranorZALRIVIO011.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ZALRIVIOError ZALRIVIOSetBitmap(IntPtr theZALRIVIOPointer,
            int width,
            int height,
            IntPtr theBytesPointer,
            ZALRIVIOBitmatPixelFormat bitmatPixelFormat,
            ZALRIVIOBitmapRowOrder bitmapRowOrder,
            int InRowAlignment);

        //Detects red eye at point using Zalrivio Session.
        [DllImport("CyranorZALRIVIO011.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ZALRIVIOError ZALRIVIODetectRedEyeAtPoint(IntPtr theZALRIVIOPointer,
            int pointX, int pointY, ZALRIVIOCircle circle);

        //Corrects the detected red eye on bitmap using Zalrivio Session.
        [DllImport("CyranorZALRIVIO011.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ZALRIVIOError ZALRIVIOCorrectDetectedRedEye(IntPtr theZALRIVIOPointer);

        //Returns the size of bitmap. 
        [DllImport("CyranorZALRIVIO011.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ZALRIVIOGetBitmapDataSize(IntPtr theZALRIVIOPointer);

        //Return bitmap from the session.
        [DllImport("CyranorZALRIVIO011.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ZALRIVIOGetBitmap(IntPtr theZALRIVIOPointer, byte[] buffer);


        //Corrects the red eye for whole image. Uses Session pointer, bitmap and call back function for user input.
        [DllImport("CyranorZALRIVIO011.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ZALRIVIOError ZALRIVIOAutoCorrectBitmap(IntPtr theZALRIVIOPointer,
            int width,
            int height,
            IntPtr theBytesPointer,
            ZALRIVIOBitmatPixelFormat bitmatPixelFormat,
            ZALRIVIOBitmapRowOrder bitmapRowOrder,
            int InRowAlignment,
            ZALRIVIOCallBackDelegate pointerToCallBackFunction,
            int pointerToCallBackStruct);
        #endregion



        #region Call Back Functions Member

        //Delegate to create call back delegate.
        public delegate bool ZALRIVIOCallBackDelegate(IntPtr functionPtr, ZALRIVIOCallbackReason callBackReason, int percentageComplete);

        //Call back function for correct auto correct.
        public static bool ZALRIVIOCallBackFun(IntPtr pointerToStruct, ZALRIVIOCallbackReason reason, int percentComplete)
        {
            // Always returns true, so an automatic correction is never cancelled from here and
            // progress reports are ignored.
            return true;
        }

        #endregion


        #region Private Members

        //Store the session pointer.
        IntPtr _anZALRIVIOSessionPtr;

        //Customer id and licence key for the correction library.
        String InID = "YOUR_CUSTOMER_ID";
        UInt64 InKey = 0;

        //Stores bitmap.
        Bitmap _bitmap;

        //Pixels of _bitmap, locked while the session holds a reference to them.
        BitmapData _bitmapData;

        #endregion

        #region Ctor
        //Constructor. Creates a session with wind handle.
        public Build77Correction(IntPtr winHandle)
        {
            // Every other call passes this pointer; it stays valid until Dispose deletes the
            // session.
            _anZALRIVIOSessionPtr = ZALRIVIOCreateSession(winHandle, InID, InKey);
        }
        #endregion

        #region Public Methods

        //Corrects the bitmap and save to new path.
        public bool AutoCorrectBitmap(string oldImagePath, string newImagePath, int compressionLevel)
        {
            
            // A missing file returns false without touching the session.
            if (File.Exists(oldImagePath))
            {
                try
                {
                    using (Bitmap bitmap = (Bitmap)Bitmap.FromFile(oldImagePath))
                    {
                        Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                        // Rows are padded to a multiple of 4 bytes, matching the row alignment of
                        // 4 passed to the library below.
                        var aligendBytesPerRow = CalcAlignedBytesPerRow(rect.Width, 4);

                        // Locking as 24bpp gives GDI+'s blue-green-red byte order, which is what
                        // ZALRIVIO_BGR8 tells the library.
                        BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                        bmpData.Stride = aligendBytesPerRow;
                        IntPtr ptr = bmpData.Scan0;

                        byte[] ImageData = new byte[bmpData.Width * bmpData.Height];
                        System.Runtime.InteropServices.Marshal.Copy(ptr, ImageData, 0, (bmpData.Width * bmpData.Height));

                        // Stride was just set to a positive row length, so this gives
                        // ZALRIVIO_TOP_Row_First for any non-empty image.
                        ZALRIVIOBitmapRowOrder bitmapRowOrder = bmpData.Stride < 0 ? ZALRIVIOBitmapRowOrder.ZALRIVIO_BOTTOM_Row_First : ZALRIVIOBitmapRowOrder.ZALRIVIO_TOP_Row_First;
                        // The marshaller keeps the delegate alive only for this synchronous call,
                        // so the library must not call it back afterwards.
                        ZALRIVIOCallBackDelegate callBack = new ZALRIVIOCallBackDelegate(ZALRIVIOCallBackFun);
                        // The final 0 is handed back to the callback as its pointerToStruct
                        // argument.
                        ZALRIVIOError result = ZALRIVIOAutoCorrectBitmap(_anZALRIVIOSessionPtr,
                            bitmap.Width, bitmap.Height, ptr,
                            ZALRIVIOBitmatPixelFormat.ZALRIVIO_BGR8,
                            bitmapRowOrder, 4, callBack, 0);
                        // The bits stay locked while the library works on them; unlocking a
                        // ReadWrite lock writes the corrected pixels back into the bitmap.
                        bitmap.UnlockBits(bmpData);

                        if (result == ZALRIVIOError.ZALRIVIO_OK)
                        {
                            // The extension check ignores case. Only .tif and .tiff keep the
                            // chosen compression; any other file uses the plain Save overload.
                            if (string.Compare(System.IO.Path.GetExtension(oldImagePath), ".tif", true) == 0 ||
                                string.Compare(System.IO.Path.GetExtension(oldImagePath), ".tiff", true) == 0)
                            {
                                ImageCodecInfo imageCodecInfo = ImageUtility.GetImageCodecInfo("image/tiff");
                                if (imageCodecInfo != null)
                                {
                                    var encoderParams = new EncoderParameters();

                                    // The cases follow TIFF compression tag numbers. Anything
                                    // else, including the CompressionNone that IsIgnoreTiff gives
                                    // uncompressed files, saves without compression.
                                    switch (compressionLevel)
                                    {
                                        case (int)TIFFCompression.CompressionCCITT3:
                                            encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionCCITT3);
                                            break;
                                        case (int)TIFFCompression.CompressionCCITT4:
                                            encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
                                            break;
                                        case (int)TIFFCompression.CompressionLZW:
                                            encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionLZW);
                                            break;
                                        default:
                                            encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionNone);
                                            break;
                                    }
                                    bitmap.Save(newImagePath, imageCodecInfo, encoderParams);
                                }
                                else
                                    bitmap.Save(newImagePath);
                            }
                            else
                                bitmap.Save(newImagePath);

                            // True only when the library reported ZALRIVIO_OK and the save did
                            // not throw.
                            return true;
                        }
                        return false;
                    }
                }
                catch 
                {
                    // Any exception, such as an unreadable image or a failed save, is reported
                    // only as false.
                    return false;
                }
            }
            return false;
        }

        //Calcutes the aligned bytes. 
        public int CalcAlignedBytesPerRow(int InNumOfPixels, int InAlignedTo)
        {
            // Assumes 3 bytes per pixel. Example: 101 pixels with alignment 4 gives 303 bytes,
            // remainder 3, so 1 byte of padding makes 304. InAlignedTo must not be zero, or the
            // modulo throws.
            int bytesPerRow = InNumOfPixels * 3;
            int remainder = bytesPerRow % InAlignedTo;
            if (remainder != 0)
            {
                int padding = InAlignedTo - remainder;
                bytesPerRow += padding;
            }
            return bytesPerRow;
        }
       
        #endregion


        #region Manual Correction

        //Stores original image in session.
        public bool ZALRIVIOSetBitmap(string oldImagePath)
        {
            var result = false;
            if (File.Exists(oldImagePath))
            {
                // The previous bitmap, with the file it keeps open, is released first.
                ReleaseBitmap();
                // _bitmap is kept for ZALRIVIOCorrectDetectedRedEye. A bitmap from Bitmap.FromFile
                // keeps its source file open while it lives.
                _bitmap = (Bitmap)Bitmap.FromFile(oldImagePath);

                Rectangle rect = new Rectangle(0, 0, _bitmap.Width, _bitmap.Height);

                // Locked as 24bpp, the blue-green-red layout that ZALRIVIO_BGR8 declares below.
                BitmapData bmpData = _bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

                IntPtr ptr = bmpData.Scan0;

                byte[] ImageData = new byte[bmpData.Width * _bitmap.Height];

                System.Runtime.InteropServices.Marshal.Copy(ptr, ImageData, 0, bmpData.Width * _bitmap.Height);

                ZALRIVIOBitmapRowOrder bitmapRowOrder = bmpData.Stride < 0 ? ZALRIVIOBitmapRowOrder.ZALRIVIO_BOTTOM_Row_First : ZALRIVIOBitmapRowOrder.ZALRIVIO_TOP_Row_First;

                ZALRIVIOError bitmapResult = ZALRIVIOSetBitmap(_anZALRIVIOSessionPtr,
                    _bitmap.Width, _bitmap.Height, ptr,
                    ZALRIVIOBitmatPixelFormat.ZALRIVIO_BGR8,
                    bitmapRowOrder, 4);

                // The session keeps a reference to the pixels, so they stay locked until the
                // correction or the next bitmap.
                _bitmapData = bmpData;
                if (bitmapResult == ZALRIVIOError.ZALRIVIO_OK)
                {
                    result = true;
                }
            }
            return result;
        }

        //Detect the red eye at given point.
        public bool ZALRIVIODetectRedEyeAtPoint(int pointX, int pointY, ZALRIVIOCircle circle)
        {
            bool result = false;

            ZALRIVIOError err = ZALRIVIODetectRedEyeAtPoint(_anZALRIVIOSessionPtr, pointX, pointY, circle);
            // Only ZALRIVIO_OK counts as a detection.
            if (err == ZALRIVIOError.ZALRIVIO_OK)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Correcting the detected red eye, and saving the corrected picture to newImagePath.
        /// </summary>
        public bool ZALRIVIOCorrectDetectedRedEye(string newImagePath)
        {
            bool result = false;
            IntPtr p = IntPtr.Zero;
            // If this runs before ZALRIVIOSetBitmap has stored _bitmap, the code below throws on the
            // null bitmap.
            if (ZALRIVIOCorrectDetectedRedEye(_anZALRIVIOSessionPtr) == ZALRIVIOError.ZALRIVIO_OK)
            {
                try
                {
                    var DataSize = ZALRIVIOGetBitmapDataSize(_anZALRIVIOSessionPtr);
                    byte[] ImageData = new byte[DataSize];

                    ZALRIVIOGetBitmap(_anZALRIVIOSessionPtr, ImageData);

                    BitmapData bmpData = new BitmapData();
                    bmpData.Width = _bitmap.Width;
                    bmpData.Height = _bitmap.Height;
                    // Assumes equal rows with no trailing bytes. For example, 30400 bytes over 100
                    // rows gives a 304-byte stride.
                    bmpData.Stride = DataSize / _bitmap.Height;
                    bmpData.PixelFormat = PixelFormat.Format24bppRgb;
                    bmpData.Reserved = 0;

                    // The unmanaged copy gives Scan0 memory that does not move while GDI+ reads
                    // it.
                    p = Marshal.AllocHGlobal(DataSize);
                    Marshal.Copy(ImageData, 0, p, DataSize);
                    bmpData.Scan0 = p;
                    Rectangle rect = new Rectangle(0, 0, _bitmap.Width, _bitmap.Height);
                    _bitmap.UnlockBits(_bitmapData);
                    _bitmapData = null;
                    var newData = _bitmap.LockBits(rect, ImageLockMode.WriteOnly | ImageLockMode.UserInputBuffer, PixelFormat.Format24bppRgb, bmpData);
                    _bitmap.UnlockBits(newData);

                    _bitmap.Save(newImagePath);
                    result = true;
                }
                finally
                {
                    // Runs even when locking or saving throws, and those exceptions still reach
                    // the caller. FreeHGlobal does nothing if the allocation never happened and p
                    // is still IntPtr.Zero.
                    Marshal.FreeHGlobal(p);
                }
            }
            return result;

        }
        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            // Releases the native session from the constructor; the pointer must not be used after
            // this.
            ZALRIVIODeleteSession(_anZALRIVIOSessionPtr);
            ReleaseBitmap();
        }

        //Unlocks and disposes the bitmap of the manual correction, if any.
        private void ReleaseBitmap()
        {
            if (_bitmapData != null)
            {
                _bitmap.UnlockBits(_bitmapData);
                _bitmapData = null;
            }
            if (_bitmap != null)
            {
                _bitmap.Dispose();
                _bitmap = null;
            }
        }

        #endregion
    }
}
