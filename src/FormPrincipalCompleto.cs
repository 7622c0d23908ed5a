/*
 * Runs an attendance kiosk where staff register a mark by typing a code on the keypad, by
 * fingerprint or by face, and keeps a local SQLite store in step with a central database. The
 * constructor requires the local store, starts the clock labels and periodic timers, and then
 * starts the fingerprint reader and the camera; Load checks the marking period and, when the
 * central database answers, syncs. Every marking path and a one-minute timer ask PuedeMarcar
 * first; a failed check disables the inputs, stops both devices and either opens login plus
 * configuration or exits the application. The Globales flags for the reader, fingerprint-only
 * mode, the camera and its index are refreshed from the local store by iniciar_lector and
 * iniciar_rostro, and they decide which inputs stay enabled. Both capture managers are stopped and
 * dropped before any configuration dialog is shown and are rebuilt after it closes.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using BiomarkerDesktop.Data;
using System.Globalization;
using BiomarkerDesktop.Forms;
using System.Threading.Tasks;

namespace BiomarkerDesktop
{
    public partial class FormPrincipalCompleto : Form
    {
        /// <summary>
        /// Clears pictureBox1 every 8 s; it is recreated on each reader start and stopped on close.
        /// </summary>
        private Timer huellaTimer;
        /// <summary>
        /// Re-runs the period check once a minute so a kiosk left open past its valid period locks
        /// itself.
        /// </summary>
        private Timer timerPeriodo;
        /// <summary>
        /// Null when the reader is off, when the local store or its settings can't be read, and
        /// while configuration dialogs are open.
        /// </summary>
        private FingerprintManager fingerprintManager;
        /// <summary>
        /// Null when the camera is disabled; it is rebuilt from scratch on each iniciar_rostro
        /// call.
        /// </summary>
        private FaceRecognitionManager faceManager;
        /// <summary>
        /// Set while a period-block prompt is pending, so the one-minute timer, which keeps ticking
        /// under a modal dialog, disables controls again but never stacks a second prompt.
        /// </summary>
        private bool bloqueoPeriodoActivo;
        /// <summary>
        /// Guards FormClosing against re-entry when Application.Exit raises it again.
        /// </summary>
        private bool cerrando;
        /// <summary>
        /// With the viewer at 638x481 the aspect is about 1.326, and 1.326 × 1.08 ≈ 1.433 is passed
        /// to the manager as its crop aspect.
        /// </summary>
        private const float PREVIEW_LETTERBOX_FACTOR = 1.08f; // 8% un poco cerrado para permitir letterboxing

        // ========== CONSTRUCTOR PRINCIPAL ==========
        public FormPrincipalCompleto()
        {
            // Designer controls must exist before anything below touches labels, panels or picture
            // boxes.
            InitializeComponent();

            // 🔴 VERIFICAR CONEXIÓN AL INICIO - CRÍTICO
            if (!VerificarConexionLocal())
            {
                // Shown before the form appears; Environment.Exit then ends the process with code
                // 1 without running Load.
                MessageBox.Show("No se puede iniciar el sistema sin conexión a la base de datos local.",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(1);
                return;
            }

            // iniciar_lector shows it again only when the reader is in use in fingerprint-only
            // mode.
            label1.Visible = false; // → Ahora se evalúa en iniciar_lector()

            // 🔹 Configurar fecha y hora en español
            CultureInfo culturaEspañol = new CultureInfo("es-ES");
            // Time comes from HoraAppHelper, which Load and the sync timer adjust with a server
            // offset, rather than straight from the machine clock.
            DateTime horaActual = HoraAppHelper.ObtenerHoraActual();
            // dddd and MMMM give the full weekday and month names in Spanish, the quoted words
            // pass through literally, and the whole string is upper-cased with the same culture.
            lblFecha.Text = horaActual.ToString("dddd, dd 'de' MMMM 'del' yyyy", culturaEspañol).ToUpper(culturaEspañol);

            // 🔹 Temporizador para actualizar la hora segundo a segundo
            Timer timerReloj = new Timer();
            // These timers are System.Windows.Forms timers, so their Tick handlers run on the UI
            // thread and may update labels directly.
            timerReloj.Interval = 1000;
            timerReloj.Tick += ActualizarHora;
            timerReloj.Start();

            // 🔹 Temporizador para actualizar la fecha (cada hora)
            Timer timerFecha = new Timer();
            timerFecha.Interval = 3600000; // 1 hora
            timerFecha.Tick += ActualizarFecha;
            timerFecha.Start();

            // 🔹 Temporizador para sincronizar datos desde el servidor cada 10 minutos
            Timer timerDatosCronometro = new Timer();
            timerDatosCronometro.Interval = 600000; // 10 minutos
            // ActualizarDatosCronometro moves the work onto a pool thread, so the sync does not
            // freeze the UI.
            timerDatosCronometro.Tick += ActualizarDatosCronometro;
            timerDatosCronometro.Start();

            // 🔹 Temporizador de chequeo continuo del período de marcación (anti app abierta 24/7)
            timerPeriodo = new Timer();
            timerPeriodo.Interval = 60000; // 1 minuto
            // Each tick either blocks marking or re-applies the enable state for the current mode.
            timerPeriodo.Tick += TimerPeriodo_Tick;
            timerPeriodo.Start();

            // 🔹 Ajustar el preview cuando cambie el tamaño del panel contenedor (panel1)
            panel1.Resize += (s, e) => { AjustarPreviewAlPanel(); };

            // En el visor usamos Zoom y el propio recorte (ROI portrait) se hace dentro del FaceRecognitionManager
            pictureBoxRostro.BackColor = Color.Black;
            // Zoom keeps the image's aspect ratio and centres it, leaving bands of BackColor
            // wherever the aspect ratios differ.
            pictureBoxRostro.SizeMode = PictureBoxSizeMode.Zoom;
            // IMPORTANTE: mientras se usa ROI vertical, NO forzar tamaño fijo. El PictureBox se ajusta al panel.
            pictureBoxRostro.Dock = DockStyle.Fill;
            // Both this and the panel1 handler call AjustarPreviewAlPanel, which returns at once
            // while faceManager is null, so subscribing before iniciar_rostro is harmless.
            pictureBoxRostro.Resize += (s, e) => { AjustarPreviewAlPanel(); };
            // Devices start before Load checks the period; if Load then blocks,
            // BloquearMarcacionPorPeriodo stops both of them again.
            iniciar_lector();
            iniciar_rostro();


            // txtCodigo is read-only, so typed digits reach it only through this form-level
            // handler, which sees keys before the focused control does.
            this.KeyPreview = true; // ✅ capturar teclas desde el formulario
            this.KeyPress += FormPrincipal_KeyPress; // ✅ evento principal
        }

        // ========== EVENTOS DE INICIALIZACIÓN ==========
        private void FormPrincipal_Load(object sender, EventArgs e)
        {
            // Mostrar formulario de carga
            using (var frmCargando = new BiomarkerDesktop.Forms.FormCargando())
            {
                // Show plus Refresh plus DoEvents paints the loading form before the slow work
                // below blocks the UI thread.
                frmCargando.Show();
                frmCargando.Refresh();
                Application.DoEvents();

                // ✅ Siempre asegurar el botón de configuración visible
                ConfigurarBotonConfig();

                // 🔹 Fondo
                try
                {
                    // A missing or unreadable image only produces a message; startup goes on with
                    // the plain background.
                    string imagenPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", "cardboard-texture.jpg");
                    if (File.Exists(imagenPath))
                    {
                        panelBack.BackgroundImage = Image.FromFile(imagenPath);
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

                // Overrides the designer's DarkBlue with a fixed hex colour.
                btnMarcar.BackColor = ColorTranslator.FromHtml("#2C477A");
                btnMarcar.ForeColor = Color.White;

                // 🔴 VALIDAR PERÍODO ANTES DE TODO
                string mensajePeriodo;
                // The period is checked before any network work; on failure the loading form is
                // closed first so the block prompt is not hidden behind it.
                if (!PuedeMarcar(out mensajePeriodo))
                {
                    // Returning leaves the using block, which disposes the loading form.
                    frmCargando.Close();
                    BloquearMarcacionPorPeriodo(mensajePeriodo);
                    return;
                }

                // 🔹 Conexión y sincronización
                if (!VerificarConexion())
                {
                    // Both branches take the same steps: when the central database answers,
                    // settings are synced, the clock offset is refreshed and both labels are
                    // redrawn at once instead of waiting for their timers.
                    if (VerificarConexionBD())
                    {
                        SincronizarConfiguracionLocal();
                        HoraAppHelper.ActualizarOffsetDesdeServidor(); // 🟢 AQUÍ actualizas la hora
                        ActualizarHora(null, null);
                        ActualizarFecha(null, null);
                    }
                    else
                    {
                        MessageBox.Show("No se pudo conectar a la base de datos central. Operando de forma offline.",
                            "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    if (VerificarConexionBD())
                    {
                        SincronizarConfiguracionLocal();
                        HoraAppHelper.ActualizarOffsetDesdeServidor(); // 🟢 AQUÍ también
                        ActualizarHora(null, null);
                        ActualizarFecha(null, null);
                    }
                    else
                    {
                        MessageBox.Show("No se pudo conectar a la base de datos central. Operando de forma offline.",
                            "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }

                // Cerrar formulario de carga
                frmCargando.Close();
            }
        }

        // ========== EVENTOS PERIÓDICOS ==========
        private void ActualizarDatosCronometro(object sender, EventArgs e)
        {
            // Runs on a pool thread and touches no controls; the labels pick up the new offset on
            // their next tick, within a second for the time and within an hour for the date.
            Task.Run(() =>
            {
                if (!VerificarConexion())
                {
                    // No hay internet → verificar si hay conexión a BD
                    if (VerificarConexionBD())
                    {
                        SincronizarConfiguracionLocal();
                        HoraAppHelper.ActualizarOffsetDesdeServidor(); // 🟢 sincroniza hora
                    }
                }
                else
                {
                    // Hay internet
                    if (VerificarConexionBD())
                    {
                        SincronizarConfiguracionLocal();
                        HoraAppHelper.ActualizarOffsetDesdeServidor(); // 🟢 sincroniza hora
                    }
                }
            });
        }

        // ========== VALIDACIÓN DE PERÍODO ==========
        private bool PuedeMarcar(out string mensaje)
        {
            // Empty on success, so callers use the message only after a false return.
            mensaje = "";

            // A period valid online or offline allows marking. Every other state blocks
            // marking and carries the message to show.
            ResultadoPeriodo resultado = PeriodoEmpresaHelper.ValidarPeriodoYResolver();

            // Only OK and OKOffline return true; every other state, including any added to the
            // enum later, falls into default and blocks.
            switch (resultado.Estado)
            {
                case EstadoPeriodo.OK:
                case EstadoPeriodo.OKOffline:
                    return true;

                default:
                    mensaje = resultado.Mensaje;
                    return false;
            }
        }

        /// <summary>
        /// Disables all marking inputs and stops both devices on every call, then prompts only if
        /// no prompt is already pending: Yes opens login and configuration, No exits the
        /// application.
        /// </summary>
        private void BloquearMarcacionPorPeriodo(string mensaje)
        {
            txtCodigo.Enabled = false;
            btnMarcar.Enabled = false;
            btnClear.Enabled = false;

            // Keypad buttons are found by the "btnNum" name prefix, so a new digit button is
            // covered only if its name starts that way.
            foreach (Control ctrl in panelContenedor.Controls)
            {
                if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                {
                    btn.Enabled = false;
                }
            }

            // Capture stops on every call, even when a prompt is already pending; failures are
            // ignored so the block still goes through.
            try { fingerprintManager?.StopCapture(); } catch { }
            try { faceManager?.StopCapture(); } catch { }

            if (bloqueoPeriodoActivo)
                return;

            bloqueoPeriodoActivo = true;

            DialogResult res = MessageBox.Show(
                mensaje + "\n\n¿Deseás ir a configuración ahora?",
                "Validación de período",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (res == DialogResult.Yes)
            {
                AbrirConfiguracionPorBloqueoPeriodo();
            }
            else
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Loops through login and configuration until the period turns valid or the user gives up;
        /// a failed or cancelled login, a No answer or any exception ends the application.
        /// </summary>
        private void AbrirConfiguracionPorBloqueoPeriodo()
        {
            try
            {
                // Apagar recursos pesados antes de abrir login
                try { fingerprintManager?.StopCapture(); } catch { }
                // Dropping the reference lets iniciar_lector create a fresh manager once the
                // period is valid again.
                fingerprintManager = null;

                try { faceManager?.StopCapture(); } catch { }
                try { faceManager?.Dispose(); } catch { }
                faceManager = null;

                // Clears the last camera frame so a stale face is not left on screen behind the
                // dialogs.
                pictureBoxRostro.Image = null;

                while (true)
                {
                    using (var login = new Forms.FormLogin())
                    {
                        if (login.ShowDialog() != DialogResult.OK || !login.AccesoPermitido)
                        {
                            Application.Exit();
                            return;
                        }
                    }

                    using (var frmConfig = new Forms.Configuraciones())
                    {
                        frmConfig.ShowDialog();
                    }

                    string mensaje;
                    // Re-checked after each configuration session, so changes saved there take
                    // effect at once.
                    if (PuedeMarcar(out mensaje))
                    {
                        // Cleared before the devices restart so a later failed check can prompt
                        // again.
                        bloqueoPeriodoActivo = false;

                        iniciar_lector();
                        iniciar_rostro();
                        // Re-applies the enable state because BloquearMarcacionPorPeriodo disabled
                        // every input.
                        HabilitarMarcacionSegunModoActual();
                        return;
                    }

                    DialogResult repetir = MessageBox.Show(
                        mensaje + "\n\n¿Deseás volver a configuración ahora?",
                        "Validación de período",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                    if (repetir != DialogResult.Yes)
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
        /// In fingerprint-only mode with the reader in use the keypad, Clear and Mark stay
        /// disabled. Otherwise they are re-enabled. This also clears the block flag.
        /// </summary>
        private void HabilitarMarcacionSegunModoActual()
        {
            // Also clears the flag when called from the timer, so the next failing check prompts
            // again.
            bloqueoPeriodoActivo = false;

            bool utilizaLector = Globales.UtilizaLectorHuella;
            // Fingerprint-only counts only while the reader is in use, as in iniciar_lector.
            bool soloHuella = utilizaLector && Globales.SoloMarcarConHuella;
            // Equal to soloHuella, since that already requires the reader; for example reader off
            // with fingerprint-only on gives false, and the keypad is enabled.
            bool mostrarLabel = utilizaLector && soloHuella;

            label1.Visible = mostrarLabel;
            txtCodigo.Enabled = !soloHuella;
            btnClear.Enabled = !soloHuella;
            btnMarcar.Enabled = !soloHuella;

            foreach (Control ctrl in panelContenedor.Controls)
            {
                if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                {
                    btn.Enabled = !soloHuella;
                }
            }
        }

        /// <summary>
        /// Runs every 60 s on the UI thread; a valid period re-enables inputs per mode, which also
        /// undoes any block left from an earlier failed check.
        /// </summary>
        private void TimerPeriodo_Tick(object sender, EventArgs e)
        {
            string mensaje;
            if (!PuedeMarcar(out mensaje))
            {
                BloquearMarcacionPorPeriodo(mensaje);
                return;
            }

            HabilitarMarcacionSegunModoActual();
        }

        // ========== EVENTOS DE INTERFAZ ==========
        private void FormPrincipalCompleto_Resize(object sender, EventArgs e)
        {
            // Wired to panelBack.Resize; centres the keypad panel in the client area. For 1366x768
            // and a 975x636 panel: x = (1366 − 975) / 2 = 195, y = (768 − 636) / 2 = 66.
            int nuevoX = (ClientSize.Width - panelContenedor.Width) / 2;
            int nuevoY = (ClientSize.Height - panelContenedor.Height) / 2;
            // Negative offsets are clamped to 0, so a client area narrower than the panel pins it
            // to the top-left corner.
            panelContenedor.Location = new Point(Math.Max(0, nuevoX), Math.Max(0, nuevoY));
        }

        // ========== LECTOR DE HUELLAS ==========
        private void iniciar_lector()
        {
            // Reads the reader settings from the local store into Globales and, when the reader is
            // in use, starts the clear timer and a new FingerprintManager. It only disables inputs
            // for fingerprint-only mode; callers re-enable them.
            SQLiteDB db = new SQLiteDB();

            // On a failed connection Globales keeps its previous flags and no reader is started.
            if (!db.Conectar())
            {
                Console.WriteLine("No se pudo conectar a la base local.");
                return;
            }

            bool utilizaLector;
            bool soloHuella;

            bool resultado = db.ConsultaUtilizaMarcador(out utilizaLector, out soloHuella);

            // The flags are written even when the query reports no settings, so Globales then
            // holds whatever values the query put in the out parameters.
            Globales.UtilizaLectorHuella = utilizaLector;
            Globales.SoloMarcarConHuella = soloHuella;

            if (!resultado)
            {
                Console.WriteLine("No se encontró configuración.");
                return;
            }

            if (!utilizaLector)
            {
                Console.WriteLine("No utiliza Lector dactilar.");
                return;
            }

            // ✅ SOLO huella activa
            if (soloHuella)
            {
                // Hides every manual input so that marks can only come from the reader; the Enter
                // key also stops working, since PerformClick on a disabled button raises no Click.
                label1.Visible = true;
                txtCodigo.Enabled = false;

                foreach (Control ctrl in panelContenedor.Controls)
                {
                    if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                        btn.Enabled = false;
                }

                btnClear.Enabled = false;
                btnMarcar.Enabled = false;

                Console.WriteLine("Modo SOLO HUELLA activado: teclado numérico deshabilitado.");
            }

            Console.WriteLine("Inicia conexion al Lector.");
            // Started before the manager so the clear timer is already running when the first
            // fingerprint image is shown.
            InicializarTemporizadorLimpieza();

            // The manager is handed pictureBox1 and this form, which is where fingerprint images
            // appear and which LimpiarHuella clears.
            fingerprintManager = new BiomarkerDesktop.Data.FingerprintManager(pictureBox1, this);
        }

        // ========== RECONOCIMIENTO FACIAL ==========
        private void iniciar_rostro()
        {
            // 1) Leer configuración de cámara
            var db = new SQLiteDB();

            bool utilizaCamara;
            int camIndex;

            // When the query fails, Globales keeps its earlier camera flag and index.
            if (db.ConsultaUtilizaCamara(out utilizaCamara, out camIndex))
            {
                Globales.UtilizaCamara = utilizaCamara;
                Globales.CamaraIndex = camIndex;
            }

            // 2) Si NO se utiliza cámara → detener / cerrar flujo de rostro
            if (!Globales.UtilizaCamara)
            {
                // The camera is torn down whenever it is disabled, so calling this again after
                // configuration turns the camera off.
                try { faceManager?.StopCapture(); } catch { }
                try { faceManager?.Dispose(); } catch { }
                faceManager = null;

                // Asegurarse de que el estado del formulario también se vea si existe el label
                if (lblRostroEstado != null && !lblRostroEstado.IsDisposed)
                    lblRostroEstado.Text = "Estado: Cámara deshabilitada";

                // Limpiar preview
                pictureBoxRostro.Image = null;

                return;
            }

            // 3) Si SÍ se utiliza cámara → armar manager
            try { faceManager?.StopCapture(); } catch { }
            try { faceManager?.Dispose(); } catch { }
            faceManager = null;

            faceManager = new FaceRecognitionManager(pictureBoxRostro, true, /*threshold*/ 10);

            // ⚠️ No sincronizar el overlay con el preview si estoy recortando por ROI
            faceManager.SyncOverlayWithPreview = false;

            // Cargar configuración guardada
            try
            {
                // A config that cannot be read or applied is only logged, and the manager keeps
                // its defaults.
                var cfg = db.LeerFaceConfig();
                ApplyFaceConfig(faceManager, cfg);
            }
            catch (Exception ex)
            {
                Console.WriteLine("No se pudo aplicar la configuración de rostro: " + ex.Message);
            }

            // Ajustar aspecto (después de aplicar la config)
            AjustarPreviewAlPanel();

            // Suscribir eventos
            faceManager.OnStateChanged += (s) =>
            {
                try
                {
                    if (lblRostroEstado != null && !lblRostroEstado.IsDisposed)
                    {
                        lblRostroEstado.ForeColor = System.Drawing.Color.Black;
                        lblRostroEstado.Text = "Estado: " + s;
                    }
                }
                catch { }
            };

            faceManager.OnRecognized += (id, name, score) =>
            {
                try
                {
                    string mensajePeriodo;
                    // The period is checked again at the moment of recognition, so a face
                    // recognised after the period ended does not register a mark.
                    if (!PuedeMarcar(out mensajePeriodo))
                    {
                        // Invoke moves the block onto the UI thread, since it shows a dialog and
                        // changes controls.
                        this.Invoke(new Action(() =>
                        {
                            BloquearMarcacionPorPeriodo(mensajePeriodo);
                        }));
                        return;
                    }

                    lblRostroEstado.ForeColor = System.Drawing.Color.Black;
                    lblRostroEstado.Text = $"Reconocido (ID={id}, Score={score:F2})";

                    var registroPersonal = new RegistroPersonal();
                    // The recognised id is passed straight to RegistrarMarca, the same path the
                    // keypad uses after its lookup.
                    registroPersonal.RegistrarMarca(id, this);

                    // Modeless: closing it after the delay also disposes it
                    var frm = new FormRespuesta("✅ Rostro reconocido", true);
                    frm.Show(this);

                    // The continuation runs on a pool thread, so Close is sent through frm.Invoke;
                    // if the form is already gone the exception is swallowed.
                    Task.Delay(1800).ContinueWith(_ =>
                    {
                        try { frm.Invoke(new Action(frm.Close)); } catch { }
                    });
                }
                catch { }
            };

            // Shows the reason on the status label and in a result form that closes after 1800 ms,
            // like the recognised case.
            faceManager.OnNotRecognized += (reason) =>
            {
                try
                {
                    lblRostroEstado.ForeColor = System.Drawing.Color.Black;
                    lblRostroEstado.Text = $"No reconocido: {reason}";

                    var frm = new FormRespuesta("❌ " + reason, false);
                    frm.Show(this);

                    Task.Delay(1800).ContinueWith(_ =>
                    {
                        try { frm.Invoke(new Action(frm.Close)); } catch { }
                    });
                }
                catch { }
            };

            faceManager.OnError += (msg) =>
            {
                try
                {
                    lblRostroEstado.ForeColor = System.Drawing.Color.Black;
                    lblRostroEstado.Text = $"Error: {msg}";

                    // The popup shows a fixed text while the manager's message goes only to the
                    // status label.
                    var frm = new FormRespuesta("⚠️ Servicio local no disponible.", false);
                    frm.Show(this);

                    Task.Delay(1800).ContinueWith(_ =>
                    {
                        try { frm.Invoke(new Action(frm.Close)); } catch { }
                    });
                }
                catch { }
            };

            // Arrancar la cámara preferida cuando el control ya tiene handle
            void start()
            {
                // A capture failure is shown on the status label instead of being thrown.
                try
                {
                    faceManager.StartCapture(Globales.CamaraIndex);
                }
                catch (Exception ex)
                {
                    lblRostroEstado.Text = "Error al iniciar cámara: " + ex.Message;
                }
            }

            // Capture starts only once the picture box has a window handle; otherwise a one-shot
            // HandleCreated handler starts it and unsubscribes itself so it runs once.
            if (pictureBoxRostro.IsHandleCreated)
                start();
            else
            {
                void onHandle(object s, EventArgs _)
                {
                    pictureBoxRostro.HandleCreated -= onHandle;
                    start();
                }
                pictureBoxRostro.HandleCreated += onHandle;
            }
        }

        /// <summary>
        /// Recomputes the crop aspect from the picture box's current client size; it runs on every
        /// resize of the panel or picture box and after config changes.
        /// </summary>
        private void AjustarPreviewAlPanel()
        {
            try
            {
                if (faceManager == null || pictureBoxRostro == null)
                    return;

                // Aspecto del contenedor
                int w = Math.Max(1, pictureBoxRostro.ClientSize.Width);
                // Math.Max(1, …) keeps the aspect division away from zero while the control is
                // collapsed or minimised.
                int h = Math.Max(1, pictureBoxRostro.ClientSize.Height);

                // Configurar modo vertical (portrait)
                faceManager.PreviewCropPortrait = true;

                // 👉 Letterbox: recortamos un poco MÁS cerrado para que el visor (panel)
                //    sea más alto que el recorte y se vean los bloques (barras negras/gris) arriba y abajo.
                float visorAspect = (float)w / h;
                // The crop is set 8% wider relative to its height than the viewer, so under Zoom a
                // frame of that aspect fills the width and leaves black bands above and below.
                faceManager.PreviewCropAspect = visorAspect * PREVIEW_LETTERBOX_FACTOR;

                // Set again on every resize in case a config change turned it back on.
                faceManager.SyncOverlayWithPreview = false; // recorte ya hecho => PictureBox 1:1 con ROI

                // ✅ Fondo negro para que el letterbox genere barras negras (no grises)
                if (pictureBoxRostro.BackColor != System.Drawing.Color.Black)
                    pictureBoxRostro.BackColor = System.Drawing.Color.Black;

                // ✅ Zoom centrado (si el aspecto difiere, aparecen gap up/down)
                if (pictureBoxRostro.SizeMode != PictureBoxSizeMode.Zoom)
                    pictureBoxRostro.SizeMode = PictureBoxSizeMode.Zoom;
            }
            catch { }
        }

        private void ApplyFaceConfig(FaceRecognitionManager fm, FaceConfigDto cfg)
        {
            // A null manager or config makes this a no-op, so the manager keeps its defaults.
            if (fm == null || cfg == null) return;

            // Auto / Manual:
            fm.SetAutoMode(cfg.AutoMode);

            // Reglas de calidad:
            fm.RequireFaceInFrame = cfg.RequireFaceInFrame;
            fm.MinSkinPct = cfg.MinSkinPct;
            fm.MinSharpness = cfg.MinSharpness;
            fm.CenterRoiRatio = cfg.CenterRoiRatio;

            // Óvalo:
            fm.OverlayPadding = cfg.OverlayPadding;
            fm.OverlayOvalThickness = cfg.OverlayThickness;
            fm.OverlayAspect = cfg.OverlayAspect;
            fm.OverlayYOffsetPct = cfg.OverlayYOffsetPct;

            // Estabilidad y disparo:
            fm.FaceStableMs = cfg.FaceStableMs;
            fm.ShotsPerAttempt = cfg.ShotsPerAttempt;
            fm.ShotIntervalMs = cfg.ShotIntervalMs;

            // Dejarla igualada a AutoMode mantiene el comportamiento esperado:
            // AutoMode=true  -> dispara automáticamente al cumplir reglas
            // AutoMode=false -> modo manual (no dispara sólo)
            fm.AutoFaceTrigger = cfg.AutoMode;
        }

        // ========== EVENTOS DE TECLADO ==========
        private void FormPrincipal_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Digits are taken only while txtCodigo is enabled, so fingerprint-only mode ignores
            // them; the digit is appended at the end whatever the caret position.
            if (txtCodigo.Enabled && char.IsDigit(e.KeyChar))
            {
                txtCodigo.Text += e.KeyChar;
                e.Handled = true;
            }

            // Removes the last character, for example "123" becomes "12"; empty text is left
            // alone.
            if (e.KeyChar == (char)Keys.Back && txtCodigo.Text.Length > 0)
            {
                txtCodigo.Text = txtCodigo.Text.Substring(0, txtCodigo.Text.Length - 1);
                e.Handled = true;
            }

            if (e.KeyChar == (char)Keys.Enter)
            {
                if (!string.IsNullOrEmpty(txtCodigo.Text))
                {
                    // PerformClick raises Click only when the button can be selected, so Enter
                    // does nothing while Mark is disabled.
                    btnMarcar.PerformClick();
                    e.Handled = true;
                }
            }
        }

        // ========== EVENTOS DEL TXT CODIGO ==========
        private void txtCodigo_Enter(object sender, EventArgs e)
        {
            if (txtCodigo.Text == "Nº documento/PIN")
            {
                txtCodigo.Text = "";
                txtCodigo.ForeColor = Color.Black;
            }
        }

        private void txtCodigo_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtCodigo.Text))
            {
                txtCodigo.Text = "Nº documento/PIN";
                txtCodigo.ForeColor = Color.Gray;
            }
        }

        // ========== EVENTOS BOTONES NUMÉRICOS ==========
        private void btnClear_Click(object sender, EventArgs e)
        {
            txtCodigo.Clear();
        }

        private void btnMarcar_Click(object sender, EventArgs e)
        {
            string mensajePeriodo;
            // The period is checked first even when the box is empty, so a lapsed period blocks
            // before the empty-code warning appears.
            if (!PuedeMarcar(out mensajePeriodo))
            {
                BloquearMarcacionPorPeriodo(mensajePeriodo);
                return;
            }

            if (!string.IsNullOrEmpty(txtCodigo.Text))
            {
                // Trim removes surrounding whitespace before the lookup; the entry matches either
                // a document number or a biometric code.
                string documento = txtCodigo.Text.Trim();

                SQLiteDB db = new SQLiteDB();
                int personalId = db.ObtenerPersonalIdPorDocumentoOBio(documento);
                Console.WriteLine($"✅ Huella identificada. Usuario ID: {personalId}");

                var registroPersonal = new RegistroPersonal();
                registroPersonal.RegistrarMarca(personalId, this);
                // Cleared only after RegistrarMarca returns, so the code stays visible while the
                // mark is registered.
                txtCodigo.Clear();
            }
            else
            {
                MessageBox.Show("Por favor, ingrese un código.", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        // ========== EVENTOS DE CONFIGURACIÓN ==========
        private void btnConfiguracion_Click(object sender, EventArgs e)
        {
            // Snapshots the settings so they can be put back if login fails or is cancelled.
            bool oldCamActive = Globales.UtilizaCamara;
            int oldCamIdx = Globales.CamaraIndex;
            bool oldMarcadorActive = Globales.UtilizaLectorHuella;
            bool oldSoloHuella = Globales.SoloMarcarConHuella;

            // Both devices are released before the login and configuration dialogs open and
            // rebuilt after they close, whatever the outcome.
            try { fingerprintManager?.StopCapture(); } catch { }
            fingerprintManager = null;

            try { faceManager?.StopCapture(); } catch { }
            try { faceManager?.Dispose(); } catch { }
            faceManager = null;
            pictureBoxRostro.Image = null;

            using (var login = new Forms.FormLogin())
            {
                if (login.ShowDialog() == DialogResult.OK && login.AccesoPermitido)
                {
                    using (var frmConfig = new Forms.Configuraciones())
                    {
                        frmConfig.ShowDialog();
                    }

                    var db = new SQLiteDB();

                    bool utilizaMarcador;
                    bool soloMarcarConHuella;

                    if (db.ConsultaUtilizaMarcador(out utilizaMarcador, out soloMarcarConHuella))
                    {
                        Globales.UtilizaLectorHuella = utilizaMarcador;
                        Globales.SoloMarcarConHuella = soloMarcarConHuella;
                    }

                    bool utilizaCamara;
                    int camIndex;

                    if (db.ConsultaUtilizaCamara(out utilizaCamara, out camIndex))
                    {
                        Globales.UtilizaCamara = utilizaCamara;
                        Globales.CamaraIndex = camIndex;
                    }

                    // Read before iniciar_rostro, which reads and applies the stored face config
                    // itself; the block at the end applies it a second time.
                    var cfgNuevo = db.LeerFaceConfig();

                    // iniciar_lector only disables inputs, so the block below also re-enables the
                    // keypad when fingerprint-only mode is now off.
                    iniciar_lector();

                    if (Globales.UtilizaLectorHuella)
                    {
                        bool soloHuella = Globales.SoloMarcarConHuella;
                        label1.Visible = soloHuella;
                        txtCodigo.Enabled = !soloHuella;

                        foreach (Control ctrl in panelContenedor.Controls)
                        {
                            if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                                btn.Enabled = !soloHuella;
                        }

                        btnClear.Enabled = !soloHuella;
                        btnMarcar.Enabled = !soloHuella;
                    }

                    // Switching the camera from on to off restarts the whole process instead of
                    // only tearing the camera down; switching it on or changing the index falls
                    // through to iniciar_rostro.
                    if (oldCamActive && !Globales.UtilizaCamara)
                    {
                        ReiniciarAplicacionSegura();
                        return;
                    }

                    iniciar_rostro();

                    if (faceManager != null && cfgNuevo != null)
                    {
                        // The same settings as ApplyFaceConfig minus AutoFaceTrigger, which keeps
                        // the value set when iniciar_rostro applied the config.
                        faceManager.SetAutoMode(cfgNuevo.AutoMode);

                        faceManager.RequireFaceInFrame = cfgNuevo.RequireFaceInFrame;
                        faceManager.MinSkinPct = cfgNuevo.MinSkinPct;
                        faceManager.MinSharpness = cfgNuevo.MinSharpness;
                        faceManager.CenterRoiRatio = cfgNuevo.CenterRoiRatio;

                        faceManager.OverlayPadding = cfgNuevo.OverlayPadding;
                        faceManager.OverlayOvalThickness = cfgNuevo.OverlayThickness;
                        faceManager.OverlayAspect = cfgNuevo.OverlayAspect;
                        faceManager.OverlayYOffsetPct = cfgNuevo.OverlayYOffsetPct;

                        faceManager.FaceStableMs = cfgNuevo.FaceStableMs;
                        faceManager.ShotsPerAttempt = cfgNuevo.ShotsPerAttempt;
                        faceManager.ShotIntervalMs = cfgNuevo.ShotIntervalMs;

                        AjustarPreviewAlPanel();
                    }
                }
                else
                {
                    // iniciar_lector and iniciar_rostro re-read their flags from the local store
                    // whenever it answers, so these restored values last only when those reads
                    // fail.
                    Globales.UtilizaCamara = oldCamActive;
                    Globales.CamaraIndex = oldCamIdx;
                    Globales.UtilizaLectorHuella = oldMarcadorActive;
                    Globales.SoloMarcarConHuella = oldSoloHuella;

                    iniciar_lector();

                    if (Globales.UtilizaLectorHuella)
                    {
                        bool soloHuella = Globales.SoloMarcarConHuella;
                        label1.Visible = soloHuella;
                        txtCodigo.Enabled = !soloHuella;
                        foreach (Control ctrl in panelContenedor.Controls)
                        {
                            if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                                btn.Enabled = !soloHuella;
                        }
                        btnClear.Enabled = !soloHuella;
                        btnMarcar.Enabled = !soloHuella;
                    }

                    iniciar_rostro();
                }
            }
        }

        private void BotonNumero_Click(object sender, EventArgs e)
        {
            if (sender is Button btn)
            {
                // Spaces are stripped because some button texts, such as " 0", carry a leading
                // space: "12" + " 0" gives "12 0", which becomes "120".
                txtCodigo.Text = (txtCodigo.Text + btn.Text).Replace(" ", "");
            }
        }

        // ========== FUNCIONES AUXILIARES ==========
        private void ActualizarHora(object sender, EventArgs e)
        {
            DateTime horaActual = HoraAppHelper.ObtenerHoraActual();
            // HH is the 24-hour clock, so 3 pm shows as 15:00:00.
            lblHora.Text = "HORA: " + horaActual.ToString("HH:mm:ss");
        }

        private void ActualizarFecha(object sender, EventArgs e)
        {
            // Same format as the constructor; runs hourly and after each sync, so the date changes
            // within an hour of midnight.
            CultureInfo culturaEspañol = new CultureInfo("es-ES");
            DateTime horaActual = HoraAppHelper.ObtenerHoraActual();

            // ✅ Línea 1: Fecha completa (con día de semana, día y mes)
            string fechaTexto = horaActual.ToString("dddd, dd 'de' MMMM 'del' yyyy", culturaEspañol).ToUpper(culturaEspañol);
            lblFecha.Text = fechaTexto;
        }

        // ========== VERIFICACIÓN DE CONEXIONES ==========
        private bool VerificarConexion()
        {
            // Its result does not change what Load or the sync timer do, since both branches then
            // probe the central database the same way.
            return Utilidades.HayConexionInternet();
        }

        private bool VerificarConexionBD()
        {
            // Any exception while probing counts as no connection, so callers only ever get true
            // or false.
            try
            {
                ConexionBD con = new ConexionBD();
                if (con.ProbarConexion())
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
            // The constructor exits the process when this returns false.
            SQLiteDB db = new SQLiteDB();
            return db.Conectar(); // Esto devuelve true si la conexión a la base local fue exitosa.
        }

        private void SincronizarConfiguracionLocal()
        {
            // Runs on the UI thread from Load and on a pool thread from the 10-minute timer; the
            // schema checks come first so that every table exists before any step reads or writes
            // it.
            var syncBD = new SincronizacionBD();

            syncBD.AsegurarTablaYEsquemaPersonal();
            syncBD.AsegurarEsquemaTablaFingerPrintTemplates();

            // 🔥 FUERZA creación y migración antes de sincronizar
            syncBD.AsegurarTablaYEsquemaHoraBio();
            syncBD.AsegurarTablaYEsquemaHoraPers();

            // ⬇️ Descarga configuración desde la base central → SQLite
            syncBD.SincronizarConfiguracion();

            // Handles fingerprints after the configuration download and before the pending marks
            // are uploaded.
            syncBD.SincronizarHuellasDesdeSQLite();

            // ⬆️ Sube marcas pendientes desde SQLite → base central
            syncBD.SincronizarMarcasLocales();

            // ⬆️ Sube rostros pendientes desde SQLite
            syncBD.SincronizarRostrosDesdeSQLite();

            // 🔁 Descarga/actualiza personal
            syncBD.SincronizarPersonal();

            // Runs last, after pending local marks have been uploaded and personnel refreshed.
            syncBD.SincronizarMarcasDelDia();
        }

        // ========== EVENTOS DE CIERRE ==========
        private void FormPrincipal_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Under Mono, Application.Exit() raises FormClosing again on this form.
            if (cerrando) return;
            // Set before any teardown so the nested FormClosing raised by Application.Exit returns
            // at once.
            cerrando = true;
            // Each teardown step has its own try, so one failure does not skip the rest.
            try { fingerprintManager?.StopCapture(); } catch { }
            try { faceManager?.StopCapture(); } catch { }
            try { faceManager?.Dispose(); } catch { }

            if (huellaTimer != null)
            {
                huellaTimer.Stop();
                huellaTimer.Dispose();
            }

            if (timerPeriodo != null)
            {
                timerPeriodo.Stop();
                timerPeriodo.Dispose();
            }

            Application.Exit();
        }
        // ========== MÉTODOS DE LIMPIEZA ==========
        private void InicializarTemporizadorLimpieza()
        {
            // Disposing the old timer keeps repeated reader starts from leaving several timers
            // firing LimpiarHuella.
            huellaTimer?.Dispose(); // the timer of an earlier start
            huellaTimer = new Timer();
            huellaTimer.Interval = 8000; // 8 segundos
            huellaTimer.Tick += LimpiarHuella;
            huellaTimer.Start();
        }

        private void LimpiarHuella(object sender, EventArgs e)
        {
            // The image is cleared on the next 8 s tick, so a fingerprint stays visible for
            // anywhere up to 8 s.
            if (pictureBox1.Image != null)
            {
                pictureBox1.Image = null;
                Console.WriteLine("Huella limpiada automáticamente.");
            }
        }

        private void FormPrincipal_Resize(object sender, EventArgs e)
        {
            CentrarPanel(); // Se ejecuta cuando la ventana cambia de tamaño
        }

        private void CentrarPanel()
        {
            int nuevoX = (ClientSize.Width - panelContenedor.Width) / 2;
            int nuevoY = (ClientSize.Height - panelContenedor.Height) / 2;

            // Aseguramos que el panel no se mueva fuera del área visible
            panelContenedor.Location = new Point(Math.Max(0, nuevoX), Math.Max(0, nuevoY));
        }

        private void FormPrincipalCompleto_FormClosed(object sender, FormClosedEventArgs e)
        {
            Application.Exit();
        }

        // Método auxiliar para configurar el botón
        private void ConfigurarBotonConfig()
        {
            // Ajustar tamaño
            btnConfig.Size = new Size(60, 60);

            // Estilos para ocultar fondo gris
            btnConfig.FlatStyle = FlatStyle.Flat;
            btnConfig.FlatAppearance.BorderSize = 0;
            btnConfig.BackColor = Color.Transparent;
            btnConfig.BackgroundImageLayout = ImageLayout.Stretch;

            // Aplicar icono desde archivo
            string iconoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", "tool.png");
            if (File.Exists(iconoPath))
            {
                btnConfig.BackgroundImage = Image.FromFile(iconoPath);
            }
            else
            {
                MessageBox.Show("No se encontró el ícono config.png en la carpeta /icons/", "Imagen faltante");
            }
        }
        private void ReiniciarAplicacionSegura()
        {
            // Called when the camera is switched from on to off in configuration.
            string exe = Application.ExecutablePath;
            int pid = System.Diagnostics.Process.GetCurrentProcess().Id;

            // Ruta del script .ps1 (queda pegado al .exe)
            string ps1 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts", "RestartApp.ps1");
            if (!File.Exists(ps1))
            {
                MessageBox.Show("No se encontró el script:\n" + ps1,
                                "Reinicio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Lanzar PowerShell (sin ventana) y reiniciar el EXE
            try
            {
                // The script is handed this executable's path and the current process id.
                string args = $"-NoProfile -ExecutionPolicy Bypass -File \"{ps1}\" -exe \"{exe}\" -pid {pid}";
                // Launched without a window and from the executable's folder; if the launch fails
                // the app keeps running as it is.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("powershell.exe", args)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    WorkingDirectory = Path.GetDirectoryName(exe)
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pudo lanzar PowerShell para reiniciar:\n" + ex.Message,
                                "Reinicio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Cerrar TODO ya
            try { fingerprintManager?.StopCapture(); } catch { }
            // Devices and timers are released before the process kills itself, since Kill skips
            // FormClosing and every other cleanup.
            try { faceManager?.StopCapture(); faceManager?.Dispose(); } catch { }
            try { huellaTimer?.Stop(); huellaTimer?.Dispose(); } catch { }
            try { timerPeriodo?.Stop(); timerPeriodo?.Dispose(); } catch { }

            try { System.Diagnostics.Process.GetCurrentProcess().Kill(); } catch { }
        }
    }
}
