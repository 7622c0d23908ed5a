/*
 * Exercises recording attendance through the three main forms and through RegistroPersonal
 * directly. Each test registers the company and syncs one person from central PERSONAL. It then
 * triggers a mark by typed document, keypad PIN, a fingerprint image in Lector or a face image in
 * Camara. Results are checked in Marcas_Locales and in central HORABIO, where code 1 is the entry.
 * Dialog texts are read from Mensajes, which Kiosco's background thread fills as it closes
 * MessageBoxes and FormRespuesta windows.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BiomarkerDesktop.Data;
using BiomarkerDesktop.Forms;
using libzkfpcsharp;
using Xunit;

namespace BiomarkerDesktop.Tests
{
    /// <summary>
    /// Marcar entrada y salida: con el teclado, con la huella y con el rostro.
    /// </summary>
    public class MarcacionTests : Kiosco
    {
        /// <summary>
        /// Counts the local marks of one person, of any code.
        /// </summary>
        private static long Marcas(int personalId) =>
            Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales WHERE Personal_id = @p0", personalId));

        /// <summary>
        /// Counts the central HORABIO rows for one person with the given code in HoraBioApp.
        /// </summary>
        private static long MarcasCentrales(int personalId, int codigo) =>
            Convert.ToInt64(CentralEscalar("SELECT COUNT(*) FROM HORABIO WHERE HoraBioPers = ? AND HoraBioApp = ?", personalId, codigo));

        [Fact]
        public void ConElNumeroDeDocumentoMarcaLaEntradaYLaEnviaALaBaseCentral()
        {
            RegistrarEmpresa(DateTime.Now.Year);
            AltaPersonal(501, "ANA TECLADO", 9501, "40501");

            var form = new FormPrincipalHuella();
            form.Show();
            try
            {
                var codigo = Control<TextBox>(form, "txtCodigo");
                var marcar = Control<Button>(form, "btnMarcar");

                // An empty code must only warn, without a lookup.
                codigo.Text = "";
                Pulsar(marcar);
                Assert.Contains("Por favor, ingrese un código.", Mensajes);

                // No person has document 99999, so nothing may be written.
                codigo.Text = "99999";
                Pulsar(marcar);
                Assert.Contains("Personal no encontrado o huella no identificada.", Mensajes);
                Assert.Equal(0, Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales")));

                // Con la base local ocupada por otra escritura la marca no se guarda, y se avisa
                using (var ocupada = ConexionLocal())
                {
                    // BEGIN IMMEDIATE takes SQLite's write lock on this separate connection, so
                    // the program's insert cannot proceed. ROLLBACK releases the lock before the
                    // retry below.
                    new SQLiteCommand("BEGIN IMMEDIATE", ocupada).ExecuteNonQuery();
                    codigo.Text = "40501";
                    Pulsar(marcar);
                    new SQLiteCommand("ROLLBACK", ocupada).ExecuteNonQuery();
                }
                Assert.Contains("No se pudo registrar la marca. Intente nuevamente.", Mensajes);
                Assert.Equal(0, Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales")));

                // The same document, now with the base free, must record entry code 1 locally and
                // then reach HORABIO.
                codigo.Text = "40501";
                Pulsar(marcar);
                Assert.Equal(1L, Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales WHERE Personal_id = 501 AND Codigo_marca = 1")));
                Assert.True(Esperar(() => MarcasCentrales(501, 1) == 1), "La marca no llegó a HORABIO");
                // EstadoEnvio is expected to become 0 once the mark has been sent.
                Assert.True(Esperar(() => Convert.ToInt64(LocalEscalar("SELECT EstadoEnvio FROM Marcas_Locales WHERE Personal_id = 501")) == 0));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void EnElKioscoDeSoloCamaraElPinTecleadoYMarcarMarcanLaEntrada()
        {
            RegistrarEmpresa(DateTime.Now.Year, usaCamara: true);
            AltaPersonal(505, "EVA PIN", 9505, "40505");

            var form = new FormPrincipalRostro();
            form.Show();
            try
            {
                // The keypad takes the PIN (PersNroBio 9505), not the document number.
                foreach (char digito in "9505")
                    Pulsar(Control<Button>(form, "btnNum" + digito));
                Pulsar(Control<Button>(form, "btnMarcar"));

                Assert.Equal(1L, Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales WHERE Personal_id = 505 AND Codigo_marca = 1")));
                Assert.True(Esperar(() => MarcasCentrales(505, 1) == 1), "La marca no llegó a HORABIO");
            }
            finally
            {
                // Apagar stops the timers and the camera and hides the form, instead of closing
                // it.
                Apagar(form);
            }
        }

        [Fact]
        public void ConLaHuellaMarcaALaPersonaYUnaHuellaDesconocidaNoMarca()
        {
            RegistrarEmpresa(DateTime.Now.Year, usaLector: true);

            // La plantilla de la persona, tal como la deja el enrolamiento en la base central
            Imagen(Lector, "enrolada.png", 21, rostro: false);
            // The template is read from the "enrolada.png" image just written with seed 21. The
            // 2048-byte buffer holds it, and largo returns its real length.
            var sdk = new zkfp();
            sdk.OpenDevice(0);
            byte[] imagen = new byte[1024 * 1024], plantilla = new byte[2048];
            int largo = 2048;
            Assert.Equal(zkfp.ZKFP_ERR_OK, sdk.AcquireFingerprint(imagen, plantilla, ref largo));
            string base64 = "";
            zkfp.Blob2Base64String(plantilla, largo, ref base64);
            sdk.CloseDevice();
            // The template is stored centrally before AltaPersonal, mirroring what enrollment
            // leaves behind.
            Central("INSERT INTO FingerPrintTemplates (UserId, Template, empresaid) VALUES (?, ?, ?)", 502, base64, Empresa);
            AltaPersonal(502, "BETO HUELLA", 9502, "40502");

            var form = new FormPrincipalHuella();
            form.Show();
            try
            {
                // Seed 21 again gives the same image as the enrolled template, so this press must
                // match person 502.
                Imagen(Lector, "presion.png", 21, rostro: false);
                Assert.True(Esperar(() => Marcas(502) == 1), "La huella no marcó");

                // Seed 22 gives a different print, which must be rejected while the total number
                // of marks stays at 1.
                Imagen(Lector, "otra.png", 22, rostro: false);
                Assert.True(Esperar(() => Mensajes.Contains("Personal no encontrado o huella no identificada.")));
                Assert.Equal(1L, Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales")));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ConElRostroEnroladoMarcaYOtroRostroNoEsReconocido()
        {
            RegistrarEmpresa(DateTime.Now.Year, usaCamara: true);
            AltaPersonal(503, "CARLA ROSTRO", 9503, "40503");

            EnrolarRostro(503, 31);

            var form = new FormPrincipalRostro();
            form.Show();
            try
            {
                // rostro31.png is still in the camera folder from the enrollment, so the form
                // marks on its own with no clicks.
                Assert.True(Esperar(() => Marcas(503) == 1), "El rostro no marcó");

                // La persona se va y llega otra
                var estado = Control<Label>(form, "lblRostroEstado");
                // Deleting the image stands for the person leaving; waiting for "Buscando rostro…"
                // makes the next face a new detection.
                File.Delete(Path.Combine(Camara, "rostro31.png"));
                Assert.True(Esperar(() => estado.Text == "Estado: Buscando rostro…"), estado.Text);
                Imagen(Camara, "otro.png", 32, rostro: true);
                Assert.True(Esperar(() => estado.Text.Contains("No reconocido: Rostro no reconocido")), estado.Text);
                Assert.Equal(1L, Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales")));
            }
            finally
            {
                Apagar(form);
            }
        }

        [Fact]
        public void ConLaSalidaYaMarcadaElDiaEstaCompletoYNoSeMarcaMas()
        {
            // Un kiosco cuya fecha ya no es la de UTC: de noche en un huso detrás de UTC, o ya en
            // el día siguiente en uno adelantado
            string huso = Environment.GetEnvironmentVariable("TZ");
            // "Etc/GMT+12" is UTC−12 and "Etc/GMT-14" is UTC+14, so the local date always differs
            // from the UTC date. For example, 09:00 UTC becomes 21:00 on the previous day, and
            // 15:00 UTC becomes 05:00 on the next day.
            Environment.SetEnvironmentVariable("TZ", DateTime.UtcNow.Hour < 11 ? "Etc/GMT+12" : "Etc/GMT-14");
            // Clears the cached zone so DateTime.Now uses the new TZ.
            TimeZoneInfo.ClearCachedData();
            try
            {
                // El año del reloj del servidor central (aquí en UTC)
                RegistrarEmpresa(DateTime.UtcNow.Year);
                AltaPersonal(504, "DANI SALIDA", 9504, "40504");
                // An exit (code 8) at 17:00, dated with the kiosk's local date, so the day is
                // already complete.
                Local("INSERT INTO Marcas_Locales (Personal_id, Personal_id_bio, Personal_Emp, PersFecha, PersHora, EstadoEnvio, Codigo_marca, Marca_aTiempo) VALUES (504, 9504, @p0, @p1, '17:00:00', 0, 8, 0)",
                    Empresa, DateTime.Now.ToString("yyyy-MM-dd"));

                using var form = new Form();
                // Reading Handle forces the window handle to be created before the form is passed
                // to RegistrarMarca.
                _ = form.Handle;
                new RegistroPersonal().RegistrarMarca(504, form);

                Assert.Contains("MARCAS DEL DIA YA REALIZADAS", Mensajes);
                // Only the preloaded exit row may remain.
                Assert.Equal(1L, Marcas(504));
            }
            finally
            {
                // Restores the previous TZ, even if it was unset, and clears the cache again so
                // later tests see it.
                Environment.SetEnvironmentVariable("TZ", huso);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void EnElKioscoCompletoElRostroDesconocidoSeAvisaYSinLectorElTecladoMarca()
        {
            RegistrarEmpresa(DateTime.Now.Year, usaCamara: true);
            // El lector se apagó en la configuración con "sólo huella" todavía marcado
            Local("UPDATE CONFIGURACION_LOCAL SET Config_sinMarcador = 1");
            AltaPersonal(506, "FABI COMPLETO", 9506, "40506");

            var form = new FormPrincipalCompleto();
            form.Show();
            try
            {
                Imagen(Camara, "desconocido.png", 33, rostro: true);
                // Seed 33 was never enrolled, so the face must be reported as not recognised.
                Assert.True(Esperar(() => Mensajes.Contains("❌ Rostro no reconocido")), "No se vio el aviso del rostro no reconocido");

                // El control del período de cada minuto
                typeof(Timer).GetMethod("OnTick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Campo<Timer>(form, "timerPeriodo"), new object[] { EventArgs.Empty });
                // The PIN is typed after the per-minute period check has been forced to run at
                // once; the keypad must still record entry code 1.
                foreach (char digito in "9506")
                    Pulsar(Control<Button>(form, "btnNum" + digito));
                Pulsar(Control<Button>(form, "btnMarcar"));
                Assert.Equal(1L, Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales WHERE Personal_id = 506 AND Codigo_marca = 1")));
            }
            finally
            {
                Apagar(form);
            }
        }
    }
}
