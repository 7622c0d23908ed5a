/*
 * Checks for Internet access and manages ODBC connections to the main database through a file DSN
 * kept in a config folder beside the executable. ConexionBD builds the DSN path once in its
 * constructor. ProbarConexion opens and disposes a connection only to test it. ObtenerConexion
 * hands an open connection to the caller, who later passes it to CerrarConexion. Errors are
 * written to the console and turned into false or null instead of propagating.
 */
using System;
using System.Data.Odbc;
using System.Net;

namespace BiomarkerDesktop.Data
{
    public static class Utilidades
    {
        /// <summary>
        /// Verifica si hay conexión a Internet intentando conectar con google.com
        /// </summary>
        public static bool HayConexionInternet()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Only opening the response stream matters and nothing is read. Any exception,
                    // whether from name resolution, the network or an HTTP error status, makes the
                    // result false.
                    using (client.OpenRead("http://www.google.com"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
    }

    public class ConexionBD
    {
        /// <summary>
        /// Set once in the constructor and afterwards only read by the connection methods.
        /// </summary>
        private string rutaDSN; // Ruta dinámica del DSN.

        // Constructor para inicializar la ruta dinámica
        public ConexionBD()
        {
            try
            {
                // Ruta base del proyecto (carpeta donde está el ejecutable)
                rutaDSN = AppDomain.CurrentDomain.BaseDirectory + @"config\BiomarkerDSN.dsn";
                Console.WriteLine($"Ruta del DSN establecida: {rutaDSN}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error al obtener la ruta del DSN: {ex.Message}");
            }
        }

        // Este metodo se utiliza para probar la conexión por ODBC
        public bool ProbarConexion()
        {
            try
            {

                // Timeout=2 is added only for this test connection. The using block disposes the
                // connection before returning, so only the boolean leaves the method.
                string connectionString = $"FILEDSN={rutaDSN};Timeout=2;";
                using (var connection = new OdbcConnection(connectionString))
                {
                    connection.Open();
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        Console.WriteLine("Conexión exitosa a la base de datos Principal.");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("No se pudo abrir la conexión a la base de datos Principal.");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error al intentar conectar a la base de datos Principal: {ex.Message}");
                return false;
            }
        }

        //Este metodo nos devuelve una nueva conexión ya abierta
        public OdbcConnection ObtenerConexion()
        {
            try
            {
                string connectionString = $"FILEDSN={rutaDSN};";
                // Not wrapped in using because ownership passes to the caller, who must close it.
                // A failed open returns null, so callers need a null check.
                var connection = new OdbcConnection(connectionString);
                connection.Open();
                return connection;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error al abrir la conexión: {ex.Message}");
                return null;
            }
        }

        //Este metodo nos sirve para ceerrar la conexión con la base de datos
        public void CerrarConexion(OdbcConnection conexion)
        {
            try
            {
                // Null or already closed connections are skipped, so a second call on the same
                // connection does nothing.
                if (conexion != null && conexion.State == System.Data.ConnectionState.Open)
                {
                    conexion.Close();
                    Console.WriteLine("Conexión cerrada correctamente.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error al cerrar la conexión: {ex.Message}");
            }
        }
    }
}
