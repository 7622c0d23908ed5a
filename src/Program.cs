using System;
using System.Windows.Forms;
using BiomarkerDesktop.Data;

namespace BiomarkerDesktop
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for dialogs and the clipboard.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Configuración local, como la leen los formularios
            var db = new SQLiteDB();
            db.Conectar();
            // Fills Globales with the stored company before any form reads it.
            db.ObtenerEmpresaID();
            db.ConsultaUtilizaMarcador(out bool utilizaLector, out _);
            db.ConsultaUtilizaCamara(out bool utilizaCamara, out _);

            // Sending runs for the whole message loop and is disposed when the main form closes.
            using (var envio = new EnvioAutomatico())
            {
                envio.Start();

                // Both devices use Completo and camera only uses Rostro. Reader only, or neither,
                // uses Huella.
                if (utilizaCamara && utilizaLector)
                    Application.Run(new FormPrincipalCompleto());
                else if (utilizaCamara)
                    Application.Run(new FormPrincipalRostro());
                else
                    Application.Run(new FormPrincipalHuella());
            }
        }
    }
}
