/*
 * Base for writers that turn a contract into a file. Subclasses build the text in Write() and pass
 * it to Write(string). Write(string) saves it in the output directory under the name from
 * GenerateFileName and records the full path in the contract's WrittenFiles.
 */
using System.IO;

namespace LANDALIA.TalteRo.Tune.ModelWriters
{
	public abstract class ModelWriter
	{
		protected Contract contract;
		protected FileInfo contractFile;
		protected DirectoryInfo outputDir;

		public abstract void Write();

		protected void Write( string contents )
		{
			var fileName = GenerateFileName();
			var fullPath = Path.Combine( outputDir.FullName, fileName );
			var modelFile = new FileInfo( fullPath );
			// FileMode.Create replaces any existing file, and FileShare.Read lets others read it
			// while it is being written.
			using( var writer = new StreamWriter( modelFile.Open( FileMode.Create, FileAccess.ReadWrite, FileShare.Read ) ) )
			{
				writer.Write( contents );
			}

			contract.WrittenFiles.Add( fullPath );
		}

		protected abstract string GenerateFileName();

		public ModelWriter( Contract contract, DirectoryInfo outputDir )
		{
			this.contract = contract;
			this.contractFile = contract.ContractFile;
			this.outputDir = outputDir;
		}
	}
}
