/*
 * Holds one contract declared in a file from a given starting line: its in and out messages, its
 * states and transitions, the files written for it and a stopwatch. The constructor registers a
 * unique name in a static set shared by all contracts and bumps the static contract count. Each
 * State built with the contract adds to its StateCount. Final states are found by scanning the
 * explicit states and their implicit states for ones with no message sequences. The
 * processing-command methods build external tool pipelines, either as one shell line or as
 * separate process starts that must run in list order, since each step reads what the one before
 * it wrote.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;

namespace LANDALIA.TalteRo.Tune
{
    public class Contract
    {
        /// <summary>
        /// Holds every name the constructor has handed out across all contracts, which is how two
        /// contracts with the same declared name end up distinct; nothing here ever removes a name
        /// from it.
        /// </summary>
        public static HashSet<string> ContractNames = new HashSet<string>();

        public static int ContractCount;

        public static int StatesWithStartingMessagesInTwoDirections;

        public Contract(string name, string baseContractName, int startingLineNumber, FileInfo file)
        {
            Precondition.NotNullOrEmpty(name, "name");
            Precondition.NotNull(baseContractName, "baseContractName");
            Precondition.NotNull(file, "file");

            // A duplicate name gets a numbered suffix starting at zero: if "Pay" and "Pay__0" are
            // already taken, a third "Pay" tries "Pay__0" and is named "Pay__1". The suffix is
            // always added to the original name, so suffixes never stack.
            int suffix = 0;
            string baseName = name;
            while (ContractNames.Contains(name))
            {
                name = baseName + "__" + suffix++;
            }

            Name = name;
            ContractNames.Add(Name);

            BaseContractName = baseContractName;
            StartingLineNumber = startingLineNumber;
            ContractFile = file;

            InMessages = new SortedList<string, Message>();
            OutMessages = new SortedList<string, Message>();
            States = new SortedList<string, State>();
            Transitions = new List<Transition>();
            WrittenFiles = new List<string>();

            // Starts at 4 rather than zero; every State constructed with this contract then adds
            // one, including the clones made from a base contract.
            StateCount = 4;

            ContractCount++;

            ProcessingTimer = new Stopwatch();
            Autonomous = true;
        }

        public string Name { get; private set; }

        public string BaseContractName { get; private set; }

        public int StartingLineNumber { get; private set; }

        public SortedList<string, Message> InMessages { get; private set; }

        public SortedList<string, Message> OutMessages { get; private set; }

        public SortedList<string, State> States { get; private set; }

        public State InitialState { get; set; }

        public int StateCount { get; set; }

        public List<string> WrittenFiles { get; private set; }

        public List<Transition> Transitions { get; private set; }

        public bool IsComplete { get; set; }

        public FileInfo ContractFile { get; private set; }

        /// <summary>
        /// True whenever GetFinalStates finds anything, and that includes implicit states, not only
        /// the states held directly in States.
        /// </summary>
        public bool HasExplicitFinalState
        {
            get
            {
                return GetFinalStates().Count > 0;
            }
        }

        public bool Autonomous { get; set; }

        public Stopwatch ProcessingTimer { get; private set; }

        /// <summary>
        /// A final state is one with no message sequences. Explicit states come first in key order,
        /// then each state's implicit end states are added; Union drops repeats, which for State
        /// means the same object, since State does not override equality.
        /// </summary>
        public List<State> GetFinalStates()
        {
            var finalStates = States.Values.Where(s => s.IsContractEndState);
            foreach (State s in States.Values)
            {
                finalStates = finalStates.Union(s.ImplicitStates.Where(t => t.IsContractEndState));
            }
            return finalStates.ToList();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Visits the states in the SortedList's key order, and each state processes its own
        /// message sequences in list order.
        /// </summary>
        public void ProcessMessageSequences()
        {
            for (int i = 0; i < States.Count; i++)
            {
                States.Values[i].ProcessMessageSequences();
            }
        }

        /// <summary>
        /// Paths that no longer exist are skipped, so a second call deletes nothing more; the list
        /// itself is not cleared.
        /// </summary>
        public void DeleteWrittenFiles()
        {
            foreach (var path in WrittenFiles)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Builds a single cmd.exe line whose steps are joined with "&amp;", so each step runs even
        /// if the one before it failed; the {0} placeholders take the contract name. Targets other
        /// than Spin and Wsat get an empty string.
        /// </summary>
        internal string GetBatchProcessingCommand(TranslationTarget translationTarget)
        {
            string cmd = string.Empty;

            switch (translationTarget)
            {
                case TranslationTarget.Spin:
                    // spin writes pan.c from the model, cl compiles it into the contract's .exe
                    // and that executable is run. The first ">" truncates the .out log, and every
                    // later step appends to .out and .err. Deleting pan.c first means a failed
                    // spin run leaves no older pan.c for cl to compile.
                    cmd = "del pan.c & spin -a {0}.tune.pml > .\\output\\{0}.out 2>>.\\output\\{0}.err & cl -DWIN64 -DHASH64 /nologo /Fe{0}.exe pan.c >> .\\output\\{0}.out 2>>.\\output\\{0}.err & {0}.exe -a >> .\\output\\{0}.out 2>>.\\output\\{0}.err".ApplyFormat(Name);
                    break;

                case TranslationTarget.Wsat:
                    cmd = @"wsat -a -o .\output\{0}.wsat.pml -FSA {0}.spec  > .\output\{0}.out 2>>.\output\{0}.err".ApplyFormat(Name);
                    break;
            }

            return cmd;
        }

        /// <summary>
        /// Returns the same pipelines as separate ProcessStartInfo entries that the caller must
        /// start in list order. No WorkingDirectory is set, so relative names such as pan.c and the
        /// .spec file resolve against whatever directory the processes start in. An unhandled
        /// target yields an empty list.
        /// </summary>
        internal List<ProcessStartInfo> GetDirectProcessingCommands(TranslationTarget translationTarget)
        {
            switch (translationTarget)
            {
                case TranslationTarget.Spin:
                    return new List<ProcessStartInfo>()
                        {
                            new ProcessStartInfo()
                                {
                                    // spin -a writes pan.c and cl compiles it to Name.tune.exe by
                                    // a relative path. The third entry runs that file by its full
                                    // path under Program.OutputLocation, so it is only found if cl
                                    // ran with that folder as its working directory.
                                    FileName = "spin", 
                                    Arguments = @"-a {0}.tune.pml".ApplyFormat(Name)
                                },
                            new ProcessStartInfo()
                                {
                                    FileName = "cl",
                                    Arguments = @"-DWIN64 -DHASH64 /nologo /Fe{0}.tune.exe pan.c".ApplyFormat(Name)
                                },
                            new ProcessStartInfo()
                                {
                                    FileName = Path.Combine(Program.OutputLocation.FullName, Name + ".tune.exe"),
                                    Arguments = ""
                                }
                        };

                case TranslationTarget.Wsat:
                    // The model that wsat writes is the one spin reads, and the verifier that cl
                    // builds is the one run last.
                    string wsatModel = Path.Combine(Program.ProcessingResultLocation.FullName, Name + ".wsat.pml");
                    // Both paths are absolute under Program.ProcessingResultLocation, so these
                    // outputs, unlike the Spin pipeline's, don't depend on the working directory;
                    // pan.c and the .spec input still do.
                    string wsatVerifier = Path.Combine(Program.ProcessingResultLocation.FullName, Name + ".wsat.exe");
                    return new List<ProcessStartInfo>()
                        {
                            new ProcessStartInfo()
                                {
                                    // Here wsat is started through java, whereas the batch line
                                    // calls wsat directly; only this pipeline's cl step passes
                                    // -DSAFETY.
                                    FileName = "java", 
                                    Arguments = @"wsat -a -o {1} -FSA {0}.spec".ApplyFormat(Name, wsatModel)
                                },
                            new ProcessStartInfo()
                                {
                                    FileName = "spin",
                                    Arguments = "-a {0}".ApplyFormat(wsatModel)
                                }       ,
                            new ProcessStartInfo()
                                {
                                    FileName = "cl",
                                    Arguments = @"-DWIN64 -DHASH64 -DSAFETY /nologo -Fe{0} pan.c".ApplyFormat(wsatVerifier)
                                },
                            new ProcessStartInfo()
                                {
                                    FileName = wsatVerifier,
                                    Arguments = ""
                                }
                        };

                case TranslationTarget.Dot:
                    return new List<ProcessStartInfo>()
                        {
                            new ProcessStartInfo()
                                {
                                    // Renders Name.dot to Name.pdf in the same directory; this
                                    // target has no batch-line form.
                                    FileName = "dot", 
                                    Arguments = @"-Tpdf {0}.dot -o{0}.pdf".ApplyFormat(Name)
                                }
                        };
            }

            return new List<ProcessStartInfo>();
        }

        /// <summary>
        /// Adds all states and message sequences from the base contract that aren't 
        /// already defined in the current contract.
        /// </summary>
        /// <param name="baseContract">The base contract.</param>
        private void ProcessBaseContract(Contract baseContract)
        {
            // Each copied state is a new non-overriding State with no parent, owned by this
            // contract, so it adds to StateCount and TotalStates; its kind round-trips through its
            // enum name. A state already declared here wins over the base state of the same name.
            foreach (State state in baseContract.States.Values.Where(s => !States.ContainsKey(s.Name)))
            {
                var clone = new State(state.Name, state.Kind.ToString(), state.IsExplicit, false, null, this);
                States.Add(state.Name, clone);

                // Count is 1 only when the clone is the first state in this contract. A base state
                // therefore becomes initial only if this contract had no states of its own, and
                // then it is the alphabetically first of the missing names.
                if (States.Count == 1)
                {
                    InitialState = clone;
                }

                foreach (var messageSequence in state.MessageSequences)
                {
                    // A message name already present in either list is not added again, in either
                    // direction. The filter runs lazily as the sequence is walked, so a name
                    // repeated within one sequence is added only once.
                    foreach (var message in messageSequence.Messages.Where(m => !OutMessages.ContainsKey(m.Name) && !InMessages.ContainsKey(m.Name)))
                    {
                        SortedList<string, Message> messages;
                        if (message.Direction == MessageDirection.In)
                        {
                            messages = InMessages;
                        }
                        else if (message.Direction == MessageDirection.Out)
                        {
                            messages = OutMessages;
                        }
                        else
                        {
                            throw new ApplicationException("Invalid message direction: " + message.Direction);
                        }
                        // The copy keeps only the name and the direction, and the direction is
                        // rebuilt from its enum name.
                        messages.Add(message.Name, new Message(message.Name, message.Direction.ToString()));
                    }

                    // The new sequence takes the base sequence's Sequence value but belongs to the
                    // clone; all of the clone's sequences are processed together once the loop
                    // ends.
                    var newMessageSeq = new MessageSequence(messageSequence.Sequence, clone);
                    clone.MessageSequences.Add(newMessageSeq);
                }
                clone.ProcessMessageSequences();
            }

            // Only states that were here before the copy can match, because the clones are made
            // with overrides set to false. Each matching name must exist in the base contract, or
            // the SortedList indexer throws KeyNotFoundException.
            var overrides = from s in States.Values
                            where s.Overrides
                            select s;
            foreach (var derivedState in overrides)
            {
                var baseState = baseContract.States[derivedState.Name];
                var messageSequences = from ms in baseState.MessageSequences
                                       where ms.IsAllOutbound
                                       select ms;
                // Only sequences made up entirely of outbound messages are carried over to the
                // overriding state, and each one is processed as soon as it is attached.
                foreach (var messageSequence in messageSequences)
                {
                    // An outbound message already declared here, or met earlier, is kept as it is.
                    foreach (Message m in messageSequence.Messages.Where(m => !OutMessages.ContainsKey(m.Name)))
                    {
                        // Unlike the copy above, only OutMessages is checked before adding here.
                        OutMessages.Add(m.Name, new Message(m.Name, m.Direction.ToString()));
                    }


                    var newMessageSeq = new MessageSequence(messageSequence.Sequence, derivedState);
                    derivedState.MessageSequences.Add(newMessageSeq);
                    newMessageSeq.Process();
                }
            }
        }
    }
}
