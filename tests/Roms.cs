/*
 * Builds small in-memory cartridge images with header fields and a matching checksum filled in
 * from parameters. It then writes one to disk as a raw file, optionally behind a 512-byte zero
 * prefix, or as the only entry of a new zip archive, and returns the path for a test to load.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

// Writes small cartridge images with a valid header, as a test's input.
public static class Roms
{
    public static byte[] Image(bool hiRom = false, byte ramSizeCode = 3, byte chipset = 0x02, string title = "TEST GAME", byte country = 1, int size = 0x20000)
    {
        byte[] data = new byte[size];
        // The header lies at 0x7FC0 or 0xFFC0, so size must be larger than that offset plus 0x3F
        // or the writes below throw.
        int header = hiRom ? 0xFFC0 : 0x7FC0;
        // The title is padded or cut to exactly 21 bytes, and ASCII encoding turns any non-ASCII
        // character into '?'.
        byte[] name = Encoding.ASCII.GetBytes(title.PadRight(21).Substring(0, 21));
        name.CopyTo(data, header);
        data[header + 0x15] = (byte)(hiRom ? 0x21 : 0x20);
        data[header + 0x16] = chipset;
        int sizeCode = 0;
        // This finds the smallest code with 1024 << code >= size: the default 0x20000 gives 7, and
        // a size between two powers rounds up.
        while ((1024 << sizeCode) < size)
        {
            sizeCode++;
        }
        data[header + 0x17] = (byte)sizeCode;
        data[header + 0x18] = ramSizeCode;
        data[header + 0x19] = country;
        data[header + 0x3C] = 0x00;
        data[header + 0x3D] = 0x80;
        // Starting at 0x1FE counts the four checksum bytes in advance, while they are still zero.
        // The low bytes of the complement and the checksum always add to 0xFF, as do the high
        // bytes, so the finished image's byte sum equals the stored checksum modulo 0x10000.
        int sum = 0x1FE;
        foreach (byte b in data)
        {
            sum += b;
        }
        int checksum = sum & 0xFFFF;
        data[header + 0x1C] = (byte)(checksum ^ 0xFFFF);
        data[header + 0x1D] = (byte)((checksum ^ 0xFFFF) >> 8);
        data[header + 0x1E] = (byte)checksum;
        data[header + 0x1F] = (byte)(checksum >> 8);
        return data;
    }

    public static string Write(string folder, string fileName, byte[] image, bool copierHeader = false)
    {
        string path = Path.Combine(folder, fileName);
        using (FileStream file = File.Create(path))
        {
            if (copierHeader)
            {
                file.Write(new byte[512], 0, 512);
            }
            file.Write(image, 0, image.Length);
        }
        return path;
    }

    public static string WriteZip(string folder, string fileName, string entryName, byte[] image)
    {
        string path = Path.Combine(folder, fileName);
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (Stream entry = zip.CreateEntry(entryName).Open())
        {
            entry.Write(image, 0, image.Length);
        }
        return path;
    }
}
