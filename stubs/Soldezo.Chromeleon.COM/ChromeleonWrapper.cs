// Stand-in for the SOLDEZO-Chromeleon COM wrapper that RegSci embeds and installs; its source is not part of RegSci.
using System.Runtime.InteropServices;

namespace Soldezo.Chromeleon.COM
{
    [ComVisible(true)]
    [Guid("6F1D2A3B-4C5E-4F60-8A71-92B3C4D5E6F7")]
    public class ChromeleonWrapper
    {
    }
}
