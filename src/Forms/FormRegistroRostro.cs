using System;
using System.Drawing;
using System.Windows.Forms;
using BiomarkerDesktop.Data;

namespace BiomarkerDesktop.Forms
{
    /// <summary>
    /// Enrolamiento del rostro de una persona con la cámara y el servicio local.
    /// </summary>
    public class FormRegistroRostro : Form
    {
        private readonly int _personalId;
        private readonly string _nombre;

        private readonly PictureBox pbPreview;
        private readonly Label lblEstado;
        private readonly Button btnRegistrar;

        private FaceRecognitionManager _manager;

        /// <summary>
        /// True only after EnrollAsync returned true.
        /// </summary>
        public bool RegistroExitoso { get; private set; }

        public FormRegistroRostro(int personalId, string nombre)
        {
            _personalId = personalId;
            _nombre = nombre;

            Text = "Registro de rostro - " + nombre?.Trim();
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(520, 500);

            pbPreview = new PictureBox
            {
                Name = "pbPreview",
                Location = new Point(10, 10),
                Size = new Size(500, 375),
                BackColor = Color.Black,
                SizeMode = PictureBoxSizeMode.Zoom
            };
            lblEstado = new Label { Name = "lblEstado", Location = new Point(10, 395), Size = new Size(500, 40), Text = "Estado: (sin iniciar)" };
            btnRegistrar = new Button { Name = "btnRegistrar", Text = "Registrar rostro", Location = new Point(150, 445), Size = new Size(130, 32) };
            btnRegistrar.Click += btnRegistrar_Click;
            var btnCancelar = new Button { Name = "btnCancelar", Text = "Cancelar", Location = new Point(290, 445), Size = new Size(100, 32), DialogResult = DialogResult.Cancel };

            Controls.Add(pbPreview);
            Controls.Add(lblEstado);
            Controls.Add(btnRegistrar);
            Controls.Add(btnCancelar);
            CancelButton = btnCancelar;

            Load += FormRegistroRostro_Load;
            // Each step has its own try so Dispose runs even if StopCapture throws. Setting the
            // field to null makes later clicks return early.
            FormClosed += (s, e) =>
            {
                try { _manager?.StopCapture(); } catch { }
                try { _manager?.Dispose(); } catch { }
                _manager = null;
            };
        }

        private void FormRegistroRostro_Load(object sender, EventArgs e)
        {
            var cfg = new SQLiteDB().LeerFaceConfig();
            // The shot count is fixed at construction, and the rest of the settings are applied
            // afterwards.
            _manager = new FaceRecognitionManager(pbPreview, false, cfg.ShotsPerAttempt);
            FormPrincipalRostro.AplicarFaceConfigAlManager(_manager, cfg);
            // El registro es manual: sin intentos automáticos
            _manager.SetAutoMode(false);
            _manager.AutoFaceTrigger = false;
            _manager.OnStateChanged += s => lblEstado.Text = "Estado: " + s;
            _manager.OnNotRecognized += s => lblEstado.Text = "No se pudo registrar: " + s;
            _manager.OnError += s => lblEstado.Text = "Error: " + s;

            // A camera failure is only shown in the label, and the form stays open.
            try { _manager.StartCapture(Globales.CamaraIndex); }
            catch (Exception ex) { lblEstado.Text = "Error al iniciar cámara: " + ex.Message; }
        }

        /// <summary>
        /// The button stays disabled while awaiting, so a second click cannot start another
        /// enrolment alongside it.
        /// </summary>
        private async void btnRegistrar_Click(object sender, EventArgs e)
        {
            if (_manager == null) return;

            btnRegistrar.Enabled = false;
            lblEstado.Text = "Estado: Registrando…";
            bool ok = await _manager.EnrollAsync(_personalId, _nombre);
            btnRegistrar.Enabled = true;
            // On false the form stays open for another attempt, and the label keeps what the
            // manager's events wrote.
            if (!ok)
                return;

            RegistroExitoso = true;
            MessageBox.Show("Rostro registrado con éxito\n" + _nombre?.Trim(), "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Setting DialogResult closes the dialog, and FormClosed then stops and disposes the
            // manager.
            DialogResult = DialogResult.OK;
        }
    }
}
