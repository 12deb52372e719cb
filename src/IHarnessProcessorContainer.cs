/*
 * Exposes a HarnessProcessor; AddinModule implements it by returning its own.
 */
using System;

namespace QuadaTor
{
    public interface IHarnessProcessorContainer
    {
        HarnessProcessor HarnessProcessor { get; }
    }
}
