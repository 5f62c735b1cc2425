
/*
 * Only declares delegate types. TA_Net_API raises several of its events through them: InitSource
 * carries the master when the source list is complete, and ShowInputFrame carries a device's text
 * input request. Changing a parameter list here changes every subscriber.
 */
namespace TELLAVEL 
{
    /// <summary>
    /// Callback signatures for engine, server and device events shared across the app.
    /// </summary>
    public delegate void Message(string message);
    public delegate void InitSource(ta_source master);
    public delegate void ShowInputFrame(int InputID, int MaxLength, string Text, string Header, int index);
    /// <summary>
    /// TA_Net_API passes the reporting source and the current master, which are the same object
    /// when the master reports.
    /// </summary>
    public delegate void PowerButtonChanged(int DeviceIndex,ta_source source, ta_source master);
    public delegate void NewMediaStatusData(int DeviceIndex,bool masterID);
    public delegate void MediaServerDataChanged();
    public delegate void FoundpowerPlantNetApi();
    public delegate void DataReceived(byte[] data);
    public delegate void RaspDataReceived(byte[] data);
    public delegate void Completed();
    public delegate void ServerLoadCompleted();
    public delegate void NotConnected();
    public delegate void RaspNotConnected();
    public delegate void MediaServerWriteInLogFile(string routine, string message);
    public delegate void PlayListStopped(bool FireAlert);
    public delegate void IndexChanged();
   

}
