using System;
using System.Diagnostics;
using System.IO;

namespace LANDALIA.TalteRo.Tests
{
    /// <summary>
    /// Runs a built program of this solution as a child process in a temporary folder of its own,
    /// as its user does from a terminal.
    /// </summary>
    public sealed class ProgramRunner
    {
        public ProgramRunner()
        {
            Folder = Directory.CreateTempSubdirectory( "tune-tests-" ).FullName;
        }

        public string Folder { get; private set; }

        public int ExitCode { get; private set; }

        public string Output { get; private set; }

        public string Error { get; private set; }

        /// <summary>
        /// Copies files of the test data, named by their path in data/, into a folder below the
        /// runner's folder.
        /// </summary>
        public ProgramRunner CopyData(string folder, params string[] names)
        {
            Directory.CreateDirectory( Path.Combine( Folder, folder ) );
            foreach (var name in names)
            {
                File.Copy( DataPath( name ), Path.Combine( Folder, folder, Path.GetFileName( name ) ) );
            }
            return this;
        }

        private static string DataPath(string name)
        {
            return Path.Combine( AppContext.BaseDirectory, "data", name );
        }

        public string Read(string relativePath)
        {
            return File.ReadAllText( Path.Combine( Folder, relativePath ) );
        }

        public bool Exists(string relativePath)
        {
            return File.Exists( Path.Combine( Folder, relativePath ) );
        }

        public ProgramRunner Run(string assembly, string input, params string[] args)
        {
            var psi = new ProcessStartInfo( "dotnet" )
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            psi.ArgumentList.Add( Path.Combine( AppContext.BaseDirectory, assembly ) );
            foreach (var arg in args)
            {
                psi.ArgumentList.Add( arg );
            }
            // The help is laid out to the terminal's width, which a terminal type tells.
            psi.Environment[ "TERM" ] = "dumb";

            using (var process = Process.Start( psi ))
            {
                process.StandardInput.Write( input ?? string.Empty );
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                Output = process.StandardOutput.ReadToEnd();
                Error = error.Result;
                process.WaitForExit();
                ExitCode = process.ExitCode;
            }
            return this;
        }

        public ProgramRunner Tune(params string[] args)
        {
            return Run( "Tune.dll", null, args );
        }
    }
}
