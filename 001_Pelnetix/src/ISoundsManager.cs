/*
 * Contract for playing a sound chosen by its name.
 */
namespace Pelnetix
{
    public interface ISoundsManager
    {
        void PlaySound(string soundName);
    }
}
