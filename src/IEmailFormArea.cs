using System;

namespace QuadaTor
{
    /// <summary>
    /// A compose pane as the harness processor sees it.
    /// </summary>
    public interface IEmailFormArea
    {
        object InspectorObj { get; }
        bool DoProcess { get; }
        bool StartProcessing();
    }
}
