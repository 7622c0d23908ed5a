using System.IO;

namespace ZKTecoFingerPrintScanner_Implementation.Helpers
{
    /// <summary>
    /// Turns the reader's 8-bit grey image buffer into a BMP that <c>new Bitmap(stream)</c> can read.
    /// </summary>
    public static class BitmapFormat
    {
        public static void GetBitmap(byte[] buffer, int width, int height, ref MemoryStream stream)
        {
            // Cada fila del BMP ocupa un múltiplo de 4 bytes y se guarda de abajo hacia arriba.
            int fila = (width + 3) & ~3;
            int offsetDatos = 14 + 40 + 256 * 4;
            int tamañoArchivo = offsetDatos + fila * height;

            var w = new BinaryWriter(stream);
            // Cabecera de archivo
            w.Write((byte)'B'); w.Write((byte)'M');
            w.Write(tamañoArchivo);
            w.Write(0);
            w.Write(offsetDatos);
            // Cabecera de información (BITMAPINFOHEADER)
            w.Write(40);
            w.Write(width);
            w.Write(height);
            w.Write((short)1);
            w.Write((short)8);
            w.Write(0);
            w.Write(fila * height);
            w.Write(0);
            w.Write(0);
            w.Write(256);
            w.Write(0);
            // Paleta de grises
            for (int i = 0; i < 256; i++)
            {
                w.Write((byte)i); w.Write((byte)i); w.Write((byte)i); w.Write((byte)0);
            }
            var relleno = new byte[fila - width];
            for (int y = height - 1; y >= 0; y--)
            {
                w.Write(buffer, y * width, width);
                w.Write(relleno);
            }
            w.Flush();
            stream.Position = 0;
        }
    }
}
