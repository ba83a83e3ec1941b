/*
 * Callback signatures for a block flag and for an action-code log message.
 */
namespace PluginInterface
{
    public delegate void TBlockWarningLoad(bool IsBlock);

    public delegate void TOnSRLOG(string action_code, string log_msg);
}
