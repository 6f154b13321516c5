/*
 * Collects contracts from one file, or from every .sg file under a directory, into a name-keyed
 * sorted list, using ContractParser. It then drops child contracts still waiting on an unprocessed
 * base contract and clears the Autonomous flag where a state's sequences start in both directions.
 * Finally it writes each remaining contract through the target's model writer and copies its
 * source file. A file that fails to parse in directory mode is logged and copied to an Errors
 * folder, and the remaining files still run.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using LANDALIA.TalteRo.Tune.ModelWriters;

namespace LANDALIA.TalteRo.Tune
{
    public class ContractTranslator
    {
        /// <summary>
        /// Either a directory searched recursively for .sg files or, when no such directory exists,
        /// the path of a single contract file.
        /// </summary>
        private string location;
        private DirectoryInfo outputDir;

        /// <summary>
        /// Creates the output directory up front when missing, so the Errors folder and the writers
        /// can rely on it.
        /// </summary>
        public ContractTranslator(TranslationTarget translationTarget, string location, string outputDir)
        {
            this.TranslationTarget = translationTarget;
            this.location = location;
            this.outputDir = new DirectoryInfo(outputDir);
            if( !this.outputDir.Exists )
            {
                this.outputDir.Create();
            }
            this.Contracts = new SortedList<String, Contract>();
        }

        internal TranslationTarget TranslationTarget
        {
            get;
            private set;
        }

        /// <summary>
        /// Keyed by contract name, so contracts are written in sorted name order, and a repeated
        /// name makes Add throw.
        /// </summary>
        internal SortedList<String, Contract> Contracts
        {
            get;
            private set;
        }




        public void Translate()
        {
            Console.WriteLine("Searching for Singularity contacts in '{0}'...".ApplyFormat(location));

            // Gather the contract files
            if( Directory.Exists(location) )
            {
                DirectoryInfo dir = new DirectoryInfo(location);
                FileInfo[] files = dir.GetFiles("*.sg", SearchOption.AllDirectories);

                foreach( FileInfo file in files )
                {
                    bool success = false;
                    Exception exception = null;
                    try
                    {
                        ContractParser parser = new ContractParser();
                        IList<Contract> contracts = parser.ParseFile(file);
                        for( int i = 0; i < contracts.Count; i++ )
                        {
                            // A repeated contract name throws here and is handled like any other
                            // parse failure for this file.
                            Contracts.Add(contracts[i].Name, contracts[i]);
                        }
                        success = true;
                    }
                    catch( InvalidMessageException ex )
                    {
                        exception = ex;
                        Program.Console.WriteError(ex.Message);
                    }
                    catch( SubroutineStateNotSupportedException ex )
                    {
                        exception = ex;
                        Program.Console.WriteError(ex.Message);
                    }
                    catch( Exception ex )
                    {
                        exception = ex;
                        // Unexpected exceptions are logged with their full ToString, stack trace
                        // included, while the two known parse errors above print only their
                        // message.
                        Program.Console.WriteError(ex.ToString());
                    }

                    // A failing file is copied into an Errors subfolder, replacing an earlier
                    // copy, next to a .errors file with the exception text; e.g. Foo.sg yields
                    // Errors/Foo.sg and Errors/Foo.errors.
                    if( !success )
                    {
                        DirectoryInfo errorsDir = new DirectoryInfo(Path.Combine(outputDir.FullName, "Errors"));
                        if( !errorsDir.Exists )
                        {
                            errorsDir.Create();
                        }
                        file.CopyTo(Path.Combine(errorsDir.FullName, file.Name), true);
                        if( null != exception )
                        {
                            FileInfo errorFile = new FileInfo(Path.Combine(errorsDir.FullName, Path.GetFileNameWithoutExtension(file.Name) + ".errors"));
                            using( StreamWriter writer = new StreamWriter(errorFile.Open(FileMode.Create, FileAccess.Write)) )
                            {
                                writer.WriteLine(exception.ToString());
                            }
                        }
                    }
                }
            }
            else
            {
                // Single-file mode has no catch, so any parse or duplicate-name exception leaves
                // Translate before anything is written.
                FileInfo file = new FileInfo(location);

                ContractParser parser = new ContractParser();
                IList<Contract> contracts = parser.ParseFile(file);
                for( int i = 0; i < contracts.Count; i++ )
                {
                    Contracts.Add(contracts[i].Name, contracts[i]);
                }
            }


            // ContractFinalizationQueue maps a base-contract name to children still waiting on it;
            // those children are reported and removed, and Remove does nothing for names never
            // added.
            if( 0 != ContractParser.ContractFinalizationQueue.Count )
            {
                Program.Console.WriteError("The following contracts were not processed, becuase their base contract did not get processed:");
                foreach( KeyValuePair<string, List<Contract>> pair in ContractParser.ContractFinalizationQueue )
                {
                    Program.Console.WriteError("  Base Contract: " + pair.Key);

                    foreach( Contract child in pair.Value )
                    {
                        Program.Console.WriteError("    Child Contract: " + child.Name);
                        Contracts.Remove(child.Name);
                    }
                }
            }

            // Runs after the queue cleanup, so dropped children are neither checked nor written.
            PerformAutonomousCheck();
            WriteTranslations();
        }
        

        /// <summary>
        /// Any state whose message sequences start in differing directions clears Autonomous, e.g.
        /// starts In, In, Out mismatch at j = 2; the static counter rises once per such state,
        /// since break leaves only the inner loop.
        /// </summary>
        private void PerformAutonomousCheck()
        {
            for (int i = 0; i < Contracts.Count; i++)
            {
                Contract contract = Contracts.Values[i];

                foreach (var s in contract.States.Values)
                {
                    var dir = MessageDirection.In;
                    for (int j = 0; j < s.MessageSequences.Count; j++)
                    {
                        if (j == 0)
                        {
                            dir = s.MessageSequences[j].StartingMessage.Direction;
                        }

                        if (dir != s.MessageSequences[j].StartingMessage.Direction)
                        {
                            Contract.StatesWithStartingMessagesInTwoDirections++;
                            contract.Autonomous = false;
                            break;
                        }
                    }
                }

            }
        }

        private void WriteTranslations()
        {
            for( int i = 0; i < Contracts.Count; i++ )
            {
                Contract contract = Contracts.Values[i];

                ModelWriter writer = ModelGeneratorFactory.Create(this.TranslationTarget, contract, outputDir);
                writer.Write();
                
                // Copy the original contract as well
                string contractFile = Path.Combine(outputDir.FullName, contract.ContractFile.Name);
                // Never overwrites: if Foo.sg already exists in the output directory it tries
                // Foo.sg__0, then Foo.sg__1, and so on.
                int counter = 0;
                while (File.Exists(contractFile))
                {
                    contractFile = Path.Combine(outputDir.FullName, contract.ContractFile.Name + "__" + counter);
                    counter++;
                }
                contract.ContractFile.CopyTo(contractFile, false );
            }
        }
        
    }
}
