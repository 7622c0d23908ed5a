using System;
using BiomarkerDesktop.Logica;
using Xunit;

namespace BiomarkerDesktop.Tests
{
    /// <summary>
    /// Reglas de CalculoMarca.DeterminarCodigoMarca con el horario 08:00-17:00, intermedio 1
    /// 10:00-10:15, almuerzo 12:00-13:00 e intermedio 2 15:00-15:15.
    /// </summary>
    public class CalculoMarcaTests
    {
        private static TimeSpan H(string hora) => TimeSpan.Parse(hora);

        private static (int codigo, int tipo) Marca(int ultimoCodigo, string hora, bool int1 = true, bool almuerzo = true, bool int2 = true,
            bool hayPrevia = false, string ultimaHora = null)
        {
            return new CalculoMarca().DeterminarCodigoMarca(ultimoCodigo, hayPrevia, ultimaHora == null ? (TimeSpan?)null : H(ultimaHora), H(hora),
                H("08:00"), H("17:00"), int1, H("10:00"), H("10:15"), almuerzo, H("12:00"), H("13:00"), int2, H("15:00"), H("15:15"));
        }

        [Fact]
        public void UnDiaConIntermediosYAlmuerzoRecorreTodosLosCodigos()
        {
            var marcas = new[] { "07:55", "10:02", "10:14", "12:01", "12:58", "15:00", "15:10", "17:05" };
            int ultimo = 0;
            var codigos = new int[marcas.Length];
            for (int i = 0; i < marcas.Length; i++)
            {
                (ultimo, int tipo) = Marca(ultimo, marcas[i]);
                codigos[i] = ultimo;
                Assert.Equal(0, tipo);
            }
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, codigos);
        }

        [Fact]
        public void SinDescansosLaSegundaMarcaEsLaSalidaYSoloAlmuerzoPasaPor4y5()
        {
            Assert.Equal((8, 0), Marca(1, "17:00", int1: false, almuerzo: false, int2: false));
            Assert.Equal((4, 0), Marca(1, "12:00", int1: false, int2: false));
            Assert.Equal((5, 0), Marca(4, "13:00", int1: false, int2: false));
            Assert.Equal((8, 0), Marca(5, "17:30", int1: false, int2: false));
        }

        [Fact]
        public void LaPuntualidadSeMideEnLosBordesDeCadaVentana()
        {
            // Entrada: a la hora exacta es puntual, un segundo después no
            Assert.Equal((1, 0), Marca(0, "08:00:00"));
            Assert.Equal((1, 1), Marca(0, "08:00:01"));
            // Ventanas con 15 minutos de tolerancia a cada lado, bordes incluidos
            Assert.Equal((4, 0), Marca(1, "11:45", int1: false));
            Assert.Equal((4, 1), Marca(1, "11:44:59", int1: false));
            Assert.Equal((5, 0), Marca(4, "13:15"));
            Assert.Equal((5, 1), Marca(4, "13:15:01"));
        }

        [Fact]
        public void CercaDelFinDelTurnoLaSalidaGanaATodoDescansoPendiente()
        {
            // Desde 16:45 se propone la salida; antes de las 17:00 queda marcada como anticipada
            Assert.Equal((8, 1), Marca(1, "16:45"));
            Assert.Equal((8, 1), Marca(2, "16:50"));
            Assert.Equal((8, 0), Marca(3, "17:00"));
            Assert.Equal((6, 1), Marca(1, "16:44", int1: false, almuerzo: false));
            // Un descanso salteado: pasado el inicio del intermedio 2 se marca ese y no el almuerzo
            Assert.Equal((6, 0), Marca(3, "15:05"));
        }

        [Fact]
        public void ConUltimoCodigo0ElPasoSeReconstruyeDesdeLaHoraDeEsaMarca()
        {
            // La marca previa de hoy cayó en el almuerzo: la siguiente es el fin del almuerzo
            Assert.Equal((5, 0), Marca(0, "12:55", hayPrevia: true, ultimaHora: "12:05"));
            // Fuera de toda ventana se toma como entrada
            Assert.Equal((2, 0), Marca(0, "10:05", hayPrevia: true, ultimaHora: "08:10"));
            // Cerca de la salida se toma como salida ya hecha
            Assert.Equal((8, 0), Marca(0, "17:30", hayPrevia: true, ultimaHora: "16:50"));
            // Sin hora previa no hay nada que reconstruir: es la primera marca
            Assert.Equal((1, 1), Marca(0, "09:00", hayPrevia: true));
        }
    }
}
