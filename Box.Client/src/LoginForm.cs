/*
 * Builds a fixed-size dialog with an instruction, a read-only box holding the authorization
 * address made from the ticket, and an OK button. The button's DialogResult ends a ShowDialog call
 * with OK, and AcceptButton makes Enter do the same. Closing the window any other way gives
 * Cancel. The box is read-only, so the address can be selected and copied but not edited.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Box.Client
{
    /// <summary>
    /// Shown while the user authorizes the ticket at Box.Net; OK closes it.
    /// </summary>
    public class LoginForm : Form
    {
        public LoginForm(string ticket)
        {
            Label label = new Label();
            label.Text = "Open this address, allow access to your Box.Net account, then press OK:";
            label.Location = new Point(12, 12);
            label.Size = new Size(420, 20);

            TextBox address = new TextBox();
            address.ReadOnly = true;
            address.Text = "https://www.box.net/api/1.0/auth/" + ticket;
            address.Location = new Point(12, 36);
            address.Size = new Size(420, 20);

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(357, 66);

            Controls.Add(label);
            Controls.Add(address);
            Controls.Add(ok);
            AcceptButton = ok;
            ClientSize = new Size(444, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Box.Net sign-in";
        }
    }
}
