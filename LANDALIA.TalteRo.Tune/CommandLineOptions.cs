/*
 * Declares the options that Main parses with CommandLineParser.Parse. A non-null Formula selects
 * formula mode, otherwise a non-empty Check selects verification, otherwise the translation
 * options drive Translate.
 */
using LANDALIA.TalteRo.CommandLine;

namespace LANDALIA.TalteRo.Tune
{
    class CommandLineOptions : CommandLineOptionsBase
    {
        [CommandLineOption("The translation target.",
            new[] { "t" },
            CategoryName = "Translation Options",
            IsOptional = true)]
        internal TranslationTarget TranslationTarget { get; private set; }

        [CommandLineOption("Translates the specified LTL formula into Promela never claims for Tune and WSAT generated models.",
            new[] { "f" },
            ArgumentName = "Formula",
            IsOptional = true)]
        internal string Formula { get; private set; }

        /// <summary>
        /// Copied to Program.ChannelSize by Translate, and 10 when /cs is not given.
        /// </summary>
        [CommandLineOption("The size of the Promela channel. Only used if /t is set to 'Spin'.",
            new[] { "cs" },
            CategoryName = "Translation Options",
            DefaultValue = 10,
            IsOptional = true)]
        internal int ChannelSize { get; private set; }

        /// <summary>
        /// The alias array is empty, so this option has no short form.
        /// </summary>
        [CommandLineOption("Runs Spin against the specified Promela model.",
            new string[] { },
            ArgumentName = "path",
            IsOptional = true)]
        internal string Check { get; private set; }

        [CommandLineOption("The Singularity source file (or directory) to translate.",
            new[] { "i" },
            CategoryName = "Translation Options",
            ArgumentName = "path",
            IsOptional = true)]
        internal string InputLocation { get; private set; }

        /// <summary>
        /// Each mode reads this differently: Translate treats it as a directory root and appends
        /// the target name, Check treats it as a file that performance rows are appended to, and
        /// GenerateFormula uses it as a prefix for the two never-claim file names.
        /// </summary>
        [CommandLineOption("The directory where translation output will be stored.",
            new[] { "o" },
            ArgumentName = "path",
            IsOptional = true)]
        internal string OutputLocation { get; private set; }
    }
}
