namespace PluginInterface
{
    /// <summary>
    /// The user manuals of one module (target_module_form), opened with F1.
    /// </summary>
    public class FUserManuals : FormPlugin
    {
        public string target_module_form = string.Empty;
    }
}
