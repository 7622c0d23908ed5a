using System;
using System.Drawing;
using System.Windows.Forms;
using BiomarkerDesktop.Data;

// En el espacio de nombres raíz: los formularios principales lo llaman sin calificar.
namespace BiomarkerDesktop
{
    /// <summary>
    /// Primer uso del kiosco: registra la empresa, el período y el administrador en la base local.
    /// </summary>
    public class FormRegistroEmpresa : Form
    {
        private readonly TextBox txtEmpresa;
        private readonly NumericUpDown numPeriodo;
        private readonly TextBox txtUsuario;
        private readonly TextBox txtPassword;

        public FormRegistroEmpresa()
        {
            Text = "Registro de empresa";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(340, 220);

            txtEmpresa = new TextBox { Name = "txtEmpresa" };
            // Initializers run in the order written, so Minimum and Maximum must come before
            // Value. With the default Maximum of 100, the year would throw.
            numPeriodo = new NumericUpDown { Name = "numPeriodo", Minimum = 2000, Maximum = 2100, Value = DateTime.Now.Year };
            txtUsuario = new TextBox { Name = "txtUsuario" };
            txtPassword = new TextBox { Name = "txtPassword", UseSystemPasswordChar = true };

            int y = 20;
            // Four label/field rows 35 px apart from y = 20. After the loop y is 160, which puts
            // the buttons at 175.
            foreach (var (texto, control) in new (string, Control)[]
                     { ("Empresa (ID):", txtEmpresa), ("Período:", numPeriodo), ("Usuario:", txtUsuario), ("Contraseña:", txtPassword) })
            {
                Controls.Add(new Label { Text = texto, Location = new Point(20, y + 4), AutoSize = true });
                control.Location = new Point(130, y);
                control.Width = 180;
                Controls.Add(control);
                y += 35;
            }

            var btnRegistrar = new Button { Name = "btnRegistrar", Text = "Registrar", Location = new Point(130, y + 15), Width = 85 };
            btnRegistrar.Click += btnRegistrar_Click;
            Controls.Add(btnRegistrar);

            var btnCancelar = new Button { Name = "btnCancelar", Text = "Cancelar", Location = new Point(225, y + 15), Width = 85, DialogResult = DialogResult.Cancel };
            Controls.Add(btnCancelar);

            AcceptButton = btnRegistrar;
            CancelButton = btnCancelar;
        }

        private void btnRegistrar_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtEmpresa.Text) || string.IsNullOrWhiteSpace(txtUsuario.Text) || string.IsNullOrWhiteSpace(txtPassword.Text))
            {
                MessageBox.Show("Complete todos los campos.", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var db = new SQLiteDB();
            // `&&` skips GuardarEmpresa when Conectar fails. The connection is closed in both
            // cases.
            bool registrada = db.Conectar() && db.GuardarEmpresa(txtEmpresa.Text.Trim(), (int)numPeriodo.Value, txtUsuario.Text.Trim(), txtPassword.Text);
            db.CerrarConexion();
            if (registrada)
            {
                // Globales queda con la empresa nueva antes de seguir
                db.ObtenerEmpresaID();
                DialogResult = DialogResult.OK;
                return;
            }

            // The form stays open so the data can be corrected and sent again.
            MessageBox.Show("No se pudo registrar la empresa.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
