// Stand-in for the maker's NetDataLib library: the data of an event sent to the simulator's server.
namespace NetDataLib
{
    public class EventValue
    {
        public string eventId;
        public string[] values;
    }
}
