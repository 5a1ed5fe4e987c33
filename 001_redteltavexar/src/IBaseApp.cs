using red.teltavex.ar.Models;

namespace red.teltavex.ar
{
    /// <summary>
    /// What the shared code asks of the platform head: to open the AR view.
    /// </summary>
    public interface IBaseApp
    {
        void Show(EnumPageType enumPageType, string sceneUrl);
    }
}
