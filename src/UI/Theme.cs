using System.Drawing;
using System.Windows.Forms;

namespace WebPrintAgent.UI
{
    /// <summary>
    /// Colours and button style shared by the main window and the dialogs; the values are the
    /// ones MainForm's designer code uses.
    /// </summary>
    internal static class Theme
    {
        public static readonly Color Background = Color.FromArgb(245, 247, 250);
        public static readonly Color Text = Color.FromArgb(6, 78, 59);
        public static readonly Color Muted = Color.FromArgb(107, 114, 128);
        public static readonly Color Sidebar = Color.FromArgb(6, 78, 59);
        public static readonly Color SidebarActive = Color.FromArgb(5, 150, 105);

        public static Button Button(string text, bool primary)
        {
            Button button = new Button
            {
                Text = text,
                Height = 34,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand,
                Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold),
                BackColor = primary ? SidebarActive : Color.White,
                ForeColor = primary ? Color.White : Text
            };
            // Primary buttons are filled green; secondary ones are white with a light border.
            button.FlatAppearance.BorderColor = primary ? SidebarActive : Color.FromArgb(226, 232, 240);
            return button;
        }
    }
}
