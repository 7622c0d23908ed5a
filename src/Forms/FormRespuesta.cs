/*
 * Shows a borderless, always-on-top popup with an icon, a message and a countdown, plays a sound,
 * and closes itself after about three seconds. The constructor runs its steps in a fixed order. It
 * builds the controls and sets the size, clips the window to a rounded region, starts the sound,
 * hooks cleanup, and then starts the one-second timer. The timer's ticks update the countdown
 * label and finally call Close. The timer and the media player are fields so that the FormClosed
 * handler can stop and release them, whether the window closes by timer or by the ✕ button.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Media;
using WMPLib;

namespace BiomarkerDesktop.Forms
{
    public class FormRespuesta : Form
    {
        private Label lblMensaje;
        private Label lblCuentaRegresiva;
        private Button btnClose;
        private Timer countdownTimer;
        /// <summary>
        /// Seconds left before closing. The label starts at 3 and each timer tick lowers it by one.
        /// </summary>
        private int segundosRestantes = 3;

        // Reproductor de audio para OK/Error
        private WindowsMediaPlayer _player;
        private readonly bool _exito;

        private readonly string _okMp3Path  = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sounds", "x.mp3");
        private readonly string _errMp3Path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sounds", "x.mp3");

        /// <summary>
        /// The message goes into the large label as is. exito chooses the icon file, the fallback
        /// system icon and the sound path.
        /// </summary>
        public FormRespuesta(string mensaje, bool exito)
        {
            InitializeComponent();

            _exito = exito;
            this.Opacity = 1.0;

            ConfigureLayout(mensaje, exito);

            // The region is built from ClientRectangle, so it comes after ConfigureLayout has set
            // the final 750x260 size.
            ApplyRoundedCorners(20);

            // Reproducir sonido al mostrar
            PlayResultSound(exito);

            // Limpieza al cerrar: detener timer y player
            this.FormClosed += (s, e) =>
            {
                // Each stop and close call has its own empty catch, so one failing call does not
                // skip the others. The fields are set to null after release so later checks find
                // nothing left to free.
                try
                {
                    if (countdownTimer != null)
                    {
                        try { countdownTimer.Stop(); } catch { }
                        countdownTimer.Dispose();
                        countdownTimer = null;
                    }
                    if (_player != null)
                    {
                        // The COM player is stopped before close so playback does not continue
                        // after the window is gone.
                        try { _player.controls.stop(); } catch { }
                        try { _player.close(); } catch { }
                        _player = null;
                    }
                }
                catch { }
            };

            IniciarCuentaRegresiva();
        }

        // ====== Audio ======
        private void PlayResultSound(bool exito)
        {
            try
            {
                string path = exito ? _okMp3Path : _errMp3Path;
                // A missing sound file only means there is no sound. The popup still shows and
                // counts down, and _player stays null, which the close handler allows for.
                if (!File.Exists(path)) return;

                // The player is created through COM on first use and then kept in the field for
                // reuse.
                if (_player == null)
                {
                    // CLSID de Windows Media Player
                    _player = (WindowsMediaPlayer)Activator.CreateInstance(
                        Marshal.GetTypeFromCLSID(Guid.Parse("6BF52A52-394A-11D3-B153-00C04F79FAA6"))
                    );
                }

                _player.URL = path;
                _player.settings.volume = 100;
                // Stopping first makes play start from the beginning of the file, even if this
                // player was already playing.
                _player.controls.stop();
                _player.controls.play();
            }
            catch (Exception)
            {
                // Silencioso para no molestar al usuario si no existe el códec o algo falla
            }
        }

        // ====== Cierre de la ventana después de 3 s ======
        private void IniciarCuentaRegresiva()
        {
            // This is a Windows Forms timer, so Tick runs on the UI thread and can set the label
            // directly. With segundosRestantes at 3 and a 1000 ms interval, the ticks show 2, then
            // 1, then 0 before Close runs, so the popup lasts about three seconds after the
            // constructor returns.
            countdownTimer = new Timer();
            countdownTimer.Interval = 1000; // cada segundo
            countdownTimer.Tick += (s, e) =>
            {
                segundosRestantes--;
                lblCuentaRegresiva.Text = $"Cerrando en {segundosRestantes} segundo(s)...";

                if (segundosRestantes <= 0)
                {
                    // The timer is stopped before Close so no further tick runs against a closing
                    // form.
                    countdownTimer.Stop();
                    this.Close();
                }
            };
            countdownTimer.Start();
        }

        // ====== Sombra de ventana ======
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // The drop-shadow bit is ORed into the base class style, so every other style the
                // window already has is kept.
                cp.ClassStyle |= 0x00020000; // CS_DROPSHADOW
                return cp;
            }
        }

        private void ConfigureLayout(string mensaje, bool exito)
        {
            // The border is removed before the size is set, so the 750x260 size is also the client
            // area. The close button below then lands at X = 750 - 30 - 10 = 710, Y = 10.
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            this.BackColor = Color.White;
            this.Padding = new Padding(10);
            this.Size = new Size(750, 260);

            // Botón cerrar
            btnClose = new Button
            {
                Text = "✕",
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                Width = 30,
                Height = 30,
                Location = new Point(ClientSize.Width - 30 - Padding.Right, Padding.Top),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                BackColor = Color.Transparent,
                ForeColor = Color.Black
            };
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.Click += (s, e) => this.Close();
            // The button is added before mainLayout, so it stays in front of the fill-docked
            // layout in the z-order and can still be clicked in the top-right corner.
            this.Controls.Add(btnClose);

            // Layout principal
            TableLayoutPanel mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1
            };
            // The icon column is a fixed 180 px. The second column takes the rest, about 550 px of
            // the 730 px inside the padding.
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 180));
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            this.Controls.Add(mainLayout);

            // Icono
            string iconFile = exito ? "OK.png" : "Danger.png";
            string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", iconFile);

            // If the icon file is missing, the stock information or error icon is used instead, so
            // the picture box is never empty.
            PictureBox pic = new PictureBox
            {
                SizeMode = PictureBoxSizeMode.Zoom,
                Dock = DockStyle.Fill,
                Image = File.Exists(iconPath)
                        ? Image.FromFile(iconPath)
                        : (exito ? System.Drawing.SystemIcons.Information.ToBitmap()
                                 : System.Drawing.SystemIcons.Error.ToBitmap())
            };
            mainLayout.Controls.Add(pic, 0, 0);
            // Image.FromFile keeps the file open until the image is disposed, so the image is
            // released when the window closes.
            this.FormClosed += (s, e) => pic.Image?.Dispose();

            // Panel derecha
            TableLayoutPanel rightPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 2,
                ColumnCount = 1
            };
            // The right column is split by height: 80% for the message row and 20% for the
            // countdown row.
            rightPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 80));
            rightPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 20));
            mainLayout.Controls.Add(rightPanel, 1, 0);

            // Mensaje
            lblMensaje = new Label
            {
                Text = mensaje,
                Font = new Font("Segoe UI", 18, FontStyle.Bold),
                ForeColor = Color.Black,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill
            };
            rightPanel.Controls.Add(lblMensaje, 0, 0);

            // Countdown
            lblCuentaRegresiva = new Label
            {
                Text = $"Cerrando en {segundosRestantes} segundo(s)...",
                Font = new Font("Segoe UI", 12, FontStyle.Italic),
                ForeColor = Color.Gray,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill
            };
            rightPanel.Controls.Add(lblCuentaRegresiva, 0, 1);
        }

        /// <summary>
        /// Clips the window to a rounded rectangle. Each AddArc draws a quarter ellipse inside a
        /// radius x radius box, so 20 gives corners of 10 px radius. On the 750x260 client area the
        /// boxes sit at (0,0), (730,0), (730,240) and (0,240), and CloseFigure joins the last arc
        /// back to the first.
        /// </summary>
        private void ApplyRoundedCorners(int radius)
        {
            Rectangle r = this.ClientRectangle;
            using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
            {
                path.AddArc(r.X, r.Y, radius, radius, 180, 90);
                path.AddArc(r.Right - radius, r.Y, radius, radius, 270, 90);
                path.AddArc(r.Right - radius, r.Bottom - radius, radius, radius, 0, 90);
                path.AddArc(r.X, r.Bottom - radius, radius, radius, 90, 90);
                path.CloseFigure();
                this.Region = new Region(path);
            }
        }

        // ====== Ciclo de vida: liberar recursos ======
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// ConfigureLayout later replaces the 800x450 client size set here. Because the start
        /// position is Manual, the window is not centered automatically and appears at whatever
        /// Location it has.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = "FormRespuesta";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "FormRespuesta";
            this.ResumeLayout(false);
        }
    }
}
