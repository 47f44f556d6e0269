/*
 * Reports whether "-dev" appears among the process arguments, checked anew on each read.
 */
using System;
using System.Linq;

namespace Valmebex.SydeRex.Application
{
  public class CommandLine
  {
    public static bool IsDeveloperMode => Environment.GetCommandLineArgs().Contains("-dev");
  }
}
