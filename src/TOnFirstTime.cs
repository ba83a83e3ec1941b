/*
 * Callback type with no arguments and no result.
 */
namespace PluginInterface
{
    public delegate void TOnFirstTime();
    
}
