using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BiomarkerDesktop.Data;

namespace BiomarkerDesktop.Forms
{
    /// <summary>
    /// Configuración del kiosco. Cada sección se carga con los valores actuales y se guarda con su
    /// propio botón.
    /// </summary>
    public class Configuraciones : Form
    {
        /// <summary>
        /// One connection serves every section of the form, and it is opened once in the
        /// constructor.
        /// </summary>
        private readonly SQLiteDB db = new SQLiteDB();

        private readonly TextBox txtUsuario = new TextBox { Name = "txtUsuario" };
        private readonly TextBox txtPassword = new TextBox { Name = "txtPassword", UseSystemPasswordChar = true };

        private readonly CheckBox chkUsaLector = new CheckBox { Name = "chkUsaLector", Text = "Utiliza lector de huella" };
        private readonly CheckBox chkSoloHuella = new CheckBox { Name = "chkSoloHuella", Text = "Marcar solo con huella" };
        private readonly CheckBox chkInicioAutomatico = new CheckBox { Name = "chkInicioAutomatico", Text = "Iniciar automáticamente con Windows" };
        private readonly CheckBox chkUsaCamara = new CheckBox { Name = "chkUsaCamara", Text = "Utiliza cámara" };
        private readonly NumericUpDown numCamara = new NumericUpDown { Name = "numCamara", Minimum = 0, Maximum = 9 };

        private readonly TextBox txtEmpresa = new TextBox { Name = "txtEmpresa" };
        private readonly NumericUpDown numPeriodo = new NumericUpDown { Name = "numPeriodo", Minimum = 2000, Maximum = 2100 };

        private readonly PropertyGrid gridRostro = new PropertyGrid { Name = "gridRostro", Dock = DockStyle.Fill, ToolbarVisible = false };

        public Configuraciones()
        {
            Text = "Configuración";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(460, 420);

            // Los métodos de SQLiteDB que usan su propia conexión necesitan Conectar antes
            db.Conectar();

            var tabs = new TabControl { Name = "tabs", Location = new Point(10, 10), Size = new Size(440, 350) };
            tabs.TabPages.Add(Seccion("Administrador", "btnGuardarUsuario", btnGuardarUsuario_Click,
                Campo("Usuario:", txtUsuario), Campo("Contraseña:", txtPassword)));
            tabs.TabPages.Add(Seccion("Marcación", "btnGuardarMarcacion", btnGuardarMarcacion_Click,
                chkUsaLector, chkSoloHuella, chkInicioAutomatico, chkUsaCamara, Campo("Índice de cámara:", numCamara)));
            tabs.TabPages.Add(Seccion("Período", "btnGuardarPeriodo", btnGuardarPeriodo_Click,
                Campo("Empresa (ID):", txtEmpresa), Campo("Período:", numPeriodo)));

            // The Rostro section gets no stacked controls, so Seccion docks its Guardar button at
            // the bottom and the grid fills the space that is left.
            var tabRostro = Seccion("Rostro", "btnGuardarRostro", btnGuardarRostro_Click);
            var btnTuner = new Button { Name = "btnTuner", Text = "Probar en cámara…", Width = 150, Dock = DockStyle.Bottom };
            btnTuner.Click += (s, e) => { using (var tuner = new FormRostroTuner()) tuner.ShowDialog(this); };
            tabRostro.Controls.Add(gridRostro);
            tabRostro.Controls.Add(btnTuner);
            // Docked controls are laid out from the back of the z-order to the front. Bringing the
            // grid to the front makes Fill take only what the two bottom-docked buttons leave.
            gridRostro.BringToFront();
            tabs.TabPages.Add(tabRostro);
            Controls.Add(tabs);

            var btnEnrolar = new Button { Name = "btnEnrolar", Text = "Enrolar huellas y rostros", Location = new Point(10, 375), Width = 200, Height = 30 };
            btnEnrolar.Click += (s, e) => { using (var enrolar = new NuevaHuella()) enrolar.ShowDialog(this); };
            Controls.Add(btnEnrolar);

            // DialogResult closes the form when it is shown modally, and CancelButton lets Escape
            // do the same.
            var btnCerrar = new Button { Name = "btnCerrar", Text = "Cerrar", Location = new Point(350, 375), Width = 100, Height = 30, DialogResult = DialogResult.OK };
            Controls.Add(btnCerrar);
            CancelButton = btnCerrar;

            // Values are read when the form loads, so each new instance shows what is stored at
            // that moment.
            Load += (s, e) => CargarValores();
        }

        private void CargarValores()
        {
            db.ConsultaUtilizaMarcador(out bool usaLector, out bool soloHuella);
            db.ConsultaUtilizaCamara(out bool usaCamara, out int camIndex);
            chkUsaLector.Checked = usaLector;
            chkSoloHuella.Checked = soloHuella;
            chkUsaCamara.Checked = usaCamara;
            // NumericUpDown.Value throws outside Minimum..Maximum, so the stored index is clamped
            // first. For example, 12 shows as 9 and -1 shows as 0.
            numCamara.Value = Math.Max(numCamara.Minimum, Math.Min(numCamara.Maximum, camIndex));
            // This box reflects whether the shortcut exists in the Startup folder, not a stored
            // setting.
            chkInicioAutomatico.Checked = File.Exists(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Startup), "BiomarkerDesktop.lnk"));

            txtEmpresa.Text = Globales.EmpresaID?.Trim() ?? "";
            // With no local period, the current year is used. The value is clamped to 2000..2100
            // like the camera index.
            numPeriodo.Value = Math.Max(numPeriodo.Minimum, Math.Min(numPeriodo.Maximum, PeriodoEmpresaHelper.ObtenerPeriodoLocal() ?? DateTime.Now.Year));

            // The grid edits this object in place, and the Rostro save button sends the same
            // instance.
            gridRostro.SelectedObject = db.LeerFaceConfig();
        }

        private void btnGuardarUsuario_Click(object sender, EventArgs e)
        {
            // Whitespace-only entries are rejected. Only the user name is trimmed, and the
            // password is saved exactly as typed.
            if (string.IsNullOrWhiteSpace(txtUsuario.Text) || string.IsNullOrWhiteSpace(txtPassword.Text))
            {
                MessageBox.Show("Ingrese usuario y contraseña.", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Informar(db.ActualizarUsuario(txtUsuario.Text.Trim(), txtPassword.Text), "el usuario");
        }

        private void btnGuardarMarcacion_Click(object sender, EventArgs e)
        {
            int camIndex = (int)numCamara.Value;
            bool ok = db.ActualizarConfiguracionLector(chkUsaLector.Checked, chkSoloHuella.Checked,
                chkInicioAutomatico.Checked, chkUsaCamara.Checked, camIndex);
            // The in-memory camera index changes only when the database update succeeded.
            if (ok)
                Globales.CamaraIndex = camIndex;
            Informar(ok, "la configuración de marcación");
        }

        private void btnGuardarPeriodo_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtEmpresa.Text))
            {
                MessageBox.Show("Ingrese la empresa.", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            int periodo = (int)numPeriodo.Value;
            PeriodoEmpresaHelper.ActualizarPeriodoLocal(txtEmpresa.Text.Trim(), periodo);
            // ActualizarPeriodoLocal no informa errores: se confirma releyendo el período guardado
            Informar(PeriodoEmpresaHelper.ObtenerPeriodoLocal() == periodo, "el período");
        }

        private void btnGuardarRostro_Click(object sender, EventArgs e)
        {
            // SelectedObject is the instance loaded by LeerFaceConfig, with the grid's edits
            // applied.
            Informar(db.GuardarFaceConfig(gridRostro.SelectedObject as FaceConfigDto), "la configuración de rostro");
        }

        /// <summary>
        /// `que` goes right after the verb, so pass it with its article. For example, "el período"
        /// gives "Se guardó el período.".
        /// </summary>
        private static void Informar(bool ok, string que)
        {
            if (ok)
                MessageBox.Show($"Se guardó {que}.", "Configuración", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show($"No se pudo guardar {que}.", "Configuración", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Stacks the controls 35 px apart from y = 15 and puts Guardar 10 px below the last one.
        /// With three controls they sit at 15, 50 and 85, and the button at 115.
        /// </summary>
        private static TabPage Seccion(string titulo, string nombreBoton, EventHandler guardar, params Control[] controles)
        {
            var tab = new TabPage(titulo) { Padding = new Padding(10) };
            int y = 15;
            foreach (var c in controles)
            {
                c.Location = new Point(15, y);
                // Check boxes are widened so their full text fits on the page.
                if (c is CheckBox) c.Width = 380;
                tab.Controls.Add(c);
                y += 35;
            }
            var btn = new Button { Name = nombreBoton, Text = "Guardar", Width = 100, Height = 28 };
            btn.Click += guardar;
            if (controles.Length == 0)
                btn.Dock = DockStyle.Bottom;
            else
                btn.Location = new Point(15, y + 10);
            tab.Controls.Add(btn);
            return tab;
        }

        /// <summary>
        /// The label sits at the left and the control at x = 140. The whole row is one panel, so
        /// Seccion positions it as a single control.
        /// </summary>
        private static Control Campo(string texto, Control control)
        {
            var panel = new Panel { Size = new Size(400, 28) };
            panel.Controls.Add(new Label { Text = texto, Location = new Point(0, 4), AutoSize = true });
            control.Location = new Point(140, 0);
            control.Width = 200;
            panel.Controls.Add(control);
            return panel;
        }
    }
}
