/*
 * Central source of the current UTC time for time-based formatting.
 */
using System;

namespace Starfish.Common.Infrastructure
{
    public static class Clock
    {
        public static DateTime UtcNow => DateTime.UtcNow;
    }
}
