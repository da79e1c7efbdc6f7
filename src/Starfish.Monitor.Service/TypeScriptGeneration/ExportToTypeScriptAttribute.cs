/*
 * Marks classes and enums; it carries no data and has no behavior.
 */
using System;

namespace Starfish.Monitor.Service.TypeScriptGeneration
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum)]
    public class ExportToTypeScriptAttribute : Attribute
    {
    }
}
