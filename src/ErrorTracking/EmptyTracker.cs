/*
 * Error tracker whose TrackException does nothing, so reported exceptions are dropped.
 */
using System;

namespace Brivodex.AddIn.Core.Framework.ErrorTracking;

public class EmptyTracker : IErrorTracker {
    public void TrackException(Exception exception) { }
}
