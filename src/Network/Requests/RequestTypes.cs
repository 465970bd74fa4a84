/*
 * Defines request kinds and token kinds for network calls, and a connection-state enum declared
 * outside the namespace. RequestTypes values run 0, 1, 2 and then jump to the explicit 20, 30, 31
 * and 40.
 */
namespace PELRAZO.Network.Requests
{
    public enum RequestTypes
    {
        DEFAULT,
        LOGIN,
        PING,
        GET_DCMAPS_MASTERDATA = 20,
        GET_DCMAPS_FILELIST = 30,
        GET_DCMAPS_FILE = 31,
        SET_DCMAPS_REPORTPART = 40
    }

    public enum TokenTypes
    {
        SIMPLE,
        SIGNED
    }
}

public enum NetworkState
{
    Unknown,
    ConnectedWifi,
    ConnectedData,
    Disconnected
}
