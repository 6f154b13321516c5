/*
 * Command-line entry point that runs one of three modes. It translates Singularity contracts for
 * the chosen target and runs each contract's processing commands; or it runs Spin, the C compiler
 * and the generated verifier against a Promela model and records the parsed results; or it turns
 * an LTL formula into never claims for Tune and WSAT models. The static fields hold the parsed
 * options and the paths that Translate computes and the processing and batch-writing helpers then
 * read, so Translate must set them before those helpers run. External tools run as child processes
 * whose output is captured and echoed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using LANDALIA.TalteRo.CommandLine;
using LANDALIA.TalteRo.Win32Api;
using LANDALIA.TalteRo.SpinResultExtraction;

namespace LANDALIA.TalteRo.Tune
{
    class Program
    {
        /// <summary>
        /// Because this field is named Console, unqualified Console calls in this class go to the
        /// ConsoleManager instance, not to System.Console.
        /// </summary>
        public static ConsoleManager Console = new ConsoleManager();

        public static CommandLineOptions CommandLineOptions;

        public static TranslationTarget TranslationTarget;

        /// <summary>
        /// The target-specific output directory: the OutputLocation option joined with the target
        /// name. Set only by Translate.
        /// </summary>
        public static DirectoryInfo OutputLocation;


        /// <summary>
        /// Subdirectory of OutputLocation named after the target plus Output, where the
        /// per-contract .out and .err logs go.
        /// </summary>
        public static DirectoryInfo ProcessingResultLocation;

        public static string InputLocation;

        public static int ChannelSize;


        private static void Main(string[] args)
        {
            try
            {
                // Parse command line options
                CommandLineOptions = CommandLineParser.Parse<CommandLineOptions>(args);
                // Parse errors exit with code 1 and a help request exits with 0, before any mode
                // runs.
                if (CommandLineOptions.HasErrors || CommandLineOptions.Help)
                {
                    CommandLineOptions.WriteHelpToConsole();
                    Environment.ExitCode = CommandLineOptions.HasErrors ? 1 : 0;
                    return; // Exit
                }

                // Mode precedence: a formula wins over /check, and translation is the fallback
                // when neither is given.
                if (CommandLineOptions.Formula != null)
                {
                    GenerateFormula();
                }
                else if (!string.IsNullOrEmpty(CommandLineOptions.Check))
                {
                    Check();
                }
                else
                {
                    Translate();
                }

                Environment.ExitCode = 0;
            }
            catch (Exception ex)
            {
                // Any exception from the chosen mode is printed in full and becomes exit code 1.
                Console.WriteError(ex.ToString());
                Environment.ExitCode = 1;
            }
            finally
            {
                // In debug mode the console stays open until a line is entered; Environment.Exit
                // then ends the process with the exit code set above.
                if (CommandLineOptions.Debug)
                {
                    Console.ReadLine();
                }

                Environment.Exit(Environment.ExitCode);
            }
        }

        /// <summary>
        /// Runs the three-stage Spin pipeline: generate the verifier source from the model, compile
        /// it, then run the verifier and parse its output. A stage whose process exits nonzero
        /// returns early, so later stages never run on stale or missing input.
        /// </summary>
        private static void Check()
        {
            var writePerformanceData = (CommandLineOptions.OutputLocation != null);

            string modelFilePath = CommandLineOptions.Check;
            // The verifier is named after the model, so model.pml gives model.exe.
            string verifierFileName = Path.GetFileNameWithoutExtension(modelFilePath) + ".exe";

            // Clear out any pan* files in the current directory
            Directory.GetFiles(Environment.CurrentDirectory, "pan*")
                .ForEach(f => File.Delete(f));

            // Clear out any previous executables built for this model
            Directory.GetFiles(Environment.CurrentDirectory, verifierFileName)
                .ForEach(f => File.Delete(f));


            bool success = true;

            Process process;
            string stdout, stderr;

            // Run Spin against the generated Promela model
            string spinArguments = "-a \"{0}\"".ApplyFormat(modelFilePath);
            // spin -a writes the pan* sources into the current directory, which is why old pan*
            // files are deleted first.
            success = RunCheck("spin.exe", spinArguments, out process, out stdout, out stderr);
            if (!success)
            {
                return;
            }

            // Build the generated verifier
            MemoryStatusEx memStatus = new MemoryStatusEx()
            {
                Length = (uint)Marshal.SizeOf(typeof(MemoryStatusEx))
            };
            Kernel32.GlobalMemoryStatusEx(ref memStatus);

            // The memory limit is 80% of physical memory in decimal megabytes. For example,
            // 16,000,000,000 bytes gives 12,800,000,000, and dividing by 1,000,000 gives 12800.
            ulong memoryLimit = (ulong)(memStatus.TotalPhysical * 0.8) / (1000 * 1000);

            // {0} is the verifier file name and {1} the memory limit; cl.exe compiles pan.c from
            // the current directory.
            string cArguments = ("-DWIN64 -DHASH64 -DMEMLIM={1} -DNOFAIR -DXUSAFE /Fe{0} /nologo" +
                                " pan.c")
                                .ApplyFormat(verifierFileName, memoryLimit);

            success = RunCheck("cl.exe", cArguments, out process, out stdout, out stderr);
            if (!success)
            {
                return;
            }

            // Run the generated Verifier
            Stopwatch sw = new Stopwatch(); // Track how long it takes to run
            sw.Start();

            // The stopwatch covers only the verifier run, not Spin or the compiler, and its
            // milliseconds are stored as ProcessTime.
            success = RunCheck(verifierFileName, "-a -n", out process, out stdout, out stderr);

            sw.Stop();
            if (!success)
            {
                return;
            }

            SpinResultExtractor extractor = new SpinResultExtractor(Path.GetFileName(modelFilePath));

            // Empty lines are dropped before the verifier's stdout lines go to the extractor.
            string[] verificationResults = stdout.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            SpinResults results = extractor.ExtractResults(verificationResults);

            results.Results.Add("ProcessTime", sw.ElapsedMilliseconds.ToString());

            // Write performance data to file (if requested)
            if (writePerformanceData)
            {
                FileInfo performanceDataFile = new FileInfo(CommandLineOptions.OutputLocation);
                FileMode fileMode;
                bool writeHeader;
                // A new file gets the header row first, while an existing file only gets the new
                // row appended, so repeated checks build up one table.
                if (performanceDataFile.Exists)
                {
                    fileMode = FileMode.Append;
                    writeHeader = false;
                }
                else
                {
                    fileMode = FileMode.CreateNew;
                    writeHeader = true;
                }

                using (StreamWriter writer = new StreamWriter(performanceDataFile.Open(fileMode, FileAccess.Write, FileShare.Read)))
                {
                    if (writeHeader)
                    {
                        writer.WriteLine(results.GetHeader());
                    }
                    writer.WriteLine(results.ToString());
                }
            }

            // Display Results
            Console.WriteLine();
            Console.WriteLine(new string('=', 80));
            Console.WriteLine("Parsed Results");
            Console.WriteLine(new string('=', 80));
            Console.WriteLine(results.GetObjectDump());
        }

        /// <summary>
        /// Starts the tool with both streams redirected, reads all of stdout and then all of
        /// stderr, waits for exit, and echoes the command and its stdout. Returns true only when
        /// the exit code is 0; stderr is shown only on failure.
        /// </summary>
        private static bool RunCheck(string fileName, string arguments, out Process proc, out string stdout, out string stderr)
        {
            stdout = string.Empty;
            stderr = string.Empty;

            ProcessStartInfo psi = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };

            proc = new Process();
            proc.StartInfo = psi;

            // Run process
            proc.Start();

            // Gather output
            stdout = proc.StandardOutput.ReadToEnd();
            stderr = proc.StandardError.ReadToEnd();

            // Wait for exit
            proc.WaitForExit();

            // Output, if requested
            Console.WriteLine(new string('=', 80));
            Console.WriteLine(fileName + " " + arguments);
            Console.WriteLine(new string('=', 80));
            Console.WriteLine(stdout);

            // AbortCheck reports true on failure, so its result is negated.
            return !AbortCheck(proc, stderr);
        }

        /// <summary>
        /// Returns false for exit code 0; otherwise it prints the exit code and the captured stderr
        /// and returns true.
        /// </summary>
        private static bool AbortCheck(Process process, string stderr)
        {
            if (process.ExitCode == 0)
            {
                return false;
            }
            else
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine(new string('=', 50));
                Console.WriteLine(process.StartInfo.FileName + " Errors: (exit code=" + process.ExitCode + ")");
                Console.WriteLine(new string('=', 50));
                Console.WriteLine(stderr);
                Console.WriteLine();
                Console.WriteLine("Check aborted.");
                return true;
            }
        }

        /// <summary>
        /// Runs spin -f on the formula to get a never claim that uses Tune predicate names. It then
        /// rewrites those names into WSAT expressions and prints both versions.
        /// </summary>
        private static void GenerateFormula()
        {
            string expr = CommandLineOptions.Formula;
            ProcessStartInfo psi = new ProcessStartInfo("spin", "-f \"" + expr + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };

            Process process = new Process();
            process.StartInfo = psi;
            process.Start();

            string stdout = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            if (process.ExitCode == 0)
            {
                string tuneOutput = stdout;
                Regex tuneStateRegex = new Regex(@"pIN_STATE_(?<stateName>\w+)", RegexOptions.Singleline);
                Regex tuneMessageRegex = new Regex(@"pSENT_[IO]MSG_(?<msgName>\w+)", RegexOptions.Singleline);
                Regex tuneEventRegex = new Regex(@"pLASTMSG_(?<msgName>\w+)", RegexOptions.Singleline);

                // The rewrites apply in order: pIN_STATE_Ready becomes (state==Ready),
                // pSENT_IMSG_Ack or pSENT_OMSG_Ack becomes (msg==m_Ack), and pLASTMSG_Ack becomes
                // (msg==m_Ack).
                string wsatOutput = tuneStateRegex.Replace(stdout, @"(state==${stateName})");
                wsatOutput = tuneMessageRegex.Replace(wsatOutput, @"(msg==m_${msgName})");
                wsatOutput = tuneEventRegex.Replace(wsatOutput, @"(msg==m_${msgName})");


                Console.WriteLine("/* Tune Claim */");
                Console.WriteLine(tuneOutput);
                Console.WriteLine();
                Console.WriteLine("/* WSAT Claim */");
                Console.WriteLine(wsatOutput);

                if (CommandLineOptions.OutputLocation != null)
                {
                    // With /o set to run1, the files are run1-never.tune.pml and
                    // run1-never.wsat.pml, and FileMode.Create overwrites any existing ones.
                    FileInfo tuneOutputFile = new FileInfo("{0}-never.tune.pml".ApplyFormat(CommandLineOptions.OutputLocation));
                    FileInfo wsatOutputFile = new FileInfo("{0}-never.wsat.pml".ApplyFormat(CommandLineOptions.OutputLocation));
                    using (StreamWriter tuneWriter = new StreamWriter(tuneOutputFile.Open(FileMode.Create, FileAccess.Write)))
                    using (StreamWriter wsatWriter = new StreamWriter(wsatOutputFile.Open(FileMode.Create, FileAccess.Write)))
                    {
                        tuneWriter.WriteLine(tuneOutput);
                        wsatWriter.WriteLine(wsatOutput);
                    }
                }
            }
            else
            {
                // Only stdout is redirected here, so the failure text shown is whatever spin wrote
                // to stdout.
                Console.WriteError(stdout);
            }
        }

        /// <summary>
        /// Sets the static fields and makes sure the target directory is fresh. It then translates
        /// the contracts, writes a batch file, runs each contract's processing commands and prints
        /// totals.
        /// </summary>
        private static void Translate()
        {
            TranslationTarget = CommandLineOptions.TranslationTarget;
            InputLocation = CommandLineOptions.InputLocation;
            ChannelSize = CommandLineOptions.ChannelSize;

            // With /o out and target Spin, OutputLocation is out\Spin and ProcessingResultLocation
            // is out\Spin\SpinOutput.
            OutputLocation = new DirectoryInfo(Path.Combine(CommandLineOptions.OutputLocation, TranslationTarget.ToString()));
            ProcessingResultLocation = new DirectoryInfo(Path.Combine(OutputLocation.FullName, TranslationTarget.ToString() + "Output"));


            if (OutputLocation.Exists)
            {
                string answer = string.Empty;
                // Keeps asking until the answer is y or n. Answering n leaves the existing
                // directory in place and returns without translating, and any deletion failure
                // resets the answer so the question is asked again.
                while (!answer.EqualsAny("y", "n"))
                {
                    Console.Write(OutputLocation.FullName + " already exists. Ok to delete? ");
                    answer = Console.ReadLine();

                    if (answer == "n")
                    {
                        return;
                    }
                    else if (answer == "y")
                    {
                        try
                        {
                            OutputLocation.Delete(true);
                        }
                        catch (DirectoryNotFoundException)
                        {
                            // Sometimes this appears to work intermittently
                            if (OutputLocation.Exists)
                            {
                                // A DirectoryNotFoundException is ignored when the directory is
                                // gone anyway, and rethrown only if the directory still exists.
                                throw;
                            }
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // If directory is readonly, turn off readonly flag
                            try
                            {
                                // Turn of ReadOnly flags
                                OutputLocation.GetFiles("*", SearchOption.AllDirectories)
                                       .ForEach(f => { f.Attributes &= ~FileAttributes.ReadOnly; });

                                // Delete
                                OutputLocation.Delete(true);
                            }
                            catch (IOException ex)
                            {
                                // The read-only retry failed, so clearing the answer repeats the
                                // prompt.
                                Console.WriteLine(ex.Message);
                                answer = string.Empty;
                            }
                        }
                        catch (IOException ex)
                        {
                            Console.WriteLine(ex.Message);
                            answer = string.Empty;
                        }
                    }
                }
            }

            // Reached after deletion or when the directory did not exist; both directories exist
            // before translation writes into OutputLocation.
            OutputLocation.Create();
            ProcessingResultLocation.Create();


            // Translates Singularity Contracts into Promela models
            ContractTranslator translator = new ContractTranslator(TranslationTarget, InputLocation, OutputLocation.FullName);
            translator.Translate();

            // The batch file and the direct run iterate the same contracts dictionary, in its
            // value order.
            WriteProcessingBatchFile(translator);
            RunProcessingCommands(translator);

            PrintStatistics();
        }

        /// <summary>
        /// Totals come from static counters on Contract and State.
        /// </summary>
        private static void PrintStatistics()
        {
            Console.WriteLine("Total Contracts : {0}"
                .ApplyFormat(Contract.ContractCount));
            Console.WriteLine("Total States    : {0}"
                .ApplyFormat(State.TotalStates));

            Console.WriteLine("States with bi-directional starting sequences : {0}"
                .ApplyFormat(Contract.StatesWithStartingMessagesInTwoDirections));
        }

        /// <summary>
        /// For each contract, runs its processing commands in order with OutputLocation as the
        /// working directory. It stops that contract's list at the first failing or unstartable
        /// command, then writes the collected output and errors; the next contract still runs.
        /// </summary>
        private static void RunProcessingCommands(ContractTranslator translator)
        {
            foreach (var contract in translator.Contracts.Values)
            {
                Console.WriteLine(
                    "Processing " + contract.Name + "... (" +
                    contract.StateCount + " states, " +
                    contract.Transitions.Count + " transitions, " +
                    "autonomous=" + contract.Autonomous + ", " +
                    "hasBaseContract=" + !string.IsNullOrEmpty(contract.BaseContractName) + ", " +
                    "processingTime=" + contract.ProcessingTimer.ElapsedMilliseconds + ")");

                List<ProcessStartInfo> commands = contract.GetDirectProcessingCommands(TranslationTarget);

                StringBuilder stdout = new StringBuilder();
                StringBuilder stderr = new StringBuilder();

                foreach (ProcessStartInfo startInfo in commands)
                {
                    using Process process = new Process();

                    // Shell execution must be off for stream redirection, and the start info
                    // returned by the contract is changed in place.
                    startInfo.UseShellExecute = false;
                    startInfo.WorkingDirectory = OutputLocation.FullName;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardError = true;

                    process.StartInfo = startInfo;


                    string stdOut = string.Empty;
                    string stdErr = string.Empty;
                    bool success;
                    Stopwatch sw = new Stopwatch();
                    try
                    {
                        sw.Start();
                        process.Start();

                        // Read the redirected standard output of the process
                        stdOut = process.StandardOutput.ReadToEnd();
                        stdErr = process.StandardError.ReadToEnd();

                        // Wait for the process to exit
                        process.WaitForExit();
                        sw.Stop();

                        if (process.ExitCode == 0)
                        {
                            success = true;
                        }
                        else
                        {
                            // A nonzero exit appends the code to the error text, so the .err file
                            // records it even when the tool wrote nothing to stderr.
                            stdErr += Environment.NewLine + "Failed with exit code: " + process.ExitCode;
                            success = false;
                        }
                    }
                    catch (Win32Exception ex)
                    {
                        // Raised when the executable cannot be started, such as when it is not
                        // found.
                        success = false;
                        stdErr = "Win32Exception: " + ex.Message;
                    }

                    // Every command, failed or not, gets a header with its elapsed time in the
                    // .out log; only commands with error text appear in the .err log.
                    stdout.AppendLine(new string('=', 80));
                    stdout.AppendLine("Command: " + startInfo.FileName + " " + startInfo.Arguments);
                    stdout.AppendLine("  Elapsed time: " + sw.ElapsedMilliseconds + "ms");
                    stdout.AppendLine(new string('=', 80));
                    stdout.AppendLine(stdOut);

                    if (stdErr.Length > 0)
                    {
                        stderr.AppendLine(new string('=', 80));
                        stderr.AppendLine("Command: " + startInfo.FileName + " " + startInfo.Arguments);
                        stderr.AppendLine(new string('=', 80));
                        stderr.AppendLine(stdErr);
                    }

                    if (!success)
                    {
                        Console.WriteError("Failed executing processing command. See .err log for details.");
                        break;
                    }
                }

                // The .out file is always written, and the .err file only when some command
                // produced error text.
                WriteFile(ProcessingResultLocation.CombinePath(contract.Name + ".out"), stdout.ToString());

                if (stderr.Length > 0)
                {
                    WriteFile(ProcessingResultLocation.CombinePath(contract.Name + ".err"), stderr.ToString());
                }
            }
        }

        /// <summary>
        /// Creates or overwrites the file, allowing other readers while it is being written.
        /// </summary>
        private static void WriteFile(string path, string text)
        {
            FileInfo file = new FileInfo(path);
            using (FileStream stream = file.Open(FileMode.Create, FileAccess.Write, FileShare.Read))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.Write(text);
            }
        }

        /// <summary>
        /// Writes ProcessFiles.bat into OutputLocation. The script creates an output subfolder if
        /// it is missing, then echoes and runs each contract's batch command.
        /// </summary>
        private static void WriteProcessingBatchFile(ContractTranslator translator)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("echo off");
            sb.AppendLine("(if NOT EXIST output md output)");

            foreach (var contract in translator.Contracts.Values)
            {
                sb.AppendLine("echo Processing " + contract.Name + "...");
                sb.AppendLine(contract.GetBatchProcessingCommand(TranslationTarget));
            }

            FileInfo file = new FileInfo(Path.Combine(OutputLocation.FullName, "ProcessFiles.bat"));
            using (StreamWriter writer = new StreamWriter(file.Open(FileMode.Create, FileAccess.Write, FileShare.Read)))
            {
                writer.Write(sb.ToString());
            }
        }

        private static void InvalidArgs()
        {
            Console.WriteLine("Usage:" +
                              "\nglissando -<WSAT | PML> InputFileOrDirectory OutputDirectory");
            Environment.Exit(0);
        }
    }
}
