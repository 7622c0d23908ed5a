using System;
using System.Threading;
using System.Threading.Tasks;

namespace BiomarkerDesktop.Data
{
    /// <summary>
    /// Clase para sincronizar periódicamente las marcas, huellas y rostros locales
    /// </summary>
    public class EnvioAutomatico : IDisposable
    {
        private Timer _timer;
        private readonly TimeSpan _interval;
        private bool _running;
        private int _isExecuting; // 0/1 via Interlocked
        private TimeSpan _initialDelayFallback; // used if we don't have database value
        private readonly object _lock = new object();
        private bool _startEnabledFromConfig = true; // configurable start flag (true = enabled)

        public EnvioAutomatico(TimeSpan? interval = null, TimeSpan? initialDelay = null)
        {
            // default: 1 hora, initial delay: 60 seconds
            _interval = interval ?? TimeSpan.FromSeconds(3600);
            // Without arguments the job first runs after 60 seconds and then every 3600 seconds
            // (one hour).
            _initialDelayFallback = initialDelay ?? TimeSpan.FromSeconds(60);

            // Try read optional _app.config_ values and override (so changes take effect on restart)
            try
            {
                var intervalSetting = System.Configuration.ConfigurationManager.AppSettings["EnvioIntervalSeconds"];
                var delaySetting = System.Configuration.ConfigurationManager.AppSettings["EnvioInitialDelaySeconds"];
                var enabledSetting = System.Configuration.ConfigurationManager.AppSettings["EnvioEnabled"];

                if (!string.IsNullOrWhiteSpace(intervalSetting) && int.TryParse(intervalSetting, out int intervalSec))
                {
                    // Values from app.config override the constructor arguments and take effect
                    // only when the object is created. The interval is at least 1 second and the
                    // delay at least 0, e.g. "0" gives a 1 s interval.
                    _interval = TimeSpan.FromSeconds(Math.Max(1, intervalSec));
                }

                if (!string.IsNullOrWhiteSpace(delaySetting) && int.TryParse(delaySetting, out int delaySec))
                {
                    _initialDelayFallback = TimeSpan.FromSeconds(Math.Max(0, delaySec));
                }

                if (!string.IsNullOrWhiteSpace(enabledSetting) && int.TryParse(enabledSetting, out int enabled))
                {
                    // Any integer other than 0 enables the job; text that is not a number keeps
                    // the default of enabled.
                    _startEnabledFromConfig = enabled != 0;
                }
            }
            catch
            {
                // ignore errors reading app.config
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_running) return;
                _running = true;

                // Create timer: first tick after initial delay, subsequent ticks every interval.
                // We pass null state and use a callback that invokes our async tick.

                // If the config explicitly disables automatic job, don't start the timer.
                try
                {
                    if (!_startEnabledFromConfig)
                    {
                        // The running flag is reset, so a later Start call checks the setting
                        // again instead of returning early.
                        _running = false;
                        return;
                    }
                }
                catch
                {
                }

                // The async lambda becomes async void: exceptions that escape TickAsync are not
                // caught by the timer.
                _timer = new Timer(async _ => await TickAsync(), null, _initialDelayFallback, _interval);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _running = false;
                // The timer is stopped before it is disposed; a callback already running can still
                // finish.
                try { _timer?.Change(Timeout.Infinite, Timeout.Infinite); } catch { }
                try { _timer?.Dispose(); } catch { }
                _timer = null;
            }
        }

        private async Task TickAsync()
        {
            // Ticks can still fire after Stop has run; this check makes them do nothing.
            if (!_running) return;

            // Evitar reentradas
            if (Interlocked.CompareExchange(ref _isExecuting, 1, 0) == 1)
                return;

            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // The three steps run in order and share one try block, so an error in one
                        // step skips the steps after it for this tick.
                        var sync = new SincronizacionBD();
                        sync.SincronizarMarcasLocales();
                        sync.SincronizarHuellasDesdeSQLite();
                        sync.SincronizarRostrosDesdeSQLite();
                    }
                    catch (Exception ex)
                    {
                        // Registro de error en archivo para diagnóstico
                        try
                        {
                            var logPath = System.IO.Path.Combine(@"C:\DORROLOR\BD_Biomarker", "EnvioAutomaticoErrors.log");
                            System.IO.File.AppendAllText(logPath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] EnvioAutomatico error: {ex}\n\n");
                        }
                        catch { }

                        System.Console.WriteLine("EnvioAutomatico error: " + ex.Message);
                    }
                });
            }
            finally
            {
                // Released in finally, so a failed tick never blocks the ticks that follow.
                Interlocked.Exchange(ref _isExecuting, 0);
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
