/*
 * Receives each JsonException that JsonConverter catches, before the converter returns the failure
 * value.
 */
using System;

namespace Brivodex.AddIn.Core.Framework.ErrorTracking;

public interface IErrorTracker {
    void TrackException(Exception exception);
}
