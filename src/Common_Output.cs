using System.Data;

namespace PluginInterface
{
    /// <summary>
    /// Result returned by plugin operations. is_succeeded starts false and msg starts empty, so
    /// callers must set success explicitly.
    /// </summary>
    public class Common_Output
    {
        public bool is_succeeded;

        /// <summary>
        /// 如果是正常訊息，非錯誤訊息，可以做顯示
        /// </summary>
        public string msg = string.Empty;

        /// <summary>
        /// 如果是錯誤狀態碼，可做為錯誤訊息顯示
        /// </summary>
        public int status_code;

        /// <summary>
        /// 如果是 ExecuteScalar (檢查用的)，可使用這個精簡欄位回傳
        /// </summary>
        public object scalar_value;

        /// <summary>
        /// 有時會有需要提醒使用者注意錯誤，但也須讓使用者可以繼續操作的情境
        /// </summary>
        public bool is_continue;

        /// <summary>
        /// 儲存檢查結果布林值
        /// </summary>
        public bool bool_result;

        public object object_result;
        public int status;
        public object data;
        public DataTable TableResult;
    }
}
