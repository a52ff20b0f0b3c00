/*
 * Exposes the generated Android resource constants under the Pelnetix.Resource name.
 */
using _Microsoft.Android.Resource.Designer;
using System.Runtime.CompilerServices;

namespace Pelnetix
{
    public class Resource : ResourceConstant
    {

    }
}
