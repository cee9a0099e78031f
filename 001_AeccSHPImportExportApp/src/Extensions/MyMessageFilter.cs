/*
 * Message filter that watches key-down messages and sets UserPressedEnter when Enter or Space is
 * pressed, while always returning false so every message still reaches its normal handler.
 */
using System.Windows.Forms;

namespace AeccSHPImportExportApp.Extensions
{
    public class MyMessageFilter : IMessageFilter
    {
        public const int WM_KEYDOWN = 0x100;

        public bool UserPressedEnter;


        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != WM_KEYDOWN)
            {
                return false;
            }

            Keys keyCode = (Keys)(int)m.WParam & Keys.KeyCode;

            if (m.Msg == WM_KEYDOWN)
            {
                if (keyCode == Keys.Enter || keyCode == Keys.Space)
                {
                    UserPressedEnter = true;
                }
            }

            return false; // true to filter all messages
        }

    }
}
