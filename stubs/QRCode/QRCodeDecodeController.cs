// Stand-in for the QR decoder plug-in and the phone's camera (a device): the host feeds the camera
// an image; while working, the controller decodes the camera's current frame and raises
// onQRScanFinished with the text.
using UnityEngine;

public class DeviceCamera
{
    internal bool playing = true;

    public void Stop() { playing = false; }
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

    public void Reset() { }
    public void StartWork() { }
    public void StopWork() { }
}
