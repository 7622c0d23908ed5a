/*
 * Runs a face-recognition clock-in screen. Staff can clock in through the camera preview, which
 * recognizes faces automatically, or by typing a document number or PIN on the on-screen keypad or
 * keyboard and pressing MARCAR. Both paths hand the resolved person ID to
 * RegistroPersonal.RegistrarMarca. Startup requires the local SQLite database and a company ID,
 * then starts four timers: clock, date, background sync and period validation. Each clocking path
 * first asks PeriodoEmpresaHelper whether the company period allows it; a failure disables input,
 * stops the camera, and leads either to login and configuration or to exit. The camera manager is
 * rebuilt through IniciarRostro after sync, configuration or an unblocked period, so it reflects
 * the stored settings.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BiomarkerDesktop
{
    public partial class FormPrincipalRostro : Form
    {
        /// <summary>
        /// Null while the camera is disabled, while the login and configuration dialogs are open,
        /// and after closing, so callers test it before use.
        /// </summary>
        private BiomarkerDesktop.Data.FaceRecognitionManager? faceManager;
        /// <summary>
        /// These are WinForms timers, so their Tick handlers run on the UI thread; their intervals
        /// are set in the constructor.
        /// </summary>
        private Timer? _timerHora;
        private Timer? _timerFecha;
        /// <summary>
        /// Its handler moves its work to the thread pool, unlike the other three timers.
        /// </summary>
        private Timer? _timerSync;

        /// <summary>
        /// Rechecks the company period every minute, so a period that ends while the screen is idle
        /// blocks clocking without any user action.
        /// </summary>
        private Timer? _timerPeriodo;
        /// <summary>
        /// Set while the block dialog, or the login and configuration loop it opens, is in
        /// progress. Repeated checks from the timer or from recognition events then disable
        /// controls again but show no second dialog.
        /// </summary>
        private bool bloqueoPeriodoActivo = false;

        /// <summary>
        /// Face settings last read from SQLite. The field is never null, because every load falls
        /// back to a default-constructed DTO.
        /// </summary>
        private BiomarkerDesktop.Data.FaceConfigDto _cfg = new BiomarkerDesktop.Data.FaceConfigDto();

        /// <summary>
        /// The order matters. The local database must answer before anything reads from it. A
        /// company ID must exist before period checks and sync. _cfg and Globales must be loaded
        /// before IniciarRostro builds the camera manager.
        /// </summary>
        public FormPrincipalRostro()
        {
            InitializeComponent();

            pictureBoxRostro.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBoxRostro.BackColor = Color.Black;

            if (!VerificarConexionLocal())
            {
                MessageBox.Show("No se puede iniciar el sistema sin conexión a la base de datos local.",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Environment.Exit ends the process at once, so the form is never shown and the
                // return after it is not reached.
                Environment.Exit(1);
                return;
            }

            var dbTemp = new BiomarkerDesktop.Data.SQLiteDB();
            string empresaID = dbTemp.ObtenerEmpresaID();
            // A null or empty company ID opens the registration dialog. Any result other than OK
            // from that dialog ends the process.
            if (string.IsNullOrEmpty(empresaID))
            {
                using var form = new FormRegistroEmpresa();
                if (form.ShowDialog() != DialogResult.OK)
                {
                    MessageBox.Show("El sistema no puede continuar sin un identificador de empresa.",
                                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(1);
                    return;
                }
            }

            label1.Visible = false;

            var culture = new CultureInfo("es-ES");
            // The same HoraAppHelper clock feeds the date and time labels. Both labels are redrawn
            // after ActualizarOffsetDesdeServidor runs at load.
            DateTime now0 = BiomarkerDesktop.Data.HoraAppHelper.ObtenerHoraActual();
            // The es-ES day and month names, uppercased with the same culture, give text shaped
            // like the designer's placeholder: weekday, two-digit day, DE, month name, DEL,
            // four-digit year.
            lblFecha.Text = now0.ToString("dddd, dd 'de' MMMM 'del' yyyy", culture).ToUpper(culture);

            // 1000 ms, so the clock label is redrawn once per second.
            _timerHora = new Timer { Interval = 1000 };
            _timerHora.Tick += ActualizarHora;
            _timerHora.Start();

            // 3600000 ms is one hour between date redraws.
            _timerFecha = new Timer { Interval = 3600000 };
            _timerFecha.Tick += ActualizarFecha;
            _timerFecha.Start();

            // 600000 ms is ten minutes between background syncs with the central database.
            _timerSync = new Timer { Interval = 600000 };
            _timerSync.Tick += ActualizarDatosCronometro;
            _timerSync.Start();

            // 60000 ms gives one period check per minute.
            _timerPeriodo = new Timer { Interval = 60000 };
            _timerPeriodo.Tick += TimerPeriodo_Tick;
            _timerPeriodo.Start();

            panelBack.Resize += FormPrincipalCompleto_Resize;
            // Any size change of the preview reapplies the preview flags to the current manager.
            // It does nothing while faceManager is null.
            pictureBoxRostro.Resize += (s, e) => AjustarPreviewAlPictureBox();

            // Loads _cfg and the camera globals before IniciarRostro reads them. Swapping these
            // two calls would start the camera with default or stale settings.
            CargarConfigLocalDeSQLite();
            IniciarRostro();
            // txtCodigo is read-only, so typed digits reach it only through
            // FormPrincipal_KeyPress. KeyPreview lets the form see keys before the focused control
            // does.
            KeyPreview = true;
            this.KeyPress += FormPrincipal_KeyPress;
        }

        /// <summary>
        /// Runs after the constructor has already started the camera. It shows a splash, styles the
        /// buttons, checks the period, then tries one foreground sync with the central database.
        /// The splash is closed on each normal path, and the using declaration disposes it
        /// otherwise.
        /// </summary>
        private void FormPrincipal_Load(object sender, EventArgs e)
        {
            using var splash = new BiomarkerDesktop.Forms.FormCargando();
            splash.Show();
            splash.Refresh();
            // DoEvents lets the splash paint before the synchronous work below holds the UI
            // thread.
            Application.DoEvents();

            ConfigurarBotonConfig();

            try
            {
                // A missing or unreadable background only produces a message box; loading
                // continues without it.
                string bgPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", "cardboard-texture.jpg");
                if (File.Exists(bgPath))
                {
                    panelBack.BackgroundImage = Image.FromFile(bgPath);
                    panelBack.BackgroundImageLayout = ImageLayout.Stretch;
                }
                else
                {
                    MessageBox.Show("No se encontró la imagen de fondo.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al cargar la imagen de fondo: " + ex.Message);
            }

            btnMarcar.BackColor = ColorTranslator.FromHtml("#2C477A");
            btnMarcar.ForeColor = Color.White;

            string mensajePeriodo;
            // A blocked period ends Load here, so no foreground sync or clock-offset refresh runs.
            if (!PuedeMarcar(out mensajePeriodo))
            {
                splash.Close();
                BloquearMarcacionPorPeriodo(mensajePeriodo);
                return;
            }

            // Whatever the internet check returns, the central-database test alone decides whether
            // sync, offset refresh and label redraw run.
            if (VerificarConexion())
            {
                if (VerificarConexionBD())
                {
                    SincronizarConfiguracionLocal();
                    BiomarkerDesktop.Data.HoraAppHelper.ActualizarOffsetDesdeServidor();
                    // The tick handlers are called directly to redraw time and date right after
                    // the offset update, without waiting for the next tick. Neither handler reads
                    // its arguments, so passing null is harmless.
                    ActualizarHora(null, null!);
                    ActualizarFecha(null, null!);
                }
                else
                {
                    MessageBox.Show("No se pudo conectar a la base de datos central. Operando de forma offline.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                if (VerificarConexionBD())
                {
                    SincronizarConfiguracionLocal();
                    BiomarkerDesktop.Data.HoraAppHelper.ActualizarOffsetDesdeServidor();
                    ActualizarHora(null, null!);
                    ActualizarFecha(null, null!);
                }
                else
                {
                    MessageBox.Show("No se pudo conectar a la base de datos central. Operando de forma offline.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            splash.Close();
        }

        /// <summary>
        /// Asks the helper afresh on every call: at load, every minute, on each MARCAR press, on
        /// each face recognition and inside the configuration loop.
        /// </summary>
        private bool PuedeMarcar(out string mensaje)
        {
            mensaje = "";

            var resultado = BiomarkerDesktop.Data.PeriodoEmpresaHelper.ValidarPeriodoYResolver();

            switch (resultado.Estado)
            {
                case BiomarkerDesktop.Data.EstadoPeriodo.OK:
                // OKOffline is accepted like OK. Every other state blocks clocking and
                // returns the helper's message.
                case BiomarkerDesktop.Data.EstadoPeriodo.OKOffline:
                    return true;

                default:
                    mensaje = resultado.Mensaje;
                    return false;
            }
        }

        private void BloquearMarcacionPorPeriodo(string mensaje)
        {
            // Controls are disabled on every call, even when a dialog is already pending, so a
            // recheck made during the dialog keeps input off.
            txtCodigo.Enabled = false;
            btnMarcar.Enabled = false;
            btnClear.Enabled = false;
            // Keypad buttons are found by the btnNum prefix. This matches btnNum0 through btnNum9
            // but not btnMarcar, btnClear or btnConfig, so the configuration button stays usable.
            foreach (Control ctrl in panelContenedor.Controls)
            {
                if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                    btn.Enabled = false;
            }

            // Capture is stopped but the manager is kept; IniciarRostro or the configuration path
            // later disposes and replaces it.
            try { faceManager?.StopCapture(); } catch { }

            // WinForms timers keep ticking while a MessageBox is open. Without this return, the
            // one-minute timer could stack a second dialog on the first.
            if (bloqueoPeriodoActivo)
                return;

            bloqueoPeriodoActivo = true;

            var resp = MessageBox.Show(
                mensaje + "\n\n¿Deseás ir a configuración ahora?",
                "Validación de período",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (resp == DialogResult.Yes)
            {
                AbrirConfiguracionPorBloqueoPeriodo();
            }
            else
            {
                // Declining configuration closes the application instead of leaving a disabled
                // screen.
                Application.Exit();
            }
        }

        /// <summary>
        /// Loops until the period validates after configuration or the operator gives up. Each
        /// round needs a successful login (OK and AccesoPermitido), then shows Configuraciones,
        /// then rechecks the period. A failed login, declining to retry, or any exception exits the
        /// application.
        /// </summary>
        private void AbrirConfiguracionPorBloqueoPeriodo()
        {
            try
            {
                // The camera is fully disposed before the modal dialogs, since configuration may
                // change camera settings. It is rebuilt from the reread settings on success.
                try { faceManager?.StopCapture(); } catch { }
                try { faceManager?.Dispose(); } catch { }
                faceManager = null;

                pictureBoxRostro.Image = null;

                while (true)
                {
                    using (var login = new BiomarkerDesktop.Forms.FormLogin())
                    {
                        if (login.ShowDialog() != DialogResult.OK || !login.AccesoPermitido)
                        {
                            Application.Exit();
                            return;
                        }
                    }

                    using (var cfg = new BiomarkerDesktop.Forms.Configuraciones())
                    {
                        cfg.ShowDialog();
                    }

                    string mensajePeriodo = "";
                    if (PuedeMarcar(out mensajePeriodo))
                    {
                        bloqueoPeriodoActivo = false;

                        // Settings are reloaded before IniciarRostro so the new manager uses what
                        // configuration just saved.
                        CargarConfigLocalDeSQLite();
                        HabilitarMarcacion();
                        IniciarRostro();
                        return;
                    }

                    var resp = MessageBox.Show(
                        mensajePeriodo + "\n\n¿Deseás volver a configuración ahora?",
                        "Validación de período",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                    if (resp != DialogResult.Yes)
                    {
                        Application.Exit();
                        return;
                    }
                }
            }
            catch
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Clears the block flag and enables typing and keypad controls; capture is restarted
        /// separately, through IniciarRostro. The minute timer calls this on every passing check,
        /// so repeated calls must leave the same state.
        /// </summary>
        private void HabilitarMarcacion()
        {
            bloqueoPeriodoActivo = false;

            txtCodigo.Enabled = true;
            btnMarcar.Enabled = true;
            btnClear.Enabled = true;

            foreach (Control ctrl in panelContenedor.Controls)
            {
                if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                    btn.Enabled = true;
            }
        }

        /// <summary>
        /// Runs each minute on the UI thread. A failing check blocks again, and the flag prevents a
        /// repeat dialog. A passing check re-enables input, which also ends a block lifted outside
        /// the configuration loop.
        /// </summary>
        private void TimerPeriodo_Tick(object? sender, EventArgs e)
        {
            string mensaje = "";
            if (!PuedeMarcar(out mensaje))
            {
                BloquearMarcacionPorPeriodo(mensaje);
                return;
            }

            HabilitarMarcacion();
        }

        /// <summary>
        /// Globales keep their previous camera values when ConsultaUtilizaCamara returns false.
        /// _cfg falls back to defaults on a null read or an exception, and the exception is only
        /// written to the console.
        /// </summary>
        private void CargarConfigLocalDeSQLite()
        {
            try
            {
                var db = new BiomarkerDesktop.Data.SQLiteDB();

                if (db.ConsultaUtilizaCamara(out bool utilizaCamara, out int camIndex))
                {
                    Globales.UtilizaCamara = utilizaCamara;
                    Globales.CamaraIndex = camIndex;
                }

                _cfg = db.LeerFaceConfig() ?? new BiomarkerDesktop.Data.FaceConfigDto();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al cargar configuración local de rostro: " + ex.Message);
                _cfg = new BiomarkerDesktop.Data.FaceConfigDto();
            }
        }

        /// <summary>
        /// Copies the face settings from the DTO onto the manager; a null argument makes it a
        /// no-op. AutoMode drives both SetAutoMode and AutoFaceTrigger, so the two stay equal
        /// through this path. Being internal and static, it needs no form instance.
        /// </summary>
        internal static void AplicarFaceConfigAlManager(
            BiomarkerDesktop.Data.FaceRecognitionManager fm,
            BiomarkerDesktop.Data.FaceConfigDto cfg)
        {
            if (fm == null || cfg == null)
                return;

            fm.SetAutoMode(cfg.AutoMode);
            fm.RequireFaceInFrame = cfg.RequireFaceInFrame;
            fm.AutoFaceTrigger = cfg.AutoMode;

            fm.MinSkinPct = cfg.MinSkinPct;
            fm.MinSharpness = cfg.MinSharpness;

            fm.CenterRoiRatio = cfg.CenterRoiRatio;
            fm.OverlayPadding = cfg.OverlayPadding;
            fm.OverlayOvalThickness = cfg.OverlayThickness;
            fm.OverlayAspect = cfg.OverlayAspect;
            fm.OverlayYOffsetPct = cfg.OverlayYOffsetPct;
            fm.FaceStableMs = cfg.FaceStableMs;

            fm.ShotsPerAttempt = cfg.ShotsPerAttempt;
            fm.ShotIntervalMs = cfg.ShotIntervalMs;

            // The overlay is decoupled from the preview whatever the DTO holds, and
            // AjustarPreviewAlPictureBox sets the same flag again.
            fm.SyncOverlayWithPreview = false;
        }

        /// <summary>
        /// Acts as both start and restart: any existing manager is stopped and disposed before a
        /// new one is built, so callers need not tear it down first. With the camera disabled in
        /// Globales, it only tears down, clears the preview and shows the disabled state.
        /// </summary>
        private void IniciarRostro()
        {
            if (!Globales.UtilizaCamara)
            {
                try { faceManager?.StopCapture(); } catch { }
                try { faceManager?.Dispose(); } catch { }
                faceManager = null;

                if (lblRostroEstado != null && !lblRostroEstado.IsDisposed)
                    lblRostroEstado.Text = "Estado: Cámara deshabilitada";

                pictureBoxRostro.Image = null;
                return;
            }

            try { faceManager?.StopCapture(); } catch { }
            try { faceManager?.Dispose(); } catch { }
            faceManager = null;

            // The manager is constructed with the picture box, AutoMode and ShotsPerAttempt. The
            // rest of _cfg is applied just after through AplicarFaceConfigAlManager.
            faceManager = new BiomarkerDesktop.Data.FaceRecognitionManager(
                pictureBoxRostro,
                _cfg.AutoMode,
                _cfg.ShotsPerAttempt
            );

            AplicarFaceConfigAlManager(faceManager, _cfg);
            AjustarPreviewAlPictureBox();

            // Each handler catches and discards every exception, so a failing label update or mark
            // never propagates back into the manager that raised the event.
            faceManager.OnStateChanged += (s) =>
            {
                try
                {
                    if (lblRostroEstado != null && !lblRostroEstado.IsDisposed)
                    {
                        lblRostroEstado.ForeColor = Color.Black;
                        lblRostroEstado.Text = "Estado: " + s;
                    }
                }
                catch { }
            };

            // The period is rechecked at recognition time, not only by the minute timer, so a face
            // seen after the period ends is not clocked. A block goes through Invoke. A match
            // passes the ID to RegistrarMarca together with this form.
            faceManager.OnRecognized += (id, name, score) =>
            {
                try
                {
                    string mensajePeriodo = "";
                    if (!PuedeMarcar(out mensajePeriodo))
                    {
                        this.Invoke(new Action(() =>
                        {
                            BloquearMarcacionPorPeriodo(mensajePeriodo);
                        }));
                        return;
                    }

                    lblRostroEstado.ForeColor = Color.Black;
                    lblRostroEstado.Text = $"✅ Reconocido ID={id}, Score={score:F2}";

                    var reg = new BiomarkerDesktop.Data.RegistroPersonal();
                    reg.RegistrarMarca(id, this);
                }
                catch { }
            };

            faceManager.OnNotRecognized += (reason) =>
            {
                try
                {
                    lblRostroEstado.ForeColor = Color.Black;
                    lblRostroEstado.Text = "❌ No reconocido: " + reason;
                }
                catch { }
            };

            faceManager.OnError += (msg) =>
            {
                try
                {
                    lblRostroEstado.ForeColor = Color.Black;
                    lblRostroEstado.Text = "⚠\uFE0F Error: " + msg;
                }
                catch { }
            };

            // Capture starts only once the picture box has a window handle. When the handle does
            // not exist yet, which can happen when this is called from the constructor, a one-shot
            // handler removes itself and starts capture when the handle appears.
            void start()
            {
                // A start failure is shown in the status label instead of thrown, so the keypad
                // path keeps working.
                try { faceManager.StartCapture(Globales.CamaraIndex); }
                catch (Exception ex) { lblRostroEstado.Text = "Error al iniciar cámara: " + ex.Message; }
            }

            void onHandle(object s, EventArgs eArgs)
            {
                pictureBoxRostro.HandleCreated -= onHandle;
                start();
            }

            if (pictureBoxRostro.IsHandleCreated)
                start();
            else
                pictureBoxRostro.HandleCreated += onHandle;
        }

        /// <summary>
        /// Sets an uncropped preview and an overlay not synced to it on the current manager. It
        /// does nothing while the manager is null, and any error is ignored.
        /// </summary>
        private void AjustarPreviewAlPictureBox()
        {
            try
            {
                if (faceManager == null)
                    return;

                faceManager.PreviewCropPortrait = false;
                faceManager.SyncOverlayWithPreview = false;
            }
            catch { }
        }

        private void FormPrincipalRostro_FormClosed(object sender, FormClosedEventArgs e)
        {
            try { faceManager?.StopCapture(); } catch { }
            try { faceManager?.Dispose(); } catch { }
            faceManager = null;

            // Environment.Exit(0) ends the process after the camera is released, even if other
            // threads or windows remain.
            try { Environment.Exit(0); } catch { }
        }

        /// <summary>
        /// Moves the connection checks and the sync to the thread pool, so network and database
        /// calls do not freeze the UI during the ten-minute cycle.
        /// </summary>
        private void ActualizarDatosCronometro(object? sender, EventArgs e)
        {
            Task.Run(() =>
            {
                if (VerificarConexion())
                {
                    if (VerificarConexionBD())
                    {
                        SincronizarConfiguracionLocal();
                        BiomarkerDesktop.Data.HoraAppHelper.ActualizarOffsetDesdeServidor();
                    }
                }
                else
                {
                    if (VerificarConexionBD())
                    {
                        SincronizarConfiguracionLocal();
                        BiomarkerDesktop.Data.HoraAppHelper.ActualizarOffsetDesdeServidor();
                    }
                }
            });
        }

        /// <summary>
        /// Called on the UI thread at load and on a thread-pool thread from the sync timer. The
        /// four Asegurar calls prepare table schemas first, so the sync steps below can rely on
        /// them.
        /// </summary>
        private void SincronizarConfiguracionLocal()
        {
            var sync = new BiomarkerDesktop.Data.SincronizacionBD();

            sync.AsegurarTablaYEsquemaPersonal();
            sync.AsegurarEsquemaTablaFingerPrintTemplates();
            sync.AsegurarTablaYEsquemaHoraBio();
            sync.AsegurarTablaYEsquemaHoraPers();

            // LO NUEVO PRIMERO
            sync.SincronizarConfiguracion();

            // LUEGO LO PENDIENTE LOCAL
            sync.SincronizarMarcasLocales();
            sync.SincronizarRostrosDesdeSQLite();

            // LUEGO LO QUE FALTA ACTUALIZAR O CREAR
            sync.SincronizarPersonal();

            // AL FINAL EL REFRESCO VISUAL
            sync.SincronizarMarcasDelDia();

            // Sync can change the camera and face settings stored in SQLite. The configuration is
            // reread and recognition restarted so the running manager matches the stored values,
            // on the UI thread, since the 10-minute sync runs on a thread-pool thread.
            this.Invoke(new Action(() =>
            {
                CargarConfigLocalDeSQLite();
                IniciarRostro();
            }));
        }

        private void FormPrincipalCompleto_Resize(object? sender, EventArgs e)
        {
            // Centers the keypad panel and clamps it at zero. Example: a 1920×1080 client with the
            // 1064×529 panel gives x = 428 and y = 275, while a client 1000 wide gives x = -32,
            // clamped to 0.
            int x = (ClientSize.Width - panelContenedor.Width) / 2;
            int y = (ClientSize.Height - panelContenedor.Height) / 2;
            panelContenedor.Location = new Point(Math.Max(0, x), Math.Max(0, y));
        }

        /// <summary>
        /// Digits are appended only while input is enabled, and Backspace drops the last character,
        /// so "12" becomes "1". Enter with non-empty text presses MARCAR, which repeats the period
        /// check and the lookup. Each key is marked handled only when acted on.
        /// </summary>
        private void FormPrincipal_KeyPress(object? sender, KeyPressEventArgs e)
        {
            if (txtCodigo.Enabled && char.IsDigit(e.KeyChar))
            {
                txtCodigo.Text += e.KeyChar;
                e.Handled = true;
            }

            if (e.KeyChar == (char)Keys.Back && txtCodigo.Text.Length > 0)
            {
                txtCodigo.Text = txtCodigo.Text.Substring(0, txtCodigo.Text.Length - 1);
                e.Handled = true;
            }

            if (e.KeyChar == (char)Keys.Enter && !string.IsNullOrEmpty(txtCodigo.Text))
            {
                btnMarcar.PerformClick();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The exact placeholder text is cleared on entry and restored in gray when an empty box is
        /// left. btnMarcar_Click treats that same string as no input, so all three copies must stay
        /// identical.
        /// </summary>
        private void txtCodigo_Enter(object? sender, EventArgs e)
        {
            if (txtCodigo.Text == "Nº documento/PIN")
            {
                txtCodigo.Text = "";
                txtCodigo.ForeColor = Color.Black;
            }
        }

        private void txtCodigo_Leave(object? sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtCodigo.Text))
            {
                txtCodigo.Text = "Nº documento/PIN";
                txtCodigo.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// HH gives 24-hour time, so a quarter past two in the afternoon shows as HORA: 14:15:00.
        /// </summary>
        private void ActualizarHora(object? sender, EventArgs e)
        {
            var now = BiomarkerDesktop.Data.HoraAppHelper.ObtenerHoraActual();
            lblHora.Text = "HORA: " + now.ToString("HH:mm:ss");
        }

        private void ActualizarFecha(object? sender, EventArgs e)
        {
            // Builds a fresh es-ES culture each call; the format matches the constructor's initial
            // date text.
            var culture = new CultureInfo("es-ES");
            var now = BiomarkerDesktop.Data.HoraAppHelper.ObtenerHoraActual();
            lblFecha.Text = now.ToString("dddd, dd 'de' MMMM 'del' yyyy", culture).ToUpper(culture);
        }

        private bool VerificarConexion()
        {
            // Its result does not change which steps run at load or during sync; the
            // central-database test decides that.
            return BiomarkerDesktop.Data.Utilidades.HayConexionInternet();
        }

        /// <summary>
        /// Any exception counts as no connection, and each outcome is only logged to the console.
        /// </summary>
        private bool VerificarConexionBD()
        {
            try
            {
                var conexionBD = new BiomarkerDesktop.Data.ConexionBD();

                if (conexionBD.ProbarConexion())
                {
                    Console.WriteLine("Conexión a la base de datos central exitosa.");
                    return true;
                }
                else
                {
                    Console.WriteLine("No se pudo conectar a la base de datos central.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al verificar la conexión a la BD central: " + ex.Message);
                return false;
            }
        }

        private bool VerificarConexionLocal()
        {
            var dbLocal = new BiomarkerDesktop.Data.SQLiteDB();
            // The constructor ends the process when this returns false.
            return dbLocal.Conectar();
        }

        /// <summary>
        /// Opens configuration behind a login. The camera is torn down first, and the camera and
        /// fingerprint flags are saved. A failed or cancelled login restores them and restarts the
        /// camera as before.
        /// </summary>
        private void btnConfig_Click(object? sender, EventArgs e)
        {
            bool utilizaCamaraAntes = Globales.UtilizaCamara;
            bool utilizaLectorHuellaAntes = Globales.UtilizaLectorHuella;

            try { faceManager?.StopCapture(); } catch { }
            try { faceManager?.Dispose(); } catch { }
            faceManager = null;
            pictureBoxRostro.Image = null;

            using (var login = new BiomarkerDesktop.Forms.FormLogin())
            {
                if (login.ShowDialog() != DialogResult.OK || !login.AccesoPermitido)
                {
                    Globales.UtilizaCamara = utilizaCamaraAntes;
                    Globales.UtilizaLectorHuella = utilizaLectorHuellaAntes;
                    IniciarRostro();
                    return;
                }
            }

            using (var cfg = new BiomarkerDesktop.Forms.Configuraciones())
                cfg.ShowDialog();

            // After configuration, camera, fingerprint-reader and face settings are reread from
            // SQLite. Each global keeps its old value when its query returns false.
            var db = new BiomarkerDesktop.Data.SQLiteDB();
            if (db.ConsultaUtilizaCamara(out bool f0, out int i0))
            {
                Globales.UtilizaCamara = f0;
                Globales.CamaraIndex = i0;
            }

            if (db.ConsultaUtilizaMarcador(out bool utilizaHuella, out bool soloMarcar))
            {
                Globales.UtilizaLectorHuella = utilizaHuella;
                Globales.SoloMarcarConHuella = soloMarcar;
            }

            var face = db.LeerFaceConfig();

            // When the camera is off or the fingerprint reader is on, the app is restarted rather
            // than reconfigured in place.
            if (!Globales.UtilizaCamara || Globales.UtilizaLectorHuella)
            {
                ReiniciarAplicacionConPS();
                return;
            }

            // IniciarRostro builds the manager from _cfg, which this handler does not reload. The
            // freshly read face settings are then applied on top when present.
            IniciarRostro();
            if (faceManager != null && face != null)
            {
                AplicarFaceConfigAlManager(faceManager, face);
                AjustarPreviewAlPictureBox();
            }
        }

        /// <summary>
        /// Hands the restart to scripts/RestartApp.ps1 with this executable's path and process ID,
        /// then stops the camera and the period timer and kills the current process. If the script
        /// is missing or PowerShell cannot start, it shows an error and returns with the app still
        /// running.
        /// </summary>
        private void ReiniciarAplicacionConPS()
        {
            string exePath = Application.ExecutablePath;
            int pid = Process.GetCurrentProcess().Id;

            string scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts", "RestartApp.ps1");
            if (!File.Exists(scriptPath))
            {
                MessageBox.Show("No se encontró el script:\n" + scriptPath, "Reinicio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                // Paths are quoted so spaces in the install folder survive. -NoProfile skips the
                // user's PowerShell profile, and -ExecutionPolicy Bypass lets the script run under
                // a restrictive policy.
                string args = $"-NoProfile -ExecutionPolicy Bypass -File \"{scriptPath}\" -exe \"{exePath}\" -pid {pid}";
                var psi = new ProcessStartInfo("powershell.exe", args)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = Path.GetDirectoryName(exePath)!
                };
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pudo lanzar PowerShell para reiniciar:\n" + ex.Message, "Reinicio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                faceManager?.StopCapture();
                faceManager?.Dispose();
            }
            catch { }

            try
            {
                _timerPeriodo?.Stop();
                _timerPeriodo?.Dispose();
            }
            catch { }

            try
            {
                // Kill ends the process at once without FormClosing, which is why the camera and
                // timer are released explicitly above.
                Process.GetCurrentProcess().Kill();
            }
            catch { }
        }

        private void btnClear_Click(object? sender, EventArgs e)
        {
            txtCodigo.Clear();
        }

        /// <summary>
        /// The period check comes first, so a press after the period ends blocks instead of
        /// clocking. The trimmed code is resolved through ObtenerPersonalIdPorDocumentoOBio, and a
        /// positive ID counts as found. The box is cleared only after a mark is sent, so a wrong
        /// code stays visible for correction.
        /// </summary>
        private void btnMarcar_Click(object? sender, EventArgs e)
        {
            string mensajePeriodo = "";
            if (!PuedeMarcar(out mensajePeriodo))
            {
                BloquearMarcacionPorPeriodo(mensajePeriodo);
                return;
            }

            if (!string.IsNullOrWhiteSpace(txtCodigo.Text) && txtCodigo.Text != "Nº documento/PIN")
            {
                string documentoObioPin = txtCodigo.Text.Trim();
                var sqliteDB = new BiomarkerDesktop.Data.SQLiteDB();
                int personal_id = sqliteDB.ObtenerPersonalIdPorDocumentoOBio(documentoObioPin);

                if (personal_id > 0)
                {
                    var rPersonal = new BiomarkerDesktop.Data.RegistroPersonal();
                    rPersonal.RegistrarMarca(personal_id, this);
                    txtCodigo.Clear();
                }
                else
                {
                    MessageBox.Show("No se encontró una persona válida para el código ingresado.", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                MessageBox.Show("Por favor, ingrese un código.", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void BotonNumero_Click(object? sender, EventArgs e)
        {
            if (sender is Button btn)
            {
                // Trim matters because btnNum0's text is " 0" with a leading space; trimmed, it
                // appends just "0". Disabled keypad buttons raise no clicks, so a period block
                // stops this path.
                string selectedValue = btn.Text.Trim();
                txtCodigo.Text += selectedValue;
            }
        }

        /// <summary>
        /// Releases the camera and disposes all four timers so no tick runs on a closing form, then
        /// requests Application.Exit.
        /// </summary>
        private void FormPrincipalRostro_FormClosing(object? sender, FormClosingEventArgs e)
        {
            try { faceManager?.StopCapture(); } catch { }
            try { faceManager?.Dispose(); } catch { }
            faceManager = null;

            try { _timerHora?.Stop(); _timerHora?.Dispose(); } catch { }
            try { _timerFecha?.Stop(); _timerFecha?.Dispose(); } catch { }
            try { _timerSync?.Stop(); _timerSync?.Dispose(); } catch { }
            try { _timerPeriodo?.Stop(); _timerPeriodo?.Dispose(); } catch { }

            try { Application.Exit(); } catch { }
        }

        /// <summary>
        /// Replaces the designer's 66×66 popup style with a borderless, transparent, flat 60×60
        /// button. A missing tool.png only triggers a message and leaves the button without an
        /// image.
        /// </summary>
        private void ConfigurarBotonConfig()
        {
            btnConfig.Size = new Size(60, 60);
            btnConfig.FlatStyle = FlatStyle.Flat;
            btnConfig.FlatAppearance.BorderSize = 0;
            btnConfig.BackColor = Color.Transparent;
            btnConfig.BackgroundImageLayout = ImageLayout.Stretch;

            string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", "tool.png");
            if (File.Exists(iconPath))
            {
                btnConfig.BackgroundImage = Image.FromFile(iconPath);
            }
            else
            {
                MessageBox.Show("No se encontró el ícono tool.png en la carpeta /icons/", "Imagen faltante");
            }
        }
    }
}
