/*
 * Tests PeriodoEmpresaHelper.ValidarPeriodoYResolver against the current year. Offline, it judges
 * only the period stored locally. Online, it reads the central EMPRESA table and refreshes the
 * local period. When the current company belongs to an earlier year, it promotes a row of this
 * year flagged EmpBioSiguiente. Each test registers the company for a year through the Kiosco
 * base, changes the central or local state, and checks the returned Estado.
 */
using System;
using BiomarkerDesktop.Data;
using Xunit;

namespace BiomarkerDesktop.Tests
{
    /// <summary>
    /// El control del período: con la base central decide EMPRESA y promueve la empresa siguiente;
    /// sin internet decide el período local.
    /// </summary>
    public class PeriodoTests : Kiosco
    {
        /// <summary>
        /// Read once from the local clock; each expectation is relative to it, so Anio - 1 is a
        /// past period and Anio + 1 a future one.
        /// </summary>
        private static readonly int Anio = DateTime.Now.Year;

        /// <summary>
        /// Reads one column of one EMPRESA row centrally; the column name is spliced into the SQL
        /// text while the id goes as a parameter, so only literal column names from these tests
        /// belong there.
        /// </summary>
        private static object EmpresaCentral(string empId, string columna) =>
            CentralEscalar($"SELECT {columna} FROM EMPRESA WHERE EmpId = ?", empId);

        [Fact]
        public void SinInternetMarcaSoloConElPeriodoLocalDelAnio()
        {
            RegistrarEmpresa(Anio);
            SinInternet();
            // A local period equal to Anio gives OKOffline, not OK, when there is no connection.
            Assert.Equal(EstadoPeriodo.OKOffline, PeriodoEmpresaHelper.ValidarPeriodoYResolver().Estado);

            // Moving the stored period back one year is enough to block while offline.
            PeriodoEmpresaHelper.ActualizarPeriodoLocal(Empresa, Anio - 1);
            Assert.Equal(EstadoPeriodo.BloquearSinInternetYPeriodoVencido, PeriodoEmpresaHelper.ValidarPeriodoYResolver().Estado);

            // Sin empresa registrada tampoco hay período local
            Globales.EmpresaID = "OTRA";
            // The id OTRA has no local period, and that blocks the same way an expired one does.
            Assert.Equal(EstadoPeriodo.BloquearSinInternetYPeriodoVencido, PeriodoEmpresaHelper.ValidarPeriodoYResolver().Estado);
        }

        [Fact]
        public void ConInternetLaEmpresaActualDelAnioHabilitaYRefrescaElPeriodoLocal()
        {
            RegistrarEmpresa(Anio);
            // The stale local period is deliberate: the online check must overwrite it with Anio.
            PeriodoEmpresaHelper.ActualizarPeriodoLocal(Empresa, Anio - 1);

            Assert.Equal(EstadoPeriodo.OK, PeriodoEmpresaHelper.ValidarPeriodoYResolver().Estado);
            Assert.Equal(Anio, PeriodoEmpresaHelper.ObtenerPeriodoLocal());
        }

        [Fact]
        public void ConInternetUnaEmpresaVencidaSeReemplazaPorLaSiguienteDelAnio()
        {
            RegistrarEmpresa(Anio - 1);
            // T2 is flagged as next (EmpBioSiguiente = 1), not current, and belongs to this year.
            Central("INSERT INTO EMPRESA (EmpId, EmpNom, PerId, EmpBioActual, EmpBioSiguiente) VALUES ('T2', 'EMPRESA NUEVA', ?, 0, 1)", Anio);

            Assert.Equal(EstadoPeriodo.OK, PeriodoEmpresaHelper.ValidarPeriodoYResolver().Estado);

            // After promotion the flags swap between the two rows, and the new id is written to
            // Globales and to CONFIGURACION_LOCAL.
            Assert.Equal(0, Convert.ToInt32(EmpresaCentral(Empresa, "EmpBioActual")));
            Assert.Equal(1, Convert.ToInt32(EmpresaCentral("T2", "EmpBioActual")));
            Assert.Equal(0, Convert.ToInt32(EmpresaCentral("T2", "EmpBioSiguiente")));
            Assert.Equal("T2", Globales.EmpresaID);
            Assert.Equal("T2", LocalEscalar("SELECT Empresa_ID FROM CONFIGURACION_LOCAL"));
            Assert.Equal(Anio, PeriodoEmpresaHelper.ObtenerPeriodoLocal());
        }

        [Fact]
        public void ConInternetSinUnaSiguienteDelAnioSeBloqueaSinTocarEmpresa()
        {
            RegistrarEmpresa(Anio - 1);
            // The current company is expired and there is no next row for the year.
            Assert.Equal(EstadoPeriodo.BloquearSinSiguiente, PeriodoEmpresaHelper.ValidarPeriodoYResolver().Estado);

            // Una siguiente de otro año no se promueve
            Central("INSERT INTO EMPRESA (EmpId, EmpNom, PerId, EmpBioActual, EmpBioSiguiente) VALUES ('T2', 'EMPRESA NUEVA', ?, 0, 1)", Anio + 1);
            Assert.Equal(EstadoPeriodo.BloquearSinSiguiente, PeriodoEmpresaHelper.ValidarPeriodoYResolver().Estado);
            // Blocking leaves both rows' flags untouched.
            Assert.Equal(1, Convert.ToInt32(EmpresaCentral(Empresa, "EmpBioActual")));
            Assert.Equal(1, Convert.ToInt32(EmpresaCentral("T2", "EmpBioSiguiente")));

            // Sin empresa actual en EMPRESA
            Central("UPDATE EMPRESA SET EmpBioActual = 0");
            // With no current row at all the result is still BloquearSinSiguiente, and
            // Globales.EmpresaID keeps its value.
            Assert.Equal(EstadoPeriodo.BloquearSinSiguiente, PeriodoEmpresaHelper.ValidarPeriodoYResolver().Estado);
            Assert.Equal(Empresa, Globales.EmpresaID);
        }
    }
}
