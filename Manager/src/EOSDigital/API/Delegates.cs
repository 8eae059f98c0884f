/*
 * Declares the callback signatures for camera and SDK events: camera list changes, downloads,
 * live-view frames passed as streams, progress counts, and object, property and state events that
 * carry SDK event IDs with an int parameter or a native pointer.
 */
using System;
using System.IO;

namespace EOSDigital.API
{
    public delegate void CameraAddedHandler(CanonAPI sender);

    public delegate void CameraUpdateHandler(Camera sender);

    public delegate void DownloadHandler(Camera sender, DownloadInfo Info);

    public delegate void GeneralExceptionHandler(object sender, Exception ex);

    public delegate void LiveViewUpdate(Camera sender, Stream img);

    public delegate void ObjectChangeHandler(Camera sender, EOSDigital.SDK.ObjectEventID eventID, IntPtr reference);

    public delegate void ProgressHandler(object sender, int progress);

    public delegate void PropertyChangeHandler(Camera sender, EOSDigital.SDK.PropertyEventID eventID, EOSDigital.SDK.PropertyID propID, int parameter);

    public delegate void SDKExceptionHandler(object sender, EOSDigital.SDK.ErrorCode ex);

    public delegate void StateChangeHandler(Camera sender, EOSDigital.SDK.StateEventID eventID, int parameter);
}
