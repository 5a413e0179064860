/*
 * Process-wide settings in static fields that any code can read or overwrite; maxParallel is the
 * processor count minus two, so 0 on two cores.
 */
using System;
using System.Data;

namespace PribeVio
{
    public static class GlobalValues
    {
        public static string MachineType = "Illumina";
        public static int primerDiffThreshold = 2;
        public static bool doublebarcoded = false;
        public static string outputFormat;
        public static int maxParallel = Environment.ProcessorCount - 2;
        public static int Progress;
        public static DataTable dtMetadata;

    }
}
