namespace BiomarkerDesktop.Data
{
    // Enum de estados del período
    public enum EstadoPeriodo { OK, OKOffline, BloquearSinSiguiente, BloquearSinInternetYPeriodoVencido, Error }
}
