/*
 * Writes one attendance mark into the local SQLite table Marcas_Locales with EstadoEnvio 1, over a
 * connection the caller supplies, and returns the generated row id, or 0 when anything throws.
 */
using System;
using System.Data.SQLite;

namespace BiomarkerDesktop.Data
{
    public class InsercionMarcas
    {
        /// <summary>
        /// Owned by the caller: it is never opened, closed or disposed here, so it must already be
        /// open when InsertarMarca runs.
        /// </summary>
        private SQLiteConnection conexionCompartida;

        public InsercionMarcas(SQLiteConnection conexion)
        {
            conexionCompartida = conexion;
        }

        public int InsertarMarca(
            int personalID,
            int bioID,
            string emp,
            DateTime fecha,
            TimeSpan hora,
            int codigoMarca,
            int marcaATiempo
        )
        {
            try
            {
                string insertQuery = @"INSERT INTO Marcas_Locales (
            Personal_id, Personal_id_bio, Personal_Emp, PersFecha, PersHora, EstadoEnvio, Codigo_marca, Marca_aTiempo
        ) VALUES (
            @personalID, @bioID, @emp, @fecha, @hora, @estado, @codigoMarca, @marcaTiempo
        );";

                using (var cmd = new SQLiteCommand(insertQuery, conexionCompartida))
                {
                    cmd.Parameters.AddWithValue("@personalID", personalID);
                    cmd.Parameters.AddWithValue("@bioID", bioID);
                    // A null emp throws here, and the catch then returns 0.
                    cmd.Parameters.AddWithValue("@emp", emp.Trim());
                    // Date and time are stored as text; hh takes the TimeSpan hour part, so
                    // 1.02:03:04 is written as 02:03:04.
                    cmd.Parameters.AddWithValue("@fecha", fecha.ToString("yyyy-MM-dd"));
                    cmd.Parameters.AddWithValue("@hora", hora.ToString(@"hh\:mm\:ss"));
                    cmd.Parameters.AddWithValue("@estado", 1); // Pendiente;
                    cmd.Parameters.AddWithValue("@codigoMarca", codigoMarca);
                    cmd.Parameters.AddWithValue("@marcaTiempo", marcaATiempo);
                    cmd.ExecuteNonQuery();
                }

                // Obtener el ID de la marca insertada
                string queryUltimoID = @"SELECT last_insert_rowid();";
                // last_insert_rowid is tracked per connection, so it must run on the same
                // connection right after the INSERT to return this row's id.
                using (var cmdId = new SQLiteCommand(queryUltimoID, conexionCompartida))
                {
                    long idGenerado = (long)cmdId.ExecuteScalar();
                    Console.WriteLine($"Marca insertada correctamente. ID generado: {idGenerado}");
                    return (int)idGenerado;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al insertar la marca: " + ex.Message);
                // 0 tells the caller that the insert or the id lookup failed; the error is only
                // written to the console.
                return 0;
            }
        }
    }
}
