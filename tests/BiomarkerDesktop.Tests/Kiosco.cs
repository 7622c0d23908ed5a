using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BiomarkerDesktop.Data;
using BiomarkerDesktop.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BiomarkerDesktop.Tests
{
    /// <summary>
    /// Lo que el programa encuentra en un kiosco: una carpeta de trabajo nueva con el C:\DORROLOR
    /// emulado y las carpetas del lector y la cámara, la salida del programa (config/, el DSN hacia
    /// la base central de pruebas), Globales como las deja el inicio y la base central vacía.
    /// Los MessageBox se cierran solos y su texto queda en <see cref="Mensajes"/>.
    /// </summary>
    public abstract class Kiosco : IDisposable
    {
        protected const string Empresa = "T1";
        protected static readonly List<string> Mensajes = new List<string>();
        private static readonly IWebProxy ProxyDelSistema = WebRequest.DefaultWebProxy;

        protected readonly string Carpeta;
        protected string Lector => Path.Combine(Carpeta, "lector");
        protected string Camara => Path.Combine(Carpeta, "camara");

        static Kiosco()
        {
            // Mono no termina con "/" la base del AppDomain de las pruebas, y el programa arma
            // BaseDirectory + @"config\...": "<salida>config" lleva a la carpeta config de la salida.
            string salida = AppDomain.CurrentDomain.BaseDirectory;
            if (!salida.EndsWith("/"))
                Process.Start("ln", $"-sfn \"{Path.GetFileName(salida)}/config\" \"{salida}config\"").WaitForExit();

            // El DSN de la salida apunta a la base central de las pruebas (test.sh la crea)
            string dsn = Path.Combine(salida, "config", "BiomarkerDSN.dsn");
            string baseCentral = Environment.GetEnvironmentVariable("BASE_CENTRAL") ?? "biomarker_test";
            File.WriteAllLines(dsn, File.ReadAllLines(dsn).Select(l => l.StartsWith("DATABASE=") ? "DATABASE=" + baseCentral : l));

            Application.ThreadException += (s, e) => Console.WriteLine("Excepción en la interfaz: " + e.Exception);
            new Thread(CerrarDialogos) { IsBackground = true }.Start();
        }

        protected Kiosco()
        {
            Carpeta = Path.Combine(Path.GetTempPath(), "kiosco-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Carpeta, "C:", "DORROLOR", "BD_Biomarker"));
            Directory.CreateDirectory(Lector);
            Directory.CreateDirectory(Camara);
            Enlazar("C:/DORROLOR", @"C:\DORROLOR");
            Enlazar("C:/DORROLOR/BD_Biomarker", @"C:\DORROLOR\BD_Biomarker");
            Enlazar("C:/DORROLOR/BD_Biomarker/BiomarkerLocal.db", @"C:\DORROLOR\BD_Biomarker\BiomarkerLocal.db");
            Environment.CurrentDirectory = Carpeta;

            Globales.EmpresaID = null;
            Globales.EmpresaName = null;
            Globales.UtilizaLectorHuella = false;
            Globales.SoloMarcarConHuella = false;
            Globales.UtilizaCamara = false;
            Globales.CamaraIndex = 0;
            WebRequest.DefaultWebProxy = ProxyDelSistema;
            lock (Mensajes) Mensajes.Clear();

            foreach (var tabla in new[] { "EMPRESA", "PERSONAL", "HORABIO", "FingerPrintTemplates", "HORAPERS" })
            {
                if (Convert.ToInt32(CentralEscalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE UPPER(TABLE_NAME) = UPPER(?)", tabla)) > 0)
                    Central($"DELETE FROM {tabla}");
            }
        }

        public virtual void Dispose()
        {
            WebRequest.DefaultWebProxy = ProxyDelSistema;
            Environment.CurrentDirectory = Path.GetTempPath();
            try { Directory.Delete(Carpeta, true); } catch { }
        }

        /// <summary>
        /// La base local como la deja el primer inicio y la empresa registrada, con su fila en EMPRESA
        /// (actual, del período indicado).
        /// </summary>
        protected static void RegistrarEmpresa(int periodo, bool usaLector = false, bool usaCamara = false)
        {
            var db = new SQLiteDB();
            Assert.True(db.Conectar());
            Assert.True(db.GuardarEmpresa(Empresa, periodo, "admin", "clave"));
            db.CerrarConexion();
            db.ObtenerEmpresaID();
            Local("UPDATE CONFIGURACION_LOCAL SET Config_utilizaMarcadactilar = @p0, Config_utilizaCamara = @p1", usaLector ? 1 : 0, usaCamara ? 1 : 0);
            Central("INSERT INTO EMPRESA (EmpId, EmpNom, PerId, EmpBioActual, EmpBioSiguiente) VALUES (?, ?, ?, 1, 0)", Empresa, "EMPRESA DE PRUEBA", periodo);

            // Las tablas centrales, como las asegura la primera sincronización
            var sync = new SincronizacionBD();
            sync.AsegurarTablaYEsquemaPersonal();
            sync.AsegurarEsquemaTablaFingerPrintTemplates();
            sync.AsegurarTablaYEsquemaHoraBio();
            sync.AsegurarTablaYEsquemaHoraPers();
        }

        /// <summary>
        /// Alta de una persona en PERSONAL (08:00-17:00, almuerzo 12:00-13:00) y la sincronización
        /// que la trae al kiosco.
        /// </summary>
        protected static void AltaPersonal(int id, string nombre, int pin, string documento)
        {
            Central(@"INSERT INTO PERSONAL (PersId, PersEmp, PersNom, PersNroBio, PersCi, PersHoraIng, PersHoraSal, PersHoraIngAlm, PersHoraSalAlm)
                      VALUES (?, ?, ?, ?, ?, '08:00:00', '17:00:00', '12:00:00', '13:00:00')", id, Empresa, nombre, pin, documento);
            new SincronizacionBD().SincronizarPersonal();
        }

        /// <summary>
        /// El rostro de la persona enrolado con FaceRecognitionManager, con la foto en la cámara.
        /// </summary>
        protected void EnrolarRostro(int personalId, int semilla)
        {
            Imagen(Camara, $"rostro{semilla}.png", semilla, rostro: true);
            using var vista = new PictureBox();
            using var camara = new FaceRecognitionManager(vista, false, 3);
            string estado = "";
            camara.OnStateChanged += s => estado = s;
            camara.StartCapture(0);
            Assert.True(Esperar(() => estado == "Rostro detectado, no se mueva…"));
            var enrolar = camara.EnrollAsync(personalId, "PERSONA " + personalId);
            Assert.True(Esperar(() => enrolar.IsCompleted) && enrolar.GetAwaiter().GetResult());
        }

        protected static int Central(string sql, params object[] valores) => EnCentral(sql, valores, cmd => cmd.ExecuteNonQuery());

        protected static object CentralEscalar(string sql, params object[] valores) => EnCentral(sql, valores, cmd => cmd.ExecuteScalar());

        private static T EnCentral<T>(string sql, object[] valores, Func<OdbcCommand, T> ejecutar)
        {
            using var cx = new ConexionBD().ObtenerConexion();
            using var cmd = new OdbcCommand(sql, cx);
            foreach (var v in valores) cmd.Parameters.AddWithValue("?", v);
            return ejecutar(cmd);
        }

        /// <summary>
        /// La base local del kiosco, abierta.
        /// </summary>
        protected static SQLiteConnection ConexionLocal()
        {
            var cn = new SQLiteConnection(@"Data Source=C:\DORROLOR\BD_Biomarker\BiomarkerLocal.db;Version=3;");
            cn.Open();
            return cn;
        }

        protected static int Local(string sql, params object[] valores) => EnLocal(sql, valores, cmd => cmd.ExecuteNonQuery());

        protected static object LocalEscalar(string sql, params object[] valores) => EnLocal(sql, valores, cmd => cmd.ExecuteScalar());

        private static T EnLocal<T>(string sql, object[] valores, Func<SQLiteCommand, T> ejecutar)
        {
            using var cn = ConexionLocal();
            using var cmd = new SQLiteCommand(sql, cn);
            for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
            return ejecutar(cmd);
        }

        /// <summary>
        /// Procesa los mensajes de la interfaz hasta que se cumple la condición o vence el plazo.
        /// </summary>
        protected static bool Esperar(Func<bool> condicion, int milisegundos = 30000)
        {
            var reloj = Stopwatch.StartNew();
            while (reloj.ElapsedMilliseconds < milisegundos)
            {
                Application.DoEvents();
                if (condicion()) return true;
                Thread.Sleep(20);
            }
            return condicion();
        }

        protected static T Control<T>(Form form, string nombre) where T : Control
        {
            return (T)form.Controls.Find(nombre, true).Single();
        }

        protected static T Campo<T>(object objeto, string nombre)
        {
            return (T)objeto.GetType().GetField(nombre, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(objeto);
        }

        protected static Button Boton(Form form, string texto)
        {
            return Todos(form).OfType<Button>().First(b => b.Text == texto);
        }

        protected static IEnumerable<Control> Todos(Control padre)
        {
            foreach (Control c in padre.Controls)
            {
                yield return c;
                foreach (var hijo in Todos(c)) yield return hijo;
            }
        }

        /// <summary>
        /// Pulsa un botón como el usuario: primero muestra la pestaña que lo contiene.
        /// </summary>
        protected static void Pulsar(Button boton)
        {
            if (boton.Parent is TabPage pestaña)
                ((TabControl)pestaña.Parent).SelectedTab = pestaña;
            Application.DoEvents();
            boton.PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// ShowDialog como lo hace el programa, con un límite: pasado el plazo el formulario se cierra.
        /// </summary>
        protected static DialogResult Modal(Form form, Action alMostrar = null, int milisegundos = 60000)
        {
            using var limite = new System.Windows.Forms.Timer { Interval = milisegundos };
            limite.Tick += (s, e) => { limite.Stop(); form.Close(); };
            form.Shown += (s, e) => { limite.Start(); alMostrar?.Invoke(); };
            return form.ShowDialog();
        }

        /// <summary>
        /// Detiene lo que un formulario principal dejó andando (timers, lector, cámara) y lo oculta.
        /// FormPrincipalRostro y FormPrincipalCompleto terminan la aplicación al cerrarse.
        /// </summary>
        protected static void Apagar(Form form)
        {
            foreach (var campo in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                var valor = campo.GetValue(form);
                if (valor is System.Windows.Forms.Timer timer) timer.Stop();
                if (valor is FingerprintManager lector) lector.StopCapture();
                if (valor is FaceRecognitionManager camara) camara.Dispose();
            }
            form.Hide();
        }

        /// <summary>
        /// Sin internet: la verificación de conexión falla al instante.
        /// </summary>
        protected static void SinInternet()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
        }

        /// <summary>
        /// Una imagen de 640×480 propia de la semilla: un "rostro" color piel con rasgos y textura,
        /// o una "huella" de crestas.
        /// </summary>
        protected static void Imagen(string carpeta, string nombre, int semilla, bool rostro)
        {
            var azar = new Random(semilla);
            using var bmp = new Bitmap(640, 480);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(rostro ? Color.FromArgb(224, 172, 140) : Color.White);
                for (int i = 0; i < (rostro ? 10 : 14); i++)
                {
                    int x = azar.Next(100, 540), y = azar.Next(80, 400), r = azar.Next(15, 60);
                    using var lapiz = new Pen(rostro ? Color.FromArgb(120, 60, 40) : Color.Black, azar.Next(4, 10));
                    if (rostro) g.FillEllipse(lapiz.Brush, x - r, y - r / 2, 2 * r, r);
                    else for (int k = 1; k < 5; k++) g.DrawEllipse(lapiz, x - r * k, y - r * k, 2 * r * k, 2 * r * k);
                }
            }
            if (rostro)
            {
                // Textura fina, como la piel en una foto
                for (int y = 0; y < bmp.Height; y += 2)
                    for (int x = 0; x < bmp.Width; x += 2)
                    {
                        var c = bmp.GetPixel(x, y);
                        int d = azar.Next(-30, 30);
                        bmp.SetPixel(x, y, Color.FromArgb(Math.Max(0, Math.Min(255, c.R + d)), Math.Max(0, Math.Min(255, c.G + d)), Math.Max(0, Math.Min(255, c.B + d))));
                    }
            }
            string ruta = Path.Combine(carpeta, nombre);
            bmp.Save(ruta + ".tmp", ImageFormat.Png);
            File.Move(ruta + ".tmp", ruta);
        }

        private void Enlazar(string destino, string nombre)
        {
            using var ln = Process.Start(new ProcessStartInfo("ln", $"-s \"{destino}\" \"{nombre}\"") { WorkingDirectory = Carpeta, UseShellExecute = false });
            ln.WaitForExit();
        }

        private static void CerrarDialogos()
        {
            var vistos = new HashSet<Form>();
            var texto = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)?.GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            while (true)
            {
                Thread.Sleep(100);
                Form[] abiertos;
                try { abiertos = Application.OpenForms.Cast<Form>().ToArray(); } catch { continue; }
                foreach (var f in abiertos.Where(f => vistos.Add(f)))
                {
                    if (f is FormRespuesta)
                        lock (Mensajes) Mensajes.Add(Campo<Label>(f, "lblMensaje").Text);
                    if (f.GetType().Name != "MessageBoxForm")
                        continue;
                    lock (Mensajes) Mensajes.Add(texto?.GetValue(f) as string ?? f.Text);
                    try { f.BeginInvoke(new Action(f.Close)); } catch { }
                }
            }
        }
    }
}
