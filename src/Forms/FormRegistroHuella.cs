using System;
using System.Drawing;
using System.Windows.Forms;
using BiomarkerDesktop.Data;

namespace BiomarkerDesktop.Forms
{
    /// <summary>
    /// Pantalla de enrolamiento de huella: FingerPrintCrear hace el trabajo (tres presiones del mismo
    /// dedo) y escribe en los controles desde su hilo de captura.
    /// </summary>
    public class FormRegistroHuella : Form
    {
        private readonly int _personalId;
        private readonly string _nombre;
        private readonly int _accion;

        private readonly PictureBox pictureBox;
        private readonly Label lblMessage;
        private readonly Label lblNumero;

        private FingerPrintCrear _crear;
        /// <summary>
        /// Set once enrolment finished. It makes FormClosing skip StopCapture and keep the OK
        /// result.
        /// </summary>
        private bool _registrada;

        /// <summary>
        /// accion 1 inserta la huella; cualquier otro valor la modifica.
        /// </summary>
        public FormRegistroHuella(int personalId, string nombre, int accion)
        {
            _personalId = personalId;
            _nombre = nombre;
            _accion = accion;

            // With a null name the title ends in the dash.
            Text = "Registro de huella - " + nombre?.Trim();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 420);

            pictureBox = new PictureBox
            {
                Name = "pictureBox",
                Location = new Point(80, 15),
                Size = new Size(200, 250),
                BorderStyle = BorderStyle.FixedSingle,
                SizeMode = PictureBoxSizeMode.Zoom
            };
            lblMessage = new Label
            {
                Name = "lblMessage",
                Location = new Point(10, 275),
                Size = new Size(340, 40),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "Por favor, proporcione su huella digital 3 veces"
            };
            // Starts at 3, matching the three presses requested.
            lblNumero = new Label
            {
                Name = "lblNumero",
                Location = new Point(10, 318),
                Size = new Size(340, 40),
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Calibri", 20F, FontStyle.Bold),
                Text = "3"
            };
            var btnCancelar = new Button { Name = "btnCancelar", Text = "Cancelar", Location = new Point(130, 370), Width = 100 };
            btnCancelar.Click += (s, e) => Close();

            Controls.Add(pictureBox);
            Controls.Add(lblMessage);
            Controls.Add(lblNumero);
            Controls.Add(btnCancelar);

            Load += FormRegistroHuella_Load;
            FormClosing += FormRegistroHuella_FormClosing;
        }

        private void FormRegistroHuella_Load(object sender, EventArgs e)
        {
            // Created in Load, once the window handle exists, because the completion event is
            // marshalled with Invoke, which needs that handle.
            _crear = new FingerPrintCrear(pictureBox, lblMessage, lblNumero, _personalId, _nombre, _accion);
            _crear.OnFingerprintRegistered += Crear_OnFingerprintRegistered;
        }

        // Llega desde el hilo de captura cuando el enrolamiento terminó (StopCapture ya se ejecutó)
        private void Crear_OnFingerprintRegistered(bool ok)
        {
            // Set before Invoke so the FormClosing raised by Close already sees it.
            _registrada = true;
            // Invoke blocks the capture thread until the form has closed.
            Invoke(new Action(() =>
            {
                DialogResult = DialogResult.OK;
                Close();
            }));
        }

        private void FormRegistroHuella_FormClosing(object sender, FormClosingEventArgs e)
        {
            // `_crear` is null when the form closes before Load ran.
            if (_registrada || _crear == null)
                return;

            // Cancelado: StopCapture también dispara el evento, por eso primero se desuscribe
            _crear.OnFingerprintRegistered -= Crear_OnFingerprintRegistered;
            _crear.StopCapture();
            DialogResult = DialogResult.Cancel;
        }
    }
}
