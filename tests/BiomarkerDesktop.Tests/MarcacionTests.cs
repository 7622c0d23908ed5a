using System;
using System.IO;
using System.Linq;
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
        private static long Marcas(int personalId) =>
            Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales WHERE Personal_id = @p0", personalId));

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

                codigo.Text = "";
                Pulsar(marcar);
                Assert.Contains("Por favor, ingrese un código.", Mensajes);

                codigo.Text = "99999";
                Pulsar(marcar);
                Assert.Contains("Personal no encontrado o huella no identificada.", Mensajes);
                Assert.Equal(0, Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales")));

                codigo.Text = "40501";
                Pulsar(marcar);
                Assert.Equal(1L, Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales WHERE Personal_id = 501 AND Codigo_marca = 1")));
                Assert.True(Esperar(() => MarcasCentrales(501, 1) == 1), "La marca no llegó a HORABIO");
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
                foreach (char digito in "9505")
                    Pulsar(Control<Button>(form, "btnNum" + digito));
                Pulsar(Control<Button>(form, "btnMarcar"));

                Assert.Equal(1L, Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales WHERE Personal_id = 505 AND Codigo_marca = 1")));
                Assert.True(Esperar(() => MarcasCentrales(505, 1) == 1), "La marca no llegó a HORABIO");
            }
            finally
            {
                Apagar(form);
            }
        }

        [Fact]
        public void ConLaHuellaMarcaALaPersonaYUnaHuellaDesconocidaNoMarca()
        {
            RegistrarEmpresa(DateTime.Now.Year, usaLector: true);

            // La plantilla de la persona, tal como la deja el enrolamiento en la base central
            Imagen(Lector, "enrolada.png", 21, rostro: false);
            var sdk = new zkfp();
            sdk.OpenDevice(0);
            byte[] imagen = new byte[1024 * 1024], plantilla = new byte[2048];
            int largo = 2048;
            Assert.Equal(zkfp.ZKFP_ERR_OK, sdk.AcquireFingerprint(imagen, plantilla, ref largo));
            string base64 = "";
            zkfp.Blob2Base64String(plantilla, largo, ref base64);
            sdk.CloseDevice();
            Central("INSERT INTO FingerPrintTemplates (UserId, Template, empresaid) VALUES (?, ?, ?)", 502, base64, Empresa);
            AltaPersonal(502, "BETO HUELLA", 9502, "40502");

            var form = new FormPrincipalHuella();
            form.Show();
            try
            {
                Imagen(Lector, "presion.png", 21, rostro: false);
                Assert.True(Esperar(() => Marcas(502) == 1), "La huella no marcó");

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
                Assert.True(Esperar(() => Marcas(503) == 1), "El rostro no marcó");

                // La persona se va y llega otra
                var estado = Control<Label>(form, "lblRostroEstado");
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
            RegistrarEmpresa(DateTime.Now.Year);
            AltaPersonal(504, "DANI SALIDA", 9504, "40504");
            Local("INSERT INTO Marcas_Locales (Personal_id, Personal_id_bio, Personal_Emp, PersFecha, PersHora, EstadoEnvio, Codigo_marca, Marca_aTiempo) VALUES (504, 9504, @p0, DATE('now'), '17:00:00', 0, 8, 0)", Empresa);

            using var form = new Form();
            _ = form.Handle;
            new RegistroPersonal().RegistrarMarca(504, form);

            Assert.Contains("MARCAS DEL DIA YA REALIZADAS", Mensajes);
            Assert.Equal(1L, Marcas(504));
        }
    }
}
