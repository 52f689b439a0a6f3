/*
 * Checks that MachineOperations picks its folders from the process environment according to
 * GlobalProperties.MachineType. WinX32 uses ProgramFiles and System32 under windir, while WinX64
 * uses ProgramFiles(x86) and SysWOW64.
 */
using QuasaRo.Enums;
using QuasaRo.Global;
using QuasaRo.Operations;
using System;
using System.IO;
using Xunit;

namespace QuasaRo.Tests
{
    public class MachineTests
    {
        [Fact]
        public void ProgramAndSystemFoldersFollowTheMachineType()
        {
            // Short fake roots make the expected paths easy to build with Path.Combine; these
            // variables stay set for the rest of the test process.
            Environment.SetEnvironmentVariable("ProgramFiles", "/pf");
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", "/pf86");
            Environment.SetEnvironmentVariable("windir", "/win");

            GlobalProperties.MachineType = MachineTypeEnum.WinX32;
            Assert.Equal(Path.Combine("/pf", "Common Files"), MachineOperations.GetCommonFilesPath());
            Assert.Equal(Path.Combine("/win", "System32"), MachineOperations.GetSysFolder());

            GlobalProperties.MachineType = MachineTypeEnum.WinX64;
            Assert.Equal("/pf86", MachineOperations.GetPgmFiles());
            Assert.Equal(Path.Combine("/win", "SysWOW64"), MachineOperations.GetSysFolder());
        }
    }
}
