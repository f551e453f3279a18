// Stand-in for Xamarin.Mac's AVFoundation.AVCaptureDevice authorization check, so the project's macOS code runs on
// Linux. Linux has no camera/microphone privacy prompt: access is the device nodes' file permissions, so the status is
// read from /dev/video* (video) and the ALSA capture nodes /dev/snd/pcmC*D*c (audio).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace AVFoundation;

public enum AVAuthorizationMediaType
{
    Video,
    Audio
}

public enum AVAuthorizationStatus
{
    NotDetermined,
    Restricted,
    Denied,
    Authorized
}

public class AVCaptureDevice
{
    private const int ReadWrite = 2 | 4; // W_OK | R_OK

    [DllImport("libc", SetLastError = true)]
    private static extern int access(string path, int mode);

    /// <summary>
    /// Authorized when this process may read and write at least one capture device node, Denied when nodes exist but
    /// none is accessible, NotDetermined when there is no such device.
    /// </summary>
    public static AVAuthorizationStatus GetAuthorizationStatus(AVAuthorizationMediaType mediaType)
    {
        var nodes = mediaType == AVAuthorizationMediaType.Video
            ? Find("/dev", "video*")
            : Find("/dev/snd", "pcmC*D*c");
        if (nodes.Length == 0)
        {
            return AVAuthorizationStatus.NotDetermined;
        }

        return nodes.Any(node => access(node, ReadWrite) == 0) ? AVAuthorizationStatus.Authorized : AVAuthorizationStatus.Denied;
    }

    private static string[] Find(string folder, string pattern)
    {
        return Directory.Exists(folder) ? Directory.GetFiles(folder, pattern) : Array.Empty<string>();
    }
}
