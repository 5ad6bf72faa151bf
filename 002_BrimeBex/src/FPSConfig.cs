/*
 * Holds a set of settings in internal fields that other code in the assembly can read directly or
 * through the get/set pairs: finger count, timeout, threshold, template type, compression mode and
 * ratio. Each constructor fills a leading subset of these settings. Anything a constructor skips
 * keeps its field default, so iThreshold stays 100, and iTemplate and iCompressMode take their
 * value-0 members, PK_COMP_V2 and INVALID_MODE.
 */
using System;

namespace BrimeBex
{

    public class FPSConfig
    {
        public FPSConfig()
        {
        }

        /// <summary>
        /// Sets every field but bFFD. No constructor or accessor here touches bFFD, so it stays
        /// false unless assembly code assigns it.
        /// </summary>
        public FPSConfig(int iNoOfFinger, Byte byTimeOut, int iThreshold, TEMPLATETYPE iTemplate, 
            COMPRESSMODE iCompressMode, int iCompressionRatio)
        {
            this.iNoOfFinger = iNoOfFinger;
            this.byTimeOut = byTimeOut;
            this.iThreshold = iThreshold;
            this.iTemplate = iTemplate;
            this.iCompressMode = iCompressMode;
            this.iCompressionRatio = iCompressionRatio;

        }

        /// <summary>
        /// iCompressMode stays INVALID_MODE and iCompressionRatio stays 0.
        /// </summary>
        public FPSConfig(int iNoOfFinger, Byte byTimeOut, int iThreshold, TEMPLATETYPE iTemplate)
        {
            this.iNoOfFinger = iNoOfFinger;
            this.byTimeOut = byTimeOut;
            this.iThreshold = iThreshold;
            this.iTemplate = iTemplate;
        }

        /// <summary>
        /// iThreshold keeps its default of 100, and both enums keep their value-0 members.
        /// </summary>
        public FPSConfig(int iNoOfFinger, Byte byTimeOut)
        {
            this.iNoOfFinger = iNoOfFinger;
            this.byTimeOut = byTimeOut;
        }

        public FPSConfig(int iNoOfFinger, Byte byTimeOut, int iThreshold)
        {
            this.iNoOfFinger = iNoOfFinger;
            this.byTimeOut = byTimeOut;
            this.iThreshold = iThreshold;
        }

        public enum TEMPLATETYPE
        {
            PK_COMP_V2 = 0,
            PK_COMP_NORM = 1,
            PK_MAT = 2,
            PK_MAT_NORM = 3,
            ANSI_378 = 4,
            MINEX_A = 5,
            ISO_FMR = 6,
            ISO_FMC_NS = 7,
            ISO_FMC_CS = 8
        }

        public enum COMPRESSMODE
        {
            INVALID_MODE = 0,
            TEMPLATE_MODE = 1,
            COMPRESSED_MODE = 2,
            UNCOMPRESSED_MODE = 3,
            WSQ_MODE = 4
        }

        public int getNoOfFinger()
        {
            return iNoOfFinger;
        }

        public void setNoOfFinger(int iNoOfFinger)
        {
            this.iNoOfFinger = iNoOfFinger;
        }

        public byte getTimeOut()
        {
            return byTimeOut;
        }

        public void setTimeOut(byte byTimeOut)
        {
            this.byTimeOut = byTimeOut;
        }

        public int getThreshold()
        {
            return iThreshold;
        }

        public void setThreshold(int iThreshold)
        {
            this.iThreshold = iThreshold;
        }

        public TEMPLATETYPE getTemplate()
        {
            return iTemplate;
        }

        public void setTemplate(TEMPLATETYPE Template)
        {
            this.iTemplate = Template;
        }

        public COMPRESSMODE getCompressMode()
        {
            return iCompressMode;
        }

        public void setCompressMode(COMPRESSMODE Compressmode)
        {
            this.iCompressMode = Compressmode;
        }

        public int getCompressRatio()
        {
            return iCompressionRatio;
        }

        /// <summary>
        /// Takes a byte, so ratios set through here are limited to 0–255, even though the field,
        /// the getter and the full constructor use int.
        /// </summary>
        public void setCompressRatio(byte bCompressionRatio)
        {
            this.iCompressionRatio = bCompressionRatio;
        }

        internal int iNoOfFinger;
        internal Byte byTimeOut;
        /// <summary>
        /// The default of 100 applies to every constructor without a threshold argument, including
        /// the parameterless one.
        /// </summary>
        internal int iThreshold = 100;
        internal TEMPLATETYPE iTemplate;
        internal COMPRESSMODE iCompressMode;
        internal bool bFFD;
        internal int iCompressionRatio;

    }

}
