using System.Collections;
using System.IO;

namespace BRIVIREN.UsbAnalyzer
{
	//================================================================================================
	// One node record of Temp.nds as the analyzer writes it. TreeNodeObject.CreateFromStream and
	// the TreeNodeObject constructor read it back field by field, so the order here must match
	// theirs.
	//================================================================================================
	public class NodeObject
	{
		private long m_i64NdsStreamPosition;

		//--------------------------------------------------------------------------------------------
		// Appends the record at the writer's position. Each child is a NodeObject already written,
		// so children always come before their parent in the stream.
		//--------------------------------------------------------------------------------------------
		public NodeObject(BinaryWriter bwNdsStream, TreeNodeType nodeType, LinkSpeed linkSpeed,
			byte byInterface, bool bIsoTransaction, byte byMicroFrameNo, long i64NodeAtmStreamPosition,
			ArrayList alChildNodeObjects)
		{
			m_i64NdsStreamPosition = bwNdsStream.BaseStream.Position;

			bwNdsStream.Write((byte)nodeType);
			bwNdsStream.Write((byte)linkSpeed);
			bwNdsStream.Write(byInterface);
			bwNdsStream.Write((byte)(bIsoTransaction ? 1 : 0));
			bwNdsStream.Write(byMicroFrameNo);
			bwNdsStream.Write(i64NodeAtmStreamPosition);
			bwNdsStream.Write(alChildNodeObjects.Count);
			foreach (NodeObject childNodeObject in alChildNodeObjects)
			{
				bwNdsStream.Write(childNodeObject.NdsStreamPosition);
			}
		}
		//--------------------------------------------------------------------------------------------
		// Where the record starts in Temp.nds: the offset Temp.tni and the parent record hold.
		//--------------------------------------------------------------------------------------------
		public long NdsStreamPosition
		{
			get { return m_i64NdsStreamPosition; }
		}
	}
}
