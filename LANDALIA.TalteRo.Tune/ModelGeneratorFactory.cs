/*
 * Maps a translation target to the model writer that emits that kind of output for one contract
 * into the given directory, handing each writer the same two arguments.
 */
using System;
using System.IO;
using LANDALIA.TalteRo.Tune.ModelWriters;

namespace LANDALIA.TalteRo.Tune
{
    internal static class ModelGeneratorFactory
    {
        #region Public Members

        public static ModelWriter Create(TranslationTarget translationTarget, Contract contract, DirectoryInfo outputDir)
        {
            switch (translationTarget)
            {
                case TranslationTarget.Wsat:
                    return new SpecWriter(contract, outputDir);

                case TranslationTarget.Spin:
                    return new MainModelWriter(contract, outputDir);

                case TranslationTarget.Dot:
                    return new DotWriter(contract, outputDir);

                case TranslationTarget.RAMOB:
                    return new RAMOBModelWriter(contract, outputDir);

                default:
                    // Any other target value, such as an undefined enum number, is rejected here.
                    throw new ArgumentOutOfRangeException("translationTarget");
            }
        }

        #endregion
    }
}
