/*
 * Drives the main marking screen. The constructor checks the local SQLite store and the company
 * ID, starts the clock, date, sync and period timers, and starts the fingerprint reader; Load then
 * shows a splash, applies images, validates the company period and syncs with the central database
 * when it is reachable. Codes entered on the on-screen keypad or with the digit keys go into
 * txtCodigo, and btnMarcar resolves them to a personnel ID and registers a mark. PuedeMarcar gates
 * marking at load, every 60 seconds and on each click; a failure disables the keypad, stops the
 * reader and leads to login and configuration, or else exits. Opening configuration stops the
 * reader and then either restarts it or, when the camera is enabled, relaunches the process
 * through a PowerShell script.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Globalization;
using BiomarkerDesktop;
using BiomarkerDesktop.Data;
using Timer = System.Windows.Forms.Timer;
using System.Threading.Tasks;
using BiomarkerDesktop.Forms;
using System.Threading;

namespace BiomarkerDesktop
{
    public partial class FormPrincipalHuella : Form
    {
        /// <summary>
        /// Created by InicializarTemporizadorLimpieza each time the reader starts; it clears the
        /// fingerprint image on a fixed schedule.
        /// </summary>
        Timer huellaTimer;
        /// <summary>
        /// Re-runs the period validation once a minute. It is kept in a field so FormClosing and
        /// ReiniciarAplicacionConPS can stop it.
        /// </summary>
        Timer timerPeriodo;
        /// <summary>
        /// Set only when iniciar_lector runs in reader mode. It is set to null whenever
        /// configuration is opened, so every use goes through ?. to allow for no reader.
        /// </summary>
        FingerprintManager fingerprintManager;
        /// <summary>
        /// Set while a period-block dialog or the configuration loop is open. Timer ticks that
        /// arrive during that modal flow then only disable controls and don't stack more dialogs.
        /// </summary>
        private bool bloqueoPeriodoActivo = false;

        /// <summary>
        /// All start-up checks run here, before the window is shown. A failed check ends the
        /// process with exit code 1 through Environment.Exit, so the return after it is never
        /// reached.
        /// </summary>
        public FormPrincipalHuella()
        {
            // The controls must exist before anything below touches them, and the Resize handler
            // relies on panelContenedor.
            InitializeComponent();
            this.Resize += new EventHandler(FormPrincipal_Resize);


            // Without a local SQLite connection nothing else can work, so the application stops
            // before any timer or reader is created.
            if (!VerificarConexionLocal())
            {
                MessageBox.Show("No se puede iniciar el sistema sin conexión a la base de datos local.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(1); // Termina la aplicación
                return;
            }

            SQLiteDB conexion = new SQLiteDB();
            // An empty company ID opens the registration dialog. Anything other than an OK result
            // ends the process, so later code can count on the ID being present.
            if (string.IsNullOrEmpty(conexion.ObtenerEmpresaID()))
            {
                using (FormRegistroEmpresa registro = new FormRegistroEmpresa())
                {
                    if (registro.ShowDialog() != DialogResult.OK)
                    {
                        MessageBox.Show("El sistema no puede continuar sin un identificador de empresa.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Environment.Exit(1);
                        return;
                    }
                }
            }

            // The "only fingerprint" notice starts hidden; iniciar_lector shows it when
            // reader-only mode is configured.
            label1.Visible = false;

            // Fecha
            var culture = new CultureInfo("es-ES");
            // The date is taken from HoraAppHelper rather than DateTime.Now, so the labels follow
            // the same clock that the sync timer adjusts.
            var ahora = HoraAppHelper.ObtenerHoraActual();
            // Produces the Spanish weekday, a two-digit day, the month name and a four-digit year,
            // all uppercased with the es-ES culture.
            var fechaFormateada = ahora.ToString("dddd, dd 'de' MMMM 'del' yyyy", culture).ToUpper(culture);
            lblFecha.Text = fechaFormateada;

            // Configurar y arrancar timers

            Timer timer = new Timer { Interval = 1000 }; // Actualiza la hora cada segundo
            // The tick handlers are subscribed before Start so the first tick is not missed.
            timer.Tick += ActualizarHora;
            timer.Start();

            // 3,600,000 ms is one hour, so the date label can lag a change of day by up to an hour
            // unless ActualizarFecha is also called after a sync.
            Timer timerFecha = new Timer { Interval = 3600000 }; // Actualiza cada 1 hora
            timerFecha.Tick += ActualizarFecha;
            timerFecha.Start();

            // 600,000 ms is ten minutes between background sync and clock-offset refreshes.
            Timer timerOffsetFecha = new Timer { Interval = 600000 };
            timerOffsetFecha.Tick += ActualizarDatosCronometro;
            timerOffsetFecha.Start();

            // 60,000 ms: the period block can take effect up to a minute after the period becomes
            // invalid, which is why btnMarcar_Click checks again on its own.
            timerPeriodo = new Timer();
            timerPeriodo.Interval = 60000; // 60 segundos
            timerPeriodo.Tick += TimerPeriodo_Tick;
            timerPeriodo.Start();

            // Runs before Load, so the reader may already be capturing when Load's period check
            // stops it again.
            iniciar_lector(); // Iniciamos después de tener la conexión segura

            // KeyPreview lets FormPrincipal_KeyPress see keystrokes even when a button has focus,
            // which is how a physical keyboard feeds the read-only txtCodigo.
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(FormPrincipal_KeyPress);
        }
        /// <summary>
        /// Order matters here: images first, then the period gate, then connectivity and sync. A
        /// blocked period returns early and skips the sync entirely.
        /// </summary>
        private void FormPrincipal_Load(object sender, EventArgs e)
        {
            // The splash is shown without a modal loop. Refresh and DoEvents make it paint before
            // the blocking work below starts.
            using (var cargando = new BiomarkerDesktop.Forms.FormCargando())
            {
                cargando.Show();
                cargando.Refresh();
                Application.DoEvents();

                ConfigurarBotonConfig();

                // Cargar imagen de fondo
                try
                {
                    // Paths are resolved against the executable's folder, not the working
                    // directory.
                    string rutaImagen = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", "cardboard-texture.jpg");
                    if (File.Exists(rutaImagen))
                    {
                        // Image.FromFile keeps the file open for as long as the image lives.
                        panelBack.BackgroundImage = Image.FromFile(rutaImagen);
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

                // Inicializar Colores de Botones
                btnMarcar.BackColor = ColorTranslator.FromHtml("#2C477A");
                btnMarcar.ForeColor = System.Drawing.Color.White;



                // BLOQUEAR POR PERIODO ANTES DE TODO
                string mensajePeriodo;

                // The splash is closed before the block dialog so the dialog is not hidden behind
                // it.
                if (!PuedeMarcar(out mensajePeriodo))
                {
                    cargando.Close();
                    BloquearMarcacionPorPeriodo(mensajePeriodo);
                    return;
                }

                // Verificación conexión local
                if (!VerificarConexion())
                {
                    // Whichever way the internet check goes, the central database is probed. When
                    // it answers, the local configuration is synced, the clock offset is
                    // refreshed, and both labels are redrawn at once instead of waiting for their
                    // timers.
                    bool conexionAlBdOk = VerificarConexionBD();
                    if (conexionAlBdOk)
                    {
                        SincronizarConfiguracionLocal();

                        HoraAppHelper.ActualizarOffsetDesdeServidor();
                        ActualizarHora(null, null);
                        ActualizarFecha(null, null);
                    }
                    else
                    {
                        MessageBox.Show("No se pudo conectar a la base de datos central. Operando de forma offline.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    bool conexionAlBdOk = VerificarConexionBD();
                    if (conexionAlBdOk)
                    {
                        SincronizarConfiguracionLocal();

                        HoraAppHelper.ActualizarOffsetDesdeServidor();
                        ActualizarHora(null, null);
                        ActualizarFecha(null, null);
                    }
                    else
                    {
                        MessageBox.Show("No se pudo conectar a la base de datos central. Operando de forma offline.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }

                cargando.Close();
            }    
        }
        /// <summary>
        /// Runs on the ten-minute timer. The work goes to a thread-pool task so the UI thread keeps
        /// ticking the clock while the network calls run.
        /// </summary>
        private void ActualizarDatosCronometro(object sender, EventArgs e)
        {
            // Ejecuta sin bloquear el hilo de UI
            Task.Run((Action)(() =>
            {
                // The central database is probed on both branches, and the sync only runs when it
                // answers.
                if (!VerificarConexion())
                {
                    if (VerificarConexionBD())
                    {
                        SincronizarConfiguracionLocal();
                        HoraAppHelper.ActualizarOffsetDesdeServidor();
                    }
                }
                else
                {
                    if (VerificarConexionBD())
                    {
                        SincronizarConfiguracionLocal();
                        HoraAppHelper.ActualizarOffsetDesdeServidor();
                    }
                }
            }));
        }

        /// <summary>
        /// Only the OK and OKOffline states allow marking. Every other state returns false
        /// with the helper's message for display.
        /// </summary>
        private bool PuedeMarcar(out string mensaje)
        {
            mensaje = "";

            // Only the Estado field decides the result; the message is copied out only when
            // marking is refused.
            var resultado = PeriodoEmpresaHelper.ValidarPeriodoYResolver();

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
        /// Disables every keypad button, plus txtCodigo, btnClear and btnMarcar, and stops capture.
        /// btnConfig stays enabled because its name does not start with "btnNum".
        /// </summary>
        private void BloquearMarcacionPorPeriodo(string mensaje)
        {
            txtCodigo.Enabled = false;
            btnMarcar.Enabled = false;
            btnClear.Enabled = false;

            // The "btnNum" prefix matches the ten digit buttons and btnNumAsterisco and
            // btnNumNumeral.
            foreach (Control ctrl in panelContenedor.Controls)
            {
                if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                {
                    btn.Enabled = false;
                }
            }

            // Detener lector para que no siga tomando huellas en esta pantalla
            try { fingerprintManager?.StopCapture(); } catch { }

            // Controls are disabled on every call, but only the first call shows the dialog.
            // WinForms timers keep ticking during a modal MessageBox, so without this guard each
            // minute would stack a new prompt.
            if (bloqueoPeriodoActivo)
                return;

            bloqueoPeriodoActivo = true;

            var result = MessageBox.Show(
                mensaje + "\n\n¿Deseás ir a configuración ahora?",
                "Validación de período",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            // Yes leads to login and configuration. No, or closing the box, exits the application
            // with the flag still set.
            if (result == DialogResult.Yes)
            {
                AbrirConfiguracionPorBloqueoPeriodo();
                return;
            }

            Application.Exit();
        }

        /// <summary>
        /// Loops login, configuration and revalidation until the period is valid or the user gives
        /// up. A failed or cancelled login, a No answer, or any exception exits the application.
        /// </summary>
        private void AbrirConfiguracionPorBloqueoPeriodo()
        {
            try
            {
                // Capture is stopped and the manager dropped so that configuration runs with no
                // reader active; iniciar_lector creates a new one on success.
                try { fingerprintManager?.StopCapture(); } catch { }
                fingerprintManager = null;

                while (true)
                {
                    using (BiomarkerDesktop.Forms.FormLogin login = new BiomarkerDesktop.Forms.FormLogin())
                    {
                        if (login.ShowDialog() != DialogResult.OK || !login.AccesoPermitido)
                        {
                            Application.Exit();
                            return;
                        }
                    }

                    using (BiomarkerDesktop.Forms.Configuraciones config = new BiomarkerDesktop.Forms.Configuraciones())
                    {
                        config.ShowDialog();
                    }

                    string mensajeValidacion = "";

                    // iniciar_lector runs first so Globales holds freshly read flags before
                    // HabilitarMarcacionSegunModoActual applies them.
                    if (PuedeMarcar(out mensajeValidacion))
                    {
                        bloqueoPeriodoActivo = false;

                        iniciar_lector();
                        HabilitarMarcacionSegunModoActual();
                        return;
                    }

                    var reabrirConfig = MessageBox.Show(
                        mensajeValidacion + "\n\n¿Deseás volver a configuración ahora?",
                        "Validación de período",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                    if (reabrirConfig != DialogResult.Yes)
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
        /// Re-enables or disables the keypad from the Globales flags last written by
        /// iniciar_lector. Reader-only mode is the one case that keeps the keypad, btnClear and
        /// btnMarcar off.
        /// </summary>
        private void HabilitarMarcacionSegunModoActual()
        {
            bloqueoPeriodoActivo = false;

            bool utilizaLector = Globales.UtilizaLectorHuella;
            bool soloHuella = Globales.SoloMarcarConHuella;

            if (utilizaLector && soloHuella)
            {
                label1.Visible = true;
                txtCodigo.Enabled = false;

                foreach (Control ctrl in panelContenedor.Controls)
                {
                    if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                    {
                        btn.Enabled = false;
                    }
                }

                btnClear.Enabled = false;
                btnMarcar.Enabled = false;
            }
            else
            {
                label1.Visible = false;
                txtCodigo.Enabled = true;

                foreach (Control ctrl in panelContenedor.Controls)
                {
                    if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                    {
                        btn.Enabled = true;
                    }
                }

                btnClear.Enabled = true;
                btnMarcar.Enabled = true;
            }
        }

        /// <summary>
        /// A passing check re-applies the current mode on every tick, so controls disabled by an
        /// earlier block come back within a minute once the period is valid again.
        /// </summary>
        private void TimerPeriodo_Tick(object sender, EventArgs e)
        {
            string mensajeValidacion = "";

            if (!PuedeMarcar(out mensajeValidacion))
            {
                BloquearMarcacionPorPeriodo(mensajeValidacion);
                return;
            }

            HabilitarMarcacionSegunModoActual();
        }

        /// <summary>
        /// Reads the reader flags from SQLite into Globales, then sets the keypad for one of three
        /// cases: reader with fingerprint only, reader with keypad, or keypad only. This can run
        /// several times, after configuration or a period block.
        /// </summary>
        private void iniciar_lector()
        {
            SQLiteDB conexion = new SQLiteDB();
            if (conexion.Conectar())
            {
                bool utilizaLector, marcarSoloConHuella;
                // Globales is written even when ok is false, using whatever values the query left
                // in the out parameters.
                bool ok = conexion.ConsultaUtilizaMarcador(out utilizaLector, out marcarSoloConHuella);

                // Setear global si querés usarlo en otras pantallas:
                Globales.UtilizaLectorHuella = utilizaLector;
                Globales.SoloMarcarConHuella = marcarSoloConHuella;

                // When the query fails, or the connection fails below, the controls keep their
                // current enabled state and no reader is created.
                if (ok)
                {
                    if (utilizaLector)
                    {
                        if (marcarSoloConHuella)
                        {
                            label1.Visible = true;
                            // Modo SOLO HUELLA: ocultar/inhabilitar teclado
                            txtCodigo.Enabled = false;
                            foreach (Control ctrl in panelContenedor.Controls)
                            {
                                if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                                {
                                    btn.Enabled = false;
                                }
                            }
                            btnClear.Enabled = false;
                            btnMarcar.Enabled = false;
                            Console.WriteLine("Modo SOLO HUELLA activado: teclado numérico deshabilitado.");
                        }
                        else
                        {
                            label1.Visible = false;
                            // Teclado habilitado
                            txtCodigo.Enabled = true;
                            foreach (Control ctrl in panelContenedor.Controls)
                            {
                                if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                                {
                                    btn.Enabled = true; 
                                }
                            }
                            btnClear.Enabled = true;
                            btnMarcar.Enabled = true;
                        }


                        Console.WriteLine("Inicia conexion al Lector.");

                        // The cleanup timer is set up before the manager, so a capture shown in
                        // pictureBox1 is always cleared within 8 seconds.
                        InicializarTemporizadorLimpieza(); // Config timer de limpieza
                        fingerprintManager = new FingerprintManager(pictureBox1, this);
                    }
                    else
                    {
                        Console.WriteLine("No utiliza Lector dactilar.");
                        label1.Visible = false;
                        // Teclado habilitado
                        txtCodigo.Enabled = true;
                        foreach (Control ctrl in panelContenedor.Controls)
                        {
                            if (ctrl is Button btn && btn.Name.StartsWith("btnNum"))
                            {
                                btn.Enabled = true;
                            }
                        }
                        btnClear.Enabled = true;
                        btnMarcar.Enabled = true;
                    }

                }
                else
                {
                    // Error en la consulta
                    Console.WriteLine("No se encontró configuración.");
                }
            }
            else
            {
                // Error de conexión
                Console.WriteLine("No se pudo conectar a la base local.");
            }
        }


        /// <summary>
        /// Example: typing 1, 2 and then Backspace leaves "1". Digits are only appended while
        /// txtCodigo is enabled, but Backspace is not gated on Enabled, and Enter submits only when
        /// the text is not empty.
        /// </summary>
        private void FormPrincipal_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (txtCodigo.Enabled && char.IsDigit(e.KeyChar))
            {
                txtCodigo.Text += e.KeyChar;
                // Marks the key as handled so that no other control processes the same keystroke.
                e.Handled = true; // Evita que el caracter se escriba dos veces
            }

            // Permitir borrar con Backspace
            if (e.KeyChar == '\b' && txtCodigo.Text.Length > 0)
            {
                txtCodigo.Text = txtCodigo.Text.Substring(0, txtCodigo.Text.Length - 1);
                e.Handled = true; // Evita el comportamiento por defecto del backspace
            }


            if (e.KeyChar == (char)Keys.Enter && !string.IsNullOrEmpty(txtCodigo.Text))
            {
                // Simulás click en el botón
                btnMarcar.PerformClick(); // equivalente a hacer clic
                e.Handled = true;
            }
        }
        /// <summary>
        /// Placeholder handling: on Enter the hint text is removed; on Leave it is put back in gray
        /// when the box is empty or whitespace.
        /// </summary>
        private void txtCodigo_Enter(object sender, EventArgs e)
        {
            if (txtCodigo.Text == "Nº documento/PIN")
                txtCodigo.Text = "";

            txtCodigo.ForeColor = System.Drawing.Color.Black;
        }

        private void txtCodigo_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtCodigo.Text))
            {
                txtCodigo.Text = "Nº documento/PIN";
                txtCodigo.ForeColor = System.Drawing.Color.Gray;
            }
        }

        /// <summary>
        /// 24-hour format, for example "HORA: 14:05:09".
        /// </summary>
        private void ActualizarHora(object sender, EventArgs e)
        {
            DateTime horaActual = HoraAppHelper.ObtenerHoraActual();
            lblHora.Text = "HORA: " + horaActual.ToString("HH:mm:ss");
        }

        private void ActualizarFecha(object sender, EventArgs e)
        {
            var culture = new CultureInfo("es-ES");
            var ahora = HoraAppHelper.ObtenerHoraActual();
            var fechaFormateada = ahora.ToString("dddd, dd 'de' MMMM 'del' yyyy", culture).ToUpper(culture);
            lblFecha.Text = fechaFormateada;
        }

        private bool VerificarConexion()
        {
            // Only the internet availability reported by Utilidades; the central database is
            // checked separately in VerificarConexionBD.
            return Utilidades.HayConexionInternet();
        }
        /// <summary>
        /// Any exception from the central connection test is logged and reported as false, so
        /// callers only ever branch on a boolean.
        /// </summary>
        private bool VerificarConexionBD()
        {
            try
            {
                ConexionBD conexion = new ConexionBD();
                if (conexion.ProbarConexion())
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
            // A new SQLiteDB is created on each call; the result only says whether Conectar
            // succeeded.
            SQLiteDB conexion = new SQLiteDB();
            return conexion.Conectar();
        }

        /// <summary>
        /// The four Asegurar calls run before any Sincronizar call; keep that order when adding
        /// steps. This runs on the UI thread from Load and on a background task from the ten-minute
        /// timer.
        /// </summary>
        private void SincronizarConfiguracionLocal()
        {
            SincronizacionBD sincronizacion = new SincronizacionBD();

            sincronizacion.AsegurarTablaYEsquemaPersonal();
            sincronizacion.AsegurarEsquemaTablaFingerPrintTemplates();
            sincronizacion.AsegurarTablaYEsquemaHoraBio();
            sincronizacion.AsegurarTablaYEsquemaHoraPers();

            sincronizacion.SincronizarConfiguracion();
            sincronizacion.SincronizarHuellasDesdeSQLite();
            sincronizacion.SincronizarMarcasLocales();
            sincronizacion.SincronizarPersonal();
            sincronizacion.SincronizarMarcasDelDia();
        }


        private void btnClear_Click(object sender, EventArgs e)
        {
            txtCodigo.Clear();
        }

        /// <summary>
        /// The period is re-checked at click time because the periodic check may be up to 60
        /// seconds old.
        /// </summary>
        private void btnMarcar_Click(object sender, EventArgs e)
        {

            string mensajePeriodo;

            if (!PuedeMarcar(out mensajePeriodo))
            {
                BloquearMarcacionPorPeriodo(mensajePeriodo);
                return;
            }

            // The emptiness check runs before Trim, so a text of only spaces passes and is looked
            // up as an empty code.
            if (!string.IsNullOrEmpty(txtCodigo.Text))
            {
                string codigoIngresado = txtCodigo.Text.Trim();

                SQLiteDB conexion = new SQLiteDB();
                // The same lookup accepts either a document number or a bio code; the resulting ID
                // goes straight to RegistrarMarca.
                int usuarioId = conexion.ObtenerPersonalIdPorDocumentoOBio(codigoIngresado);
                Console.WriteLine($"✅ Huella identificada. Usuario ID: {usuarioId}");

                RegistroPersonal personal = new RegistroPersonal();
                personal.RegistrarMarca(usuarioId, this);

                // Cleared after every attempt, whatever RegistrarMarca did, so the next person
                // starts from an empty box.
                txtCodigo.Clear();
            }
            else
            {
                MessageBox.Show("Por favor, ingrese un código.", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Every path ends with the reader running again or the process relaunched. Cancelling the
        /// login still calls iniciar_lector, because capture was already stopped above.
        /// </summary>
        private void btnConfiguracion_Click(object sender, EventArgs e)
        {
            // 1) Detener captura y liberar el lector para que no traiga hilos vivos
            try { fingerprintManager?.StopCapture(); } catch { }
            fingerprintManager = null;

            // 2) Abrir Login y luego Configuración si corresponde
            using (var login = new FormLogin())
            {
                if (login.ShowDialog() == DialogResult.OK && login.AccesoPermitido)
                {
                    using (var config = new BiomarkerDesktop.Forms.Configuraciones())
                    {
                        config.ShowDialog();
                    }

                    // 3) SIEMPRE reiniciar si la cámara está habilitada (aunque use huella también);
                    // sólo vuelve si no pudo reiniciar, y entonces el lector se reinicia abajo
                    if (Globales.UtilizaCamara)
                    {
                        ReiniciarAplicacionConPS();   // <- lanza OTRO proceso y cierra este
                    }

                    // 4) Caso normal sin cámara: reinicializa el lector y sigue
                    iniciar_lector();
                }
                else
                {
                    // Cancelaste el login, asegurá el lector arriba
                    iniciar_lector();
                }
            }
        }
        /// <summary>
        /// Starts RestartApp.ps1 with this executable's path and process ID, then kills this
        /// process. Returning without killing happens only when the script is missing or PowerShell
        /// fails to start.
        /// </summary>
        private void ReiniciarAplicacionConPS()
        {
            var exe = Application.ExecutablePath;
            var pid = Process.GetCurrentProcess().Id;
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts", "RestartApp.ps1");

            // If the script is missing, the method returns without stopping anything, and the
            // caller starts the reader again.
            if (!File.Exists(script))
            {
                MessageBox.Show("No se encontró el script:\n" + script, "Reinicio",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                // -NoProfile and -ExecutionPolicy Bypass let the script run regardless of the
                // user's profile and the machine's policy; the quoted paths allow spaces.
                var psArguments = $"-NoProfile -ExecutionPolicy Bypass -File \"{script}\" -exe \"{exe}\" -pid {pid}";

                Process.Start(new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = psArguments,
                    UseShellExecute = false,          // permite cwd y ocultar ventana
                    CreateNoWindow = true,             // no muestra consola de PowerShell
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = Path.GetDirectoryName(exe)
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pudo lanzar PowerShell para reiniciar:\n" + ex.Message,
                                "Reinicio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Liberación OBLIGATORIA de recursos del lector y timers antes de cerrar
            try { fingerprintManager?.StopCapture(); } catch { }
            // Process.Kill ends the process at once and FormClosing never runs, so the reader and
            // the period timer are released here instead.
            try { timerPeriodo?.Stop(); timerPeriodo?.Dispose(); } catch { }

            // Forzar cierre inmediato de este proceso.
            try { Process.GetCurrentProcess().Kill(); } catch { }
        }

        /// <summary>
        /// Button texts such as " 0" and " #" carry a leading space, and removing every space fixes
        /// that. Example: "12" plus " #" gives "12 #", which becomes "12#".
        /// </summary>
        private void BotonNumero_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                // Agrega el valor del botón (número o símbolo)
                txtCodigo.Text = (txtCodigo.Text + btn.Text).Replace(" ", "");
            }
        }
        /// <summary>
        /// Stops only the reader and the two timers kept in fields.
        /// </summary>
        private void FormPrincipal_FormClosing(object sender, FormClosingEventArgs e)
        {
            try { fingerprintManager?.StopCapture(); } catch { }
            if (huellaTimer != null) { huellaTimer.Stop(); huellaTimer.Dispose(); }
            if (timerPeriodo != null) { timerPeriodo.Stop(); timerPeriodo.Dispose(); }
        }

        /// <summary>
        /// Disposes the timer from any earlier reader start, so repeated calls to iniciar_lector
        /// never leave two cleanup timers running.
        /// </summary>
        private void InicializarTemporizadorLimpieza()
        {
            huellaTimer?.Dispose(); // el de un inicio anterior del lector
            huellaTimer = new System.Windows.Forms.Timer();  // Especificando System.Windows.Forms.Timer
            huellaTimer.Interval = 8000; // Segundos Timer
            huellaTimer.Tick += LimpiarHuella;               // Método para limpiar
            huellaTimer.Start();
        }

        /// <summary>
        /// The timer runs on a fixed schedule, so a new image may be cleared anywhere from just
        /// after it appears up to 8 seconds later.
        /// </summary>
        private void LimpiarHuella(object sender, EventArgs e)
        {
            if (pictureBox1.Image != null)
            {
                pictureBox1.Image = null; // Eliminar huella
                Console.WriteLine("Huella limpiada automáticamente.");
            }
        }


        private void FormPrincipal_Resize(object sender, EventArgs e)
        {
            CentrarPanel();
        }

        /// <summary>
        /// Example with the designer sizes: a client of 1041×680 and a panel of 612×656 give X =
        /// 429/2 = 214 and Y = 24/2 = 12. A window smaller than the panel gives negatives, which
        /// are clamped to 0.
        /// </summary>
        private void CentrarPanel()
        {

            int centroX = (this.ClientSize.Width - panelContenedor.Width) / 2;
            int centroY = (this.ClientSize.Height - panelContenedor.Height) / 2;

            panelContenedor.Location = new System.Drawing.Point(Math.Max(0, centroX), Math.Max(0, centroY));
        }
        /// <summary>
        /// Overrides the designer's 66×66 popup style with a flat, borderless 60×60 button whose
        /// icon comes from the icons folder. A missing file only shows a notice, and the button
        /// stays without an image.
        /// </summary>
        private void ConfigurarBotonConfig()
        {
            btnConfig.Size = new System.Drawing.Size(60, 60);
            btnConfig.FlatStyle = FlatStyle.Flat;
            btnConfig.FlatAppearance.BorderSize = 0;
            btnConfig.BackColor = Color.Transparent;

            btnConfig.BackgroundImageLayout = ImageLayout.Stretch;

            string rutaIcono = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", "tool.png");

            if (File.Exists(rutaIcono))
            {
                btnConfig.BackgroundImage = Image.FromFile(rutaIcono);
            }
            else
            {
                MessageBox.Show("No se encontró el ícono config.png en la carpeta /icons/", "Imagen faltante");
            }
        }
    }
}
