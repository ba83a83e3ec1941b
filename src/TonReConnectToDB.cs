/*
 * Callback type that is handed an SqlConnection and the name of a form.
 */
using System.Data.SqlClient;

namespace PluginInterface
{
    public delegate void TonReConnectToDB(SqlConnection ConnInner, string origin_form_name);
}
