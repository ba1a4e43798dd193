/*
 * General-purpose callback delegates taking zero to three arguments. Their parameters are
 * contravariant, so a listener written for a base type also fits derived argument types.
 */
#region


#endregion

namespace SimulatorService.Events
{
    public delegate void EventListener();

    public delegate void EventListener<in T>(T arg);

    public delegate void EventListener<in TA, in TB>(TA a, TB b);

    public delegate void EventListener<in TA, in TB, in TC>(TA a, TB b, TC c);
}
