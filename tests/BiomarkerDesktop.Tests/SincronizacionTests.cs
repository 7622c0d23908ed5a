using System;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using BiomarkerDesktop.Data;
using Xunit;

namespace BiomarkerDesktop.Tests
{
    /// <summary>
    /// El intercambio con la base central: la sincronización de los formularios, el envío
    /// automático y el reloj del servidor.
    /// </summary>
    public class SincronizacionTests : Kiosco
    {
        /// <summary>
        /// Read once from the local clock, so each test compares against the same year.
        /// </summary>
        private static readonly int Anio = DateTime.Now.Year;

        /// <summary>
        /// Lo que espera subir: una marca, la huella (guardada sin conexión) y el rostro de la persona 601.
        /// </summary>
        private static void PendientesLocales()
        {
            using (var cn = ConexionLocal())
            {
                // The mark uses the current date and time; a positive result is taken as a
                // successful insert.
                Assert.True(new InsercionMarcas(cn).InsertarMarca(601, 9601, Empresa, DateTime.Now, DateTime.Now.TimeOfDay, 1, 0) > 0);
            }
            // Setting the Sincr flags to 1 is what leaves the fingerprint and the face waiting to
            // upload; the face bytes go in through parameter @p0.
            Local("UPDATE Personal_local SET Personal_huella = 'HUELLA-601', Personal_localSincr = 1, Personal_rostro = @p0, Personal_rostroSincr = 1 WHERE Personal_id = 601",
                new byte[] { 1, 2, 3, 4 });
        }

        /// <summary>
        /// Every condition must hold: one central HORABIO row for 601, the fingerprint and face
        /// copied centrally, no local mark still at EstadoEnvio 1, and both local flags back to 0
        /// (their sum is 0).
        /// </summary>
        private static bool TodoSubido() =>
            Convert.ToInt64(CentralEscalar("SELECT COUNT(*) FROM HORABIO WHERE HoraBioPers = 601")) == 1
            && "HUELLA-601".Equals(CentralEscalar("SELECT Template FROM FingerPrintTemplates WHERE UserId = 601"))
            && CentralEscalar("SELECT PersRostro FROM PERSONAL WHERE PersId = 601") is byte[] rostro && rostro.SequenceEqual(new byte[] { 1, 2, 3, 4 })
            && Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales WHERE EstadoEnvio = 1")) == 0
            && Convert.ToInt64(LocalEscalar("SELECT Personal_localSincr + Personal_rostroSincr FROM Personal_local WHERE Personal_id = 601")) == 0;

        [Fact]
        public void LaSincronizacionTraeElPersonalLaEmpresaYLasMarcasDelDiaYSubeLoPendiente()
        {
            RegistrarEmpresa(Anio);
            // A stale local period, which SincronizarConfiguracion must bring up to Anio.
            PeriodoEmpresaHelper.ActualizarPeriodoLocal(Empresa, Anio - 1);
            AltaPersonal(601, "ANA LOCAL", 9601, "60601");
            PendientesLocales();

            // Person 602 exists only centrally, with a null PersNroBio and a space-padded
            // document; the later check expects 0 and 60602, so the pull turns null into 0 and
            // trims the text.
            Central(@"INSERT INTO PERSONAL (PersId, PersEmp, PersNom, PersNroBio, PersCi, PersHoraIng, PersHoraSal, PersHoraIngInt1, PersHoraSalInt1)
                      VALUES (602, ?, 'BRUNO CENTRAL', NULL, ' 60602 ', '07:30:00', '16:00:00', '10:00:00', '10:15:00')", Empresa);
            Central("INSERT INTO FingerPrintTemplates (UserId, Template, empresaid) VALUES (602, 'HUELLA-602', ?)", Empresa);
            // A 07:29 mark from another kiosk (origin DK), which SincronizarMarcasDelDia must copy
            // down.
            DateTime otroKiosco = DateTime.Today.AddHours(7).AddMinutes(29);
            Central(@"INSERT INTO HORABIO (PIN, CHECKTIME, HoraBioEmp, Name, HoraBioDia, HorabioHora, HoraBioMarca, HoraBioReg, HoraBioPers, HoraBioOri, HoraBioEst, HoraBioApp)
                      VALUES (0, ?, ?, 'BRUNO CENTRAL', ?, '07:29:00', 0, 0, 602, 'DK', 0, 1)", otroKiosco, Empresa, DateTime.Today);

            // Los pasos de SincronizarConfiguracionLocal de los formularios, en su orden
            var sync = new SincronizacionBD();
            sync.SincronizarConfiguracion();
            sync.SincronizarHuellasDesdeSQLite();
            sync.SincronizarMarcasLocales();
            sync.SincronizarRostrosDesdeSQLite();
            sync.SincronizarPersonal();
            sync.SincronizarMarcasDelDia();

            Assert.Equal("EMPRESA DE PRUEBA", LocalEscalar("SELECT Config_nombreEmp FROM CONFIGURACION_LOCAL"));
            Assert.Equal("EMPRESA DE PRUEBA", Globales.EmpresaName);
            Assert.Equal(Anio, PeriodoEmpresaHelper.ObtenerPeriodoLocal());

            // No lunch hours were given centrally, so Inicio_almuerzo comes out empty through
            // IFNULL; the fingerprint is taken from FingerPrintTemplates.
            Assert.Equal("BRUNO CENTRAL|0|60602|07:30:00|16:00:00|10:00:00|10:15:00||HUELLA-602",
                LocalEscalar(@"SELECT Personal_Nombre || '|' || Personal_id_bio || '|' || Personal_Documento || '|' || Hora_entrada || '|' || Hora_salida
                               || '|' || Inicio_int1 || '|' || Fin_int1 || '|' || IFNULL(Inicio_almuerzo, '') || '|' || Personal_huella
                               FROM Personal_local WHERE Personal_id = 602"));
            // The pulled mark keeps its time and has EstadoEnvio 0, so it is not sent back up;
            // PersFecha is compared as yyyy-MM-dd text.
            Assert.Equal("07:29:00|0|1", LocalEscalar("SELECT PersHora || '|' || EstadoEnvio || '|' || Codigo_marca FROM Marcas_Locales WHERE Personal_id = 602 AND PersFecha = @p0",
                DateTime.Today.ToString("yyyy-MM-dd")));

            Assert.True(TodoSubido());
        }

        [Fact]
        public void LaSincronizacionNoPisaLoQueEsperaSubirNiDuplicaMarcasNiBorraPersonal()
        {
            RegistrarEmpresa(Anio);
            AltaPersonal(603, "CARLOS", 9603, "60603");
            AltaPersonal(604, "DORA", 9604, "60604");
            var sync = new SincronizacionBD();

            // Una huella que espera subir no se reemplaza por la central
            Central("INSERT INTO FingerPrintTemplates (UserId, Template, empresaid) VALUES (603, 'HUELLA-CENTRAL', ?)", Empresa);
            // Personal_localSincr = 1 is what protects the local fingerprint from the central one.
            Local("UPDATE Personal_local SET Personal_huella = 'HUELLA-LOCAL', Personal_localSincr = 1 WHERE Personal_id = 603");
            sync.SincronizarPersonal();
            Assert.Equal("HUELLA-LOCAL", LocalEscalar("SELECT Personal_huella FROM Personal_local WHERE Personal_id = 603"));

            // La marca que este kiosco ya envió no vuelve como marca de otro kiosco
            using (var cn = ConexionLocal())
            {
                new InsercionMarcas(cn).InsertarMarca(604, 9604, Empresa, DateTime.Now, DateTime.Now.TimeOfDay, 1, 0);
            }
            sync.SincronizarMarcasLocales();
            // After the upload the central database holds exactly one mark for 604.
            Assert.Equal(1L, Convert.ToInt64(CentralEscalar("SELECT COUNT(*) FROM HORABIO WHERE HoraBioPers = 604")));
            sync.SincronizarMarcasDelDia();
            sync.SincronizarMarcasDelDia();
            // Two pulls of today's marks still leave one local row for 604, so the pull recognises
            // the mark this kiosk sent.
            Assert.Equal(1L, Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Marcas_Locales WHERE Personal_id = 604")));

            // Quien ya no está en la base central queda en el kiosco
            Central("DELETE FROM PERSONAL WHERE PersId = 604");
            sync.SincronizarPersonal();
            // Deleting the person centrally and syncing again leaves the local row in place.
            Assert.Equal(1L, Convert.ToInt64(LocalEscalar("SELECT COUNT(*) FROM Personal_local WHERE Personal_id = 604")));
        }

        [Fact]
        public void ElEnvioAutomaticoSubeMarcasHuellasYRostrosPendientes()
        {
            RegistrarEmpresa(Anio);
            AltaPersonal(601, "ANA LOCAL", 9601, "60601");
            PendientesLocales();

            // Primer envío sin esperar el minuto de App.config
            using var envio = new EnvioAutomatico();
            // Reflection sets the private _initialDelayFallback to zero so that Start sends at
            // once; renaming that field makes this line throw.
            typeof(EnvioAutomatico).GetField("_initialDelayFallback", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(envio, TimeSpan.Zero);
            envio.Start();
            Assert.True(Esperar(TodoSubido));
        }

        [Fact]
        public void ElOffsetGuardaLaDiferenciaConLaHoraDelServidor()
        {
            RegistrarEmpresa(Anio);
            // Replaces the central sysdatetime with one that runs 90 seconds ahead, so the offset
            // to measure is known.
            Central("CREATE OR REPLACE FUNCTION sysdatetime() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT LOCALTIMESTAMP + interval ''90 seconds'''");
            try
            {
                HoraAppHelper.ActualizarOffsetDesdeServidor();
                // The ranges allow about a second either way for the time spent between the calls.
                Assert.InRange(HoraAppHelper.ObtenerOffsetLocal(), 89, 91);
                Assert.InRange((HoraAppHelper.ObtenerHoraActual() - DateTime.Now).TotalSeconds, 88, 92);

                // Una deriva menor a 2 segundos no se reescribe
                HoraAppHelper.GuardarOffsetLocal(HoraAppHelper.ObtenerOffsetLocal() + 1);
                // The stored offset is now about 91 against a measured difference of about 90.
                int guardado = HoraAppHelper.ObtenerOffsetLocal();
                HoraAppHelper.ActualizarOffsetDesdeServidor();
                Assert.Equal(guardado, HoraAppHelper.ObtenerOffsetLocal());
            }
            finally
            {
                // Restores the plain sysdatetime even when an assertion fails, so later tests see
                // the real server time.
                Central("CREATE OR REPLACE FUNCTION sysdatetime() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT LOCALTIMESTAMP'");
            }
        }
    }
}
