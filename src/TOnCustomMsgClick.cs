/*
 * Parameterless callback type, passed to TOnWriteLog as a message's click handler.
 */
namespace PluginInterface
{
    public delegate void TOnCustomMsgClick();
}
