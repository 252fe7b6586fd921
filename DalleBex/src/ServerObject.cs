namespace DalleBex
{
    /// <summary>The update service's remoting object, published by this library's Server under the name "DalleBex".</summary>
    public class ServerObject : UpdateService.ServerObject
    {
    }
}
