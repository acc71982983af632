/*
 * Runs one action at a time on a new thread; Execute returns false while an earlier action is
 * running, and the flag clears once that action returns.
 */
using System;
using System.Threading;

namespace AsyncTools
{
    class AsyncManager
    {
        static bool executing = false;
        static bool IsBusy { get { return executing; } }

        public static bool Execute(Action r)
        {
            if (executing) return false;

            executing = true;
            new Thread(() =>
            {
                r.Invoke();
                executing = false;
            }).Start();

            return true;
        }
    }
}
