/*
 * Reports errors through FormPlugin.SetOrShowErrMsg. The exception overload first checks
 * Data["Exception_Common"] against a few codes, some of which also need marker text in the
 * message. A match shows a shortened or fixed message and returns without raising onError.
 * Otherwise, it and the string overload append the module and form names and then raise onError.
 */
using System;

using System.Windows.Forms;

namespace PluginInterface
{
    public delegate void TonError();

    public class _Error
    {
        public event TonError onError;

        public _Error()
        {

        }

        public void Write(string modName,string formName,string message)
        {
            FormPlugin.SetOrShowErrMsg (message + "…module：" + modName + "…form：" + formName);
            if (onError != null) onError();
        }

        public void Write(string modName, string formName, Exception exception)
        {
            //有特殊錯誤訊息時, 請排在最上方, Data[Exception_Common]為註記特殊錯誤編號
            if (exception.Data["Exception_Common"] != null && (exception.Data["Exception_Common"].ToString() == "33301" || exception.Data["Exception_Common"].ToString() == "33302"))
            {
                string strErrorMessage = exception.Message;
                // Only the part of the message before the marker text is kept; a message without
                // the marker is shown whole.
                if (strErrorMessage.IndexOf(" (一切) 資訊：") >= 0)
                {
                    strErrorMessage = strErrorMessage.Substring(0, strErrorMessage.IndexOf(" (一切) 資訊："));
                }
                FormPlugin.SetOrShowErrMsg(strErrorMessage);
                return;
            }

            if (exception.Data["Exception_Common"] != null && exception.Data["Exception_Common"].ToString() == "85300" && exception.Message.IndexOf("要壓制之物件必須放在物件群組內") >= 0)
            {
                FormPlugin.SetOrShowErrMsg("專案已結案無法存檔");
                return;
            }

            if (exception.Data["Exception_Common"] != null && (exception.Data["Exception_Common"].ToString() == "13326" || exception.Data["Exception_Common"].ToString() == "13327"))
            {
                FormPlugin.SetOrShowErrMsg("此使用者已被勾選，不可刪除型號資料！<br>" + exception.Message);
                return;
            }

            if (exception.Data["Exception_Common"] != null && exception.Data["Exception_Common"].ToString() == "30352" && exception.Message.IndexOf("無法修改明細") >= 0)
            {
                FormPlugin.SetOrShowErrMsg("此使用者已被勾選，不可修改使用者帳號！<br>" + exception.Message);
                return;
            }

            // Every other exception ends up here. ToString adds the exception type and stack trace
            // to the message.
            FormPlugin.SetOrShowErrMsg(exception.ToString() + "…module：" + modName + "…form：" + formName);
            if (onError != null) onError();
        }
    }
}
