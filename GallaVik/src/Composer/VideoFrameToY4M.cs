using GallaVik.Interfaces;

using System.IO;

namespace GallaVik.Composer
{
    /// <summary>
    /// Provides methods for saving captured video frames to Y4M files.
    /// </summary>
    public class VideoFrameToY4M
    {


        /// <summary>
        /// Save the captured video frame to a YUV4MPEG2 format file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="Frame"></param>
        public void SaveFrameToY4M(string path, IVideoRecordingFrame_YCbCr Frame)
        {
            // Writes one frame as a standalone YUV4MPEG2 file with a frame rate of 1:1,
            // overwriting any existing file at the path.
            using (StreamWriter sw = new StreamWriter(new FileStream(path, FileMode.Create)))
            {
                // Any chroma format other than C420 is labelled 444.
                string flagchroma = Frame.ChromaFormat == ChromaSubsampling.C420 ? "420jpeg" : "444";
                string header = $"YUV4MPEG2 W{Frame.FrameWidth} H{Frame.FrameHeight} F1:1 Ip A1:1 C{flagchroma}\n";
                sw.Write(header);
                sw.Write("FRAME\n");
                // The text writer must be flushed before raw plane bytes go to the base stream.
                // Otherwise the buffered header text would land after the pixel data.
                sw.Flush();

                // Planes are written in Y, Cb, Cr order, which is the layout Y4M expects after
                // each FRAME marker.
                sw.BaseStream.Write(Frame.YPlane, 0, Frame.YPlane.Length);
                sw.BaseStream.Write(Frame.CbPlane, 0, Frame.CbPlane.Length);
                sw.BaseStream.Write(Frame.CrPlane, 0, Frame.CrPlane.Length);

            }
        }

    }
}
