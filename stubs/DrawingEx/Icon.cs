// Stand-in for the DrawingEx icon encoder: an icon is a list of 32-bit images and Save writes a real .ico file
// (one 32-bit BGRA bitmap entry with its AND mask per image).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace DrawingEx.IconEncoder
{
    public abstract class IconImage
    {
        /// <summary>Width and height of the image in the icon (at most 256).</summary>
        public abstract Size Size { get; }

        /// <summary>Writes the image data of one icon entry (a DIB with its AND mask).</summary>
        internal abstract byte[] GetImageData();
    }

    public class IconImage32bpp : IconImage
    {
        private readonly Bitmap bitmap;

        public IconImage32bpp(Bitmap bitmap)
        {
            if (bitmap == null) throw new ArgumentNullException("bitmap");
            int width = Math.Min(256, Math.Max(1, bitmap.Width)), height = Math.Min(256, Math.Max(1, bitmap.Height));
            this.bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(this.bitmap))
            {
                g.Clear(Color.Transparent);
                g.DrawImage(bitmap, new Rectangle(0, 0, width, height));
            }
        }

        public Bitmap Bitmap { get { return bitmap; } }

        public override Size Size { get { return bitmap.Size; } }

        internal override byte[] GetImageData()
        {
            int width = bitmap.Width, height = bitmap.Height;
            int maskStride = ((width + 31) / 32) * 4;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // BITMAPINFOHEADER: the height counts the colour rows and the mask rows.
                writer.Write(40); writer.Write(width); writer.Write(height * 2);
                writer.Write((short)1); writer.Write((short)32); writer.Write(0);
                writer.Write(width * height * 4 + maskStride * height);
                writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0);
                var mask = new byte[maskStride * height];
                for (int y = height - 1; y >= 0; y--)
                {
                    int row = height - 1 - y;
                    for (int x = 0; x < width; x++)
                    {
                        var c = bitmap.GetPixel(x, y);
                        writer.Write(c.B); writer.Write(c.G); writer.Write(c.R); writer.Write(c.A);
                        if (c.A == 0) mask[row * maskStride + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
                writer.Write(mask);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }

    public class Icon
    {
        private readonly List<IconImage> images = new List<IconImage>();

        public List<IconImage> Images { get { return images; } }

        public void Save(string fileName)
        {
            using (var stream = File.Create(fileName)) Save(stream);
        }

        public void Save(Stream stream)
        {
            if (images.Count == 0) throw new InvalidOperationException("The icon has no images.");
            var data = new List<byte[]>();
            foreach (var image in images) data.Add(image.GetImageData());
            var writer = new BinaryWriter(stream);
            // ICONDIR, then one ICONDIRENTRY per image, then the image data.
            writer.Write((short)0); writer.Write((short)1); writer.Write((short)images.Count);
            int offset = 6 + 16 * images.Count;
            for (int i = 0; i < images.Count; i++)
            {
                var size = images[i].Size;
                writer.Write((byte)(size.Width >= 256 ? 0 : size.Width));
                writer.Write((byte)(size.Height >= 256 ? 0 : size.Height));
                writer.Write((byte)0); writer.Write((byte)0);
                writer.Write((short)1); writer.Write((short)32);
                writer.Write(data[i].Length); writer.Write(offset);
                offset += data[i].Length;
            }
            foreach (var bytes in data) writer.Write(bytes);
            writer.Flush();
        }
    }
}
