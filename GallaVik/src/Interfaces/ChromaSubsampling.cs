namespace GallaVik.Interfaces
{
    /// <summary>
    /// Defines the type of chroma subsampling used for frames
    /// </summary>
    public enum ChromaSubsampling
    {
        /// <summary>
        /// 4:4:4 chroma, no subsampling
        /// </summary>
        C444,
        /// <summary>
        /// 4:2:0 Chroma space subsampling, JPEG and MPEG 
        /// </summary>
        C420
    }


}
