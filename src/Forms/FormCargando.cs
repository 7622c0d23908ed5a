using System.Drawing;
using System.Windows.Forms;

namespace BiomarkerDesktop.Forms
{
    /// <summary>
    /// Ventana de espera que muestran los formularios principales mientras cargan y sincronizan.
    /// </summary>
    public class FormCargando : Form
    {
        public FormCargando()
        {
            // It has no border or close box and stays on top outside the taskbar, so the caller
            // must close it when loading ends.
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            ShowInTaskbar = false;
            BackColor = Color.White;
            Size = new Size(320, 120);

            Controls.Add(new Label
            {
                Text = "Cargando…",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Calibri", 18F, FontStyle.Bold)
            });
        }
    }
}
