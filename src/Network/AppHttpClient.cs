/*
 * Internal class with only an empty constructor and no state.
 */
namespace PELRAZO.Network
{
    class AppHttpClient
    {
        public AppHttpClient()
        { }
    }
}
