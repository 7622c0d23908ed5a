using System;
using System.Windows.Forms;
using BiomarkerDesktop.Data;
using BiomarkerDesktop.Forms;
using Xunit;

namespace BiomarkerDesktop.Tests
{
    /// <summary>
    /// El primer uso (registro de la empresa), el acceso del administrador y la configuración.
    /// </summary>
    public class AdministracionTests : Kiosco
    {
        private static readonly int Anio = DateTime.Now.Year;

        [Fact]
        public void ElPrimerUsoRegistraLaEmpresaYNoAceptaCamposVacios()
        {
            using var form = new FormRegistroEmpresa();
            form.Show();
            Control<TextBox>(form, "txtEmpresa").Text = Empresa;
            Control<TextBox>(form, "txtUsuario").Text = "admin";
            Pulsar(Control<Button>(form, "btnRegistrar"));
            Assert.Contains("Complete todos los campos.", Mensajes);
            Assert.Null(new SQLiteDB().ObtenerEmpresaID());

            Control<TextBox>(form, "txtPassword").Text = "clave";
            Pulsar(Control<Button>(form, "btnRegistrar"));
            Assert.Equal(DialogResult.OK, form.DialogResult);
            Assert.Equal(Empresa, Globales.EmpresaID);
            Assert.Equal($"{Anio}|admin|clave", LocalEscalar("SELECT Periodo || '|' || Config_Nombre || '|' || Config_pass FROM CONFIGURACION_LOCAL WHERE Empresa_ID = @p0", Empresa));
        }

        [Fact]
        public void ElAccesoPideElUsuarioYLaContraseñaDeLaEmpresa()
        {
            RegistrarEmpresa(Anio);
            using var form = new FormLogin();
            form.Show();
            Control<TextBox>(form, "txtUsuario").Text = "admin";
            Control<TextBox>(form, "txtPassword").Text = "otra";
            Pulsar(Control<Button>(form, "btnIngresar"));
            Assert.Contains("Usuario o contraseña incorrectos", Mensajes);
            Assert.False(form.AccesoPermitido);

            Control<TextBox>(form, "txtPassword").Text = "clave";
            Pulsar(Control<Button>(form, "btnIngresar"));
            Assert.True(form.AccesoPermitido);
            Assert.Equal(DialogResult.OK, form.DialogResult);
        }

        [Fact]
        public void LaConfiguracionGuardaCadaSeccion()
        {
            RegistrarEmpresa(Anio);
            using var form = new Configuraciones();
            form.Show();

            Control<TextBox>(form, "txtUsuario").Text = "jefe";
            Control<TextBox>(form, "txtPassword").Text = "nueva";
            Pulsar(Control<Button>(form, "btnGuardarUsuario"));
            Assert.Equal("jefe|nueva", LocalEscalar("SELECT Config_Nombre || '|' || Config_pass FROM CONFIGURACION_LOCAL"));

            Control<CheckBox>(form, "chkUsaLector").Checked = true;
            Control<CheckBox>(form, "chkSoloHuella").Checked = true;
            Control<CheckBox>(form, "chkUsaCamara").Checked = true;
            Control<NumericUpDown>(form, "numCamara").Value = 1;
            Pulsar(Control<Button>(form, "btnGuardarMarcacion"));
            var db = new SQLiteDB();
            Assert.True(db.ConsultaUtilizaMarcador(out bool usaLector, out bool soloHuella) && usaLector && soloHuella);
            Assert.True(db.ConsultaUtilizaCamara(out bool usaCamara, out int camara) && usaCamara && camara == 1);
            Assert.Equal(1, Globales.CamaraIndex);

            Control<NumericUpDown>(form, "numPeriodo").Value = Anio - 1;
            Pulsar(Control<Button>(form, "btnGuardarPeriodo"));
            Assert.Equal(Anio - 1, PeriodoEmpresaHelper.ObtenerPeriodoLocal());

            var rostro = (FaceConfigDto)Control<PropertyGrid>(form, "gridRostro").SelectedObject;
            rostro.MinSharpness = 20;
            rostro.AutoMode = false;
            Pulsar(Control<Button>(form, "btnGuardarRostro"));
            var leida = db.LeerFaceConfig();
            Assert.Equal(20, leida.MinSharpness);
            Assert.False(leida.AutoMode);

            Assert.Equal(4, Mensajes.FindAll(m => m.StartsWith("Se guardó")).Count);
        }
    }
}
