/*
 * Fixed version strings; Version repeats EngineMajor, EngineMinor, Build and Revision joined by
 * dots.
 */
using System;

namespace Jalvador.SharedCode
{
    internal static class VersionInfo
    {
        public const string EngineMajor = "1";
        public const string EngineMinor = "23";
        public const string Build = "0";
        public const string Revision = "560";
        public const string Version = "1.23.0.560";
    }
}
