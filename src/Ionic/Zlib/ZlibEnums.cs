/*
 * Zlib compression enums and constants: levels zero to nine with named aliases, compress or
 * decompress mode, strategies, flush kinds, status codes, working buffer sizes and stream flavors.
 */
namespace Ionic.Zlib
{
    internal enum BlockState
    {
        NeedMore = 0,
        BlockDone,
        FinishStarted,
        FinishDone
    }

    public enum CompressionLevel
    {
        /// <summary>
        /// Several names share a value: None and Level0, BestSpeed and Level1, Default and Level6,
        /// BestCompression and Level9, so converting one of these values to a string may give
        /// either name.
        /// </summary>
        None           =  0,
        Level0         =  0,
        BestSpeed      =  1,
        Level1         =  1,
        Level2         =  2,
        Level3         =  3,
        Level4         =  4,
        Level5         =  5,
        Default        =  6,
        Level6         =  6,
        Level7         =  7,
        Level8         =  8,
        BestCompression=  9,
        Level9         =  9,
    }

    public enum CompressionMode
    {
        Compress= 0,
        Decompress = 1,
    }

    public enum CompressionStrategy
    {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2,
    }

    internal enum DeflateFlavor
    {
        Store,
        Fast,
        Slow
    }

    public enum FlushType
    {
        None = 0,
        Partial,
        Sync,
        Full,
        Finish,
    }

    public static class ZlibConstants
    {
        public const int WindowBitsMax          = 15;  // 32K LZ77 window
        public const int WindowBitsDefault      = 15;
        /// <summary>
        /// The status codes follow zlib: zero is OK, one is stream end, two means a dictionary is
        /// needed, and negative values are errors.
        /// </summary>
        public const int Z_OK                   = 0;
        public const int Z_STREAM_END           = 1;
        public const int Z_NEED_DICT            = 2;
        public const int Z_STREAM_ERROR         = -2;
        public const int Z_DATA_ERROR           = -3;
        public const int Z_BUF_ERROR            = -5;
        public const int WorkingBufferSizeDefault = 16384;
        public const int WorkingBufferSizeMin     = 1024;
    }

    internal enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }
}
