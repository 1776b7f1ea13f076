/*
 * Static helpers that load image files from an in-memory copy and redraw them as 32-bit ARGB
 * bitmaps. They clear the alpha of black or near-black pixels, derive alpha from lightness, find
 * the box around visible pixels, and delete a work folder. Each pixel method locks the bitmap as
 * Format32bppArgb, copies the pixels into a byte array in B,G,R,A order, edits alpha in place,
 * then copies the array into a new Bitmap that it returns. GeneralConvert and GeneralConvert2
 * dispose the bitmap passed in, so callers must switch to the returned one; MagicConvert and
 * GetRectInfo leave theirs open.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace M2Hub
{
    class ImageLibraries
    {
        // 格式转换
        public static void BmpToPng(string intPath, string outPath, string name)
        {
            // The name has no extension, so ".png" is added; for example, "out" and "a" give
            // "out\a.png".
            string newPath = outPath + "\\" + name + ".png";

            // GDI+ reads from the stream for the image's whole life; a copy in memory leaves the file free.
            Image image = Image.FromStream(new MemoryStream(File.ReadAllBytes(intPath)));

            Bitmap mybm = new Bitmap(image);
            if (mybm != null)
            {
                mybm.Save(newPath);
                mybm.Dispose();
            }
            else
            {
                File.Copy(intPath, newPath, true);
            }
            image.Dispose();
            image = null;
        }
        //黑底图片调色
        public static void SetBlackImage(string pngPath)
        {
            Bitmap mybm = new Bitmap(pngPath);
            // GeneralConvert disposes the Bitmap opened from pngPath, which releases its hold on
            // the file, so the returned copy can be saved over the same path.
            mybm = GeneralConvert(mybm, System.Drawing.Color.Black);
            if (mybm != null)
            {
                mybm.Save(pngPath);
            }
            mybm.Dispose();
        }
        //黑底图片转成透明底图片
        public static void WipeBlackImage(string intPath, string outPath)
        {
            string newPath = outPath;
            // The check is case-sensitive, so "a.bmp" and also "a.PNG" both end up as "a.png".
            string extension = Path.GetExtension(newPath);
            if (extension != ".png")
            {
                newPath = Path.ChangeExtension(newPath, ".png");
            }

            Image image = Image.FromStream(new MemoryStream(File.ReadAllBytes(intPath)));

            Bitmap mybm = new Bitmap(image);
            // The first Bitmap is disposed inside GeneralConvert; only the returned one is saved
            // and disposed here.
            mybm = GeneralConvert(mybm, System.Drawing.Color.Black);
            if (mybm != null)
            {
                mybm.Save(newPath);
                mybm.Dispose();
            }
            else
            {
                File.Copy(intPath, newPath, true);
            }
            image.Dispose();
            image = null;
        }
        public static void WipeBlackImage2(string imageName, string newImagePath, int blackExtent)
        {
            Image image = Image.FromStream(new MemoryStream(File.ReadAllBytes(imageName)));

            Bitmap mybm = new Bitmap(image);
            // Any pixel whose R, G and B are all at most blackExtent turns fully transparent; with
            // 20, (10,15,20) is cleared but (10,15,21) keeps its alpha.
            mybm = GeneralConvert2(mybm, blackExtent);
            if (mybm != null)
            {
                mybm.Save(newImagePath);
                mybm.Dispose();
            }
            else
            {
                File.Copy(imageName, newImagePath, true);
            }
            image.Dispose();
            image = null;
        }
        //删除的是temp文件夹
        public static void deleteTemp(string dir,string ilName)
        {
            // Removes dir\ilName\tempImage and everything in it. Failures are shown in a message
            // box rather than thrown, so callers carry on.
            string impath = dir + "\\" + ilName;
            string tempPath = impath + "\\" + "tempImage";

            try
            {
                if (Directory.Exists(tempPath))
                {
                    Directory.Delete(tempPath, true);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("e===" + e.Message);
            }
        }

        //通用换色
        public unsafe static Bitmap GeneralConvert(Bitmap mybm, System.Drawing.Color keycolor)
        {
            // Clears alpha only where R, G and B exactly equal keycolor; keycolor's own alpha is
            // ignored, and other pixels keep their alpha.
            Rectangle rect = new Rectangle(new System.Drawing.Point(0, 0), mybm.Size);

            BitmapData bmpData = mybm.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            // At 32 bits per pixel each row takes exactly Width*4 bytes, so this buffer matches
            // the locked data; a 3x2 image gives 24 bytes.
            Byte[] dataArray = new Byte[mybm.Width * mybm.Height * 4];

            Marshal.Copy(bmpData.Scan0, dataArray, 0, dataArray.Length);

            fixed (Byte* ptr = &dataArray[0])
            {
                for (int index = 0; index < dataArray.Length; index += 4)
                {
                    // Format32bppArgb stores each pixel as blue, green, red, then alpha, so offset
                    // 3 is the alpha byte.
                    byte b = *(ptr + index);
                    byte g = *(ptr + index + 1);
                    byte r = *(ptr + index + 2);
                    byte alpha = *(ptr + index + 3);
                    bool bo = (keycolor.R == r && keycolor.G == g && keycolor.B == b);
                    *(ptr + index + 3) = bo ? (byte)0 : *(ptr + index + 3);
                }
            }

            mybm.UnlockBits(bmpData);

            // The new Bitmap defaults to 32bpp ARGB, the same layout as the buffer, so the bytes
            // copy straight across; rect is reused because the size is unchanged.
            Bitmap bm = new Bitmap(mybm.Width, mybm.Height);//重新建立一个bitmap
            BitmapData bmpData1 = bm.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);//lock到一个指针

            Marshal.Copy(dataArray, 0, bmpData1.Scan0, dataArray.Length);

            // The caller's bitmap is disposed here, so it must not be used after this call.
            mybm.Dispose();
            bm.UnlockBits(bmpData1);

            return bm;
        }
        public unsafe static Bitmap GeneralConvert2(Bitmap mybm, int blackExtent)
        {
            Rectangle rect = new Rectangle(new System.Drawing.Point(0, 0), mybm.Size);
            BitmapData bmpData = mybm.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            Byte[] dataArray = new Byte[mybm.Width * mybm.Height * 4];

            Marshal.Copy(bmpData.Scan0, dataArray, 0, dataArray.Length);

            fixed (Byte* ptr = &dataArray[0])
            {
                for (int index = 0; index < dataArray.Length; index += 4)
                {
                    byte b = *(ptr + index);
                    byte g = *(ptr + index + 1);
                    byte r = *(ptr + index + 2);
                    byte alpha = *(ptr + index + 3);

                    bool bo = false;
                    // The comparison is inclusive: 0 clears only pure black, a negative value
                    // clears nothing, and 255 or more clears every pixel.
                    if (r <= blackExtent && g <= blackExtent && b <= blackExtent)
                    {
                        bo = true;
                    }
                    *(ptr + index + 3) = bo ? (byte)0 : *(ptr + index + 3);
                }
            }

            mybm.UnlockBits(bmpData);
            //重新建立一个bitmap
            Bitmap bm = new Bitmap(mybm.Width, mybm.Height);
            BitmapData bmpData1 = bm.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            //将处理好的颜色数组生成位图
            Marshal.Copy(dataArray, 0, bmpData1.Scan0, dataArray.Length);
            mybm.Dispose();
            bm.UnlockBits(bmpData1);

            return bm;
        }
        /// <summary>
        /// Replaces each pixel's alpha with its HSL lightness times thresholdvalue, capped at 255,
        /// and keeps R, G and B. The original alpha is discarded, so dark pixels fade and bright
        /// ones become opaque.
        /// </summary>
        public unsafe static Bitmap MagicConvert(System.Drawing.Bitmap mybm, double thresholdvalue = 2)
        {
            Rectangle rect = new Rectangle(new System.Drawing.Point(0, 0), mybm.Size);

            BitmapData bmpData = mybm.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            Byte[] dataArray = new Byte[mybm.Width * mybm.Height * 4];

            Marshal.Copy(bmpData.Scan0, dataArray, 0, dataArray.Length);

            fixed (Byte* ptr = &dataArray[0])
            {
                for (int index = 0; index < dataArray.Length; index += 4)
                {
                    byte b = *(ptr + index);
                    byte g = *(ptr + index + 1);
                    byte r = *(ptr + index + 2);
                    byte alpha = *(ptr + index + 3);
                    float valueR = r / 255.0F;
                    float valueG = g / 255.0F;
                    float valueB = b / 255.0F;
                    float max = valueR;
                    float min = valueR;
                    max = (max > valueG) ? max : valueG;
                    max = (max > valueB) ? max : valueB;
                    min = (min < valueG) ? min : valueG;
                    min = (min < valueB) ? min : valueB;
                    // For example, (100,0,0) gives max 0.392 and min 0, so L is about 0.196, which
                    // is about 50 on the 0-255 scale, and alpha is about 100 with the default of
                    // 2. White gives 510, which is capped to 255, and black gives 0, fully
                    // transparent.
                    float valueL = (max + min) / 2.0F;
                    var tempV = (int)(valueL * 255) * thresholdvalue;    //2为调节显示亮度,当然对于阈值也能同时做调节
                    *(ptr + index + 3) = (byte)(tempV > 255 ? 255 : tempV);
                }
            }

            mybm.UnlockBits(bmpData);

            Bitmap bm = new Bitmap(mybm.Width, mybm.Height);//重新建立一个bitmap
            BitmapData bmpData1 = bm.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);//lock到一个指针

            Marshal.Copy(dataArray, 0, bmpData1.Scan0, dataArray.Length);

            bm.UnlockBits(bmpData1);

            return bm;
        }
        /// <summary>
        /// Scans alpha to find the smallest and largest X and Y of any pixel that is not fully
        /// transparent, and returns them as a WPF Rect.
        /// </summary>
        public unsafe static System.Windows.Rect GetRectInfo(System.Drawing.Bitmap mybm)
        {
            BitmapData bmpData = mybm.LockBits(new Rectangle(new System.Drawing.Point(0, 0), mybm.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            Byte[] dataArray = new Byte[mybm.Width * mybm.Height * 4];

            Marshal.Copy(bmpData.Scan0, dataArray, 0, dataArray.Length);
            int minX = int.MaxValue;
            int maxX = 0;
            int minY = int.MaxValue;
            int maxY = 0;
            fixed (Byte* ptr = &dataArray[0])
            {
                // p counts pixels, so x = p % Width and y = p / Width truncated; with Width 10, p
                // = 23 gives x 3 and y 2.
                double p = 0;
                for (int index = 0; index < dataArray.Length; index += 4)
                {
                    byte b = *(ptr + index);
                    byte g = *(ptr + index + 1);
                    byte r = *(ptr + index + 2);
                    byte alpha = *(ptr + index + 3);
                    if (alpha != 0)
                    {
                        int x = (int)(p % mybm.Width);
                        int y = (int)(p / mybm.Width);
                        if (x < minX)
                        {
                            minX = x;
                        }
                        if (x > maxX)
                        {
                            maxX = x;
                        }
                        if (y < minY)
                        {
                            minY = y;
                        }
                        if (y > maxY)
                        {
                            maxY = y;
                        }
                    }
                    p++;
                }
            }
            mybm.UnlockBits(bmpData);
            // Width and height are max minus min without +1, so a single visible pixel gives a
            // zero-size rect. If no pixel is visible, minX stays int.MaxValue and the width goes
            // negative, which makes the Rect constructor throw ArgumentException.
            var rect = new System.Windows.Rect(minX, minY, maxX - minX, maxY - minY);

            return rect;
        }
    }
}
