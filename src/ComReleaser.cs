/*
 * Wraps a COM object so that disposing it, such as at the end of a using block, calls
 * Marshal.ReleaseComObject; null is ignored.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadaTor
{
public struct ComReleaser : IDisposable
{
    private object _value;

    public ComReleaser(object value)
    {
        _value = value;
    }

    #region IDisposable Members

    public void Dispose()
    {
        if (_value != null)
            Marshal.ReleaseComObject(_value);
    }

    #endregion
}
}
