/*
 * Failed deserialization result: the requested type and the JsonException message.
 */
using System;

namespace Brivodex.AddIn.Core.Framework.Json;

public record JsonConversionFailed(Type TargetType, string Message);
