/*
 * Lists the kinds of USB object a tree view node can represent, each with a fixed explicit number:
 * packets, transactions and their containers, line and connection events, OTG events and stream
 * markers.
 */
namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Defines types of USB objects contained in the tree view.
    /// </summary>
    public enum TreeNodeType
    {
        /// <summary>
        /// The numbers run from 0x00 here to 0x27 at the last member with no gaps or repeats, so
        /// each of the 40 members has its own value.
        /// </summary>
        TreeNodeAckPacket = 0x00,
        TreeNodeData0Packet = 0x01,
        TreeNodeData1Packet = 0x02,
        TreeNodeData2Packet = 0x03,
        TreeNodeDeviceChirp = 0x04,
        TreeNodeDeviceDisconnected = 0x05,
        TreeNodeDeviceRequest = 0x06,
        TreeNodeFsOrHsDeviceConnection = 0x07,
        TreeNodeHostChirp = 0x08,
        TreeNodeHsIdle = 0x09,
        TreeNodeInPacket = 0x0A,
        TreeNodeInTransaction = 0x0B,
        TreeNodeInTransactionContainer = 0x0C,
        TreeNodeInvalidPacket = 0x0D,
        TreeNodeLsDeviceConnection = 0x0E,
        TreeNodeMDataPacket = 0x0F,
        TreeNodeNakPacket = 0x10,
        TreeNodeNyetPacket = 0x11,
        TreeNodeOutPacket = 0x12,
        TreeNodeOutTransaction = 0x13,
        TreeNodeOutTransactionContainer = 0x14,
        TreeNodePingPacket = 0x15,
        TreeNodePingTransaction = 0x16,
        TreeNodePingTransactionContainer = 0x17,
        TreeNodePrePacket = 0x18,
        TreeNodeSe0Container = 0x19,
        TreeNodeSe0Object = 0x1A,
        TreeNodeKeepAlive = 0x1B,
        TreeNodeDeviceReset = 0x1C,
        TreeNodeSetupPacket = 0x1D,
        TreeNodeSetupTransaction = 0x1E,
        TreeNodeSofPacket = 0x1F,
        TreeNodeSofPacketContainer = 0x20,
        TreeNodeSplitPacket = 0x21,
        TreeNodeSplitTransaction = 0x22,
        TreeNodeStallPacket = 0x23,
        TreeNodeOtgVBusChange = 0x24,
        TreeNodeOtgSrpEvent = 0x25,
        TreeNodeOtgHnpEvent = 0x26,
        /// <summary>
        /// Every value is set explicitly, so a new kind must take an unused number; 0x28 is the
        /// first one past this range.
        /// </summary>
        TreeNodeStreamMarker = 0x27,
    }
}
