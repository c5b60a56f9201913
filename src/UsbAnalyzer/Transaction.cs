namespace BRIVIREN.UsbAnalyzer
{
	using System.IO;

	/// <summary>
	/// Base class for transaction tree nodes.
	/// </summary>
	public abstract class Transaction : TreeNodeObject
	{
		/// <summary>
		/// This is a common base so code can treat any transaction node alike.
		/// </summary>
		public Transaction(BinaryReader brNdsStream,BinaryReader brAtmStream) 
			: base (brNdsStream,brAtmStream)
		{
		}
	}

} // end of namespace
