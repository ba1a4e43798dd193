// Stand-in for the maker's ZalrevelUtil library: reports the client's warnings on standard error.
using System;

namespace ZalrevelUtil
{
    public class ClientWarningManager
    {
        private static readonly ClientWarningManager instance = new ClientWarningManager();

        public static ClientWarningManager get()
        {
            return instance;
        }

        public void reportException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }
}
