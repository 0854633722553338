/*
 * Holds the get-only data for one processor choice: implementation name, architecture and the
 * compiler names offered for it.
 */
using System.Collections.Generic;

namespace Buildsystem_CMake
{
    public class ProcessType
    {
        public ProcessType(string impl, string arch, List<string> buildCompilers)
        {
            BuildImpl = impl;
            BuildArch = arch;
            BuildCompilers = buildCompilers;
        }

        public string BuildArch { get; }
        public string BuildImpl { get; }
        public List<string> BuildCompilers { get; }

        public override string ToString()
        {
            // Example: STM32F091 with CORTEX_M0 shows as "STM32F091 (CORTEX_M0)".
            return BuildImpl + " (" +BuildArch + ")";
        }
    }
}
