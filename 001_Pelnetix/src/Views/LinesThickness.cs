/*
 * Enumerates four line thickness levels with explicit values from one to four.
 */
namespace Pelnetix.Views
{
    public enum LinesThickness
    {
        Thin = 1,
        Medium = 2,
        Thick = 3,
        VeryThick = 4,
    }
}
