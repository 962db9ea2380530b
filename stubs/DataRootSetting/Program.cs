/*
 * Stand-in for the data-acquisition program that the migration tool belongs to: that program
 * names its data folder in HKCU\SOFTWARE\CV Dyn\DataRoot, value path, and this one stores the
 * folder given as its argument there (under Mono the registry lives under ~/.mono/registry).
 */
using System;
using Microsoft.Win32;

namespace DataRootSetting
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: DataRootSetting.exe <data folder>");
                return 1;
            }
            Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\CV Dyn\DataRoot", "path", args[0]);
            return 0;
        }
    }
}
