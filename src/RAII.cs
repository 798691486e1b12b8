/*
 * Runs the given action when disposed, so a using block can end with it.
 */
using System;

class RAII : IDisposable
{
    private Action func;
    public RAII(Action fp)
    {
        func = fp;
    }

    public void Dispose()
    {
        func();
    }
}
