/*
 * Holds one image's metadata: colour depth, byte length, width, height and signed X/Y offsets,
 * plus a public compression flag that starts true. Fields are reached through get/set pairs, and
 * setColorBit also keeps the 16-bit flag in step with the depth.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Cache;
using System.Windows;

namespace M2Hub
{
    class ImageInfo
    {
        public bool wzlCompressed = true;
        public bool getbo16bit()
        {
            return this.bo16bit;
        }
        /// <summary>
        /// Defaults to 8, which agrees with bo16bit starting false.
        /// </summary>
        private byte colorBit = 8;
        public byte getColorBit()
        {
            return this.colorBit;
        }
        /// <summary>
        /// Only a depth of exactly 16 sets bo16bit, so 8, 24 or 32 all leave getbo16bit() returning
        /// false.
        /// </summary>
        public void setColorBit(byte colorBit)
        {
            this.bo16bit = (colorBit == 16);
            this.colorBit = colorBit;
        }
        public int getLength()
        {
            return this.length;
        }
        public void setLength(int length)
        {
            this.length = length;
        }
        public int getWidth()
        {
            return this.width;
        }
        public void setWidth(int width)
        {
            this.width = width;
        }
        public int getHeight()
        {
            return this.height;
        }
        public void setHeight(int height)
        {
            this.height = height;
        }
        public short getOffsetX()
        {
            return this.offsetX;
        }
        public void setOffsetX(short offX)
        {
            this.offsetX = offX;
        }
        public short getOffsetY()
        {
            return this.offsetY;
        }
        public void setOffsetY(short offY)
        {
            this.offsetY = offY;
        }
        private bool bo16bit;
        private int width;
        private int height;
        private short offsetX;
        private short offsetY;
        private int length;
    }
}
