/*
 * Turns compressed images back into raw images and saves raw images as greyscale bitmaps.
 * bGetUncompressedRawData sizes the output from the 12-byte header with Compress_Getrawimagesize.
 * COMPRESS_uncompress_image then strips that header, runs COMP_uncompress_image on the payload and
 * rebuilds the header around the decoded pixels. COMP_uncompress_image decodes one to three
 * passes, each a histogram table read by COMP_read_histo followed by a stream read by
 * COMP_arit_decode, into a buffer of stacked quarter-size bands; COMP_unprocess_image then
 * rebuilds 2x2 pixel blocks from those bands. The histogram arrays are created by COMP_init_hiso
 * before the passes, refilled by each pass and dropped by COMP_free_histo afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace BrimeBex
{

    /// <summary>
    /// Unpacks the scanner's compressed greyscale images and writes raw images out as 8-bit
    /// bitmaps. The histogram arrays are static and shared, so concurrent calls corrupt each
    /// other's decode.
    /// </summary>
    public class FpsImageApi
    {
        private static String TAG = Setup.SDK + "FpsImageApi ";
        /// <summary>
        /// Gates every console trace in this class. The value is copied from Setup.help once, when
        /// the type initialises, so later changes there are not seen here.
        /// </summary>
        private static volatile bool help = Setup.help;
        /// <summary>
        /// After COMP_read_histo, entry i holds the sum of counts 0..i, which is the upper bound of
        /// symbol i's interval.
        /// </summary>
        private static int[] g_pui_HistoCount;
        /// <summary>
        /// Entry i holds the sum of counts below symbol i, which is the lower bound of symbol i's
        /// interval.
        /// </summary>
        private static int[] g_pui_HistoLeftCount;
        /// <summary>
        /// Equals g_pui_HistoCount[255], the denominator that scales every interval in
        /// COMP_arit_decode.
        /// </summary>
        private static int g_i_HistoTotalCount;
        private const int ONE = 65535;
        /// <summary>
        /// Quarter, half and three-quarter points of the 0..65535 coding range, used by the
        /// renormalisation loop in COMP_arit_decode.
        /// </summary>
        private const int QTR = 0x4000;
        private const int HALF = 0x8000;
        private const int THREEQTR = 0xC000;
        /// <summary>
        /// COMPRESS_* codes come from COMP_uncompress_image and are translated into MORPHO* codes
        /// by COMPRESS_uncompress_image. The two allocation codes share the value -6.
        /// </summary>
        private const int COMPRESS_RET_BAD_PARAMETER = -691;
        private const int COMPRESS_INVALID_IMAGE = -692;
        private const int COMPRESS_RET_ALLOC_FAILED = -6;
        private const int MORPHOERR_BADPARAMETER = -5;
        private const int COMPRESS_OVER_SIZE = -376;
        private const int COMPRESS_RET_CORRUPTED_IMAGE = -690;
        private const int MORPHOERR_MEMORY_PC = -6;
        private const int MORPHOERR_INTERNAL = -1;
        private const int MORPHO_OK = 0;
        private const int BMP_WIDTH_OF_TIMES = 4;
        private const int BYTE_PER_PIXEL = 3;
        private static int Rawsizereq = 5;



        /// <summary>
        /// Returns null on null or empty input, on a bad header, on a failed decode or on any
        /// exception.
        /// </summary>
        public static byte[] bGetUncompressedRawData(byte[] bCompressedRawData)
        {
            string logTag = "bGetUncompressedRawData() - ";

            if (help)
                Console.WriteLine(TAG + logTag + "bGetUncompressedRawData");

            if ((bCompressedRawData == null) || (bCompressedRawData.Length == 0))
            {
                if (bCompressedRawData == null)
                {
                    if (help)
                        Console.WriteLine(TAG + logTag + "Invalid bCompressedRawData ");
                    return null;
                }
                if (help)
                    Console.WriteLine(TAG + logTag + "Invalid bCompressedRawData Length " + bCompressedRawData.Length.ToString());
                return null;
            }
            byte[] bUnCompressedrawdata;
            try
            {

                // The size includes the 12 header bytes. Negative values are error codes from the
                // header check.
                int iRawImageSize = Compress_Getrawimagesize(bCompressedRawData, bCompressedRawData.Length);
                if (iRawImageSize <= 0)
                {
                    if (help)
                        Console.WriteLine(TAG + logTag + "Invalid raw image size " + iRawImageSize.ToString());
                    return null;
                }
                // The callee accepts this header-derived size only if it is larger than the
                // compressed input; otherwise it returns an error and this method returns null.
                bUnCompressedrawdata = new byte[iRawImageSize];
                if (COMPRESS_uncompress_image(bCompressedRawData, bCompressedRawData.Length, bUnCompressedrawdata, bUnCompressedrawdata.Length) != MORPHO_OK)
                    return null;

            }
            catch (Exception e)
            {
                bUnCompressedrawdata = null;
                if (help)
                    Console.WriteLine(TAG + logTag + "Exception : " + e);
                return null;
            }
            return bUnCompressedrawdata;


        }
            

/// <summary>
/// Checks the marker bytes 0x00 0x0A, reads rows from bytes 2-3 and columns from bytes 4-5 (both
/// little-endian) and returns 12 plus their product. Example: bytes 2..5 = 0x68 0x01 0x00 0x01 give
/// 360 rows and 256 columns, so 12 + 92160 = 92172.
/// </summary>
public static int Compress_Getrawimagesize(byte[]Compressedimagewh, int Compressedimagesize)
{
    int i_i_NCol;
    int i_i_NLin;
    if (Compressedimagewh == null)
    {
        return MORPHOERR_BADPARAMETER;
    }
    // Six bytes is the minimum needed to read the marker and both dimensions.
    if (Compressedimagesize < 6 || Compressedimagesize > Compressedimagewh.Length)
    {
        return MORPHOERR_BADPARAMETER;
    }

    if (Compressedimagewh[0] == 0 && Compressedimagewh[1] == 0x0A)
    {
        i_i_NCol = Compressedimagewh[4] & 0xFF;
        i_i_NCol |= (Compressedimagewh[5] & 0xFF) * 256;
        i_i_NLin = Compressedimagewh[2] & 0xFF;
        i_i_NLin |= (Compressedimagewh[3] & 0xFF)  * 256;
        // Computed in long because two 16-bit dimensions can reach 65535 * 65535, which does not
        // fit in int.
        long l_l_RawSize = 12 + (long)i_i_NCol * i_i_NLin;
        if (l_l_RawSize > int.MaxValue)
            return MORPHOERR_BADPARAMETER;
        return (int)l_l_RawSize;
    }
          
        return MORPHOERR_BADPARAMETER;
    }


        public static int COMPRESS_uncompress_image(byte[] CompressedImageWithHeader, int CompressedImageWithHeaderSize, byte[] RawImageWithHeader, int RawImageWithHeaderSize)
{
    int l_i_Ret;
    int NoOfColumns;
    int NoofRows;
    string logTag = "COMPRESS_uncompress_image() - ";

    // if called with NULL pointer, return bad parameter
    if (CompressedImageWithHeader == null)
    {
        return MORPHOERR_BADPARAMETER;
    }
    // The payload starts after a 12-byte header, so anything shorter has nothing to decode.
    if (CompressedImageWithHeaderSize < 12)
    {
        return MORPHOERR_BADPARAMETER;
    }
    // if called with NULL pointer, return bad parameter
    if (RawImageWithHeader == null)
    {
        return MORPHOERR_BADPARAMETER;
    }
    // The payload copy below lands in a buffer of RawImageWithHeaderSize - 12 bytes, so the raw
    // size must exceed the compressed size for that copy to fit.
    if (RawImageWithHeaderSize <= CompressedImageWithHeaderSize)
    {
        return MORPHOERR_BADPARAMETER;
    }
    if (CompressedImageWithHeader.Length < CompressedImageWithHeaderSize || RawImageWithHeader.Length < RawImageWithHeaderSize)
    {
        return MORPHOERR_BADPARAMETER;
    }

    // cimage receives the payload followed by zero padding, and cimage2 receives the decoded
    // pixels.
    byte[] cimage2 = new byte[RawImageWithHeaderSize - 12];
    byte[] cimage = new byte[RawImageWithHeaderSize - 12];

    Array.Copy(CompressedImageWithHeader, 12, cimage, 0, CompressedImageWithHeaderSize - 12);
    NoOfColumns = CompressedImageWithHeader[4] & 0xff;
    NoOfColumns |= (CompressedImageWithHeader[5] & 0xff) * 256;
    NoofRows = CompressedImageWithHeader[2] & 0xff;
    NoofRows |= (CompressedImageWithHeader[3] & 0xff) * 256;
    // The header's dimensions must fit in the pixel area the caller supplied.
    if ((long)NoOfColumns * NoofRows > RawImageWithHeaderSize - 12)
    {
        return MORPHOERR_BADPARAMETER;
    }
        if (help)
            Console.WriteLine(TAG + logTag + "NoofRows : " + NoofRows.ToString());
        if (help)
            Console.WriteLine(TAG + logTag + "NoofColumns: " + NoOfColumns.ToString());
    // Mode 0 is the only mode the decoder accepts.
    l_i_Ret = COMP_uncompress_image(0, cimage2, NoOfColumns, NoofRows, 
												 cimage, CompressedImageWithHeaderSize-12);		
if (l_i_Ret < 0)
    {
        // Data errors (over size, invalid or corrupted image) surface as a bad parameter, while a
        // bad parameter inside the decoder surfaces as an internal error.
        switch (l_i_Ret)
        {
        	case COMPRESS_OVER_SIZE:
                case COMPRESS_INVALID_IMAGE:
                case COMPRESS_RET_CORRUPTED_IMAGE:
                    return MORPHOERR_BADPARAMETER;
                case COMPRESS_RET_BAD_PARAMETER:
                    return MORPHOERR_INTERNAL;
                case COMPRESS_RET_ALLOC_FAILED:
                    return MORPHOERR_MEMORY_PC;
                default:
                    return MORPHOERR_INTERNAL;
        }
    }
    // Bytes 0-9 (marker, rows, columns and bytes 6-9) are kept. Byte 11 becomes 8, which
    // bConvertRaw2bmp later writes as the bitmap's bits per pixel.
    Array.Copy(CompressedImageWithHeader, 0, RawImageWithHeader, 0, 10);
    RawImageWithHeader[10] = 0x2C;
    RawImageWithHeader[11] = 0x08;
    // Copies the whole pixel area; if the dimensions cover less than that area, the tail stays
    // zero.
    Array.Copy(cimage2, 0, RawImageWithHeader, 12, RawImageWithHeaderSize - 12);
    return MORPHO_OK;
}


  public static int COMP_uncompress_image(int i_i_Mode, byte[] o_puc_Image, 
int i_i_NCol, int i_i_NLin, byte[] i_puc_CompressedImage,
int i_i_CompressedImageSize	)
{
    int l_i_Ret;
    int            l_i_Pass;
    int[]           l_ai_Header=new int[4];
    byte[] l_puc_UncompressedImage;

    int l_i_CompressedIndex;

    int[]     l_i_Size=new int[4];
      int[]	l_ai_Nlin=new int[4];

	string logTag = "COMP_uncompress_image() - ";


    if (i_i_Mode != 0)
        return COMPRESS_RET_BAD_PARAMETER;
    if (o_puc_Image == null)
        return COMPRESS_RET_BAD_PARAMETER;
    if (i_puc_CompressedImage == null || i_i_CompressedImageSize < 2 || i_i_CompressedImageSize > i_puc_CompressedImage.Length)
        return COMPRESS_RET_BAD_PARAMETER;
    // Dimensions must be even because COMP_unprocess_image rebuilds the image in 2x2 blocks.
    if (i_i_NCol < 0 || i_i_NLin < 0 || (i_i_NCol & 1) != 0 || (i_i_NLin & 1) != 0)
        return COMPRESS_INVALID_IMAGE;
    if ((long)i_i_NCol * i_i_NLin > o_puc_Image.Length)
        return COMPRESS_RET_BAD_PARAMETER;

    l_i_Ret = 0;
    // The two header bytes hold four nibbles. Nibble 0 is the index of the last pass (0-2), nibble
    // 1 is the scale code of band 0, nibble 2 is the code shared by bands 1 and 2, and nibble 3 is
    // the code of band 3. A zero code means the band is absent, and band 3 may be present only if
    // bands 1 and 2 are.
    l_ai_Header[0]	= (i_puc_CompressedImage[0] >> 4);
    l_ai_Header[1] 		= (i_puc_CompressedImage[0] & 15);
    l_ai_Header[2] 		= (i_puc_CompressedImage[1] >> 4);
    l_ai_Header[3] 		= (i_puc_CompressedImage[1] & 15);
    l_i_CompressedIndex 		= 2;
    if (l_ai_Header[1] == 0)
        return COMPRESS_INVALID_IMAGE;
    if (l_ai_Header[2] == 0 && l_ai_Header[3] != 0)
        return COMPRESS_INVALID_IMAGE;

    // Each quarter-size band holds NCol*NLin/4 samples, counted here as NLin/4 rows of NCol, so
    // bands 1 and 2 together count NLin/2 rows.
    l_ai_Nlin[0] 		= i_i_NLin / 4;
    l_ai_Nlin[1] 		= (l_ai_Header[2] != 0) ? i_i_NLin/2 : 0;
    l_ai_Nlin[2] 		= (l_ai_Header[3] != 0) ? i_i_NLin/4 : 0;

    // l_i_Size[pass] is where the pass's samples start: band 0 at 0, band 1 after the NLin/4 rows
    // of band 0 and band 2 after the NLin/2 rows of band 1, as COMP_unprocess_image reads them.
    switch(l_ai_Header[0])
    { 
    // One pass decodes all present bands with a single histogram.
    case 0 :
        l_i_Size[ 0 ] 	= 0;
        l_ai_Nlin[ 0 ] 	= l_ai_Nlin[ 0 ] + l_ai_Nlin[ 1 ] + l_ai_Nlin[ 2 ];
        break;
    // Two passes: band 0 first, then the remaining bands with a second histogram.
    case 1 :
        if (l_ai_Header[1] == 0)
            return COMPRESS_INVALID_IMAGE;
        l_i_Size[ 0 ] 		= 0;
        l_ai_Nlin[ 0 ] 		= l_ai_Nlin[ 0 ];
        l_i_Size[ 1 ] 		= l_ai_Nlin[ 0 ] * i_i_NCol;
        l_ai_Nlin[ 1 ] 		= l_ai_Nlin[ 1 ] + l_ai_Nlin[ 2 ];
        break;
    // Three passes, each with its own histogram. Example: NLin 360, NCol 256 and header bytes 0x21
    // 0x11 give row counts 90, 180, 90 and offsets 0, 23040, 69120.
    case 2 :
        if (l_ai_Header[2] == 0)
            return COMPRESS_INVALID_IMAGE;
        l_i_Size[ 0 ] 	= 0;
        l_ai_Nlin[ 0 ] 	= l_ai_Nlin[ 0 ] ;
        l_i_Size[ 1 ] 	= l_ai_Nlin[ 0 ] * i_i_NCol;
        l_ai_Nlin[ 1 ] 	= l_ai_Nlin[ 1 ];
        l_i_Size[ 2 ] 	= l_i_Size[ 1 ] + l_ai_Nlin[ 1 ] * i_i_NCol;
        l_ai_Nlin[ 2 ] 	= l_ai_Nlin[ 2 ];
        break;
    default :
        return COMPRESS_INVALID_IMAGE;
    }
    // Turns each nonzero code n into the multiplier 2^(n-1), so code 1 gives 1 and code 4 gives 8.
    // COMP_unprocess_image multiplies band samples by these multipliers.
    if (l_ai_Header[1] != 0)
        l_ai_Header[1]     = (1 << ((l_ai_Header[1]) - 1));
    if (l_ai_Header[2] != 0)
        l_ai_Header[2]     = (1 << ((l_ai_Header[2]) - 1));
    if (l_ai_Header[3] != 0)
        l_ai_Header[3]     = (1 << ((l_ai_Header[3]) - 1));

    // Creates fresh zeroed histogram arrays before the first pass; each pass's table then replaces
    // the counts.
    COMP_init_hiso();

	// Bands are decoded into this buffer back to back in the order 0, 1, 2, 3, the layout that
	// COMP_unprocess_image splits again.
	l_puc_UncompressedImage = new byte[i_i_NCol * i_i_NLin];
        if (l_puc_UncompressedImage == null)
        {
			if (help)
                                Console.WriteLine(TAG + logTag + "COMPRESS_RET_ALLOC_FAILED");  
            return COMPRESS_RET_ALLOC_FAILED;
        }

        // Each pass reads its histogram table, then its coded stream. l_i_CompressedIndex advances
        // by the bytes each one consumed, so the next pass starts right after. The copies let both
        // callees index from 0.
        for (l_i_Pass = 0; l_i_Pass <= l_ai_Header[0]; l_i_Pass++)
        {
			byte[] c1 = new byte[i_i_CompressedImageSize - l_i_CompressedIndex];
            Array.Copy(i_puc_CompressedImage, l_i_CompressedIndex, c1, 0, i_i_CompressedImageSize - l_i_CompressedIndex);
            l_i_Ret = COMP_read_histo(c1);
            if (l_i_Ret < 0)
            {
                break;
            }
            l_i_CompressedIndex += l_i_Ret;
            byte[] c2 = new byte[i_i_CompressedImageSize - l_i_CompressedIndex];
            Array.Copy(i_puc_CompressedImage, l_i_CompressedIndex, c2, 0, i_i_CompressedImageSize - l_i_CompressedIndex);
		l_i_Ret = COMP_arit_decode(c2
												, (i_i_CompressedImageSize - l_i_CompressedIndex),
												 i_i_NCol, l_ai_Nlin[l_i_Pass], l_puc_UncompressedImage, l_i_Size[l_i_Pass]);	
		if (l_i_Ret < 0)
            {
                break;
            }
            l_i_CompressedIndex += l_i_Ret;
        }
        // The image is rebuilt only when every pass succeeded. Otherwise the negative code is
        // returned and o_puc_Image is left untouched.
        if (l_i_Ret >= 0)
        {
            COMP_unprocess_image(o_puc_Image, i_i_NCol, i_i_NLin, l_puc_UncompressedImage, l_ai_Header[ 1 ], l_ai_Header[ 2 ], l_ai_Header[ 3 ]);
            l_i_Ret = 0;
        }
		// Releases the shared arrays after a successful decode and after a failed pass alike.
		COMP_free_histo();
		l_puc_UncompressedImage = null;
			if (help)
                 Console.WriteLine(TAG + logTag + "retval l_i_Ret : " + l_i_Ret.ToString());
       return l_i_Ret;
    }

    private static int COMP_init_hiso()
{
    g_i_HistoTotalCount		= 0;

			g_pui_HistoCount = new int[1024];
        g_pui_HistoLeftCount = new int[1024];

		
    return 0;
}
    /// <summary>
    /// Decodes 256 counts from a run-length format, then turns them into the cumulative tables.
    /// Returns the number of table bytes read.
    /// </summary>
    private static int COMP_read_histo(byte[] i_puc_ReadHisto)
{
    int i, l_i_Count;
    byte[] dictionary = i_puc_ReadHisto;
    int dictionaryindex = 0;
    for (i = 0; i < 256; ++i)
    {
        if (dictionaryindex >= dictionary.Length)
            return COMPRESS_RET_CORRUPTED_IMAGE;
        l_i_Count = dictionary[dictionaryindex++];
        // High bit set: if bit 6 is also set, the entry is a 14-bit count made of the low 6 bits
        // plus the next byte shifted left by 6, so 0xC5 0x03 gives 5 + 192 = 197. If bit 6 is
        // clear, the low 6 bits give a run of zero counts, so 0x83 zeroes three symbols.
        if ((l_i_Count & 0x80) != 0)
        {
            l_i_Count &= 127;
            if ((l_i_Count & 64) != 0)
            {
                if (dictionaryindex >= dictionary.Length)
                    return COMPRESS_RET_CORRUPTED_IMAGE;
                if (g_pui_HistoCount != null)
                    g_pui_HistoCount[ i ] = (l_i_Count & 63) + (dictionary[dictionaryindex++] << 6);
            }
            else
            {
                for ( ; l_i_Count != 0; --l_i_Count)
                {
                    if( g_pui_HistoCount != null )
                        g_pui_HistoCount[i++] = 0;
                }
                // Undoes the run's last increment so that the outer ++i lands on the symbol after
                // the run.
                --i;
            }
        }
        else
        {
            // High bit clear: the byte itself is the count, 0-127.
            if (g_pui_HistoCount != null)
                g_pui_HistoCount[i] = l_i_Count;
        }
    }
    if( g_pui_HistoLeftCount != null )
        g_pui_HistoLeftCount[ 0 ] = 0;
    // Example: counts 3, 0, 5 for symbols 0-2 give cumulative counts 3, 3, 8 and left counts 0, 3,
    // 3.
    for (i = 1; i < 256; ++i)
    {
        if (g_pui_HistoCount != null && g_pui_HistoLeftCount != null)
        {
            g_pui_HistoCount[ i ] += g_pui_HistoCount[i - 1];
            g_pui_HistoLeftCount[ i ] = g_pui_HistoCount[i - 1];
        }
    }
    if( g_pui_HistoCount != null )
        g_i_HistoTotalCount	= g_pui_HistoCount[ 255 ];
    return dictionaryindex;
}
    /// <summary>
    /// A 16-bit arithmetic decoder against the shared cumulative histogram, writing from
    /// i_i_Offset, the pass's band offset. It returns the number of input bytes consumed, with a
    /// partly used last byte counted in full.
    /// </summary>
    private static int	COMP_arit_decode(byte[] i_puc_Image ,int i_i_CompressedSize, 
												int i_i_NCol, int i_i_NLin, byte[] o_puc_Output, int i_i_Offset)
{
	string logTag = "COMP_arit_decode() - ";
	int l_i_Bits;
	int l_i_Value;
	long l_i_High;
	long l_i_Low;
	long l_i_Range;
	int l_i_Pos;
	int l_i_Index;
	int l_i_Symbol;
	int l_i_Cum;
	int l_i_SymbolCount = 0;
	int l_i_InitialSize = i_i_CompressedSize;

	// Bits are read most significant first, starting at bit 7 of byte 0.
	l_i_Bits = 7;
	l_i_Low = 0;
	l_i_Value = 0;
	l_i_High = 65535;
	l_i_Pos = 0;
	// Primes the 16-bit value register with the first 16 bits.
	for (l_i_Index = 0; l_i_Index < 16; l_i_Index++)
	{
		if (l_i_Pos >= i_puc_Image.Length)
			return COMPRESS_RET_CORRUPTED_IMAGE;
		l_i_Value = (l_i_Value << 1) + ( (i_puc_Image[l_i_Pos] >> (l_i_Bits)) & 1);
		if ((l_i_Bits--) == 0)
		{
			l_i_Bits = 7;
			l_i_Pos++;
			// i_i_CompressedSize counts the whole bytes still available; running past zero means
			// the stream is truncated.
			if ((i_i_CompressedSize--) == 0)
				return COMPRESS_RET_CORRUPTED_IMAGE;
		}
	}
        int i = i_i_Offset;
	
	// For a pass, i_i_NLin is the band's row count from the caller, so NCol*NLin samples are
	// decoded.
	while (l_i_SymbolCount < (i_i_NCol * i_i_NLin))
	{
		if (i >= o_puc_Output.Length || g_i_HistoTotalCount <= 0)
			return COMPRESS_RET_CORRUPTED_IMAGE;
		l_i_Range	= l_i_High - l_i_Low + 1;
		if (l_i_Range <= 0)
			return COMPRESS_RET_CORRUPTED_IMAGE;
		// Maps the value's position in [low, high] to a cumulative count. Example: low 0, high
		// 65535, total 8 and value 30000 give (30001*8-1)/65536 = 3. With cumulative counts 3, 3,
		// 8 that is symbol 2, and the interval narrows to low 24576, high 65535.
		l_i_Cum = (int)((((l_i_Value - l_i_Low + 1) * g_i_HistoTotalCount) - 1) / l_i_Range);
		l_i_Symbol = COMP_histo_fnd_symbol(l_i_Cum);
		o_puc_Output[i]  = (byte) l_i_Symbol;
                i++;
		l_i_SymbolCount++;
		l_i_High = l_i_Low + l_i_Range * g_pui_HistoCount[ l_i_Symbol ] / g_i_HistoTotalCount - 1;
		l_i_Low += l_i_Range * g_pui_HistoLeftCount[ l_i_Symbol ] / g_i_HistoTotalCount;
		// Renormalises the interval. One wholly in the upper half is shifted down by HALF, one
		// inside the middle half by QTR, and one in the lower half is left in place; each then
		// doubles and takes in the next bit. The loop stops when the interval straddles HALF
		// without fitting inside the middle half.
		while (true)
		{
			if (l_i_High >= HALF)
			{
				if (l_i_Low >= HALF)
				{
					l_i_Value -= HALF;
					l_i_Low -= HALF;
					l_i_High -= HALF;
				}
				else if (l_i_Low >= QTR && l_i_High < THREEQTR)
				{
					l_i_Value -= QTR;
					l_i_Low -= QTR;
					l_i_High -= QTR;
				}
				else
				{
					break;
				}
			}
			l_i_Low 	= l_i_Low * 2;
			l_i_High 	= 1 + 2 * l_i_High;
			if (l_i_Pos >= i_puc_Image.Length)
				return COMPRESS_RET_CORRUPTED_IMAGE;
			l_i_Value 	= (l_i_Value << 1) + ( (i_puc_Image[l_i_Pos] >> (l_i_Bits)) & 1);
			if( (l_i_Bits--) == 0 )
			{
				l_i_Bits = 7;
				l_i_Pos++;
				if( (i_i_CompressedSize--) == 0 )
							{
				if (help)
                 Console.WriteLine(TAG + logTag + "loop :end y " + l_i_Pos.ToString());
				if (help)
                 Console.WriteLine(TAG + logTag + "loop :end " + i_i_CompressedSize.ToString());
					return COMPRESS_RET_CORRUPTED_IMAGE;
				}
			}
		}
	}
	// A partly read last byte counts as consumed, so the next pass begins on a byte boundary.
	if (l_i_Bits != 7)
	{
		if ((i_i_CompressedSize--) == 0)
			{
				if (help)
                 Console.WriteLine(TAG + logTag + "COMP_arit_decode i_i_CompressedSize in if loop :end " + i_i_CompressedSize.ToString());
				return COMPRESS_RET_CORRUPTED_IMAGE;
			}
	}
	return	l_i_InitialSize - i_i_CompressedSize;

}
    /// <summary>
    /// Splits the band buffer into four quarter-size bands, with absent bands left zero, and
    /// rebuilds each 2x2 block from one sample of each band.
    /// </summary>
    private static int		COMP_unprocess_image(byte[] o_puc_Image, 
int i_i_NCol, int i_i_NLin, 
byte[] i_puc_ProcessedImage,
int i_i_Param0, int i_i_Param12, int i_i_Param3
)
{
	byte[] c0 = new byte[i_i_NCol * i_i_NLin / 4];
    	byte[] c1 = new byte[i_i_NCol * i_i_NLin / 4];
	byte[] c2 = new byte[i_i_NCol * i_i_NLin / 4];
	byte[] c3 = new byte[i_i_NCol * i_i_NLin / 4];
    	Array.Copy(i_puc_ProcessedImage, 0, c0, 0, i_i_NCol * i_i_NLin / 4);

	if (i_i_Param12 != 0)
	{
	Array.Copy(i_puc_ProcessedImage, i_i_NCol * i_i_NLin / 4, c1, 0, i_i_NCol * i_i_NLin / 4);
	Array.Copy(i_puc_ProcessedImage, (2*i_i_NCol * i_i_NLin / 4), c2, 0, i_i_NCol * i_i_NLin / 4);
	}

	if (i_i_Param3 != 0)
	{
	Array.Copy(i_puc_ProcessedImage, (3*i_i_NCol * i_i_NLin / 4), c3, 0, i_i_NCol * i_i_NLin / 4);
	}
    	byte l_uc_Temp;
	byte l_uc_Temp1;
		byte l_uc_Temp2;
		byte l_uc_Temp3;
 		byte        l_uc_V1, l_uc_V2;
 		int  l_i_Col, l_i_Lin;
 		int   l_i_Index;
	l_i_Index = 0;
	l_uc_Temp = 0;
	l_uc_Temp1 = 0;
	l_uc_Temp2 = 0;
	l_i_Lin = 0;
	for (l_i_Lin = 0; l_i_Lin < i_i_NLin; l_i_Lin += 2)
	{
		l_i_Col = 0;
			for (l_i_Col = 0; l_i_Col < i_i_NCol; l_i_Col += 2)
		{
			// Band 0 is delta-coded: each sample adds the previous decoded one, modulo 256, across
			// the whole band without restarting per row. For example, 100, 3, 250 decode to 100,
			// 103, 97.
			if (l_i_Index > 0)
				c0[l_i_Index] = (byte) ((c0[l_i_Index] + c0[l_i_Index - 1]) & 0xff);
			// Band samples are scaled by the multipliers from the header, and the results wrap to
			// 8 bits.
			l_uc_V1    = (byte) ((c0[ l_i_Index ] * i_i_Param0) & 0xff);
			// When bands are absent, their terms keep their initial zero for the whole image.
			if (i_i_Param12 != 0)
			{
				l_uc_Temp    = (byte) (c1[ l_i_Index ] * i_i_Param12);
				l_uc_Temp2    = (byte) (c2[ l_i_Index ] * i_i_Param12);
			}
			if (i_i_Param3 != 0)
				l_uc_Temp1    = (byte) (c3[ l_i_Index ] * i_i_Param3);
			l_i_Index++;
				// With Temp from band 1, Temp2 from band 2 and Temp1 from band 3, the pixels are
				// computed as follows, each wrapped to a byte: top-left = V1+Temp+Temp2+Temp1,
				// top-right = V1-Temp+Temp2-Temp1, bottom-left = V1+Temp-Temp2-Temp1, bottom-right
				// = V1-Temp-Temp2+Temp1. Example: V1 100, Temp 10 and the others 0 give 110, 90,
				// 110, 90.
				l_uc_V2         = (byte) (l_uc_V1 + l_uc_Temp + l_uc_Temp2 + l_uc_Temp1);      
        		l_uc_V2    = l_uc_V2 < 0 ? (byte) 0
					       :l_uc_V2 > 255 ? (byte) 255
						   : l_uc_V2;
        		o_puc_Image[i_i_NCol * l_i_Lin + l_i_Col]  = (byte) (l_uc_V2 & 0xff);
						   	
				l_uc_V2   	= (byte) (l_uc_V1 - l_uc_Temp + l_uc_Temp2 - l_uc_Temp1);      
        		l_uc_V2    = l_uc_V2 < 0 ? (byte) 0
					       :l_uc_V2 > 255 ? (byte) 255
						   : l_uc_V2;
        		o_puc_Image[i_i_NCol * l_i_Lin + l_i_Col + 1]  = (byte) (l_uc_V2 & 0xff);

				l_uc_Temp3   	= (byte) (l_uc_V1 + l_uc_Temp - l_uc_Temp2 - l_uc_Temp1);      
        		l_uc_Temp3    = l_uc_Temp3 < 0 ? (byte) 0
					       :l_uc_Temp3 > 255 ? (byte) 255
						   : l_uc_Temp3;
        		o_puc_Image[i_i_NCol * (l_i_Lin+1) + l_i_Col]  = (byte) (l_uc_Temp3 & 0xff);

				l_uc_Temp3         = (byte) (l_uc_V1 - l_uc_Temp - l_uc_Temp2 + l_uc_Temp1);      
        		l_uc_Temp3    = l_uc_Temp3 < 0 ? (byte) 0
					       :l_uc_Temp3 > 255 ? (byte) 255
						   : l_uc_Temp3;
        		o_puc_Image[i_i_NCol * (l_i_Lin+1) + l_i_Col + 1]  = (byte) (l_uc_Temp3 & 0xff);
		}
	}
    return 0;
}
    private static int	COMP_free_histo()
	{
			g_pui_HistoLeftCount=null;
			g_pui_HistoCount=null;
		return	0;
	}
    /// <summary>
    /// Linear search for the first symbol whose cumulative count exceeds i_i_cum. Returns 0 if none
    /// does.
    /// </summary>
    private static int		COMP_histo_fnd_symbol(int i_i_cum)
{
    for (int l_i_Char = 0; l_i_Char < 256; ++l_i_Char)
    {
        if( g_pui_HistoCount[ l_i_Char ] > i_i_cum )
            return l_i_Char;
    }
    return	0;
}
        /// <summary>
        /// Builds an 8-bit bitmap from a raw image that carries the 12-byte header, writes it to
        /// bmpfilename, opens it with Process.Start and returns the bytes. Any exception yields
        /// null, including one raised while opening the file after it was written.
        /// </summary>
        public static byte[] bConvertRaw2bmp(byte[] rawbuffer, long rawbuffersize, string bmpfilename)
        {
            string logTag = "bConvertRaw2bmp() - ";

            try
            {
                int index = 0;
                // Drops the 12 raw header bytes and adds 54 header bytes and a 1024-byte palette,
                // so a 92172-byte raw image gives 93238.
                long bmpsize = rawbuffersize + 54 + 1024 - 12;
                byte[] outbitmap = new byte[bmpsize];

                // Offset of the pixel data: 54 header bytes plus the 1024-byte palette.
                int headersize = 1078;
                int infosize = 40;
                // Rows and columns come from the same little-endian header fields that
                // Compress_Getrawimagesize reads.
                int lin = ((rawbuffer[3] << 8) | (rawbuffer[2]));
                int col = ((rawbuffer[5] << 8) | (rawbuffer[4]));
                int numberofplanes = 1;
                // Byte 11 is 8 for images produced by COMPRESS_uncompress_image.
                int biBitCount = rawbuffer[11];

                //bmp header begins
                //Identifier(magic number)
                //'B'
                outbitmap[0] = (byte)'B';

                //'M'
                outbitmap[1] = (byte)'M';

                //File size
                outbitmap[2] = (byte)bmpsize;
                outbitmap[3] = (byte)(bmpsize >> 8);
                outbitmap[4] = (byte)(bmpsize >> 16);
                outbitmap[5] = (byte)(bmpsize >> 24);

                //Application Reserved.Should be set to zero.
                outbitmap[6] = 0;
                outbitmap[7] = 0;
                outbitmap[8] = 0;
                outbitmap[9] = 0;


                outbitmap[10] = (byte)headersize;
                outbitmap[11] = (byte)(headersize >> 8);
                outbitmap[12] = (byte)(headersize >> 16);
                outbitmap[13] = (byte)(headersize >> 24);

                outbitmap[14] = (byte)infosize;
                outbitmap[15] = (byte)(infosize >> 8);
                outbitmap[16] = (byte)(infosize >> 16);
                outbitmap[17] = (byte)(infosize >> 24);

                // Width of image
                outbitmap[18] = (byte)col;
                outbitmap[19] = (byte)(col >> 8);
                outbitmap[20] = (byte)(col >> 16);
                outbitmap[21] = (byte)(col >> 24);

                outbitmap[22] = (byte)lin;
                outbitmap[23] = (byte)(lin >> 8);
                outbitmap[24] = (byte)(lin >> 16);
                outbitmap[25] = (byte)(lin >> 24);

                //Numer of planes(must be1)
                outbitmap[26] = (byte)numberofplanes;
                outbitmap[27] = (byte)(numberofplanes >> 8);

                outbitmap[28] = (byte)(biBitCount);
                outbitmap[29] = (byte)(biBitCount >> 8);

                // Compression, image size, both resolutions and both colour counts are left zero.
                outbitmap[30] = (byte)(0);
                outbitmap[31] = (byte)(0);
                outbitmap[32] = 0;
                outbitmap[33] = 0;

                outbitmap[34] = (byte)(0);
                outbitmap[35] = (byte)(0);
                outbitmap[36] = 0;
                outbitmap[37] = 0;

                outbitmap[38] = (byte)(0);
                outbitmap[39] = (byte)(0);
                outbitmap[40] = 0;
                outbitmap[41] = 0;

                outbitmap[42] = (byte)(0);
                outbitmap[43] = (byte)(0);
                outbitmap[44] = 0;
                outbitmap[45] = 0;

                outbitmap[46] = (byte)(0);
                outbitmap[47] = (byte)(0);
                outbitmap[48] = 0;
                outbitmap[49] = 0;

                outbitmap[50] = (byte)(0);
                outbitmap[51] = (byte)(0);
                outbitmap[52] = 0;
                outbitmap[53] = 0;

                // Writes a 256-entry grey palette in which entry i has blue, green and red all
                // equal to i, followed by a zero byte.
                index = 54;
                for (int i = 0; i <= 255; i++)
                {
                    outbitmap[index++] = (byte)(i);
                    outbitmap[index++] = (byte)(i);
                    outbitmap[index++] = (byte)(i);
                    outbitmap[index++] = (byte)(0);
                }
                // Copies the pixels in raw order straight after the palette, at offset 1078.
                Array.Copy(rawbuffer, 12, outbitmap, index, rawbuffersize - 12);
                // Replaces any existing file of that name.
                File.WriteAllBytes(bmpfilename, outbitmap);
                Process.Start(bmpfilename);
                return outbitmap;
            }
            catch (Exception e)
            {
                if (help)
                    Console.WriteLine(TAG + logTag + "Exception : " + e);
                return null;
            }
        }

}

}
