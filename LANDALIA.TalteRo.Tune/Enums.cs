/*
 * Enumerations for state kinds, message directions and the translation targets chosen with /t.
 */
namespace LANDALIA.TalteRo.Tune
{
    public enum StateKind
    {
        One,
        All
    };

    public enum MessageDirection
    {
        In,
        Out
    };

    public enum TranslationTarget
    {
        Spin,
        Wsat,
        Dot,
        RAMOB
    };

}
