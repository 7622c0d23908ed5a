using System;
using System.Drawing;
using System.Windows.Forms;
using BiomarkerDesktop.Data;

namespace BiomarkerDesktop.Forms
{
    /// <summary>
    /// Acceso del administrador antes de abrir la configuración.
    /// </summary>
    public class FormLogin : Form
    {
        private readonly TextBox txtUsuario;
        private readonly TextBox txtPassword;

        /// <summary>
        /// This is true only after ValidarUsuario accepted the credentials, and it matches
        /// DialogResult.OK.
        /// </summary>
        public bool AccesoPermitido { get; private set; }

        public FormLogin()
        {
            Text = "Ingreso de administrador";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 150);

            Controls.Add(new Label { Text = "Usuario:", Location = new Point(20, 22), AutoSize = true });
            txtUsuario = new TextBox { Name = "txtUsuario", Location = new Point(110, 18), Width = 180 };
            Controls.Add(txtUsuario);

            Controls.Add(new Label { Text = "Contraseña:", Location = new Point(20, 57), AutoSize = true });
            txtPassword = new TextBox { Name = "txtPassword", Location = new Point(110, 53), Width = 180, UseSystemPasswordChar = true };
            Controls.Add(txtPassword);

            var btnIngresar = new Button { Name = "btnIngresar", Text = "Ingresar", Location = new Point(110, 100), Width = 85 };
            btnIngresar.Click += btnIngresar_Click;
            Controls.Add(btnIngresar);

            var btnCancelar = new Button { Name = "btnCancelar", Text = "Cancelar", Location = new Point(205, 100), Width = 85, DialogResult = DialogResult.Cancel };
            Controls.Add(btnCancelar);

            // Enter triggers Ingresar. Escape closes through the Cancel result.
            AcceptButton = btnIngresar;
            CancelButton = btnCancelar;
        }

        private void btnIngresar_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtUsuario.Text) || string.IsNullOrWhiteSpace(txtPassword.Text))
            {
                MessageBox.Show("Ingrese usuario y contraseña.", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The user name is trimmed and the password is passed exactly as typed, the same rule
            // Configuraciones uses when saving.
            if (new SQLiteDB().ValidarUsuario(txtUsuario.Text.Trim(), txtPassword.Text))
            {
                AccesoPermitido = true;
                // Setting DialogResult closes the modal form. After a failure the form stays open
                // for another try.
                DialogResult = DialogResult.OK;
                return;
            }

            MessageBox.Show("Usuario o contraseña incorrectos", "Acceso denegado", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
