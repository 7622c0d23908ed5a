// Stand-in for the Windows Media Player COM library (WMPLib). It only declares the members that
// src/Forms/FormRespuesta.cs uses, so the program builds here; the player itself is a device and
// is not rebuilt. No COM server stands behind it, and FormRespuesta already tolerates that.
namespace WMPLib
{
    public interface WindowsMediaPlayer
    {
        string URL { get; set; }
        IWMPSettings settings { get; }
        IWMPControls controls { get; }
        void close();
    }

    public interface IWMPSettings
    {
        int volume { get; set; }
    }

    public interface IWMPControls
    {
        void play();
        void stop();
    }
}
