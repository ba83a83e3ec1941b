/*
 * Named result values: the usual dialog answers plus NotHavePermission.
 */
namespace PluginInterface
{
    public enum ModuleResultType
    {
        About, 
        Cancel,
        Ignore,
        No,
        None,
        OK,
        Retry,
        Yes,
        NotHavePermission
    }
}
