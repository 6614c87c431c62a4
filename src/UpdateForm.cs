/*
 * Builds a fixed-size dialog entirely in code: a centered label and a close button placed by
 * absolute bounds inside a 320 by 120 client area. AcceptButton makes Enter act like a click on
 * the button, which closes the form. Nothing outside the constructor changes its contents.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalsaDex
{
    /// <summary>
    /// 업데이트 안내 창
    /// </summary>
    public class UpdateForm : Form
    {
        private Label versionLabel;
        private Button closeButton;

        public UpdateForm()
        {
            this.Text = Constants.PROGRAM_ALIAS + " 업데이트";
            this.ClientSize = new Size(320, 120);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            versionLabel = new Label();
            versionLabel.Name = "versionLabel";
            // The version shown is this literal, so it must be edited by hand; it is not taken
            // from SystemInfo.appVersion or any setting.
            versionLabel.Text = Constants.PROGRAM_ALIAS + " v1.2.5";
            versionLabel.TextAlign = ContentAlignment.MiddleCenter;
            versionLabel.SetBounds(10, 15, 300, 40);

            closeButton = new Button();
            closeButton.Name = "closeButton";
            closeButton.Text = "닫기";
            closeButton.SetBounds(120, 70, 80, 30);
            closeButton.Click += (s, e) => this.Close();

            this.Controls.Add(versionLabel);
            this.Controls.Add(closeButton);
            this.AcceptButton = closeButton;
        }
    }
}
