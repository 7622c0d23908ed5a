/*
 * Exercises the enrollment forms against the fresh kiosk that Kiosco builds for each test. Every
 * test first registers the company for the current year with the reader and camera flags it needs,
 * then adds people through the central PERSONAL table and a sync. It stands in for the user by
 * writing generated images into the Lector and Camara folders. Results are checked in the central
 * base (FingerPrintTemplates) and in the local Personal_local row.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BiomarkerDesktop.Data;
using BiomarkerDesktop.Forms;
using Xunit;

namespace BiomarkerDesktop.Tests
{
    /// <summary>
    /// Enrolamiento: la lista de pendientes, la huella, el rostro y el ajuste de la cámara.
    /// </summary>
    public class EnrolamientoTests : Kiosco
    {
        /// <summary>
        /// Read once, when the class is first used, and passed as the company period to every test.
        /// </summary>
        private static readonly int Anio = DateTime.Now.Year;

        [Fact]
        public void LaListaMuestraQuienFaltaEnrolarYFiltraPorLaBusqueda()
        {
            RegistrarEmpresa(Anio, usaLector: true, usaCamara: true);
            AltaPersonal(701, "ANA COMPLETA", 9701, "70701");
            AltaPersonal(702, "BETO SIN ROSTRO", 9702, "70702");
            AltaPersonal(703, "CARLA SIN NADA", 9703, "70703");
            // Leaves 701 with both a fingerprint and a face, 702 with only a fingerprint and 703
            // with neither; only 702 and 703 are expected in the list.
            Local("UPDATE Personal_local SET Personal_huella = 'H', Personal_rostro = X'01' WHERE Personal_id = 701");
            Local("UPDATE Personal_local SET Personal_huella = 'H' WHERE Personal_id = 702");

            using var form = new NuevaHuella();
            form.Show();
            var lista = Control<FlowLayoutPanel>(form, "flowLayoutPanel1");
            // Reads the single "Personal:" label of each card panel; Single throws if a card has
            // none or more than one.
            string[] Listados() => lista.Controls.OfType<Panel>()
                .Select(p => p.Controls.OfType<Label>().Single(l => l.Text.StartsWith("Personal:")).Text).ToArray();

            Assert.Equal(new[] { "Personal: BETO SIN ROSTRO", "Personal: CARLA SIN NADA" }, Listados());
            // The first card is kept so the test can check, after the search changes, that the old
            // cards were disposed and not just taken out of the panel.
            var tarjeta = lista.Controls[0];

            // "70703" is Carla's document number, so the search matches by document.
            Control<TextBox>(form, "textBuscar").Text = "70703";
            Assert.Equal(new[] { "Personal: CARLA SIN NADA" }, Listados());
            Assert.True(tarjeta.IsDisposed, "La lista anterior no se liberó");

            // The lowercase "beto" finds "BETO SIN ROSTRO", so the name search is expected to
            // ignore case.
            Control<TextBox>(form, "textBuscar").Text = "beto";
            Assert.Equal(new[] { "Personal: BETO SIN ROSTRO" }, Listados());
        }

        [Fact]
        public void LaHuellaSeEnrolaConTresPresionesDelMismoDedo()
        {
            RegistrarEmpresa(Anio, usaLector: true);
            AltaPersonal(704, "DANI HUELLA", 9704, "70704");

            // La segunda presión es de otro dedo: no cuenta
            var form = new FormRegistroHuella(704, "DANI HUELLA", 1);
            // The presses run on a worker task so ShowDialog keeps pumping messages; if the form
            // is still open after 20 s, Modal closes it and the result is not OK.
            var resultado = Modal(form, () => Task.Run(() =>
            {
                // Imagen seeds its random generator with the finger number, so each 41 is the
                // identical image and 42 is a different one; three 41 presses must still complete
                // despite the odd one in the middle.
                foreach (int dedo in new[] { 41, 42, 41, 41 })
                    Presionar(dedo);
            }), 20000);

            Assert.Equal(DialogResult.OK, resultado);
            Assert.NotNull(CentralEscalar("SELECT Template FROM FingerPrintTemplates WHERE UserId = 704 AND empresaid = ?", Empresa));
            // "1|0" means the local fingerprint is not empty and Personal_localSincr is 0.
            Assert.Equal("1|0", LocalEscalar("SELECT (LENGTH(Personal_huella) > 0) || '|' || Personal_localSincr FROM Personal_local WHERE Personal_id = 704"));

            // El mismo dedo no se enrola para otra persona. Se cancela mientras la interfaz está
            // ocupada y el hilo de captura le entrega una presión: el cierre no se cuelga.
            AltaPersonal(707, "GABI COPIA", 9707, "70707");
            form = new FormRegistroHuella(707, "GABI COPIA", 1);
            // Starts at -1, so the InRange check fails if the close is never timed.
            long cierre = -1;
            const string registrada = "La huella ya está registrada para otro usuario";
            resultado = Modal(form, () =>
            {
                // Finger 41 already belongs to 704, so these presses are expected to produce the
                // duplicate message.
                var presiones = Task.Run(() => { Presionar(41); Presionar(41); });
                Esperar(() => presiones.IsCompleted && Control<Label>(form, "lblMessage").Text == registrada);
                Esperar(() => false, 1000); // la segunda presión termina
                // Sleep blocks the UI thread without pumping messages, so this third press reaches
                // the capture thread while the interface is busy.
                Presionar(41);
                Thread.Sleep(500);
                // Si el cierre se colgara, el vigía corta la captura y la demora queda a la vista
                var captura = Campo<Thread>(Campo<FingerPrintCrear>(form, "_crear"), "captureThread");
                // If Close hangs, the capture thread is aborted after 10 s; the elapsed time then
                // fails the 5000 ms bound instead of blocking the run.
                using var vigia = new System.Threading.Timer(_ => captura.Abort(), null, 10000, Timeout.Infinite);
                var reloj = System.Diagnostics.Stopwatch.StartNew();
                form.Close();
                cierre = reloj.ElapsedMilliseconds;
            });

            Assert.Equal(DialogResult.Cancel, resultado);
            Assert.InRange(cierre, 0, 5000);
            Assert.Equal(registrada, Control<Label>(form, "lblMessage").Text);
            Assert.Null(CentralEscalar("SELECT Template FROM FingerPrintTemplates WHERE UserId = 707"));
        }

        /// <summary>
        /// Una presión en el lector: espera a que el lector la tome.
        /// </summary>
        private void Presionar(int dedo)
        {
            // The unique name stops a new press from overwriting one that has not been read yet.
            // The wait ends when the folder is empty, meaning the reader took the file, or after
            // 10 s.
            Imagen(Lector, $"presion{Guid.NewGuid():N}.png", dedo, rostro: false);
            SpinWait.SpinUntil(() => !Directory.EnumerateFiles(Lector).Any(), 10000);
        }

        [Fact]
        public void ElRostroSeEnrolaEnElServicioYQuedaParaSubir()
        {
            RegistrarEmpresa(Anio, usaCamara: true);
            AltaPersonal(705, "ELSA ROSTRO", 9705, "70705");
            // The face image is in place before the form opens, so detection can start right away.
            Imagen(Camara, "elsa.png", 51, rostro: true);

            var form = new FormRegistroRostro(705, "ELSA ROSTRO");
            var resultado = Modal(form, () =>
            {
                var estado = Control<Label>(form, "lblEstado");
                // Polls every 100 ms on the UI thread. The timer is disposed before the click so a
                // later tick cannot press Registrar a second time.
                var esperar = new System.Windows.Forms.Timer { Interval = 100 };
                esperar.Tick += (s, e) =>
                {
                    if (!estado.Text.Contains("Rostro detectado")) return;
                    esperar.Dispose();
                    Control<Button>(form, "btnRegistrar").PerformClick();
                };
                esperar.Start();
            });

            Assert.Equal(DialogResult.OK, resultado);
            Assert.True(form.RegistroExitoso);
            // "1|1" means the face is stored and Personal_rostroSincr is set, so it is pending
            // upload.
            Assert.Equal("1|1", LocalEscalar("SELECT (LENGTH(Personal_rostro) > 0) || '|' || Personal_rostroSincr FROM Personal_local WHERE Personal_id = 705"));

            // El servicio reconoce a la persona
            using var vista = new PictureBox();
            // A separate manager reads the same camera folder, to check that the enrolled face is
            // recognised.
            using var camara = new FaceRecognitionManager(vista, false, 3);
            int reconocido = 0;
            camara.OnRecognized += (id, nombre, score) => reconocido = id;
            camara.StartCapture(0);
            Task intento = null;
            Assert.True(Esperar(() =>
            {
                // Starts a new identification only after the previous one has finished, and keeps
                // trying until 705 is reported or Esperar's 30 s default runs out.
                if (intento == null || intento.IsCompleted)
                    intento = camara.TriggerIdentifyNowAsync();
                return reconocido == 705;
            }));
        }

        [Fact]
        public void ElAjusteDeRostroIniciaYDetieneLaCamaraYPruebaLaIdentificacion()
        {
            RegistrarEmpresa(Anio, usaCamara: true);
            AltaPersonal(706, "FEDE TUNER", 9706, "70706");
            // The face is enrolled with seed 61 before the tuner opens, so "Probar identificación"
            // has someone to match.
            EnrolarRostro(706, 61);

            using var form = new FormRostroTuner();
            form.Show();
            var estado = Control<Label>(form, "lblEstado");
            // AutoMode is turned off so that identification happens only through the button.
            Todos(form).OfType<CheckBox>().Single(c => c.Text == "AutoMode").Checked = false;

            Pulsar(Boton(form, "Iniciar cámara"));
            Assert.True(Esperar(() => estado.Text == "Estado: Rostro detectado, no se mueva…"), estado.Text);

            Pulsar(Boton(form, "Probar identificación"));
            Assert.True(Esperar(() => estado.Text.StartsWith("✅ Reconocido ID=706")), estado.Text);

            Pulsar(Boton(form, "Detener cámara"));
            // Stopping the camera is expected to clear the preview image and bring back the
            // "Iniciar cámara" button.
            Assert.True(Esperar(() => Control<PictureBox>(form, "pbPreview").Image == null));
            Assert.NotNull(Boton(form, "Iniciar cámara"));
        }
    }
}
