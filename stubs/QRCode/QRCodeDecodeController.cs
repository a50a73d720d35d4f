// Stand-in for the QR decoder plug-in and the phone's camera (a device): the host feeds the camera
// an image; while working, the controller decodes the camera's current frame on the frame loop
// (decoding is handed to ZXing.Net) and raises onQRScanFinished with the text.
using System.Collections.Generic;
using UnityEngine;
using ZXing;

public class DeviceCamera
{
    private byte[] frame;
    private int frameWidth;
    private int frameHeight;

    /// <summary>Host side: whether the camera is on (it is from the start, until Stop).</summary>
    public bool isPlaying { get; private set; } = true;

    public void Stop() { isPlaying = false; }

    /// <summary>Host side: the image in front of the camera, 4 bytes a pixel (R, G, B, A), rows from the top.</summary>
    public void SetFrame(byte[] rgba, int width, int height)
    {
        frame = rgba;
        frameWidth = width;
        frameHeight = height;
    }

    /// <summary>The current frame as the decoder reads it; none while the camera is off or sees nothing.</summary>
    internal LuminanceSource CurrentFrame()
    {
        if (!isPlaying || frame == null)
        {
            return null;
        }
        return new RGBLuminanceSource(frame, frameWidth, frameHeight, RGBLuminanceSource.BitmapFormat.RGBA32);
    }
}

public class DeviceCameraController : MonoBehaviour
{
    private DeviceCamera camera = new DeviceCamera();

    public DeviceCamera dWebCam { get { return camera; } }
}

public class QRCodeDecodeController : MonoBehaviour
{
    public delegate void QRScanFinished(string str);

    public event QRScanFinished onQRScanFinished;

    public DeviceCameraController e_DeviceController;

    private bool isWorking = true;
    private bool isDecoded;
    private BarcodeReaderGeneric reader = new BarcodeReaderGeneric
    {
        Options = { PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE } }
    };

    /// <summary>Re-arms decoding, which pauses after each result.</summary>
    public void Reset() { isDecoded = false; }
    public void StartWork() { isWorking = true; }
    public void StopWork() { isWorking = false; }

    private void Update()
    {
        if (!isWorking || isDecoded || e_DeviceController == null)
        {
            return;
        }
        LuminanceSource image = e_DeviceController.dWebCam.CurrentFrame();
        if (image == null)
        {
            return;
        }
        Result result = reader.Decode(image);
        if (result == null)
        {
            return;
        }
        isDecoded = true;
        if (onQRScanFinished != null)
        {
            onQRScanFinished(result.Text);
        }
    }
}
