/*
 * Callback type for writing a log message with its type, color, bolding, font, display and
 * database options.
 */
using System.Drawing;

namespace PluginInterface
{
    public delegate void TOnWriteLog(string msg, FormPlugin.HomeMessageType msg_type, System.Drawing.Color msg_color
        , bool is_bold, bool is_show_to_home, bool log_to_db, TOnCustomMsgClick onMsgClick, string type_ext, System.Drawing.Font msg_font);

}
