/*
 * Mirrors the fields of a Windows bitmap file header and 40-byte info header as private fields.
 * Neither class exposes any member, and bConvertRaw2bmp writes its header bytes directly.
 */
namespace BrimeBex
{
    internal class BMPFHDR
    {
        private byte bmid0;
        private byte bmid1;
        private int filesize;
        private int rfu;
        private int bmoffset;
    };
    internal class BMINFOHEADER
    {
        private int headersize;
        private int hor_width;
        private int ver_width;
        private short planes;
        private short bpp;
        private int comptype;
        private int imagesize;
        private int hor_res;
        private int ver_res;
        private int used_colors;
        private int imp_colors;

    };

    
}
