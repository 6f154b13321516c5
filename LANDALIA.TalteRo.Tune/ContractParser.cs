using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LANDALIA.TalteRo.Tune
{
    internal class ContractParser
    {
        #region Private Static Members

        private const string ContractDefinitionPattern = @"(^|(public|internal|protected|private))\s+contract\s+(?<ContractName>\w+)(\s*:\s*(?<BaseContract>\w+))?";
        private const string MessageDefinitionPattern = @"(?<messageDirection>(in|out))\s+message\s+(?<messageName>\w+)\s*(\s|\(|;)";
        private const string StateDefinitionPattern = @"(^|\s*(?<override>override)?\s+)state\s+(?<stateName>\w+)\s*:\s*(?<stateKind>(one|all))?(?<extra>.*)";
        private const string MessageSequenceDefinitionPattern = "^(?<messageSequence>((\\w+[?!]|\\(\\w+[?!]\\s+or\\s+\\w+[?!]\\))\\s*->\\s*)+\\w+)$";

        /// <summary>
        /// Each regex is tried against one comment-free line. A header with no ': Base' part leaves
        /// BaseContract as an empty string, which ParseContract reads as having no base. A message
        /// name must be followed by whitespace, '(' or ';', so "in message Ping;" matches.
        /// </summary>
        private static readonly Regex contractDefinitionRegex = new Regex(@"(^|(public|internal|protected|private))\s+contract\s+(?<ContractName>\w+)(\s*:\s*(?<BaseContract>\w+))?");
        private static readonly Regex messageDefinitionRegex = new Regex(@"(?<messageDirection>(in|out))\s+message\s+(?<messageName>\w+)\s*(\s|\(|;)");
        private static readonly Regex stateDefinitionRegex = new Regex(@"(^|\s*(?<override>override)?\s+)state\s+(?<stateName>\w+)\s*:\s*(?<stateKind>(one|all))?(?<extra>.*)");
        /// <summary>
        /// Matches a whole line of messages ending in '?' or '!', each followed by '-&gt;', with
        /// two-way "(x? or y!)" choices allowed and a bare name last, e.g. "a? -&gt; (b! or c?)
        /// -&gt; Idle".
        /// </summary>
        private static readonly Regex messageSequenceDefinitionRegex = new Regex("^(?<messageSequence>((\\w+[?!]|\\(\\w+[?!]\\s+or\\s+\\w+[?!]\\))\\s*->\\s*)+\\w+)$", RegexOptions.Multiline | RegexOptions.ExplicitCapture);

        /// <summary>
        /// These are static, so they persist across ParseFile calls and parser instances, and a
        /// base contract from an earlier file satisfies derived contracts in later files. Entries
        /// are keyed by contract name, and Dictionary.Add throws if two contracts of the same name
        /// complete.
        /// </summary>
        public static Dictionary<string, Contract> CompletedContracts = new Dictionary<string, Contract>();
        /// <summary>
        /// Holds derived contracts whose base has not completed yet, keyed by the base contract's
        /// name. An entry is removed once that base completes and its children are finalised.
        /// Contracts whose base never appears stay here with IsComplete false.
        /// </summary>
        public static Dictionary<string, List<Contract>> ContractFinalizationQueue = new Dictionary<string, List<Contract>>();

        #endregion

        #region Private Members
        
        /// <summary>
        /// Counts the lines read from the current file. ParseFile, ParseContract and ReadStateBody
        /// each increment it after every ReadLine, so it matches the line in hand and gives each
        /// contract its starting line.
        /// </summary>
        private int lineNum = 0;
        private bool blockComment = false;

        #endregion

        #region Public Members
        
        /// <summary>
        /// Returns the contracts whose headers appear in the file, in file order, each parsed
        /// through to its closing brace; lines outside contracts are read and dropped. Contracts
        /// still queued for their base come back with IsComplete false.
        /// </summary>
        public IList<Contract> ParseFile(FileInfo contractFile)
        {
            // Reset for each file so comment state and line numbers from a previous file don't
            // carry over.
            blockComment = false;
            lineNum = 0;
            var contracts = new List<Contract>();
            using(var stream = new StreamReader(contractFile.OpenRead()))
            {
                while(!stream.EndOfStream)
                {
                    string line = ScrubLineForComments(stream.ReadLine());
                    lineNum++;
                    Match contractDefinitionMatch = contractDefinitionRegex.Match(line);
                    if (contractDefinitionMatch.Success)
                    {
                        // lineNum has already been incremented here, so the file's first line is
                        // 1.
                        var contract = new Contract(contractDefinitionMatch.Groups["ContractName"].Value,
                                                    contractDefinitionMatch.Groups["BaseContract"].Value,
                                                    lineNum,
                                                    contractFile);
                        try
                        {
                            contracts.Add(contract);
                            ParseContract(contractFile, stream, contract, line);
                        }
                        catch (Exception)
                        {
                            // The exception is rethrown unchanged, so ParseFile returns nothing;
                            // only this contract's written files are deleted here, not those of
                            // contracts parsed earlier in the file.
                            contract.DeleteWrittenFiles();
                            throw;
                        }
                    }
                }
            }
            
            return contracts;
        }

        #endregion

        #region Private Implementation Methods
        
        /// <summary>
        /// Reads lines from the shared stream after the header until the brace count opened on the
        /// header line drops to zero, filling in the contract's messages and states. It then
        /// processes the sequences and either resolves inheritance or queues the contract. Once the
        /// contract is complete, it registers it and finishes any contracts that were waiting on
        /// it.
        /// </summary>
        private void ParseContract(FileInfo file, StreamReader stream, Contract contract, string definitionLine)
        {
            Program.Console.WriteLine("Parsing Contract: {0}...".ApplyFormat(contract.Name), ConsoleColor.Yellow);
            Program.Console.Indent();
            try
            {
                contract.ProcessingTimer.Start();

                // Example: the header "public contract Shop : Base {" gives 1 - 0 = 1. Only lines
                // that are neither message nor state definitions are counted, and state bodies are
                // consumed by ReadStateBody, so their braces never reach this count.
                int braceCount = definitionLine.CountSubstring("{") - definitionLine.CountSubstring("}");
                while (!stream.EndOfStream)
                {
                    string line = ScrubLineForComments(stream.ReadLine());
                    lineNum++;
                    Match messageDefinitionMatch = messageDefinitionRegex.Match(line);
                    if (messageDefinitionMatch.Success)
                    {
                        string messageName = messageDefinitionMatch.Groups["messageName"].Value;
                        // A name already known in either direction is skipped silently, so the
                        // first definition wins.
                        if (contract.InMessages.ContainsKey(messageName) || contract.OutMessages.ContainsKey(messageName))
                        {
                            continue; // we've detected a redefinition - most likely in an inherited type - ignore it.
                        }

                        // The captured text "in" or "out" is passed as the direction.
                        var message = new Message(messageName, messageDefinitionMatch.Groups["messageDirection"].Value);
                        if (message.Direction == MessageDirection.In)
                        {
                            contract.InMessages.Add(message.Name, message);
                        }
                        else
                        {
                            contract.OutMessages.Add(message.Name, message);
                        }
                        continue;
                    }
                    
                    Match stateDefinitionMatch = stateDefinitionRegex.Match(line);
                    if (stateDefinitionMatch.Success)
                    {
                        string stateName = stateDefinitionMatch.Groups["stateName"].Value;
                        // Unlike a repeated message, a second state of the same name in one
                        // contract aborts the parse.
                        if (contract.States.ContainsKey(stateName))
                        {
                            throw new DuplicateStateException("A '{0}' state has already been defined."
                                .ApplyFormat(stateDefinitionMatch.Groups["stateName"].Value));
                        }

                        // The override flag reflects whether the optional 'override' word matched.
                        // stateKind is empty when neither 'one' nor 'all' follows the colon.
                        var state = new State(stateName, stateDefinitionMatch.Groups["stateKind"].Value, true, stateDefinitionMatch.Groups["override"].Success, null, contract);
                        contract.States.Add(state.Name, state);
                        // The first state declared in the contract becomes its initial state.
                        if (contract.States.Count == 1)
                        {
                            contract.InitialState = state;
                        }

                        // Starts from the text after the colon on the definition line and may read
                        // more lines, so the outer loop resumes after the state's body.
                        string body = ReadStateBody(state, stateDefinitionMatch.Groups["extra"].Value, stream);
                        // Each ';' ends one sequence, and empty pieces, such as the one after the
                        // last ';', are dropped. Example: "a? -> b! -> Idle;" yields the single
                        // entry "a? -> b! -> Idle". Constructing each MessageSequence registers on
                        // the contract any message it names that is not yet known.
                        string[] msgs = body.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < msgs.Length; i++)
                        {
                            string msg = msgs[i].Trim();
                            bool hasSequence = true;
                            // Leading '#' lines are removed one at a time; if an entry holds
                            // nothing but '#' lines, hasSequence becomes false and the entry is
                            // skipped.
                            while (hasSequence && msg.StartsWith("#"))
                            {
                                int newLine = msg.IndexOf('\n');
                                // A '#' line with no newline, or whose newline is its last
                                // character, leaves nothing in the entry.
                                if (newLine >= 0 && newLine < msg.Length - 1)
                                {
                                    msg = msg.Substring(newLine + 1).Trim();
                                }
                                else
                                {
                                    hasSequence = false;
                                }
                            }
                            if (hasSequence)
                            {
                                var seq = new MessageSequence(msg, state);
                                state.MessageSequences.Add(seq);
                            }
                        }
                        continue;
                    }

                    // Example: after the header's 1, a line holding "}" brings the count to 0 and
                    // ends the contract. A header without '{' starts at 0, so the first later line
                    // here with no net brace, even a blank one, ends the contract at once.
                    braceCount += line.CountSubstring("{") - line.CountSubstring("}");
                    System.Diagnostics.Debug.Assert(braceCount >= 0);
                    if (braceCount == 0)
                    {
                        break;
                    }
                }

                System.Diagnostics.Debug.Assert(braceCount == 0);

                // The contract's own sequences are processed before inheritance.
                // ProcessContractInheritance calls this again after copying states.
                contract.ProcessMessageSequences();

                // An empty BaseContract group means the contract is complete as parsed.
                if (contract.BaseContractName == string.Empty)
                {
                    contract.IsComplete = true;
                }
                else
                {
                    Contract baseContract;
                    // If the base is already complete, its states and messages are copied in now.
                    // Otherwise the contract is queued under the base's name and stays incomplete
                    // until that base completes.
                    if (CompletedContracts.TryGetValue(contract.BaseContractName, out baseContract))
                    {
                        ProcessContractInheritance(baseContract, contract);
                        contract.IsComplete = true;
                    }
                    else
                    {
                        List<Contract> derivedContracts;
                        if (!ContractFinalizationQueue.TryGetValue(contract.BaseContractName, out derivedContracts))
                        {
                            derivedContracts = new List<Contract>();
                            ContractFinalizationQueue.Add(contract.BaseContractName, derivedContracts);
                        }
                        derivedContracts.Add(contract);
                    }
                }
            }
            finally
            {
                // Runs even when parsing throws, so the console indentation stays balanced.
                contract.ProcessingTimer.Stop();
                Program.Console.Outdent();
            }

            // Registration happens after the finally block, so ProcessChildContracts runs with the
            // console outdented and this contract's timer stopped.
            if (contract.IsComplete)
            {
                CompletedContracts.Add(contract.Name, contract);
                ProcessChildContracts(contract);
            }
        }

        /// <summary>
        /// Finishes every contract queued under baseContract's name, then recurses into each one,
        /// so whole chains resolve in one pass. Example: parsing C : B, then B : A, then A queues C
        /// under B and B under A; completing A finishes B, and B's recursion then finishes C.
        /// </summary>
        private void ProcessChildContracts(Contract baseContract)
        {
            List<Contract> childContracts;
            if (ContractFinalizationQueue.TryGetValue(baseContract.Name, out childContracts))
            {
                // The entry is removed before iterating, so the recursive calls cannot reprocess
                // this list.
                ContractFinalizationQueue.Remove(baseContract.Name);
                foreach (Contract childContract in childContracts)
                {
                    try
                    {
                        childContract.ProcessingTimer.Start();
                        ProcessContractInheritance(baseContract, childContract);
                        childContract.IsComplete = true;
                        CompletedContracts.Add(childContract.Name, childContract);
                    }
                    finally
                    {
                        childContract.ProcessingTimer.Stop();
                    }
                    ProcessChildContracts(childContract);
                }
            }
        }

        /// <summary>
        /// Gives the child every base state it lacks as a new state owned by the child, with the
        /// base state's kind and explicitness. Each base sequence's text is re-parsed against the
        /// child, so its messages and transitions belong to the child. Then, for each child state
        /// marked override, the base state's sequences that receive nothing are added to it. Child
        /// states and messages that share a name with the base's are kept, not replaced.
        /// </summary>
        private void ProcessContractInheritance(Contract baseContract, Contract childContract)
        {
            // add all inherited states
            foreach (State baseState in from s in baseContract.States.Values
                                        where !childContract.States.ContainsKey(s.Name)
                                        select s)
            {
                State newState = new State(baseState.Name, baseState.Kind.ToString(), baseState.IsExplicit, false, null, childContract);
                childContract.States.Add(baseState.Name, newState);
                // The first copied state becomes the initial state only when the child declared no
                // states of its own.
                if (childContract.States.Count == 1)
                {
                    childContract.InitialState = newState;
                }
                foreach (MessageSequence seq in baseState.MessageSequences)
                {
                    // Top-level messages the child already has in either direction are skipped.
                    // New ones are fresh Message objects with the same name and direction, so the
                    // child does not get the base's instances or their transitions.
                    IEnumerable<Message> newMessages = from m in seq.Messages
                                                       where !childContract.OutMessages.ContainsKey(m.Name) &&
                                                             !childContract.InMessages.ContainsKey(m.Name)
                                                       select m;
                    
                    foreach (Message message in newMessages)
                    {
                        SortedList<string, Message> messages;
                        if (message.Direction == MessageDirection.In)
                        {
                            messages = childContract.InMessages;
                        }
                        else if (message.Direction == MessageDirection.Out)
                        {
                            messages = childContract.OutMessages;
                        }
                        else
                        {
                            throw new ApplicationException("Invalid message direction: " + message.Direction);
                        }
                        messages.Add(message.Name, new Message(message.Name, message.Direction.ToString()));
                    }
                    // Built from the base sequence's text, so PreProcess resolves names against
                    // the child's message tables.
                    var newMessageSequence = new MessageSequence(seq.Sequence, newState);
                    newState.MessageSequences.Add(newMessageSequence);
                }
            }
            // Processed once every state is copied, so a sequence may lead to any inherited state;
            // sequences already processed are skipped.
            childContract.ProcessMessageSequences();

            // Only states the child declared itself can appear here, because inherited copies are
            // created with the override flag false.
            IEnumerable <State> overridingStates = from s in childContract.States.Values
                                         where s.Overrides
                                         select s;

            foreach (State overridingState in overridingStates)
            {
                // The indexer throws KeyNotFoundException if the base has no state of that name.
                State baseState = baseContract.States[overridingState.Name];
                var seqs = from ms in baseState.MessageSequences
                                       where ms.IsAllOutbound
                                       select ms;
                foreach (MessageSequence seq in seqs)
                {
                    // An out message the child already has, declared, inherited or met earlier in
                    // the sequence, is kept as it is.
                    foreach(var m in seq.Messages.Where(m => !childContract.OutMessages.ContainsKey(m.Name)))
                    {
                        childContract.OutMessages.Add(m.Name, new Message(m.Name, m.Direction.ToString()));
                    }
                    var newMessageSequence = new MessageSequence(seq.Sequence, overridingState);
                    overridingState.MessageSequences.Add(newMessageSequence);
                    // Processed immediately, unlike the inherited sequences, because the child's
                    // ProcessMessageSequences has already run above.
                    newMessageSequence.Process();
                }
            }
        }

        /// <summary>
        /// Collects a state's body, starting with the rest of its definition line. With braces, it
        /// takes the text between the first '{' and the next '}'. Without braces, it takes lines up
        /// to and including the first one containing ';'. Example: " { a? -&gt; Busy; }" returns
        /// "a? -&gt; Busy;".
        /// </summary>
        private string ReadStateBody(State state, string line, StreamReader stream)
        {
            var body = new StringBuilder();

            bool blockStarted = false;
            bool blockEnded = false;
            while (!stream.EndOfStream)
            {
                // Only the first '{' is looked for, and the line keeps just the text after it.
                int bracketIndex = line.IndexOf("{");
                if (bracketIndex >= 0)
                {
                    blockStarted = true;
                    line = line.Substring(bracketIndex + 1);
                }
                if (blockStarted)
                {
                    bracketIndex = line.IndexOf("}");
                    if (bracketIndex >= 0)
                    {
                        line = line.Substring(0, bracketIndex);
                        blockEnded = true;
                    }
                }
                line = line.Trim();
                if (line.Length > 0)
                {
                    body.AppendLine(line);
                    // While no '{' has been seen, a ';' on this line ends a brace-less body.
                    if (!blockStarted && line.Contains(';'))
                    {
                        blockEnded = true;
                    }
                }
                if (blockEnded) break;
                line = ScrubLineForComments(stream.ReadLine());
                lineNum++;
            }
            return body.ToString().Trim();
        }

        private string ScrubLineForComments(string line)
        {
            bool continueProcessing = false;
            string restOfLine = string.Empty;
            if (blockComment)
            {
                int end = line.IndexOf(@"*/");
                if (end >= 0 )
                {
                    continueProcessing = true;
                    blockComment = false;
                    line = line.Substring(end + 2);
                }
                else
                {
                    // The whole line lies inside the comment.
                    line = string.Empty;
                }
            }
            if (!blockComment)
            {
                int lineComment = line.IndexOf(@"//");
                // A "//" after a "/*" on the same line is part of that block comment.
                int blockStart = line.IndexOf(@"/*");
                if (lineComment >= 0 && (blockStart < 0 || lineComment < blockStart))
                {
                    continueProcessing = true;
                    line = line.Substring(0, lineComment);
                }
                int start = line.IndexOf(@"/*");
                if (start >= 0 )
                {
                    continueProcessing = true;
                    blockComment = true;
                    restOfLine = line.Substring(start + 2);
                    line = line.Substring(0, start);
                }
            }
            if (continueProcessing)
            {
                line = line + ScrubLineForComments(restOfLine);
            }
            return line;
        }
        #endregion
    }
}
