using System;

/// <summary>
/// Positional record; nullable date and quantity allow a record with neither set.
/// </summary>
internal record AttendanceRecord(bool IsActive, DateOnly? EffectiveDate, int? Quantity, string Label);
