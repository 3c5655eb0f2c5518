/*
 * Lists four service states: not configured, not connected, connecting and connected.
 */
namespace BelveVo.Controller.SynoRiaService
{
    public enum ImageServiceState
    {
        NotConfigured,
        NotConnected,
        Connecting,
        Connected       
    }
}
