/*
 * Registers the globescrap and globefurniture content bundles with the given Dusk mod when the
 * handler is constructed.
 */
using Dusk;

namespace GlobeScrap
{
    internal class GlobeContentHandler : ContentHandler<GlobeContentHandler>
    {
        public GlobeContentHandler(DuskMod mod)
            : base(mod)
        {
            RegisterContent("globescrap", out DefaultBundle globeScrap);
            RegisterContent("globefurniture", out DefaultBundle globeFurniture);
        }
    }
}
