/*
 * Declares the callback signatures shared by browser and device code. Most are parameterless
 * notifications for the TunIn and vTuner browsers and the UPnP browser. The others carry a
 * message, device data, a keepalive action or source-change details.
 */
using System;

namespace TELLAVEL
{
    public delegate void TunInSetSkips();

    public delegate void TunInItemClick();

    public delegate void TunInMessage(String message);

    public delegate void TunInBrowserDataChanged(string comingfrom);

    public delegate void TunInBrowserReceiveAck();
    public delegate void TunInBrowserLoadCompleted();

    public delegate void vTunerItemClick();

    public delegate void vTunerBrowserDataChanged();

    public delegate void vTunerBrowserReceiveAck();
    public delegate void vTunerBrowserLoadCompleted();

    /// <summary>
    /// These two delegates take identical parameters, so one handler method can subscribe to either
    /// of them.
    /// </summary>
    public delegate void newData(int DeviceIndex, Boolean newDevice, bool masterID, int newStatus);
    public delegate void newVolumeData(int DeviceIndex, Boolean newDevice, bool masterID, int newStatus);

    public delegate void receivekeepalive(int action);

    public delegate void TA_UpnpBrowserDataChanged();
    public delegate void UpdateSpeakerInformations(ta_source master);
    public delegate void UpdateSourceName();
    public delegate void UpdateABCButtonName();
    public delegate void sourcechanged(int device, Boolean reload, string id);
}
