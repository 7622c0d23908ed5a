/*
 * Decides the next attendance punch code and whether it is within its allowed time (tipo 0) or
 * outside it (tipo 1), from today's last code, the current time and the day's schedule. Per the
 * case comments, 1 is entry, 2 and 3 start and end break 1, 4 and 5 start and end lunch, 6 starts
 * break 2, 7 follows it, and 8 is exit. A last code of 0 with a punch today is first inferred from
 * that punch's time. The switch then proposes the next stage, skipping ahead when a later stage
 * has already begun, while codes 3 and 5 recurse with finished stages switched off.
 */
using System;

namespace BiomarkerDesktop.Logica
{
    public class CalculoMarca
    {
        /// <summary>
        /// Tolerance widens every break window on both sides and moves the exit threshold earlier
        /// by the same amount.
        /// </summary>
        private static readonly TimeSpan TOL = TimeSpan.FromMinutes(15);
        

        public (int codigoMarca, int tipo) DeterminarCodigoMarca(int ultimoCodigoNoNull, bool hayMarcaPreviaHoy, TimeSpan? ultimaHoraMarcadaHoy, TimeSpan horaActual, TimeSpan horaEntrada, TimeSpan horaSalida,
            bool tieneIntermedio1, TimeSpan inicioInt1, TimeSpan finInt1,
            bool tieneAlmuerzo, TimeSpan inicioAlmuerzo, TimeSpan finAlmuerzo,
            bool tieneIntermedio2, TimeSpan inicioInt2, TimeSpan finInt2)
        {


            // A value of 0 means no known code. Values 7, 8 or anything outside 1 to 6 fall to the
            // default case and become exit.
            int codigoMarca = ultimoCodigoNoNull;
            int tipo = 1;

            // Salida "ideal" con colchón para no bloquear antes de tiempo
            TimeSpan salidaPermiso = horaSalida.Subtract(TOL);
            // Exit punctuality is judged against the exact exit time, while salidaPermiso only
            // decides whether exit is the next code. Example: with exit at 17:00, permission
            // starts at 16:45, so a punch at 16:50 gives (8, 1) and one at 17:00 gives (8, 0).
            var salidaEfectiva = horaSalida;

            // Inference needs a zero code, a punch today and its time. If any is missing, the code
            // stays 0 and the day starts with an entry.
            if (codigoMarca == 0 && hayMarcaPreviaHoy && ultimaHoraMarcadaHoy.HasValue)
                codigoMarca = InferirUltimoCodigoEfectivo(ultimaHoraMarcadaHoy.Value, horaEntrada, horaSalida, tieneIntermedio1, inicioInt1, finInt1, tieneAlmuerzo, inicioAlmuerzo, finAlmuerzo, tieneIntermedio2, inicioInt2, finInt2);

            // Primera marca del día
            if (codigoMarca == 0)
            {
                codigoMarca = 1;
                // Only a time strictly after horaEntrada is late. Example: with entry at 08:00, a
                // punch at 08:00 gives (1, 0) and one at 08:01 gives (1, 1).
                tipo = (horaActual > horaEntrada) ? 1 : 0;

                return (codigoMarca, tipo);
            }

            // Casos normales
            switch (codigoMarca)
            {
                case 1: // última Entrada hoy
                    {
                        // Checked before any break, so a punch near the end of the day goes
                        // straight to exit whatever breaks are configured.
                        if (horaActual >= salidaPermiso)
                        {
                            codigoMarca = 8;
                            tipo = (horaActual < salidaEfectiva) ? 1 : 0;
                        }
                        else if (tieneIntermedio1)
                        {
                            codigoMarca = 2;
                            tipo = EnVentana(horaActual, inicioInt1, finInt1) ? 0 : 1;

                            //si esta fuera de tiempo modificar
                            if (tieneAlmuerzo && horaActual >= inicioAlmuerzo)
                            {
                                codigoMarca = 4;
                                tipo = EnVentana(horaActual, inicioAlmuerzo, finAlmuerzo) ? 0 : 1;
                            }
                            if (tieneIntermedio2 && horaActual >= inicioInt2)
                            {
                                codigoMarca = 6;
                                tipo = EnVentana(horaActual, inicioInt2, finInt2) ? 0 : 1;
                            }

                            if (horaActual >= salidaPermiso)
                            {
                                codigoMarca = 8;
                                tipo = (horaActual < salidaEfectiva) ? 1 : 0;
                            }
                        }
                        else if (tieneAlmuerzo)
                        {
                            codigoMarca = 4;
                            tipo = EnVentana(horaActual, inicioAlmuerzo, finAlmuerzo) ? 0 : 1;

                            //si esta fuera de tiempo modificar
                            if (tieneIntermedio2 && horaActual >= inicioInt2)
                            {
                                codigoMarca = 6;
                                tipo = EnVentana(horaActual, inicioInt2, finInt2) ? 0 : 1;
                            }

                            if (horaActual >= salidaPermiso)
                            {
                                codigoMarca = 8;
                                tipo = (horaActual < salidaEfectiva) ? 1 : 0;
                            }
                        }
                        else if (tieneIntermedio2)
                        {
                            codigoMarca = 6;
                            tipo = EnVentana(horaActual, inicioInt2, finInt2) ? 0 : 1;

                            if (horaActual >= salidaPermiso)
                            {
                                codigoMarca = 8;
                                tipo = (horaActual < salidaEfectiva) ? 1 : 0;
                            }
                        }
                        else
                        {
                            codigoMarca = 8;
                            tipo = (horaActual < salidaEfectiva) ? 1 : 0;
                        }
                        break;
                    }
                case 2: // última Intermedio 1
                    {
                        codigoMarca = 3;
                        // The end of break 1 is checked against the same widened window as its
                        // start. Example: with a break from 10:00 to 10:15, the window closes at
                        // 10:30, so returning at 10:40 gives (3, 1).
                        tipo = EnVentana(horaActual, inicioInt1, finInt1) ? 0 : 1;

                        //si esta fuera de tiempo modificar
                        if (tieneAlmuerzo && horaActual >= inicioAlmuerzo)
                        {
                            codigoMarca = 4;
                            tipo = EnVentana(horaActual, inicioAlmuerzo, finAlmuerzo) ? 0 : 1;
                        }
                        if (tieneIntermedio2 && horaActual >= inicioInt2)
                        {
                            codigoMarca = 6;
                            tipo = EnVentana(horaActual, inicioInt2, finInt2) ? 0 : 1;
                        }
                        if (horaActual >= salidaPermiso)
                        {
                            codigoMarca = 8;
                            tipo = (horaActual < salidaEfectiva) ? 1 : 0;
                        }
                        break;
                    }
                case 3: // última Fin Intermedio 1: sigue como después de la entrada, ya sin el intermedio 1
                    // Reusing the after-entry logic with break 1 off makes the next stage lunch,
                    // break 2 or exit. Passing 1 also keeps the inference step from running again.
                    return DeterminarCodigoMarca(1, hayMarcaPreviaHoy, ultimaHoraMarcadaHoy, horaActual, horaEntrada, horaSalida,
                        false, inicioInt1, finInt1, tieneAlmuerzo, inicioAlmuerzo, finAlmuerzo, tieneIntermedio2, inicioInt2, finInt2);
                case 5: // última Fin Almuerzo: sólo queda el intermedio 2 y la salida
                    // Lunch is switched off as well as break 1, so case 1 can only propose break 2
                    // or exit and never a stage already taken.
                    return DeterminarCodigoMarca(1, hayMarcaPreviaHoy, ultimaHoraMarcadaHoy, horaActual, horaEntrada, horaSalida,
                        false, inicioInt1, finInt1, false, inicioAlmuerzo, finAlmuerzo, tieneIntermedio2, inicioInt2, finInt2);
                case 4: // última Almuerzo
                    {
                        codigoMarca = 5;
                        tipo = EnVentana(horaActual, inicioAlmuerzo, finAlmuerzo) ? 0 : 1;

                        //si esta fuera de tiempo modificar
                        if (tieneIntermedio2 && horaActual >= inicioInt2)
                        {
                            codigoMarca = 6;
                            tipo = EnVentana(horaActual, inicioInt2, finInt2) ? 0 : 1;
                        }
                        if (horaActual >= salidaPermiso)
                        {
                            codigoMarca = 8;
                            tipo = (horaActual < salidaEfectiva) ? 1 : 0;
                        }
                        break;
                    }
                case 6: // última Intermedio 2
                    {
                        // The end of break 2 uses the same widened window as its start, unless the
                        // exit threshold has been reached.
                        codigoMarca = 7;
                        tipo = EnVentana(horaActual, inicioInt2, finInt2) ? 0 : 1;

                        //si esta fuera de tiempo modificar
                        if (horaActual >= salidaPermiso)
                        {
                            codigoMarca = 8;
                            tipo = (horaActual < salidaEfectiva) ? 1 : 0;
                        }
                        break;
                    }
                // Any other last code (7, 8) leads to exit. After an exit, another punch is again
                // treated as exit.
                default:
                    {
                        // Example: with exit at 17:00 and a last code of 8, a punch at 17:10 gives
                        // (8, 0) and one at 16:30 gives (8, 1).
                        codigoMarca = 8;
                        tipo = (horaActual < salidaEfectiva) ? 1 : 0;
                        break;
                    }
                    
            }

            return (codigoMarca, tipo);
        }

        /// <summary>
        /// Both ends are inclusive after widening by TOL. Example: a window from 13:00 to 14:00
        /// accepts 12:45 through 14:15.
        /// </summary>
        static bool EnVentana(TimeSpan hora, TimeSpan inicio, TimeSpan fin)
        {
            var iniTol = inicio.Subtract(TOL);
            var finTol = fin.Add(TOL);
            return hora >= iniTol && hora <= finTol;
        }

        /// <summary>
        /// Checks run from the latest stage to the earliest, so a time inside overlapping widened
        /// windows maps to the later stage. Only start codes (8, 6, 4, 2) or 1 are returned, never
        /// an end code.
        /// </summary>
        static int InferirUltimoCodigoEfectivo(TimeSpan ultimaHora, TimeSpan horaEntrada, TimeSpan horaSalida, bool tieneIntermedio1, TimeSpan inicioInt1, TimeSpan finInt1, bool tieneAlmuerzo, TimeSpan inicioAlmuerzo, TimeSpan finAlmuerzo, bool tieneIntermedio2, TimeSpan inicioInt2, TimeSpan finInt2)
        {
            // Si está en/próxima a la salida (con tol), la última efectiva fue 8.
            var salidaEfectiva = horaSalida.Subtract(TOL);
            
            // Uses the same early threshold as salidaPermiso. Example: with exit at 17:00, a last
            // punch at 16:50 is taken as code 8, so the next punch is exit again.
            if (ultimaHora >= salidaEfectiva) return 8;

            // Int 2?
            if (tieneIntermedio2 && EnVentana(ultimaHora, inicioInt2, finInt2)) return 6;

            // Almuerzo?
            if (tieneAlmuerzo && EnVentana(ultimaHora, inicioAlmuerzo, finAlmuerzo)) return 4;

            // Int 1?
            if (tieneIntermedio1 && EnVentana(ultimaHora, inicioInt1, finInt1)) return 2;

            // Fallback: inicio del día
            return 1;
        }

    }
}
