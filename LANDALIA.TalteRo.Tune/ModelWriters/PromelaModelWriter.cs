/*
 * Names Promela output files from the model type. "main" gives "<name>.tune.pml", and any other
 * type gives "<name>-<type>.pml", e.g. "contract" gives "<name>-contract.pml".
 */
using System.IO;

namespace LANDALIA.TalteRo.Tune.ModelWriters
{
	public abstract class PromelaModelWriter : ModelWriter
	{
		public PromelaModelWriter( Contract contract, DirectoryInfo outputDir, string modelType )
			: base( contract, outputDir )
		{
			ModelType = modelType;
		}

		public string ModelType { get; private set; }

		protected override string GenerateFileName()
		{
			if( this.ModelType == "main" )
				return "{0}.tune.pml".ApplyFormat( contract.Name );
			else
				return "{0}-{1}.pml".ApplyFormat( contract.Name, this.ModelType );
		}
	}
}
